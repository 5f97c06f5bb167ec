/*
 * Rebuilds one PST file from a directory tree of exported data through Redemption RDO. RestorePST
 * logs on, recreates the output store and hands its IPM root to RecursiveRestoreFoldersToPst. In
 * each directory the walk opens every .DK_ExchData file as a PST and copies its messages into a
 * folder named from the directory's sync-data file. It then processes subdirectories beneath that
 * folder. The output store is saved after each source file and again before it is removed and the
 * session logged off, and failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Dk_ExchangeObjects.Dk_ExchangeObjects;
using Redemption;
using System.Reflection;

namespace PST_RestorerLogic
{
    public class PST_Restorer
    {
        bool ClearDeletedMessages = false;
        IRDOPstStore TargetpstStore;
        /// <summary>
        /// A relative path, so the output PST is created in the process's current directory.
        /// </summary>
        string destPSTFile = "Recovered.pst";

        string sourcePath = string.Empty;
        string TempFolder = ".\\TEMP";
        string pst_Ext = ".DK_ExchData";

        public PST_Restorer(string SourcePath, bool clearDeletedMsgs)
        {
            sourcePath = SourcePath;
            this.ClearDeletedMessages = clearDeletedMsgs;
        }

        public void RestorePST()
        {

            try
            {
                // Clears the temp directory; a missing directory or any other delete error is
                // ignored.
                System.IO.Directory.Delete(this.TempFolder, true);
            }
            catch { }

            RDOSession s = new RDOSession();


            //Logon to local machine
            try
            {
                // Missing.Value leaves every logon argument at its default; if this logon throws,
                // the catch logs on to the Exchange mailbox named there on this machine.
                s.Logon(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            }
            catch
            {
                //logon to the Exchange
                s.LogonExchangeMailbox("administrator", System.Environment.MachineName);
            }
            //end logon


            //delete destination pst file if found (overwrite silently)
            //add the destination file for export PST target
            if (System.IO.File.Exists(destPSTFile))
                System.IO.File.Delete(destPSTFile);

            // Attaches the freshly created output PST to the session; its IPM root is where the
            // walk starts.
            TargetpstStore = s.Stores.AddPSTStore(destPSTFile, Missing.Value, Missing.Value);

            //List stores
            for (int i = 1; i <= s.Stores.Count; i++)
            {
                Console.WriteLine(s.Stores[i].Name);
            }

            RecursiveRestoreFoldersToPst(this.sourcePath, TargetpstStore.IPMRootFolder, s);

            // Saves the output before Remove takes the store out of the session, then ends the
            // session.
            TargetpstStore.Save();
            TargetpstStore.Remove();
            s.Logoff();
        }


        /// <summary>
        /// newDest holds the folder made for the last .DK_ExchData file processed in this
        /// directory, and subdirectories are restored beneath it, or beneath root when none was
        /// made.
        /// </summary>
        private void RecursiveRestoreFoldersToPst(string sourcePath, RDOFolder root, RDOSession curSession)
        {
            DirectoryInfo srcDir = new DirectoryInfo(sourcePath);

            RDOFolder newDest = null;

            try
            {
                //Import PST Files to new Folder
                foreach (System.IO.FileInfo pst in srcDir.GetFiles("*" + this.pst_Ext))
                {
                    try
                    {
                        // Each source file is attached as a temporary store and removed again once
                        // its items are copied.
                        IRDOPstStore tmpSrcPst = null;
                        //open the pst file
                        tmpSrcPst = curSession.Stores.AddPSTStore(pst.FullName, Missing.Value, Missing.Value);


                        //FolderName
                        System.IO.FileInfo[] syncDataFiles = srcDir.GetFiles("*.DK_ExchSyncData");

                        // Uses the first .DK_ExchSyncData file in the directory; if there is none,
                        // the indexing throws and the catch logs this source file as failed.
                        FolderData fm = new FolderData(syncDataFiles[0].FullName);
                        fm.Deserialize();


                        String dirName = fm.DataFullName;
                        // Keeps the last path segment, and the next step drops the extension, so
                        // "D:\Backup\Inbox.DK_ExchSyncData" gives the folder name "Inbox".
                        dirName = dirName.Substring(dirName.LastIndexOf('\\') + 1);

                        //remove file ext
                        dirName = dirName.Replace(".DK_ExchSyncData", "");

                        //Create new folder on the destPST
                        try
                        {
                            // If adding throws, the catch falls back to an existing folder whose
                            // name matches exactly, and throws when newDest is still null.
                            newDest = root.Folders.Add(dirName);
                        }
                        catch (Exception exp)
                        {
                            WriteToLog("Error in adding new folder name, will try to get exisitng...");
                            WriteToLog(exp.Message);

                            //try to get the folder
                            foreach (RDOFolder existFolder in root.Folders)
                            {
                                if (existFolder.Name == dirName)
                                {
                                    newDest = existFolder;
                                    break;
                                }
                            }

                            if (newDest == null)
                            {
                                throw new Exception("Error getting exising folder : " + dirName);
                            }

                        }


                        //reading the source store
                        for (int i = 1; i < tmpSrcPst.IPMRootFolder.Items.Count + 1; i++)
                        {
                            // Only the source store's IPM root folder is read, and its items are
                            // indexed from 1 to Count.
                            RDOMail mail = tmpSrcPst.IPMRootFolder.Items[i];

                            //Handled CDO behavior of handling msgs with class IPM.Note, the attachment that we want to export is type 5
                            if (mail.MessageClass.ToLower().Contains("note"))
                            {
                                // A class containing "note" in any letter case is not copied
                                // itself; only its attachments holding embedded items are copied
                                // into newDest.
                                for (int ii = 1; ii < mail.Attachments.Count + 1; ii++)
                                {
                                    RDOAttachment currentAttach = mail.Attachments[ii];

                                    if (currentAttach.Type == rdoAttachmentType.rdoEmbeddeditem)
                                    {
                                        RDOMail embeddedMail = currentAttach.EmbeddedMsg;
                                        //copy embedded message
                                        embeddedMail.CopyTo(newDest);
                                    }
                                }
                                // The class change is made on the source message, and no save of
                                // that message follows here.
                                mail.MessageClass = "IPM.Appointment";
                            }
                            else
                            {
                                mail.CopyTo(newDest);
                            }

                        }

                        //save
                        this.TargetpstStore.Save();



                        //remove pst
                        tmpSrcPst.Remove();
                    }
                    catch (Exception exp)
                    {
                        // A failure in one source file is logged, and the loop moves on to the
                        // next file.
                        WriteToLog("Error Restoring : " + pst.FullName);
                        WriteToLog(exp.Message);
                    }
                }



                //for all subfolders
                try
                {
                    foreach (DirectoryInfo sub in srcDir.GetDirectories())
                    {
                        // newDest is still null when no folder was created here, so the
                        // subdirectory is restored directly under root.
                        if (newDest == null)
                            RecursiveRestoreFoldersToPst(sub.FullName, root, curSession);
                        else
                            RecursiveRestoreFoldersToPst(sub.FullName, newDest, curSession);
                    }
                }
                catch (Exception exp)
                {
                    // A failure here ends the loop over the remaining subdirectories at this
                    // level.
                    WriteToLog("Error Restoring SubFolder: " + sourcePath);
                    WriteToLog(exp.Message);
                }


            }
            catch (Exception exp)
            {
                WriteToLog("Error Restoring : " + sourcePath);
                WriteToLog(exp.Message);
            }
        }


        /// <summary>
        /// Appends each message as a line to PST_Restorer.txt in the current directory using
        /// UTF-16; any write failure is swallowed, so logging never throws.
        /// </summary>
        private static void WriteToLog(string msg)
        {
            try
            {
                using (StreamWriter swLog = new StreamWriter("PST_Restorer.txt", true, Encoding.Unicode))
                {
                    swLog.WriteLine(msg);
                }
            }
            catch { }
        }
    }
}
