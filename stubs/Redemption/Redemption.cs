// Stand-in for Outlook Redemption, the COM library over Extended MAPI, which runs only on Windows with Outlook.
// It holds only the members PST_Restorer calls. A PST store here is an XML file (XmlSerializer) of its folder tree and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Redemption
{
    public enum rdoAttachmentType
    {
        rdoEmbeddeditem = 5
    }

    public class RDOSession
    {
        public RDOStores Stores { get; } = new RDOStores();

        //no profile is opened: the session simply runs
        public void Logon(object ProfileName, object Password, object ShowDialog, object NewSession, object ParentWindowHandle, object NoMailbox) { }

        /// <summary>
        /// This stub's method body is empty; real Redemption logs on to the named Exchange mailbox
        /// here.
        /// </summary>
        public void LogonExchangeMailbox(string User, string ServerName) { }

        public void Logoff()
        {
            Stores.list.Clear();
        }
    }

    //MAPI collections count from 1
    public class RDOCollection<T> : IEnumerable<T>
    {
        internal List<T> list = new List<T>();

        public int Count { get { return list.Count; } }

        public T this[int Index] { get { return list[Index - 1]; } }

        public void Add(T Item)
        {
            list.Add(Item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class RDOStores : RDOCollection<IRDOPstStore>
    {
        //opens the PST file when it exists, else starts an empty store for it
        public IRDOPstStore AddPSTStore(string Path, object Format, object DisplayName)
        {
            RDOPstStore store = new RDOPstStore();
            if (File.Exists(Path))
            {
                using (StreamReader sr = new StreamReader(Path))
                    store = (RDOPstStore)new XmlSerializer(typeof(RDOPstStore)).Deserialize(sr);
            }
            store.path = Path;
            store.stores = this;
            Add(store);
            return store;
        }
    }

    public interface IRDOPstStore
    {
        string Name { get; }
        RDOFolder IPMRootFolder { get; }
        void Save();
        void Remove();
    }

    public class RDOPstStore : IRDOPstStore
    {
        internal string path;
        internal RDOStores stores;

        public string Name { get { return Path.GetFileNameWithoutExtension(path); } }

        public RDOFolder IPMRootFolder { get; set; } = new RDOFolder();

        public void Save()
        {
            using (StreamWriter sw = new StreamWriter(path))
                new XmlSerializer(typeof(RDOPstStore)).Serialize(sw, this);
        }

        //the file stays
        public void Remove()
        {
            stores.list.Remove(this);
        }
    }

    public class RDOFolders : RDOCollection<RDOFolder>
    {
        public RDOFolder Add(string Name)
        {
            if (list.Any(f => f.Name == Name))
                throw new Exception("A folder named " + Name + " already exists");
            RDOFolder folder = new RDOFolder { Name = Name };
            Add(folder);
            return folder;
        }
    }

    public class RDOFolder
    {
        public string Name { get; set; }

        public RDOFolders Folders { get; } = new RDOFolders();

        public RDOCollection<RDOMail> Items { get; } = new RDOCollection<RDOMail>();
    }

    public class RDOMail
    {
        public string MessageClass { get; set; }

        public RDOCollection<RDOAttachment> Attachments { get; } = new RDOCollection<RDOAttachment>();

        //a copy of the message, attachments included
        public void CopyTo(RDOFolder Folder)
        {
            XmlSerializer xs = new XmlSerializer(typeof(RDOMail));
            StringWriter sw = new StringWriter();
            xs.Serialize(sw, this);
            Folder.Items.Add((RDOMail)xs.Deserialize(new StringReader(sw.ToString())));
        }
    }

    public class RDOAttachment
    {
        public rdoAttachmentType Type { get; set; }

        public RDOMail EmbeddedMsg { get; set; }
    }
}
