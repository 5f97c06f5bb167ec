/*
 * Runs PST_Restorer end to end against the Redemption stub. Each test writes a small backup tree
 * of data files (store XML holding messages) and sync files, restores it, then reopens
 * Recovered.pst from disk and checks folder names and message classes. Failures are checked
 * through the PST_Restorer.txt log. The helpers use relative paths, so they only work inside the
 * test's temporary working folder.
 */
using System;
using System.IO;
using System.Linq;
using PST_RestorerLogic;
using Redemption;
using Xunit;

namespace PST_Restorer_Core.Tests
{
    //the code writes Recovered.pst and PST_Restorer.txt into the current folder: each test runs in a fresh one
    public class PST_RestorerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these initialisers give every test its own
        /// empty folder.
        /// </summary>
        string oldDir = Directory.GetCurrentDirectory();
        string tempDir = Directory.CreateTempSubdirectory().FullName;

        public PST_RestorerTests()
        {
            Directory.SetCurrentDirectory(tempDir);
        }

        public void Dispose()
        {
            // The working directory is restored first so that the temp folder is no longer current
            // when it is deleted with all its contents.
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(tempDir, true);
        }

        static string Mail(string messageClass, string attachments = "")
        {
            // The text is not escaped, so the message class must hold no XML special characters.
            // For example, Mail("IPM.Task") gives
            // <RDOMail><MessageClass>IPM.Task</MessageClass><Attachments></Attachments></RDOMail>.
            return "<RDOMail><MessageClass>" + messageClass + "</MessageClass><Attachments>" + attachments + "</Attachments></RDOMail>";
        }

        static void WriteData(string file, params string[] mails)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The data file has the same layout the stub's AddPSTStore reads as a store, with
            // every message in the root folder.
            File.WriteAllText(file, "<RDOPstStore><IPMRootFolder><Items>" + string.Concat(mails) + "</Items></IPMRootFolder></RDOPstStore>");
        }

        static void WriteSyncData(string dir, string name)
        {
            // Only the file name and place are taken from the arguments; the stored DataFullName
            // points under C:\Backup, not at the temp folder.
            File.WriteAllText(Path.Combine(dir, name + ".DK_ExchSyncData"), "<FolderData><DataFullName>C:\\Backup\\" + name + "\\" + name + ".DK_ExchSyncData</DataFullName></FolderData>");
        }

        static RDOFolder Restore()
        {
            new PST_Restorer("backup", false).RestorePST();
            // A fresh session loads Recovered.pst from disk, so the assertions see only what the
            // restorer actually saved.
            return new RDOSession().Stores.AddPSTStore("Recovered.pst", null, null).IPMRootFolder;
        }

        static string[] Classes(RDOFolder folder)
        {
            // The classes are sorted so the assertions do not depend on the order in which items
            // were copied.
            return folder.Items.Select(m => m.MessageClass).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void RestoresFoldersAndItemsAndReplacesTheOldStore()
        {
            string embedded = "<RDOAttachment><Type>rdoEmbeddeditem</Type><EmbeddedMsg><MessageClass>IPM.Appointment</MessageClass></EmbeddedMsg></RDOAttachment>";
            WriteData("backup/Inbox/Inbox.DK_ExchData", Mail("IPM.Contact"), Mail("IPM.Note", embedded));
            WriteSyncData("backup/Inbox", "Inbox");
            WriteData("backup/Inbox/Projects/Projects.DK_ExchData", Mail("IPM.Task"));
            WriteSyncData("backup/Inbox/Projects", "Projects");

            // The second run must still find a single Inbox. If the old Recovered.pst were added
            // to rather than replaced, Single would fail or the stub would throw on the duplicate
            // folder name.
            for (int run = 0; run < 2; run++)
            {
                RDOFolder inbox = Restore().Folders.Single();
                Assert.Equal("Inbox", inbox.Name);
                // The IPM.Note itself is expected to be absent: only its embedded IPM.Appointment
                // appears, beside the contact.
                Assert.Equal(new[] { "IPM.Appointment", "IPM.Contact" }, Classes(inbox));
                RDOFolder projects = inbox.Folders.Single();
                Assert.Equal("Projects", projects.Name);
                Assert.Equal(new[] { "IPM.Task" }, Classes(projects));
            }
        }

        [Fact]
        public void FolderWithoutSyncDataIsLoggedAndItsSiblingRestored()
        {
            WriteData("backup/Broken/Broken.DK_ExchData", Mail("IPM.Contact"));
            WriteData("backup/Inbox/Inbox.DK_ExchData", Mail("IPM.Task"));
            WriteSyncData("backup/Inbox", "Inbox");

            // Single also proves that no folder was made for Broken.
            RDOFolder inbox = Restore().Folders.Single();

            Assert.Contains("Error Restoring : " + Path.GetFullPath("backup/Broken"), File.ReadAllText("PST_Restorer.txt"));
            Assert.Equal("Inbox", inbox.Name);
            Assert.Equal(new[] { "IPM.Task" }, Classes(inbox));
        }

        [Fact]
        public void DamagedDataFileIsLoggedAndTheRestOfItsFolderRestored()
        {
            WriteData("backup/Inbox/Inbox.DK_ExchData", Mail("IPM.Contact"));
            File.WriteAllText("backup/Inbox/Inbox_old.DK_ExchData", "damaged");
            WriteSyncData("backup/Inbox", "Inbox");
            WriteData("backup/Inbox/Projects/Projects.DK_ExchData", Mail("IPM.Task"));
            WriteSyncData("backup/Inbox/Projects", "Projects");

            RDOFolder inbox = Restore().Folders.Single();

            // The text "damaged" is not XML, so reading this file fails; the error must name its
            // full path while the other file and the subfolder are still restored.
            Assert.Contains("Error Restoring : " + Path.GetFullPath("backup/Inbox/Inbox_old.DK_ExchData"), File.ReadAllText("PST_Restorer.txt"));
            Assert.Equal(new[] { "IPM.Contact" }, Classes(inbox));
            Assert.Equal(new[] { "IPM.Task" }, Classes(inbox.Folders.Single()));
        }

        [Fact]
        public void SecondDataFileOfAFolderLandsInTheExistingFolder()
        {
            WriteData("backup/Inbox/Inbox.DK_ExchData", Mail("IPM.Contact"));
            WriteData("backup/Inbox/Inbox2.DK_ExchData", Mail("IPM.Task"));
            WriteSyncData("backup/Inbox", "Inbox");

            // Both data files of Inbox must fill one folder; a second Folders.Add with the same
            // name would throw in the stub.
            RDOFolder inbox = Restore().Folders.Single();

            Assert.Equal("Inbox", inbox.Name);
            Assert.Equal(new[] { "IPM.Contact", "IPM.Task" }, Classes(inbox));
        }
    }
}
