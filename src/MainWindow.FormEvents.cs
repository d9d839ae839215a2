using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;


namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        private void OnHelpLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        private void OnAboutLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        private void OnContactLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        private void BrowseForSourceFolder(object sender, EventArgs e)
        {
            try
            {
                // Reset before the dialog opens, so a cancelled pick or a failed scan leaves no
                // stale folders and the box unchecked.
                folderInfos.Clear();
                hasFilesCheck.Checked = false;
                FolderSelect.FolderSelectDialog folderSelect = new FolderSelect.FolderSelectDialog();
                // Passing Handle makes this form the owner, so the dialog is modal to it. True
                // means a folder was chosen.
                if (folderSelect.ShowDialog(Handle))
                {
                    logTextBox.Text = folderSelect.FileName;
                    filesPicked = false;
                    strSourceDirectory = folderSelect.FileName;

                    // AllDirectories walks every subfolder before returning, so a large tree
                    // delays the dialog's close. Any folder that cannot be read throws, and
                    // control goes to the catch below.
                    String[] allfiles = Directory.GetFiles(strSourceDirectory, "*.pst", SearchOption.AllDirectories);

                    // One PST file anywhere under the folder is enough. With none, the box stays
                    // unchecked from the reset above.
                    if (allfiles.Length > 0) hasFilesCheck.Checked = true;
                }
            }
            catch (Exception ex)
            {
                // Reached on any failure from the dialog or the scan, with hasFilesCheck left
                // unchecked. The error is shown.
                optionsGroupBox.Visible = false;
                MessageBox.Show(ex.Message, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void OnFormLoad3(object sender, EventArgs e)
        {
        }

        private void OnTreeViewAfterCheck(object sender, TreeViewEventArgs e)
        {
            // Assigning Checked in code raises AfterCheck again for each child whose state
            // changes, so this handler recurses and the whole subtree follows the clicked node.
            e.Node.ExpandAll();
            if (e.Node.Nodes.Count > 0)
            {
                if (e.Node.Checked)
                    SyncChildNodesChecked(e.Node);
                else
                    SyncChildNodesUnchecked(e.Node);

            }

        }

        private void OnDrawTreeNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Only root nodes (Level 0) go through HideCheckBox. This runs on every draw, not once
            // at load.
            if (e.Node.Level == 0)
            {
                e.Node.HideCheckBox();
            }

            // The system still draws every node, including the roots.
            e.DrawDefault = true;
            return;
        }

        private void SyncChildNodesChecked(TreeNode treeNode)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                node.Checked = treeNode.Checked;
                
            }
        }

        private void SyncChildNodesUnchecked(TreeNode treeNode)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                node.Checked = treeNode.Checked;

            }
        }

        private void OnSourceTextChanged(object sender, EventArgs e)
        {
        }

        private void OnOutputChanged(object sender, EventArgs e)
        {
        }

        private void OnOptionsChanged(object sender, EventArgs e)
        {
        }

        private void OnStartClick(object sender, EventArgs e)
        {
            // The tree step needs a source: the default location, a folder or files.
            if (currentStep == 2 && !filesPicked && string.IsNullOrEmpty(strSourceDirectory))
                return;
            ShowStep(currentStep + 1);
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            if (currentStep == 3)
                isCancelRequested = true;
            if (currentStep > 1 && formatCombo.Enabled && workerThread == null)
                ShowStep(currentStep - 1);
        }

        private void OnBrowseButtonEnter(object sender, EventArgs e)
        {
        }

        private void OnPaintHeader(object sender, PaintEventArgs e)
        {
        }

        private void OnPreviewShown(object sender, EventArgs e)
        {
        }

        private void OnPreviewHidden(object sender, EventArgs e)
        {
        }

        private void OnPaintFooter(object sender, PaintEventArgs e)
        {
        }

        private void OnResizeEnd(object sender, EventArgs e)
        {
        }

        private void OnPaintSidebar(object sender, PaintEventArgs e)
        {
        }

        private void OnPaintStatusBar(object sender, PaintEventArgs e)
        {
        }

        private void OnPaintTreePanel(object sender, PaintEventArgs e)
        {
        }

        private void OnLayoutChanged(object sender, EventArgs e)
        {
        }

        private void OnPaintPreview(object sender, PaintEventArgs e)
        {
        }

        private void OnFormClosing(object sender, CancelEventArgs e)
        {
        }

        private void OnFormClosed(object sender, EventArgs e)
        {
        }

        private void OnValidated(object sender, EventArgs e)
        {
        }

        private void OnEnterPressed(object sender, EventArgs e)
        {
        }

        private void OnLeaveField(object sender, EventArgs e)
        {
        }

        private void OnVisibleChanged(object sender, EventArgs e)
        {
        }

        private void OnPaintDetails(object sender, PaintEventArgs e)
        {
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
        }

        private void OnSettingsSaved(object sender, EventArgs e)
        {
        }

        private void OnSettingsReset(object sender, EventArgs e)
        {
        }

        private void OnCloseRequested(object sender, EventArgs e)
        {
        }

        private void OnDragEnter(object sender, EventArgs e)
        {
        }

        private void OnDragDrop(object sender, EventArgs e)
        {
        }

        private void OnKeyDownHandled(object sender, EventArgs e)
        {
        }

        private void OnSupportLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // On .NET Framework, UseShellExecute defaults to true, so the address opens in the
            // default browser.
            Process.Start(new ProcessStartInfo("https://support.icewarp.com/hc/en-us/articles/206284339#IW_Clients"));
        }

        private void OnWebsiteLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.hcl-software.com/domino"));
        }

        private void OnDonateLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.itweb.co.za/content/WGAJgbvg8rEA4Xb1"));
        }

        private void OnFormActivated(object sender, EventArgs e)
        {
        }
    }
}
