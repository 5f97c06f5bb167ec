/*
 * Loads a folder's sync record from an XML file whose path is given to the constructor.
 * Deserialize must be called before DataFullName holds the stored value.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Dk_ExchangeObjects.Dk_ExchangeObjects
{
    //A folder's sync data, saved by the backup program as <Name>.DK_ExchSyncData
    public class FolderData
    {
        string dataFilePath = string.Empty;

        public string DataFullName { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build instances.
        /// </summary>
        public FolderData() { }

        public FolderData(string DataFilePath)
        {
            dataFilePath = DataFilePath;
        }

        public void Deserialize()
        {
            using (StreamReader sr = new StreamReader(dataFilePath))
            {
                FolderData fd = (FolderData)new XmlSerializer(typeof(FolderData)).Deserialize(sr);
                this.DataFullName = fd.DataFullName;
            }
        }
    }
}
