/*
 * Loads an update manifest whose root element carries an overall version and holds App elements
 * that list File elements. GetUpdateVersions parses the file once and gives every resulting
 * UpdateVersion the same XmlDocument, its own App element and UpdateFile wrappers for that
 * element. The properties and AppendUpdateFile edit the App element in place, and SaveChange
 * writes the shared document, so changes made through any wrapper end up in one file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace AutoUpdateLibrary
{
    public class UpdateVersion
    {
        XmlDocument doc;
        XmlNodeList appNodes;
        XmlElement appElement;

        public string Name
        {
            get { return appElement.Attributes["name"].Value; }
            set { appElement.Attributes["name"].Value = value; }
        }

        /// <summary>
        /// Parsed anew on each read with System.Version, so update_version must hold two to four
        /// dot-separated integers; for example, "1.2.3" gives Major 1, Minor 2, Build 3. The setter
        /// stores Version.ToString().
        /// </summary>
        public Version version
        {
            get { return new Version(appElement.Attributes["update_version"].Value); }
            set { appElement.Attributes["update_version"].Value = value.ToString(); }
        }

        public List<UpdateFile> FileList = new List<UpdateFile>();

        public UpdateVersion() 
        {

        }

        /// <summary>
        /// Copies the six attribute strings into a new File element and appends it as the last
        /// child of this App element. The element is created by the shared document because
        /// AppendChild rejects nodes from another document. The passed object goes into FileList,
        /// not a wrapper around the new element. With no App element, nothing changes but true is
        /// returned; an exception, such as from a file with no node behind it, gives false.
        /// </summary>
        public bool AppendUpdateFile(UpdateFile file)
        {
            try
            {
                if (appElement != null)
                {
                    XmlElement element = doc.CreateElement("File");
                    XmlAttribute attribute_id = doc.CreateAttribute("id");
                    XmlAttribute attribute_type = doc.CreateAttribute("type");
                    XmlAttribute attribute_Directory = doc.CreateAttribute("Directory");
                    XmlAttribute attribute_FileName = doc.CreateAttribute("FileName");
                    XmlAttribute attribute_crc = doc.CreateAttribute("crc");
                    XmlAttribute attribute_EnableCulture = doc.CreateAttribute("EnableCulture");
                    attribute_id.Value = file.Id;
                    attribute_type.Value = file.Type;
                    attribute_Directory.Value = file.LocalDirectory;
                    attribute_FileName.Value = file.FileName;
                    attribute_crc.Value = file.CRC;
                    attribute_EnableCulture.Value = file.EnableCulture;
                    element.Attributes.Append(attribute_id);
                    element.Attributes.Append(attribute_type);
                    element.Attributes.Append(attribute_Directory);
                    element.Attributes.Append(attribute_FileName);
                    element.Attributes.Append(attribute_crc);
                    element.Attributes.Append(attribute_EnableCulture);
                    appElement.AppendChild(element);
                    FileList.Add(file);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the document shared by every UpdateVersion and UpdateFile from the same load;
        /// returns true without writing if no document is attached.
        /// </summary>
        public bool SaveChange(string xmlpath)
        {
            try
            {
                if (doc != null)
                {
                    doc.Save(xmlpath);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static List<UpdateVersion> GetUpdateVersions(string file, out Version version)
        {
            try
            {
                List<UpdateVersion> updateVersions = new List<UpdateVersion>();
                XmlDocument doc = new XmlDocument();
                // A null resolver stops Load from fetching external resources, such as DTDs, that
                // the file refers to.
                doc.XmlResolver = null;
                doc.Load(file);
                // The document element must be named root and carry a version attribute; otherwise
                // the exception lands in the catch below.
                XmlNode rootNode = doc.SelectSingleNode("root");
                string version_str = rootNode.Attributes["version"].Value;
                version = new Version(version_str);
                XmlNodeList appNodes = doc.GetElementsByTagName("App");
                if (appNodes.Count > 0)
                {
                    foreach(var appNodeElement in appNodes)
                    {
                        UpdateVersion updateVersion = new UpdateVersion();
                        updateVersion.doc = doc;
                        updateVersion.appNodes = appNodes;
                        updateVersion.appElement = appNodeElement as XmlElement;
                        updateVersion.FileList = UpdateFile.GetUpdateFiles(updateVersion.appElement);
                        updateVersions.Add(updateVersion);
                    }
                }
                return updateVersions;
            }
            catch (Exception)
            {
                // The out parameter must be assigned on every path, so failure reports null for
                // both the version and the list.
                version = null;
                return null;
            }
        }
    }
}
