/*
 * Keeps the in-memory store but backs each object type with one file. A type's file is read the
 * first time the base class asks for its objects through OnGetObjects, and every registered type
 * is written back on Flush or Close. The file name is Path, then the type's Name without
 * namespace, then FileExtension, so type Customer with Path "data\" goes to data\Customer.xml. The
 * default serializer only handles members marked with SavableAttribute.
 */
using System;
using System.IO;
using System.Collections;
using Teltania.Data.Exceptions;
using Teltania.Logging;
using Teltania.Serialization;

namespace Teltania.Data.Database.Memory
{
	public class XmlDatabase : InMemoryDatabase
	{
		#region Fields
		private ISerializer mSerializer = null;

		private string mFileExtension = ".xml";

		private string mPath = string.Empty;
		#endregion

		#region Helper methods
		public XmlDatabase() : base()
		{
			XmlSerializer ser = new XmlSerializer();
			ser.RequiredAttributes = new Attribute[]{new SavableAttribute()};
			mSerializer = ser;
		}

		public ISerializer Serializer
		{
			get
			{
				return mSerializer;
			}
			set
			{
				mSerializer = value;
			}
		}

		public string FileExtension
		{
			get
			{
				return mFileExtension;
			}
			set
			{
				if(mFileExtension != value)
				{
					mFileExtension = value;
					// Adds a missing dot, so "xml" becomes ".xml".
					if(mFileExtension.StartsWith(".") == false)
					{
						mFileExtension = "." + mFileExtension;
					}
				}
			}
		}

		public string Path
		{
			get
			{
				return mPath;
			}
			set
			{
				if(mPath != value)
				{
					mPath = value;
					// Appends a backslash, so "data" becomes "data\"; assigning the current value
					// again does nothing.
					if(mPath.EndsWith("\\") == false)
					{
						mPath += "\\";
					}
				}
			}
		}

		private string GetFilename(Type dataType)
		{
			return mPath + dataType.Name + mFileExtension;
		}
		#endregion 

		#region Event handlers
		protected void Save()
		{
			foreach(Type objType in RegisteredTypes)
			{
				Save(objType);
			}
		}

		protected void Save(Type dataType)
		{
			// GetObjects loads an unread type's file before it is rewritten, so existing rows are
			// kept.
			IList data = GetObjects(dataType);
			if(data == null)
			{
				data = new ArrayList();
			}
			string path = GetFilename(dataType);
			if (Directory.Exists(Path) == false)
			{
				Directory.CreateDirectory(Path);
			}
			// A type with no objects leaves no file; a later Load logs a warning and returns null,
			// which the base class replaces with an empty list.
			if(data.Count > 0)
			{
				mSerializer.Save(path, data);
			}
			else
			{
				if(File.Exists(path) == true)
				{
					File.Delete(path);
				}
			}
		}

		/// <summary>
		/// Returns null when the file is missing, but throws when the file yields null or a value
		/// that is not an IList.
		/// </summary>
		protected IList Load(Type dataType)
		{
			IList ret = null;
			string path = GetFilename(dataType);
			if(File.Exists(path) == true)
			{
				object val = mSerializer.Load(path);
				if(val == null)
				{
					throw new DataExceptionBase("Could not load from file " + path);
				}
				else
				{
					if(val is IList)
					{
						ret = (IList)val;
					}
					else
					{
						throw new DataExceptionBase("Invalid data file format for type [" + dataType.Name + "]. Loaded type: " + val.GetType().Name);						
					}
				}
			}
			else
			{
				Log.Warning("Could not locate data file for type [" + dataType.Name + "]");
			}
			// if all else fails, return null
			return ret;
		}
		#endregion 

		#region Impelemntation of abstract class
		public override void Initialize(string parameters)
		{
			Path = parameters;
		}

		public override void Flush()
		{
			Save();
		}

		public override void Close()
		{
			Flush();
		}

		public override void CreateStructure(Type objectType, bool keepOldData)
		{
			Save(objectType);
		}

		protected override IList OnGetObjects(Type objectType)
		{
			return Load(objectType);
		}
		#endregion 

	}
}
