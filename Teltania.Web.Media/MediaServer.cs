/*
 * Serves media files from a local root folder by giving a chain of request handlers shared helpers
 * for path translation, file access and MIME lookup. Root must be set before OnInitialize runs.
 * OnInitialize then builds one translator, one file service and one MIME table, and all four
 * handlers share them. The handlers are added to RequestHandlers in a fixed order: streaming,
 * generic file, default file, then directory. Modules are initialized after that.
 */
using System;
using Teltania.Net;
using Teltania.Net.Http;

namespace Teltania.Web.Media
{
    public class MediaServer : Teltania.Web.WebServer
    {
        private bool mIsInitialized;
        /// <summary>
        /// All four handlers hold this one instance, so a later Root change made through the setter
        /// reaches every handler at once.
        /// </summary>
        private UriToLocalPathTranslator mPathTranslator;
        private IFileService mFileService;
        private IMimeTypes mMimeTypes;
        private string mRoot;

        public override string Root
        {
            get
            {
                return mRoot;
            }
            set
            {
                mRoot = value;
                // The translator exists only after OnInitialize, so a Root set earlier is kept
                // here and copied in there.
                if (mPathTranslator != null)
                {
                    mPathTranslator.Root = value;
                }
            }
        }

        protected override void OnInitialize()
        {
            // Initialization cannot proceed without a root folder, because every handler resolves
            // paths against it.
            if (string.IsNullOrEmpty(mRoot))
            {
                throw new Exception("Please assign a value to Root path");
            }
            mMimeTypes = new MimeTypes();
            mPathTranslator = new UriToLocalPathTranslator() { Root = mRoot };
            mFileService = new DirectFileService();

            // Initialize handlers...
            RequestHandlers.Add(new StreamingRequestHandler()
                {
                    PathTranslator = mPathTranslator,
                    FileService = mFileService,
                    MimeTypes = mMimeTypes
                });

            // Each of the four handlers is a separate object, but they share the same translator
            // and file service instances.
            RequestHandlers.Add(new GenericFileRequestHandler()
                {
                    PathTranslator = mPathTranslator,
                    FileService = mFileService,
                    MimeTypes = mMimeTypes
                });

            // The default handler gets no MIME table, unlike the two before it.
            RequestHandlers.Add(new DefaultFileHandler()
                {
                    PathTranslator = mPathTranslator,
                    FileService = mFileService,
                });

            RequestHandlers.Add(new DirectoryRequestHandler()
                {
                    PathTranslator = mPathTranslator,
                    FileService = mFileService,
                    MimeTypes = mMimeTypes
                });

            // Modules are initialized only after every handler has been registered.
            InitializeAllModules();
        }

        public MediaServer()
            : base()
        {
            // The base constructor has already run at this point, so this signature replaces any
            // value the base assigned.
            mServerSignature = "TELTANIA Media Server";
        }
    }
}
