/*
 * Exports each source path in srcMboxFiles by handing it to ReadFolderStructure one at a time,
 * together with a target folder and, for some files, a path relative to the source directory. Both
 * handlers rely on shared form state: cancelRequested is checked before each file,
 * archiveDirectory is cleared and then set for each file before the call, and srchItemDB is read
 * at the same index as srcMboxFiles. After the loop, each handler writes log lines, calls
 * ResetUiState, shows a result message, and opens its log in Notepad and the target folder in
 * Explorer.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace PSTConverterWizard
{
	public partial class MainWindow : Form
    {
        /// <summary>
        /// Exports each selected calendar file in turn, then writes a log entry, resets the form,
        /// reports completion and opens the log and target folder. A failure on one file is
        /// written to the log and the remaining files still run; the completion message then
        /// says the source was not completely migrated.
        /// </summary>
        private async void RunCalendarExport(object sender, EventArgs e)
        {
            string fileName;
            string targetFolder;
            int lastSeparatorIndex;
            string currentFile;
            bool exportFailed = false;

            try
            {
                for (int fileIndex = 0; fileIndex < srcMboxFiles.Count; fileIndex++)
                {
                    try
                    {
                        // Cancellation is checked only here, so a file already being read finishes
                        // before the loop stops.
                        if (cancelRequested == true)
                            break;

                        fileName = string.Empty;

                        // For "C:\src\Calendar.ics" the last backslash is at index 6, so fileName
                        // becomes "Calendar.ics". A path with no backslash leaves fileName empty,
                        // which never matches below and so takes the else branch.
                        lastSeparatorIndex = srcMboxFiles[fileIndex].ToString().LastIndexOf('\\');
                        if (lastSeparatorIndex != -1)
                        {
                            fileName = srcMboxFiles[fileIndex].ToString().Substring(lastSeparatorIndex + 1);
                        }

                        targetFolder = mailboxTextBox.Text;

                        // Cleared on every pass so that a file taking the else branch passes an
                        // empty archive path rather than the previous file's.
                        this.archiveDirectory = string.Empty;

                        // IndexOf equal to 0 means the name starts with "Calendar.ics", ignoring
                        // case, so "calendar.ics.old" matches too. While isLoadingTree is true,
                        // every file takes this branch whatever its name.
                        if ((isLoadingTree == true)
                            || (fileName.IndexOf("Calendar.ics", 0, StringComparison.OrdinalIgnoreCase) == 0))
                        {
                            try
                            {
                                int sourceDirLength = this.strSourceDirectory.Length;
                                currentFile = srcMboxFiles[fileIndex].ToString();
                                // Strips the source directory and the separator after it. For
                                // example, strSourceDirectory "C:\src" (length 6) and file
                                // "C:\src\a\Calendar.ics" give Substring(7) = "a\Calendar.ics".
                                this.archiveDirectory = currentFile.Substring(sourceDirLength + 1);
                                currentFile = null;
                            }
                            catch
                            {
                                // A path shorter than the source directory, or a null
                                // strSourceDirectory, throws here. The file is then skipped
                                // without a log entry and without setting exportFailed.
                                continue;
                            }
                        }
                        else
                        {
                            // When the box is checked, every file shares the root target folder;
                            // otherwise each file gets its own subfolder named after the file.
                            if (includeAttachmentsCheckBox.Checked == true)
                                targetFolder = mailboxTextBox.Text;
                            else
                            {
                                targetFolder = mailboxTextBox.Text + "\\" + fileName;

                                // CreateDirectory also creates missing parent folders and does
                                // nothing if the folder already exists.
                                System.IO.Directory.CreateDirectory(targetFolder);
                            }
                        }

                        // Each file is awaited before the next starts, so the shared
                        // archiveDirectory value stays correct for the call that uses it.
                        await this.ReadFolderStructure(17, null, targetFolder, 
                            srcMboxFiles[fileIndex].ToString(), "", null, null, null, this.archiveDirectory, this.srchItemDB[fileIndex]);
                        fileName = null;
                        targetFolder = null;
                    }
                    catch (Exception excp)
                    {
                        // Any failure for this file, including a CreateDirectory or indexing
                        // error, is logged and the loop moves on to the next file.
                        exportFailed = true;
                        WriteLog(excp.Message);
                    }
                }

                string message;
                // Cancellation takes priority over failure when choosing the message, so a
                // cancelled run that also had errors reports only the cancellation.
                if (cancelRequested == true)
                    message = "Export has been cancelled; the selected source has been partly migrated to '";
                else if (exportFailed == true)
                    message = "Selected source has not been completely migrated to '";
                else
                    message = "Selected source has been Successfully Migrated to '";

                message = message + "' : directory : " + mailboxTextBox.Text.Trim();

                // Logging sits in its own try with an empty catch, so a logging error cannot stop
                // the reset, the message or the opening steps that follow.
                try
                {
                    string logLine = "Export source '" +  mailboxTextBox.Text.Trim();
                    WriteLog(logLine);

                    if (cancelRequested == true)
                        WriteLog("Cancelled Calendar : ");
                    else
                        WriteLog("Calendar : ");
                    logLine = null;
                }
                catch 
                {
                }

                // The target path is read before ResetUiState runs, so the folder opened later
                // does not depend on what the reset does to the form.
                string outputFolder = mailboxTextBox.Text;

                ResetUiState();

                TopMostMessageBox.Show(message, dialogCaption);

                // Defaults to Yes, so the user is asked only when useDefaultSettings is true;
                // otherwise the folder opens whenever it exists.
                DialogResult openResult = DialogResult.Yes;
                if (useDefaultSettings == true)
                {
                    message = "Do you want to open target directory?";
                    openResult = TopMostMessageBox.Show(message, dialogCaption, MessageBoxButtons.YesNo);
                }

                string logPath = exportDirectory + "\\CalBkupLog.txt";

                if (System.IO.File.Exists(logPath))
                {
                    // The path is wrapped in quotes so that folder names containing spaces reach
                    // Notepad as a single argument.
                    Process.Start("notepad.exe", "\"" + logPath + "\"");
                }

                if (openResult == DialogResult.Yes && System.IO.Directory.Exists(outputFolder))
                    Process.Start("explorer.exe", "\"" + outputFolder + "\"");

                message = null;
                outputFolder = null;
                logPath = null;
            }
            catch (Exception excp)
            {
                // This is an async void handler, so an exception not caught here would be raised
                // on the UI synchronization context instead of returning to a caller.
                MessageBox.Show(excp.Message);
            }
        }

        /// <summary>
        /// Contacts counterpart of RunCalendarExport: same flow, but it matches Contacts.vcf, passes 19
        /// and uses ContBkupLog.txt.
        /// </summary>
        private async void RunContactsExport(object sender, EventArgs e)
        {
            string fileName;
            string targetFolder;
            int lastSeparatorIndex;
            string currentFile;
            bool exportFailed = false;

            try
            {
                for (int fileIndex = 0; fileIndex < srcMboxFiles.Count; fileIndex++)
                {
                    try
                    {
                        // As in the calendar handler, the stop takes effect only between files.
                        if (cancelRequested == true)
                            break;

                        fileName = string.Empty;

                        // A path with no backslash leaves fileName empty, which sends the file to
                        // the else branch.
                        lastSeparatorIndex = srcMboxFiles[fileIndex].ToString().LastIndexOf('\\');
                        if (lastSeparatorIndex != -1)
                        {
                            fileName = srcMboxFiles[fileIndex].ToString().Substring(lastSeparatorIndex + 1);
                        }

                        targetFolder = mailboxTextBox.Text;

                        this.archiveDirectory = string.Empty;

                        // Matches any name that begins with "Contacts.vcf", ignoring case; every
                        // file matches while isLoadingTree is true.
                        if ((isLoadingTree == true)
                            || (fileName.IndexOf("Contacts.vcf", 0, StringComparison.OrdinalIgnoreCase) == 0))
                        {
                            try
                            {
                                int sourceDirLength = this.strSourceDirectory.Length;
                                currentFile = srcMboxFiles[fileIndex].ToString();
                                // Same relative-path cut as the calendar handler: the source
                                // directory length plus one for the separator.
                                this.archiveDirectory = currentFile.Substring(sourceDirLength + 1);
                                currentFile = null;
                            }
                            catch
                            {
                                // A failed cut skips the file silently; it is neither logged nor
                                // counted as a failure.
                                continue;
                            }
                        }
                        else
                        {
                            // The checkbox decides whether files share the root target folder or
                            // each gets a subfolder named after the file.
                            if (includeAttachmentsCheckBox.Checked == true)
                                targetFolder = mailboxTextBox.Text;
                            else
                            {
                                targetFolder = mailboxTextBox.Text + "\\" + fileName;

                                System.IO.Directory.CreateDirectory(targetFolder);
                            }
                        }

                        // srchItemDB must have an entry for each index of srcMboxFiles, or the
                        // file is skipped and the exception written to the log.
                        await this.ReadFolderStructure(19, null, targetFolder,
                                        srcMboxFiles[fileIndex].ToString(), "", null, null, null, this.archiveDirectory, this.srchItemDB[fileIndex]);
                        fileName = null;
                        targetFolder = null;
                    }
                    catch (Exception excp)
                    {
                        // Marks the run incomplete so the final message says so, while the
                        // remaining files still run.
                        exportFailed = true;
                        WriteLog(excp.Message);
                    }
                }

                string message;
                // Cancellation wins over failure when the message is chosen.
                if (cancelRequested == true)
                    message = "Export has been cancelled; the selected source has been partly migrated to '";
                else if (exportFailed == true)
                    message = "Selected source has not been completely migrated to '";
                else
                    message = "Selected source has been Successfully Migrated to '";

                message = message + "' : directory : " + mailboxTextBox.Text.Trim();

                // Logging errors are swallowed so the rest of the completion steps still run.
                try
                {
                    string logLine = "Export source '" + mailboxTextBox.Text.Trim();
                    WriteLog(logLine);

                    if (cancelRequested == true)
                        WriteLog("Cancelled Contacts : ");
                    else
                        WriteLog("Contacts : ");
                    logLine = null;
                }
                catch
                {
                }

                // Captured before the form is reset.
                string outputFolder = mailboxTextBox.Text;

                ResetUiState();

                TopMostMessageBox.Show(message, dialogCaption);

                // The folder opens without asking unless useDefaultSettings is true.
                DialogResult openResult = DialogResult.Yes;
                if (useDefaultSettings == true)
                {
                    message = "Do you want to open target directory?";
                    openResult = TopMostMessageBox.Show(message, dialogCaption, MessageBoxButtons.YesNo);
                }

                // The contacts log lives next to the calendar log in exportDirectory, under its
                // own file name.
                string logPath = exportDirectory + "\\ContBkupLog.txt";

                if (System.IO.File.Exists(logPath))
                {
                    Process.Start("notepad.exe", "\"" + logPath + "\"");
                }

                // Explorer is started only after a Yes (or the default) and only if the folder
                // exists.
                if (openResult == DialogResult.Yes && System.IO.Directory.Exists(outputFolder))
                {
                    Process.Start("explorer.exe", "\"" + outputFolder + "\"");
                }

                message = null;
                outputFolder = null;
                logPath = null;
            }
            catch (Exception excp)
            {
                // Catches everything the async void handler would otherwise raise on the UI
                // thread.
                MessageBox.Show(excp.Message);
            }
        }
	}
}
