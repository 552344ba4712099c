/*
 * Wraps one File element of an update manifest so that its attributes can be read and written as
 * string properties. GetUpdateFiles builds one wrapper for each File element under an App element.
 * Each wrapper holds the live node, so the setters change the loaded XmlDocument in place, and
 * SaveChange writes that whole document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace AutoUpdateLibrary
{
    public class UpdateFile
    {
        public bool DownloadCompleted = false;

        XmlNodeList fileNodes;
        XmlNode fileNode;

        /// <summary>
        /// Each accessor goes straight through the attribute indexer, so the wrapped element must
        /// carry the named attribute; names are matched case-sensitively, so "id" and "Directory"
        /// must appear exactly as spelled.
        /// </summary>
        public string Id
        {
            get { return fileNode.Attributes["id"].Value; }
            set { fileNode.Attributes["id"].Value = value; }
        }

        public string Type
        {
            get { return fileNode.Attributes["type"].Value; }
            set { fileNode.Attributes["type"].Value = value; }
        }

        public string LocalDirectory
        {
            get { return fileNode.Attributes["Directory"].Value; }
            set { fileNode.Attributes["Directory"].Value = value; }
        }

        public string FileName
        {
            get { return fileNode.Attributes["FileName"].Value; }
            set { fileNode.Attributes["FileName"].Value = value; }
        }

        public string CRC
        {
            get { return fileNode.Attributes["crc"].Value; }
            set { fileNode.Attributes["crc"].Value = value; }
        }

        public string EnableCulture
        {
            get { return fileNode.Attributes["EnableCulture"].Value; }
            set { fileNode.Attributes["EnableCulture"].Value = value; }
        }

        public string DownloadId
        {
            get { return Id;}
        }

        public UpdateFile() 
        {

        }

        /// <summary>
        /// Saves the entire owning document, not only this element, so edits made through other
        /// wrappers of the same document are written too; returns true without writing when no node
        /// is attached and false when saving throws.
        /// </summary>
        public bool SaveChange(string xmlpath)
        {
            try
            {
                if (fileNode != null)
                {
                    fileNode.OwnerDocument.Save(xmlpath);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static List<UpdateFile> GetUpdateFiles(XmlElement appElement)
        {
            try
            {
                List<UpdateFile> updateFiles = new List<UpdateFile>();
                // GetElementsByTagName matches File elements at any depth below the App element,
                // in document order, not only direct children.
                XmlNodeList fileNodes = appElement.GetElementsByTagName("File");
                if (fileNodes.Count > 0)
                {
                    foreach(var fileNodeElement in fileNodes){
                        UpdateFile updateFile = new UpdateFile();
                        updateFile.fileNodes = fileNodes;
                        updateFile.fileNode = fileNodeElement as XmlNode;
                        updateFiles.Add(updateFile);
                    }
                }

                return updateFiles;
            }
            catch (Exception)
            {
                // Any exception here gives null rather than an empty list.
                return null;
            }
        }
    }
}
