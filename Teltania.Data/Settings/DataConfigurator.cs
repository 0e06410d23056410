/*
 * Reads an XML configuration file and builds the database it describes. Load takes the document's
 * first element, FindDatabaseSection picks a Database child by its Name, and ParseDatabase chooses
 * an implementation from Type. The Connection text, after ProcessConnectionString, is passed to
 * Initialize. Element names and values are compared without regard to case. A missing file,
 * section, type or connection is reported through the Publish methods. Initialize is called only
 * when both a type and a connection were found.
 */
using System;
using System.IO;
using System.Xml;
using Teltania.IO;

namespace Teltania.Data.Settings
{
	public class DataConfigurator
	{
        public IDatabase Load()
        {
            // An empty name selects the first Database element under the root.
            return Load("Data.config", "");
        }

        public IDatabase Load(string filename, string name)
        {
            IDatabase result = null;
            
            if (File.Exists (filename))
            {
                // load the document
                XmlDocument doc = new XmlDocument ();
                // A null resolver stops the document from fetching external resources such as DTDs
                // while it loads.
                doc.XmlResolver = null;
                doc.Load(filename);
                
                XmlElement databaseElement = null;
                int i;
                // Only the first element child, the document root, is searched. The loop ends
                // there whether or not a section matched.
                for (i = 0; i < doc.ChildNodes.Count; i++) 
                {
                    XmlNode child = doc.ChildNodes[i];
                    if (child is XmlElement) 
                    {
                        databaseElement = FindDatabaseSection(name, (XmlElement)child);
                        break;
                    }
                }
                if (databaseElement == null) 
                {
                    DataConfigException.PublishNoDatabase( name );
                }
                else 
                {
                    result = ParseDatabase( databaseElement, name );
                }
            }
            else
            {
                Teltania.Exceptions.FileNotFoundException.Publish(filename);
            }
            return result;
		}

        /// <summary>
        /// Hook for subclasses to transform the Connection text. The base version returns it
        /// unchanged.
        /// </summary>
        protected virtual string ProcessConnectionString(string connection) 
        {
            return connection;
        }

        private XmlElement FindDatabaseSection(string name, XmlElement root) 
        {
            XmlElement dbElement = null;
            // Upper-casing both sides makes the match case-insensitive, so "main" matches a Name
            // element containing MAIN.
            name = name.ToUpper();
            int i;
            for (i = 0; i < root.ChildNodes.Count; i++) 
            {
                XmlNode child = root.ChildNodes[i];
                if (child is XmlElement && child.Name.ToUpper() == "DATABASE") 
                {
                    // An empty name takes the first Database element, whatever its Name child
                    // says.
                    if (name == string.Empty) 
                    {
                        dbElement = (XmlElement)child;
                        break;
                    }
                    else 
                    {
                        bool found = false;
                        XmlElement db = (XmlElement)child;
                        int j;
                        for (j = 0; j < db.ChildNodes.Count; j++) 
                        {
                            XmlNode prop = db.ChildNodes[j];
                            if (prop is XmlElement && prop.Name.ToUpper() == "NAME") 
                            {
                                string option = ((XmlElement)prop).InnerText.ToUpper();
                                // InnerText is compared whole, so whitespace around the text in a
                                // Name element prevents a match.
                                if (option == name) 
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (found) 
                        {
                            dbElement = db;
                            break;
                        }
                    }
                }
            }
            return dbElement;
        }

        private IDatabase ParseDatabase(XmlElement section, string sectionName) 
        {
            IDatabase impl = null;
            string connectionString = "";
            int i;
            for (i = 0; i < section.ChildNodes.Count; i++) 
            {
                XmlNode child = section.ChildNodes[i];
                if (child is XmlElement) 
                {
                    XmlElement tmp = (XmlElement)child;
                    string nodeName = tmp.Name.ToUpper();
                    // If several Type elements appear, the last recognized one wins. An
                    // unrecognized value leaves any earlier choice in place.
                    if (nodeName == "TYPE") 
                    {
                        string nodeValue = tmp.InnerText.ToUpper();
                        if (nodeValue == "ACCESS") 
                        {
                            impl = new Teltania.Data.Database.Sql.AccessDatabase();
                        }
                        else if (nodeValue == "SQL" || nodeValue == "MSSQL") 
                        {
                            impl = new Teltania.Data.Database.Sql.MsSqlDatabase();
                        }
                        else if (nodeValue == "XML") 
                        {
                            impl = new Teltania.Data.Database.Memory.XmlDatabase();
                        }
                        else if (nodeValue == "MEMORY" || nodeValue == "INMEMORY") 
                        {
                            impl = new Teltania.Data.Database.Memory.InMemoryDatabase();
                        }
                    }
                    else if (nodeName == "CONNECTION") 
                    {
                        // Likewise, the last Connection element wins.
                        connectionString = ProcessConnectionString(tmp.InnerText);
                    }
                }
            }
            if (impl == null) 
            {
                DataConfigException.PublishNoType(sectionName);
            }
            // This check is independent of the type check, so a section missing both reports each.
            if (connectionString == null || connectionString == string.Empty) 
            {
                DataConfigException.PublishNoConnection(sectionName);
            }
            // Initialize runs only with a type and a non-empty connection. Otherwise impl, which
            // may be null, is returned without being initialized.
            if (impl != null && connectionString != null && connectionString != string.Empty) 
            {
                impl.Initialize(connectionString);
            }
            return impl;
        }
    }
}
