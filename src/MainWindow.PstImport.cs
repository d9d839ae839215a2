/*
 * Imports a list of source entries into one or more Unicode PST files, then reports the outcome.
 * With the overwrite box cleared, a single store is created at the mailbox path before the loop
 * and every entry goes into its root. With it set, each entry is matched to a store folder name,
 * and a separate PST is opened whenever that name changes from the previous entry. Each entry, its
 * relative folder path and its parallel srchItemDB record are handed to ReadFolderStructure in
 * list order. Afterwards the last open store is disposed, a summary is shown and logged, and any
 * report file and the output folder are opened.
 */
namespace PSTConverterWizard
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Timers;
    using System.Windows.Forms;
    using Chilkat;
    using Microsoft.Win32;
    using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
    using Timer = System.Timers.Timer;
    using System.Diagnostics;
    using Domino;
    using Aspose.Email.Storage.Pst;
    using Localization;

    public partial class MainWindow : Form
    {
        /// <summary>
        /// Runs as async void, so exceptions that escape the await are caught only by the outer try
        /// below, which shows the message and resets the UI.
        /// </summary>
        private async void Btn_Import_ClickAsync(object sender, EventArgs e)
        {
            try
            {
                // Cleared means one PST for the whole run, created here up front; checked means
                // stores are created lazily per folder name inside the loop.
                if (!this.overwriteCheckBox.Checked)
                {
                    this.sourcePath = this.mailboxTextBox.Text;
                    this.outputPath = this.sourcePath;
                    this.storeDisplayName = this.saveFileDialog.FileName;
                    this.pstStorage = PersonalStorage.Create(this.mailboxTextBox.Text.Trim(), FileFormatVersion.Unicode);
                    this.pstStorage.Store.ChangeDisplayName(this.storeDisplayName);
                }

                // Name of the store whose PST is currently open; consecutive entries with the same
                // name share it, so a name that comes back after a different one gets a fresh,
                // numbered file.
                var currentMailbox = string.Empty;
                // Keeps only the most recent entry failure, and later selects the final message.
                string entryError = null;
                for (int fileIndex = 0; fileIndex < this.srcMboxFiles.Count; fileIndex++)
                {
                    // Cancellation is checked here, once before each entry.
                    if (this.cancelRequested)
                    {
                        break;
                    }

                    try
                    {
                        FolderInfo folderInfo = null;
                        var folderPath = string.Empty;

                        // Takes the last path segment, e.g. "C:\Src\Inbox" gives "Inbox"; a path
                        // with no backslash leaves folderPath empty.
                        var separatorIndex = this.srcMboxFiles[fileIndex].ToString().LastIndexOf('\\');

                        if (separatorIndex != -1)
                        {
                            folderPath = this.srcMboxFiles[fileIndex].ToString().Substring(separatorIndex + 1);
                        }

                        this.archiveDirectory = string.Empty;

                        // Entries that fail both tests keep a null folderInfo and an empty
                        // archiveDirectory when passed to ReadFolderStructure.
                        if (this.isLoadingTree || folderPath.IndexOf(StringDecoder.Decode(37173), 0, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (this.overwriteCheckBox.Checked)
                            {
                                try
                                {
                                    folderPath = string.Empty;
                                    var matchIndex = -1;

                                    // The first store folder name found anywhere in the entry path
                                    // wins, case-insensitively, so the order of storeFolderNames
                                    // decides between overlapping names.
                                    for (var pendingIndex = 0; pendingIndex < this.storeFolderNames.Count; pendingIndex++)
                                    {
                                        var folderPattern = this.storeFolderNames[pendingIndex];
                                        if (this.srcMboxFiles[fileIndex].ToString().IndexOf(folderPattern, 0, StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            matchIndex = this.srcMboxFiles[fileIndex].ToString().IndexOf(folderPattern, 0, StringComparison.OrdinalIgnoreCase);
                                            folderPath = folderPattern;

                                            try
                                            {
                                                // Keeps the text after the matched name, e.g.
                                                // "C:\Src\Sales\Inbox" with "Sales" gives "\Inbox",
                                                // and the check below drops one leading character; a
                                                // failure here leaves archiveDirectory as far as it
                                                // got.
                                                this.archiveDirectory = this.srcMboxFiles[fileIndex].ToString().Substring(matchIndex);
                                                this.archiveDirectory = this.archiveDirectory.Substring(folderPath.Length);

                                                if (this.archiveDirectory.IndexOf(StringDecoder.Decode(3353)) == 0)
                                                {
                                                    this.archiveDirectory = this.archiveDirectory.Substring(1);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            break;
                                        }
                                    }

                                    if (folderPath == "")
                                    {
                                        // An entry containing no known store folder name is
                                        // skipped without being read.
                                        continue;
                                    }

                                    if (currentMailbox != folderPath)
                                    {
                                        currentMailbox = folderPath;

                                        if (this.pstStorage != null)
                                        {
                                            // Disposes the previous store before a new one
                                            // replaces it, so at most one PST is open at a time.
                                            this.pstStorage.Dispose();
                                        }

                                        // Drops the last four characters of the mailbox path, e.g.
                                        // "D:\Out\box.pst" becomes "D:\Out\box", before the folder
                                        // name and ending are appended.
                                        var displayName2 = this.mailboxTextBox.Text.Substring(0, this.mailboxTextBox.Text.Length - 4);
                                        displayName2 = displayName2 + StringDecoder.Decode(12619) + folderPath + StringDecoder.Decode(15009);

                                        if (File.Exists(displayName2))
                                        {
                                            // Tries up to 100 numbered names (mailbox name, separator,
                                            // 0 to 99) until one is free; if all 100 exist, the last
                                            // name is used anyway.
                                            for (var suffixNumber = 0; suffixNumber < 100; suffixNumber++)
                                            {
                                                displayName2 = this.mailboxTextBox.Text.Substring(0, this.mailboxTextBox.Text.Length - 4);

                                                // folderPath itself is rewritten with the number, so
                                                // the display name built below carries the same
                                                // suffix as the file name.
                                                folderPath = currentMailbox + StringDecoder.Decode(12619) + suffixNumber;

                                                displayName2 = displayName2 + StringDecoder.Decode(12619) + folderPath + StringDecoder.Decode(15009);

                                                if (File.Exists(displayName2) == false)
                                                    break;
                                            }
                                        }

                                        var displayName = this.saveFileDialog.FileName + StringDecoder.Decode(12619) + folderPath;

                                        this.sourcePath = displayName2;
                                        this.outputPath = this.sourcePath;
                                        this.storeDisplayName = displayName;

                                        // The new store's root becomes the target for this entry
                                        // and for the following entries with the same name.
                                        this.pstStorage = PersonalStorage.Create(displayName2.Trim(), FileFormatVersion.Unicode);
                                        this.pstStorage.Store.ChangeDisplayName(displayName);

                                        folderInfo = this.pstStorage.RootFolder;
                                        displayName2 = null;
                                        displayName = null;
                                    }
                                    else
                                    {
                                        folderInfo = this.pstStorage.RootFolder;
                                    }
                                }
                                catch (Exception mailboxException)
                                {
                                    // On failure the handler returns at once, so the remaining
                                    // entries, the final dispose and the summary are skipped.
                                    System.Windows.Forms.MessageBox.Show(mailboxException.Message);
                                    this.ResetUiState();
                                    return;
                                }
                            }
                            else
                            {
                                // Uses the single store created before the loop.
                                folderInfo = this.pstStorage.RootFolder;

                                try
                                {
                                    var currentIndex = this.strSourceDirectory.Length;
                                    var itemName = this.srcMboxFiles[fileIndex].ToString();

                                    // Skips the source directory and one separator, e.g. "C:\Src"
                                    // and "C:\Src\Inbox\Sub" give "Inbox\Sub"; an entry no longer
                                    // than the directory throws and is skipped.
                                    this.archiveDirectory = itemName.Substring(currentIndex + 1);

                                    itemName = null;
                                }
                                catch (Exception directoryException)
                                {
                                    continue;
                                }
                            }
                        }

                        // srchItemDB is read at the same index as srcMboxFiles, so it must hold at
                        // least as many items.
                        await this.ReadFolderStructure(0, folderInfo, string.Empty, this.srcMboxFiles[fileIndex].ToString(), string.Empty, null, null, null, this.archiveDirectory, this.srchItemDB[fileIndex]);

                        folderInfo = null;
                        folderPath = null;
                    }
                    catch (Exception entryException)
                    {
                        // The entry is left out; its error is logged and replaces the completion
                        // message.
                        entryError = entryException.Message;
                        this.WriteLog(entryException.Message);
                    }
                }

                // Only the store still open is disposed here; earlier per-folder stores were
                // disposed when the name changed.
                if (this.pstStorage != null)
                {
                    this.pstStorage.Dispose();
                }

                // Cancellation takes priority over an entry error, and either one replaces the
                // success text.
                string messageText;
                if (this.cancelRequested)
                {
                    messageText = StringDecoder.Decode(36510);
                }
                else if (entryError != null)
                {
                    messageText = entryError;
                }
                else
                {
                    messageText = StringDecoder.Decode(36549);
                }

                var baseFileName = this.mailboxTextBox.Text.Trim();

                // In these modes the reported name is the mailbox path without its last four
                // characters, plus a fixed ending.
                if (this.overwriteCheckBox.Checked || this.includeDeletedCheckBox.Checked)
                {
                    baseFileName = baseFileName.Substring(0, baseFileName.Length - 4);
                    baseFileName += StringDecoder.Decode(37767);
                }

                messageText += StringDecoder.Decode(36618) + baseFileName;

                // Logging failures are swallowed so they cannot stop the summary and cleanup
                // below.
                try
                {
                    var logEntry = StringDecoder.Decode(36685) + baseFileName;
                    this.WriteLog(logEntry);

                    // When an entry failed, no extra closing line is written because that error
                    // was already logged in the loop.
                    if (this.cancelRequested)
                        this.WriteLog(StringDecoder.Decode(36724));
                    else if (entryError == null)
                        this.WriteLog(StringDecoder.Decode(36779));

                    logEntry = null;
                }
                catch
                {
                }

                string outputFolder = string.Empty;

                // Keeps everything up to and including the last backslash, e.g. "D:\Out\box.pst"
                // gives "D:\Out\"; without a backslash it stays empty and no folder is opened.
                var lastBackslashIndex = this.mailboxTextBox.Text.LastIndexOf('\\');

                if (lastBackslashIndex != -1)
                {
                    outputFolder = this.mailboxTextBox.Text.Substring(0);
                    outputFolder = outputFolder.Remove(lastBackslashIndex + 1);
                }

                // The UI is reset before the modal message boxes, so it is restored even while
                // they wait for the user.
                this.ResetUiState();

                TopMostMessageBox.Show(messageText, this.dialogCaption);

                if (this.useDefaultSettings)
                {
                    messageText = StringDecoder.Decode(36864);

                    TopMostMessageBox.Show(messageText, this.dialogCaption);
                }

                // The report is looked for in exportDirectory and opened only if it exists.
                var reportFilePath = this.exportDirectory + StringDecoder.Decode(3996);

                if (File.Exists(reportFilePath))
                    Process.Start(StringDecoder.Decode(37148), reportFilePath);

                if (Directory.Exists(outputFolder))
                {
                    Process.Start(StringDecoder.Decode(37148), outputFolder);
                }

                messageText = null;
                baseFileName = null;
                outputFolder = null;
                reportFilePath = null;
                currentMailbox = null;

            }
            catch(Exception caughtException)
            {
                // Catches failures outside the per-entry handler, including the up-front store
                // creation, shows the message and resets the UI.
                System.Windows.Forms.MessageBox.Show(caughtException.Message);
                this.ResetUiState();
            }
        }
    }
}
