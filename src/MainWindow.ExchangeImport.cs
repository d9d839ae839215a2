/*
 * Imports each listed source mailbox file into an Exchange mailbox over EWS, one file per loop
 * pass, and then reports the result. For each file it works out a destination folder name from the
 * mailbox text box and the file's path. It then picks or creates the target Exchange folder,
 * either in the current mailbox or, when the all-mailboxes option is checked, in a mailbox matched
 * by the file's first subdirectory and impersonated. Next it awaits ReadFolderStructure with that
 * folder and the srchItemDB entry at the same index. The fields cancelRequested,
 * selectedExchangeFolder, currentMailboxInfo, archiveDirectory and targetFolderName carry state
 * between this loop and the code it calls. After the loop it disposes pstStorage, logs and shows a
 * completion or cancel message, and opens a report file if one exists.
 */
using System;
using System.Windows.Forms;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Storage.Pst;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        /// <summary>
        /// Runs as async void, so callers cannot await it or catch its errors; the outer handler
        /// catches every exception, shows it in a message box and calls ResetUiState.
        /// </summary>
        private async void DoConversion()
        {
            try
            {
                // Holds the previous file's mailbox user so that the impersonation log lines are
                // written only when the user changes from one file to the next.
                string lastImpersonatedUser = String.Empty;
                string lastFolderPath = String.Empty;
                // Starts true and is cleared only by the split-files scan further down, when a
                // later file's relative path does not begin with the first file's leading segment.
                bool allInSameFolder = true;
                // Character count of the source root, used as the start offset when searching for
                // the first backslash after the root in each listed path.
                int sourceDirLength = strSourceDirectory.Length;

                // srchItemDB is read with the same fileIndex, so it needs at least as many entries
                // as srcMboxFiles.
                for (int fileIndex = 0; fileIndex < srcMboxFiles.Count; fileIndex++)
                {
                    try
                    {
                        // Checked once per file, so a cancel takes effect only between files; the
                        // summary below then uses the cancel wording.
                        if (cancelRequested)
                            break;
                        string fileName = String.Empty;
                        // The file name is the text after the last backslash, e.g.
                        // "C:\In\box.mbox" gives "box.mbox"; with no backslash, fileName stays
                        // empty and sourceFileName keeps its value from the previous file.
                        int separatorIndex = srcMboxFiles[fileIndex].ToString().LastIndexOf('\\');
                        if (-1 != separatorIndex)
                        {
                            fileName = srcMboxFiles[fileIndex].ToString().Substring(separatorIndex + 1);
                            sourceFileName = fileName;
                        }
                        // Default destination name: the mailbox text box, then a decoded
                        // separator, then the file name.
                        string folderName = mailboxTextBox.Text.ToString() + Localization.StringDecoder.Decode(19500) + fileName;

                        // Cleared for every file so that a relative path from the previous file is
                        // not passed to ReadFolderStructure again.
                        archiveDirectory = String.Empty;
                        // When the tree is loading, or the file name starts with the decoded
                        // prefix, the destination becomes the mailbox text alone and the path
                        // below the source root is kept in archiveDirectory.
                        if (isLoadingTree || (fileName.IndexOf(Localization.StringDecoder.Decode(37173), 0, StringComparison.OrdinalIgnoreCase) == 0))
                        {
                            try
                            {
                                int fullPathDirectoryLength = strSourceDirectory.Length;

                                string fullPath = srcMboxFiles[fileIndex].ToString();

                                // Skips the root plus one separator; with root "C:\In" (5
                                // characters), "C:\In\a\b.mbox" gives "a\b.mbox". A path no longer
                                // than the root throws, and the catch skips the file.
                                archiveDirectory = fullPath.Substring(fullPathDirectoryLength + 1);

                                folderName = mailboxTextBox.Text.ToString();


                                if (splitFilesCheckBox.Checked == true)
                                {
                                    // In split mode everything up to and including the first
                                    // decoded delimiter is dropped, and files whose relative path
                                    // lacks that delimiter are skipped entirely.
                                    int delimiterIndex = archiveDirectory.IndexOf(Localization.StringDecoder.Decode(3353));
                                    if (-1 != delimiterIndex)
                                    {
                                        archiveDirectory = archiveDirectory.Substring(delimiterIndex + 1);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                fullPath = null;
                            }
                            catch (Exception pathError)
                            {
                                // An error while deriving the relative path skips only this file,
                                // not the run.
                                continue;
                            }
                        }

                        // targetFolderName is set to the destination folder name for every file;
                        // later steps read it from the field.
                        targetFolderName = folderName;
                        // The single-mailbox branch relies on this.Client and
                        // this.currentMailboxInfo being set before the loop; a null there throws
                        // and the per-file handler ends the whole run.
                        if (allMailboxesCheckBox.Checked != true)
                        {

                            IEWSClient ewsClient = this.Client;

                            var rootFolderUri = this.currentMailboxInfo.RootUri;

                            // In split mode the target is the mailbox root folder itself.
                            // Otherwise a folder named folderName under the root is found or
                            // created, so a repeated run reuses the same folder.
                            if (splitFilesCheckBox.Checked == true)
                            {
                                this.selectedExchangeFolder = ewsClient.GetFolderInfo(rootFolderUri);
                            }
                            else
                            {
                                // FolderExists returns any match through the out field; a null
                                // there means the folder is absent, and CreateFolder makes it.
                                ewsClient.FolderExists(rootFolderUri, folderName, out this.selectedExchangeFolder);
                                if (this.selectedExchangeFolder == null)
                                    this.selectedExchangeFolder = ewsClient.CreateFolder(rootFolderUri, folderName);
                            }
                            ewsClient = null;
                            rootFolderUri = null;
                        }
                        else if (allMailboxesCheckBox.Checked == true)
                        {
                            try
                            {
                                string mailboxUser = String.Empty;
                                string relativePath = srcMboxFiles[fileIndex].ToString();
                                relativePath = relativePath.Substring(strSourceDirectory.Length + 1);
                                int slashIndex = relativePath.IndexOf('\\');
                                if (-1 != slashIndex)
                                {
                                    relativePath = relativePath.Substring(0, slashIndex);
                                }
                                for (int mailboxSearchIndex = 0; mailboxSearchIndex < storeFolderNames.Count; mailboxSearchIndex++)
                                {
                                    try
                                    {
                                        // Matches as a case-insensitive prefix in either
                                        // direction: the directory name starts with the entry, or
                                        // the entry starts with the directory name. When the entry
                                        // is shorter than the directory name, the second test
                                        // throws and the empty catch moves on. The first matching
                                        // entry wins.
                                        if ((relativePath.IndexOf(storeFolderNames[mailboxSearchIndex], 0, relativePath.Length, StringComparison.OrdinalIgnoreCase) == 0) || (storeFolderNames[mailboxSearchIndex].IndexOf(relativePath, 0, relativePath.Length, StringComparison.OrdinalIgnoreCase) == 0))
                                        {
                                            // mailboxUsers is read at the same index as
                                            // storeFolderNames, so the two lists must stay parallel
                                            // and at least as long; a shorter mailboxUsers throws
                                            // here and the empty catch just moves to the next
                                            // entry.
                                            mailboxUser = mailboxUsers[mailboxSearchIndex];
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // When mailboxUser equals the decoded value compared here, the
                                // file is skipped without any Exchange call.
                                if (mailboxUser != Localization.StringDecoder.Decode(5174))
                                {
                                    try
                                    {
                                        try
                                        {
                                            // An impersonation failure is swallowed.
                                            // GetMailboxInfo then runs under whatever identity the
                                            // client holds, and if that call throws, the file is
                                            // skipped.
                                            this.Client.ImpersonateUser(ItemChoice.SmtpAddress, mailboxUser);
                                        }
                                        catch (Exception impersonateError)
                                        {
                                        }
                                        Aspose.Email.Clients.Exchange.ExchangeMailboxInfo mailboxInfo = this.Client.GetMailboxInfo(mailboxUser);
                                        // Replaced so that the root URI read below belongs to the
                                        // matched user's mailbox rather than the previous one.
                                        this.currentMailboxInfo = mailboxInfo;
                                        string currentUser = mailboxUser;
                                        // Consecutive files for the same user log the directory
                                        // and user only once.
                                        if (currentUser != lastImpersonatedUser)
                                        {
                                            if (currentUser.Length > 0)
                                            {
                                                try
                                                {
                                                    string logMessage = String.Empty;
                                                    logMessage = Localization.StringDecoder.Decode(37198) + Localization.StringDecoder.Decode(15771) + relativePath;
                                                    WriteLog(logMessage);
                                                    logMessage = Localization.StringDecoder.Decode(37519) + Localization.StringDecoder.Decode(15771) + currentUser;
                                                    WriteLog(logMessage);
                                                    logMessage = null;
                                                }
                                                catch
                                                {
                                                    // Do nothing
                                                }
                                            }
                                            lastFolderPath = relativePath;
                                            lastImpersonatedUser = currentUser;
                                        }
                                        mailboxInfo = null;
                                        currentUser = null;
                                    }
                                    catch (Exception mailboxError)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                                IEWSClient ewsClientForFolder = this.Client;
                                var rootFolderUri2 = this.currentMailboxInfo.RootUri;
                                if (splitFilesCheckBox.Checked == true)
                                {
                                    try
                                    {
                                        fileName = String.Empty;
                                        string commonPrefix = String.Empty;
                                        int folderIndex = 0;
                                        for (; folderIndex < srcMboxFiles.Count; folderIndex++)
                                        {
                                            // Rescans the whole file list for each file. IndexOf
                                            // starting at the root length finds the separator
                                            // right after the root, so fileName becomes the path
                                            // below the root. The first file's segment up to the
                                            // decoded delimiter becomes commonPrefix, and the
                                            // first later path not starting with it clears
                                            // allInSameFolder and stops the scan.
                                            separatorIndex = srcMboxFiles[folderIndex].ToString().IndexOf('\\', sourceDirLength);
                                            if (-1 != separatorIndex)
                                            {
                                                fileName = srcMboxFiles[folderIndex].ToString().Substring(separatorIndex + 1);
                                                if (folderIndex > 0)
                                                {
                                                    if (fileName.IndexOf(commonPrefix, 0) != 0)
                                                    {
                                                        allInSameFolder = false;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    commonPrefix = fileName;
                                                    separatorIndex = commonPrefix.IndexOf(Localization.StringDecoder.Decode(3353), 0);
                                                    if (-1 != separatorIndex)
                                                    {
                                                        commonPrefix = commonPrefix.Substring(0, separatorIndex);
                                                    }
                                                }
                                            }
                                        }
                                        commonPrefix = null;
                                    }
                                    catch
                                    {
                                    }
                                    // In split mode the import always targets the impersonated
                                    // mailbox's root folder.
                                    this.selectedExchangeFolder = ewsClientForFolder.GetFolderInfo(rootFolderUri2);
                                }
                                else
                                {
                                    ewsClientForFolder.FolderExists(rootFolderUri2, folderName, out this.selectedExchangeFolder);
                                    if (this.selectedExchangeFolder == null)
                                        this.selectedExchangeFolder = ewsClientForFolder.CreateFolder(rootFolderUri2, folderName);
                                }
                                mailboxUser = null;
                                relativePath = null;
                                ewsClientForFolder = null;
                                rootFolderUri2 = null;
                            }
                            catch (Exception folderError)
                            {
                                // A folder or mailbox error here ends the whole run after
                                // resetting the UI, rather than skipping the file.
                                System.Windows.Forms.MessageBox.Show(folderError.Message);
                                ResetUiState();
                                return;
                            }
                        }

                        // Holds the current source path while this file is imported.
                        exportFolderPath = srcMboxFiles[fileIndex].ToString();
                        // Awaited, so files are imported strictly one after another; the target
                        // folder, relative archive path and the srchItemDB entry for this index
                        // are passed in.
                        await ReadFolderStructure(24, null, "", srcMboxFiles[fileIndex].ToString(), "", this.selectedExchangeFolder, null, null, archiveDirectory, srchItemDB[fileIndex]);
                        fileName = null;
                        folderName = null;
                    }
                    catch (Exception firstError)
                    {
                        // Any error escaping the per-file body, including one from
                        // ReadFolderStructure, stops the remaining files.
                        System.Windows.Forms.MessageBox.Show(firstError.Message);
                        ResetUiState();
                        return;
                    }
                }

                // Disposed once, after all files have been processed or the loop has broken on
                // cancel.
                if (this.pstStorage != null)
                    this.pstStorage.Dispose();
                
                string dialogMessage;
                if(cancelRequested)
                    dialogMessage = Localization.StringDecoder.Decode(36510);
                else
                    dialogMessage = Localization.StringDecoder.Decode(36549);

                // In split mode the import went into the mailbox root rather than a folder named
                // from the text box, so the name appended to the message and the log is empty.
                string outputName = mailboxTextBox.Text.Trim();
                if(splitFilesCheckBox.Checked)
                    outputName = string.Empty;

                dialogMessage += Localization.StringDecoder.Decode(37556) + outputName;

                // A logging failure is ignored so that it cannot stop the completion dialogs.
                try
                {
                    string logEntry = Localization.StringDecoder.Decode(37692) + outputName;
                    WriteLog(logEntry);
                    if(cancelRequested)
                        WriteLog(Localization.StringDecoder.Decode(36724));
                    else
                        WriteLog(Localization.StringDecoder.Decode(36779));
                    logEntry = null;
                }
                catch
                {

                }

                // The UI is reset before the completion dialogs are shown.
                ResetUiState();
                TopMostMessageBox.Show(dialogMessage, dialogCaption);
                // A second dialog is shown only when default settings were in use.
                if(this.useDefaultSettings)
                {
                    dialogMessage = Localization.StringDecoder.Decode(36864);
                    TopMostMessageBox.Show(dialogMessage, dialogCaption);
                }

                // The report path is exportDirectory plus a decoded file name; the decoded program
                // is started on it only when the file exists.
                string reportFilePath = exportDirectory + Localization.StringDecoder.Decode(3996);

                if (System.IO.File.Exists(reportFilePath))
                {
                    System.Diagnostics.Process.Start(Localization.StringDecoder.Decode(37148), reportFilePath);
                }

                dialogMessage = null;
                outputName = null;
                reportFilePath = null;
                lastImpersonatedUser = null;
                lastFolderPath = null;
            }
            catch (Exception finalError)
            {
                // Reached for errors outside the per-file body, such as disposing pstStorage,
                // showing the final dialogs or starting the report process.
                System.Windows.Forms.MessageBox.Show(finalError.Message);
                ResetUiState();
            }
        }
    }
}
