/*
 * Extends SimpleHttpServer into a file server rooted at Root. The first OnStart builds the shared
 * services (a MIME table, a path translator bound to Root and a direct file service), then
 * registers a generic file handler, a default file handler and a directory-listing handler. After
 * that, each module in Modules is initialized against this server. Setup runs once per instance,
 * and later starts go straight to the base start.
 */
using System;
using Teltania;
using Teltania.Net;
using Teltania.Net.Http;
using Teltania.Logging;
using Teltania.Collections;

namespace Teltania.Web {
	public class WebServer: SimpleHttpServer {
		private bool mIsInitialized = false;
		protected UriToLocalPathTranslator mPathTranslator;
		protected IFileService mFileService;
		protected IMimeTypes mMimeTypes;
		private string mRoot;
		public virtual string Root {
			get { return mRoot; }
			// The translator is updated once it exists, and all registered handlers hold that same
			// translator, so changing Root after start retargets them.
			set {
				mRoot = value;
				if (mPathTranslator != null) {
					mPathTranslator.Root = value;
				}
			}
		}
		
		private List<IWebServerModule> mModules = new List<IWebServerModule>();
		public List<IWebServerModule> Modules { get { return mModules; } set { mModules = value; } }


		public WebServer() 
			: base() {
		    mServerSignature = "TELTANIA Web Server";
		}
		protected override void OnStart(ActionCallback callback) {
			// The flag keeps a restart from building the services again and registering the
			// handlers twice.
			if (!mIsInitialized) {
				OnInitialize();
				mIsInitialized = true;
			}
			base.OnStart(callback);
		}
		#region initializing
		protected void InitializeAllModules() {
			foreach (var module in mModules) {
				module.Initialize(this);
			}
		}
		protected virtual void OnInitialize() {
			// Start fails here before any service or handler is created.
			if (string.IsNullOrEmpty(mRoot)) {
				throw new Exception("Please assign a value to Root path");
			}

			// common services + properties
			mMimeTypes = new MimeTypes();
			mPathTranslator = new UriToLocalPathTranslator();
			mPathTranslator.Root = mRoot;

			mFileService = new DirectFileService();

			// generic file request handler - serves files straight off the file system
			var genericFileRequestHandler = new GenericFileRequestHandler();
			// All three handlers share this single translator and file service instance.
			genericFileRequestHandler.PathTranslator = mPathTranslator;
			genericFileRequestHandler.FileService = mFileService;
			genericFileRequestHandler.MimeTypes = mMimeTypes;
			base.RequestHandlers.Add(genericFileRequestHandler);

			// default file handler
			var defaultFileRequest = new DefaultFileHandler();
			defaultFileRequest.PathTranslator = mPathTranslator;
			defaultFileRequest.FileService = mFileService;
			base.RequestHandlers.Add(defaultFileRequest);

			// directory listing - a folder URL gives an HTML index of the folder
			var directoryRequestHandler = new DirectoryRequestHandler();
			directoryRequestHandler.PathTranslator = mPathTranslator;
			directoryRequestHandler.FileService = mFileService;
			directoryRequestHandler.MimeTypes = mMimeTypes;
			base.RequestHandlers.Add(directoryRequestHandler);

			// Modules run after the services and built-in handlers exist, and they receive this
			// server.
			InitializeAllModules();
		}
		#endregion
	}
}
