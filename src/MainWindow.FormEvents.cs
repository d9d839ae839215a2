/*
 * Handles events on the wizard form. Choosing a source folder sets strSourceDirectory, clears
 * filesPicked and ticks hasFilesCheck when the folder holds .pst files. OnStartClick reads that
 * state at step 2 to decide whether it may advance. OnCancelClick either flags a cancel at step 3
 * or goes back one step. Tree handlers keep child check boxes in step with their parent. Link
 * handlers start a process for a fixed web address.
 */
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
                // Both resets run before the dialog opens, so cancelling the dialog still leaves
                // folderInfos empty and the check box unchecked.
                folderInfos.Clear();
                hasFilesCheck.Checked = false;
                FolderSelect.FolderSelectDialog folderSelect = new FolderSelect.FolderSelectDialog();
                if (folderSelect.ShowDialog(Handle))
                {
                    logTextBox.Text = folderSelect.FileName;
                    // Choosing a folder replaces any earlier file pick. OnStartClick at step 2
                    // passes if either filesPicked or a non-empty strSourceDirectory is set.
                    filesPicked = false;
                    strSourceDirectory = folderSelect.FileName;

                    // The search is recursive, so a .pst file in any subfolder counts. If a
                    // subfolder can't be read, the call throws and the catch block runs.
                    String[] allfiles = Directory.GetFiles(strSourceDirectory, "*.pst", SearchOption.AllDirectories);

                    // Only the presence of files is recorded here. The paths found are not kept.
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

        private void OnMainTabPageClick(object sender, EventArgs e)
        {
        }

        private void OnTreeViewAfterCheck(object sender, TreeViewEventArgs e)
        {
            // The node is expanded on every check change, so any children whose boxes change are
            // visible.
            e.Node.ExpandAll();
            // A leaf node has no children to update.
            if (e.Node.Nodes.Count > 0)
            {
                // Both helpers copy the parent's Checked value to its direct children. Setting a
                // child's Checked raises AfterCheck again, so the change spreads down the whole
                // subtree. For example, checking root R checks child A, and A's own event then
                // checks A1.
                if (e.Node.Checked)
                    SyncChildNodesChecked(e.Node);
                else
                    SyncChildNodesUnchecked(e.Node);

            }

        }

        private void OnDrawTreeNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Only top-level nodes (Level 0) are passed to HideCheckBox. Deeper nodes are left as
            // they are.
            if (e.Node.Level == 0)
            {
                e.Node.HideCheckBox();
            }

            // The system still draws every node, so this handler only adjusts nodes before drawing
            // and paints nothing itself.
            e.DrawDefault = true;
            return;
        }

        private void SyncChildNodesChecked(TreeNode treeNode)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                // Each direct child gets the parent's current state. Grandchildren are reached
                // through the AfterCheck event this assignment raises.
                node.Checked = treeNode.Checked;
                
            }
        }

        private void SyncChildNodesUnchecked(TreeNode treeNode)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                // This is the same copy as in SyncChildNodesChecked. It is used when the parent is
                // unchecked.
                node.Checked = treeNode.Checked;

            }
        }

        private void OnMainTabSelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void OnExitMenuSeparatorClick(object sender, EventArgs e)
        {
        }

        private void OnHelpMenuItemClick(object sender, EventArgs e)
        {
        }

        private void OnStartClick(object sender, EventArgs e)
        {
            // The tree step needs a source: the default location, a folder or files.
            if (currentStep == 2 && !filesPicked && string.IsNullOrEmpty(strSourceDirectory))
                return;
            // There is no upper bound check here; ShowStep receives the next number. For example,
            // at step 2 with a folder chosen, this moves to step 3.
            ShowStep(currentStep + 1);
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            // At step 3, Cancel sets isCancelRequested.
            if (currentStep == 3)
                isCancelRequested = true;
            // Going back happens only above step 1, while formatCombo is enabled and no
            // workerThread exists. At step 3 with a thread running, the flag is the only effect.
            if (currentStep > 1 && formatCombo.Enabled && workerThread == null)
                ShowStep(currentStep - 1);
        }

        private void OnOptionsLabelClick(object sender, EventArgs e)
        {
        }

        private void OnDestinationPanelPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnAboutMenuItemClick(object sender, EventArgs e)
        {
        }

        private void OnFolderLabelClick(object sender, EventArgs e)
        {
        }

        private void OnProgressPanelPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnResizeEnd(object sender, EventArgs e)
        {
        }

        private void OnHeaderPanelPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnFooterPanelPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnOptionsPanelPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnHeaderLabelClick(object sender, EventArgs e)
        {
        }

        private void OnLogPanelPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnTreeContextMenuOpening(object sender, CancelEventArgs e)
        {
        }

        private void OnDestinationLabelClick(object sender, EventArgs e)
        {
        }

        private void OnSaveMenuSeparatorClick(object sender, EventArgs e)
        {
        }

        private void OnInfoRichTextBoxTextChanged(object sender, EventArgs e)
        {
        }

        private void OnFileMenuItemClick(object sender, EventArgs e)
        {
        }

        private void OnOpenMenuItemClick(object sender, EventArgs e)
        {
        }

        private void OnFilePanelPaint(object sender, PaintEventArgs e)
        {
        }

        private void OnSaveMenuItemClick(object sender, EventArgs e)
        {
        }

        private void OnSettingsSaved(object sender, EventArgs e)
        {
        }

        private void OnFileMenuSeparatorClick(object sender, EventArgs e)
        {
        }

        private void OnProgressLabelClick(object sender, EventArgs e)
        {
        }

        private void OnStatusLabelClick(object sender, EventArgs e)
        {
        }

        private void OnAboutTabPageClick(object sender, EventArgs e)
        {
        }

        private void OnExitMenuItemClick(object sender, EventArgs e)
        {
        }

        private void OnSupportLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Starts a process for a fixed support page address.
            Process.Start(new ProcessStartInfo("https://support.icewarp.com/hc/en-us/articles/206284339#IW_Clients"));
        }

        private void OnWebsiteLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Starts a process for a fixed product website address.
            Process.Start(new ProcessStartInfo("https://www.hcl-software.com/domino"));
        }

        private void OnDonateLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Starts a process for a fixed article address.
            Process.Start(new ProcessStartInfo("https://www.itweb.co.za/content/WGAJgbvg8rEA4Xb1"));
        }

        private void OnAuthorLabelClick(object sender, EventArgs e)
        {
        }
    }
}
