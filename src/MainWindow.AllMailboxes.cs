/*
 * Imports each file in srcMboxFiles, one at a time, into an Exchange mailbox through the
 * Aspose.Email EWS client, then shows a summary and opens a log file if one exists. For each file
 * it works out a log name and a target folder name, and sometimes a relative archive path. It then
 * picks or creates the destination Exchange folder, either in the current mailbox or, with the
 * all-mailboxes option, in a mailbox matched to the file's top-level source folder. Finally it
 * awaits ReadFolderStructure with that folder. Shared form fields such as sourceFileName,
 * targetFolderName, archiveDirectory, currentMailboxInfo and selectedExchangeFolder are set before
 * each ReadFolderStructure call, and srcMboxFiles and srchItemDB are read at the same index.
 */
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Localization;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Runs as async void, so callers cannot await it or observe its exceptions; failures end
        /// in a message box followed by ResetUiState.
        /// </summary>
        private async void ImportAllMailboxes()
        {
            try
            {
                string srcMdbFileLogName = "";
                int indexOfChar;
                // Each file path is assumed to begin with strSourceDirectory, and startIndex + 1
                // skips the separator after it. For example, "C:\src" with "C:\src\a\b.edb" gives
                // "a\b.edb".
                int startIndex = strSourceDirectory.Length;
                // Kept across iterations so the mailbox log lines are written only when the
                // matched user changes from the previous file.
                string lastMailboxUser = string.Empty;
                for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    srcMdbFileLogName = string.Empty;
                    try
                    {
                        // Checked before each file; breaking here still runs the summary and
                        // dialogs after the loop.
                        if (this.cancelRequested) break;
                        // With no backslash in the path the log name stays empty, and
                        // sourceFileName keeps the value from the previous file.
                        indexOfChar = srcMboxFiles[i].ToString().LastIndexOf('\\');
                        if (indexOfChar != -1)
                        {
                            // Takes the text after the last backslash, so "C:\src\box1.mbox" gives
                            // "box1.mbox".
                            srcMdbFileLogName = srcMboxFiles[i].ToString().Substring(indexOfChar + 1);
                            this.sourceFileName = srcMdbFileLogName;
                        }

                        // Without the branch below, the Exchange folder is named from the mailbox
                        // text plus the file name, for example "Import\box1.mbox".
                        string subFolderName = this.mailboxTextBox.Text.ToString() + @"\" + srcMdbFileLogName;
                        this.archiveDirectory = string.Empty;
                        // For tree loading or .edb sources, the folder name becomes the mailbox
                        // text alone, and the path below the source directory is kept in
                        // archiveDirectory.
                        if (isLoadingTree || srcMdbFileLogName.EndsWith(@".edb", StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                startIndex = strSourceDirectory.Length;
                                string tpath = srcMboxFiles[i].ToString();
                                // A path no longer than strSourceDirectory plus one character
                                // makes Substring throw, and the catch below then skips the file.
                                archiveDirectory = tpath.Substring(startIndex + 1);
                                subFolderName = mailboxTextBox.Text.ToString();

                                // With split files on, the first path segment is dropped, so
                                // "a\b.edb" becomes "b.edb". A path with no further backslash is
                                // skipped entirely.
                                if (splitFilesCheckBox.Checked)
                                {
                                    indexOfChar = archiveDirectory.IndexOf(@"\");
                                    if (indexOfChar != -1)
                                    {
                                        archiveDirectory = archiveDirectory.Substring(indexOfChar + 1);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                tpath = null;
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        this.targetFolderName = subFolderName;
                        // Without the all-mailboxes option, the destination lies in the mailbox
                        // currentMailboxInfo already describes.
                        if (!this.allMailboxesCheckBox.Checked)
                        {
                            IEWSClient ewsClient = this.Client;
                            string rootFolderUri = this.currentMailboxInfo.RootUri;
                            if (splitFilesCheckBox.Checked)
                            {
                                // With split files on, the mailbox root folder itself is the
                                // destination, and no subfolder is made.
                                this.selectedExchangeFolder = ewsClient.GetFolderInfo(rootFolderUri);
                            }
                            else
                            {
                                // The out argument writes straight into selectedExchangeFolder; a
                                // null result means the folder is created under the root.
                                ewsClient.FolderExists(rootFolderUri, subFolderName, out this.selectedExchangeFolder);
                                if (this.selectedExchangeFolder == null)
                                    this.selectedExchangeFolder = ewsClient.CreateFolder(rootFolderUri, subFolderName);
                            }
                            ewsClient = null;
                            rootFolderUri = null;
                        }
                        else if (this.allMailboxesCheckBox.Checked)
                        {
                            try
                            {
                                string mailboxUser = string.Empty;
                                string importLabel = srcMboxFiles[i].ToString();
                                importLabel = importLabel.Substring(strSourceDirectory.Length + 1);
                                int slashIndex = importLabel.IndexOf('\\');
                                if (slashIndex != -1)
                                {
                                    importLabel = importLabel.Substring(0, slashIndex);
                                }

                                // storeFolderNames and mailboxUsers are used as parallel lists: the
                                // index of the matching label picks the mailbox user. The first
                                // match wins.
                                for (int mailboxSearchIndex = 0; mailboxSearchIndex < this.storeFolderNames.Count; mailboxSearchIndex++)
                                {
                                    try
                                    {
                                        // Matches when either string starts with the other,
                                        // ignoring case. The count importLabel.Length can go past
                                        // the end of a shorter storeFolderNames entry and throw; the
                                        // empty catch then treats that entry as no match.
                                        if (importLabel.IndexOf(this.storeFolderNames[mailboxSearchIndex], 0, importLabel.Length, StringComparison.OrdinalIgnoreCase) == 0
                                            || this.storeFolderNames[mailboxSearchIndex].IndexOf(importLabel, 0, importLabel.Length, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            mailboxUser = this.mailboxUsers[mailboxSearchIndex];
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                // When no entry matched, or the match equals the string from
                                // StringDecoder.Decode(5174), the file is skipped by continue.
                                if (mailboxUser != StringDecoder.Decode(5174))
                                {
                                    try
                                    {
                                        try
                                        {
                                            // A failed impersonation is ignored and GetMailboxInfo
                                            // still runs; if that call throws, the outer catch
                                            // skips the file.
                                            this.Client.ImpersonateUser(ItemChoice.SmtpAddress, mailboxUser);
                                        }
                                        catch
                                        {
                                        }
                                        ExchangeMailboxInfo mailboxInfo = this.Client.GetMailboxInfo(mailboxUser);
                                        // Replacing currentMailboxInfo makes the RootUri read
                                        // below belong to the matched mailbox, and the value stays
                                        // set for later files.
                                        this.currentMailboxInfo = mailboxInfo;
                                        string currentUser = mailboxUser;
                                        if (currentUser != lastMailboxUser)
                                        {
                                            // An empty user still updates lastMailboxUser but writes
                                            // no log lines.
                                            if (currentUser.Length > 0)
                                            {
                                                try
                                                {
                                                    string logMessage = string.Empty;
                                                    // Writes two lines, one with the import label and
                                                    // one with the user, each joined by the same decoded
                                                    // separator.
                                                    logMessage = StringDecoder.Decode(37198) + StringDecoder.Decode(15771) + importLabel;
                                                    this.WriteLog(logMessage);
                                                    logMessage = StringDecoder.Decode(37271) + StringDecoder.Decode(15771) + currentUser;
                                                    this.WriteLog(logMessage);
                                                    logMessage = null;
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            lastMailboxUser = currentUser;
                                        }
                                        mailboxInfo = null;
                                        currentUser = null;
                                    }
                                    catch
                                    {
                                        // A failure while impersonating or reading mailbox info
                                        // skips only this file; it does not stop the import.
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }

                                IEWSClient ewsClientForFolder = this.Client;
                                string rootFolderUri = this.currentMailboxInfo.RootUri;
                                if (splitFilesCheckBox.Checked)
                                {
                                    this.selectedExchangeFolder = ewsClientForFolder.GetFolderInfo(rootFolderUri);
                                }
                                else
                                {
                                    ewsClientForFolder.FolderExists(rootFolderUri, subFolderName, out this.selectedExchangeFolder);
                                    if (this.selectedExchangeFolder == null)
                                        this.selectedExchangeFolder = ewsClientForFolder.CreateFolder(rootFolderUri, subFolderName);
                                }
                                mailboxUser = null;
                                importLabel = null;
                                ewsClientForFolder = null;
                                rootFolderUri = null;
                            }
                            catch (Exception ex)
                            {
                                // Unlike the per-file skips, an error while resolving the label or
                                // the folder stops the whole import here.
                                MessageBox.Show(ex.Message);
                                ResetUiState();
                                return;
                            }
                        }

                        // exportFolderPath holds the full source path of the file being read.
                        this.exportFolderPath = srcMboxFiles[i].ToString();

                        // Awaiting here makes files run strictly in sequence. srchItemDB needs an
                        // entry at every index i of srcMboxFiles, or the indexer throws and the
                        // catch below ends the import.
                        await ReadFolderStructure(
                                    11,
                                    null,
                                    string.Empty,
                                    srcMboxFiles[i].ToString(),
                                    string.Empty,
                                    this.selectedExchangeFolder,
                                    null,
                                    null,
                                    this.archiveDirectory,
                                    this.srchItemDB[i]
                                );
                        srcMdbFileLogName = null;
                        subFolderName = null;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        ResetUiState();
                        return;
                    }
                }


                // pstStorage is disposed once, after every file has been handled or the loop has
                // broken on cancel.
                if (this.pstStorage != null) this.pstStorage.Dispose();


                // The summary text is chosen by cancelRequested; the text after " - " is appended
                // below.
                if (this.cancelRequested)
                {
                    srcMdbFileLogName = "Multibox Consolidation";
                }
                else
                {
                    srcMdbFileLogName = "Indentical Mbox";
                }


                string emailAddress = this.mailboxTextBox.Text.Trim();
                // With split files on, the address is blanked, so the summary ends with " - " and
                // nothing after it.
                if (this.splitFilesCheckBox.Checked) emailAddress = string.Empty;
                srcMdbFileLogName += " - " + emailAddress;

                try
                {
                    string emailAddr = "Email Address : " + emailAddress;
                    this.WriteLog(emailAddr);
                    // Writes a second log line chosen by cancelRequested, after the address line.
                    if (this.cancelRequested) this.WriteLog("Multibox Consolidation");
                    else this.WriteLog(StringDecoder.Decode(36779));
                    emailAddr = null;
                }
                catch
                {
                }
                // The UI is reset before the summary dialogs, which block until dismissed.
                ResetUiState();
                string strInfo;
                strInfo = srcMdbFileLogName;

                TopMostMessageBox.Show(strInfo, this.dialogCaption);


                // useDefaultSettings only adds a second notice here; it does not change the import
                // above.
                if (this.useDefaultSettings)
                {
                    strInfo = "Requested subject processing is not supported for mbox/ost/pst source";


                    TopMostMessageBox.Show(strInfo, this.dialogCaption);
                }
                // The file is opened in Notepad only when it exists under exportDirectory.
                string filePath = this.exportDirectory + StringDecoder.Decode(3996);
                if (File.Exists(filePath))
                {
                    Process.Start("notepad.exe", filePath);
                }
                strInfo = null;
                emailAddress = null;
                filePath = null;
                lastMailboxUser = null;
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the per-file handlers, such as errors in the
                // summary steps.
                MessageBox.Show(ex.Message);
                ResetUiState();
            }
        }
	}
}
