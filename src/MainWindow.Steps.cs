using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Storage.Pst;
using Domino;
using Localization;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Shows one wizard step: 1 the welcome text, 2 the choice of the source, 3 the tree of
        /// stores (filled on exportWorker), 4 the target, its options and the run.
        /// </summary>
        private void ShowStep(int step)
        {
            if (InvokeRequired)
            {
                Invoke(new ScreenHandler(ShowStep), step);
                return;
            }
            currentStep = step;
            logPanel.Visible = step > 1;
            fileTree.Visible = step == 3;
            mainPanel.Visible = step == 4;
            optionsGroupBox.Visible = step == 3;
            cancelButton2.Visible = step == 3;
            cancelButton.Enabled = step > 1;
            startButton.Visible = step < 4;
            startButton.Enabled = step != 3;
            actionButton.Visible = step == 4;
            // Mono does not restack a control that becomes visible, so the step's own controls are
            // put in front of the others in logPanel (their order there already).
            if (step == 3)
            {
                fileTree.BringToFront();
                optionsGroupBox.BringToFront();
            }
            if (step == 4)
                mainPanel.BringToFront();
            if (step == 3 && !exportWorker.IsBusy)
            {
                fileTree.Nodes.Clear();
                exportWorker.RunWorkerAsync();
            }
        }

        private void FillTree()
        {
            btnSubmit_Click(this, EventArgs.Empty);
        }

        private void CallTreeViewThreadAgain(int step)
        {
            ShowStep(step);
        }

        private void OnActionClick(object sender, EventArgs e)
        {
            // While a conversion runs (a local one disables the combo until ResetUiState, a server
            // one runs on workerThread) the button stops it.
            if (workerThread != null || !formatCombo.Enabled)
            {
                cancelRequested = true;
                return;
            }
            srcMboxFiles.Clear();
            srchItemDB.Clear();
            storeFolderNames.Clear();
            if (fileTree.Nodes.Count > 0)
                AddCheckedStores(fileTree.Nodes[0].Nodes, fileTree.Nodes[0].Text.Length + 1);
            cancelRequested = false;
            formatCombo.Enabled = exportMode > 4;
            if (exportMode == 0)
                RunCalendarExport(sender, e);
            else if (exportMode == 1)
                RunContactsExport(sender, e);
            else if (exportMode == 2)
                Btn_Import_ClickAsync(sender, e);
            else if (exportMode == 3)
                ExportToNotesDatabase();
            else if (exportMode == 4)
            {
                tarGzPath = mailboxTextBox.Text + ".tar.gz";
                ExportToTarGz();
            }
            else if (!scanWorker.IsBusy)
                scanWorker.RunWorkerAsync();
        }

        /// <summary>
        /// A store is a node whose first child is the store's item node (image 2). Its path is the
        /// node's path without the root (the machine name); storeFolderNames gets the name of the
        /// top folder it lies in, once.
        /// </summary>
        private void AddCheckedStores(TreeNodeCollection nodes, int rootLength)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Nodes.Count > 0 && node.Nodes[0].ImageIndex == 2)
                {
                    if (node.Checked || node.Nodes[0].Checked)
                    {
                        srcMboxFiles.Add(node.FullPath.Substring(rootLength));
                        srchItemDB.Add(node);
                        TreeNode top = node;
                        while (top.Parent != null && top.Parent.Parent != null && top.Parent.Parent.Parent != null)
                            top = top.Parent;
                        if (!storeFolderNames.Contains(top.Text))
                            storeFolderNames.Add(top.Text);
                    }
                }
                else
                    AddCheckedStores(node.Nodes, rootLength);
            }
        }

        private async void ExportToNotesDatabase()
        {
            try
            {
                notesSession = new NotesSession();
                notesSession.Initialize(string.Empty);
                notesAddressDatabase = notesSession.GetDatabase(string.Empty, mailboxTextBox.Text, true);
                for (int i = 0; i < srcMboxFiles.Count && !cancelRequested; i++)
                    await ReadFolderStructure(10, null, Path.GetDirectoryName(mailboxTextBox.Text), srcMboxFiles[i].ToString(), "", null, null, null, string.Empty, srchItemDB[i]);
                WriteLog(StringDecoder.Decode(36685) + mailboxTextBox.Text);
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message);
            }
            string message = (cancelRequested ? StringDecoder.Decode(36510) : StringDecoder.Decode(36549)) + StringDecoder.Decode(36618) + mailboxTextBox.Text.Trim();
            ResetUiState();
            TopMostMessageBox.Show(message, dialogCaption);
            if (useDefaultSettings)
                TopMostMessageBox.Show(StringDecoder.Decode(36864), dialogCaption);
        }

        /// <summary>
        /// The store is copied into the work folder's Storage folder, where ConvertStoreCalendar
        /// opens it (it reads FileName with DataMgration replaced by Storage).
        /// </summary>
        private async Task<int> ReadFolderStructure(int index, FolderInfo pstFolder, string folderPath, string sourceFile, string mailboxName,
            ExchangeFolderInfo exchangeFolder, object reserved7, object reserved8, string archiveDirectory, TreeNode node)
        {
            string workFolder = Path.GetTempPath() + "PSTConverter";
            string name = sourceFile.Substring(sourceFile.LastIndexOf('\\') + 1);
            Directory.CreateDirectory(workFolder + "\\Storage");
            File.Copy(sourceFile, workFolder + "\\Storage\\" + name, true);
            return await ConvertStoreCalendar(workFolder + "\\DataMgration\\" + name, mailboxName.Length > 0 ? mailboxName : archiveDirectory,
                index, pstFolder, folderPath, exchangeFolder);
        }

        private void OnModeCheckChanged(object sender, EventArgs e)
        {
            actionButton.Text = StringDecoder.Decode(allMailboxesCheckBox.Checked ? 2844 : 2783);
        }

        private void OnFileTreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            selectedTreeNode = e.Node;
            currentPath = e.Node.FullPath;
        }

        /// <summary>
        /// The wizard's buttons sit on the bottom panel; they are kept in front of it. MainWindow_Load
        /// calls it too, as Mono sends no Activated where no window manager runs.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            cancelButton.BringToFront();
            startButton.BringToFront();
            actionButton.BringToFront();
        }

        /// <summary>
        /// Decodes the RFC 2047 encoded words ("=?charset?B|Q?text?=") of a header text.
        /// </summary>
        private void RestoreText(ref string text)
        {
            text = MimeKit.Utils.Rfc2047.DecodeText(Encoding.UTF8.GetBytes(text));
        }
    }
}
