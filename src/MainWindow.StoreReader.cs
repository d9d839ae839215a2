/*
 * Builds the folder tree from a store's container table, reads calendar or attachment rows through
 * ViewModel, and handles the wizard's browse, confirm, grid and option events.
 * AddTreeNodesRecursive walks storeContainers and marks each container it places through its
 * hItemDB field. ConnectDB fills either calendarContainers or folderIds, depending on
 * blHeadersData. BackgroundFillTree runs FillTree on a worker thread, and OnTreeFillCompleted
 * marshals itself back onto the UI thread before it touches controls. Most steps swallow their
 * exceptions, so a failure leaves partial results in place rather than reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using EseView;
using Localization;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Adds a node for each child of iParentContainerID within iAccountID, then recurses into
        /// that child's ID. A child becomes the parent of its own children only if it got a node;
        /// otherwise its children attach to the current parent node. Any exception ends the walk
        /// quietly and leaves the nodes added so far.
        /// </summary>
        private void AddTreeNodesRecursive(TreeNode ceParentNode, int iParentContainerID, int iAccountID)
        {
            try
            {
                //  Find the first container of this account that has not been added to the tree yet
                int iStartIndex = -1;
                // If no container matches, the loop runs to the end and iStartIndex becomes the
                // last index, so the scan below looks at only the final container. On an empty
                // list it stays -1 and nothing is added.
                foreach (StoreDBContainersTable clContainer in storeContainers)
                {
                    iStartIndex++;
                    // A null hItemDB marks a container that has not been placed in the tree yet;
                    // the loop below sets it once a node is made.
                    if (clContainer.hItemDB == null && clContainer.iAccountID == iAccountID)
                    {
                        break;
                    }
                }

                // blStarted latches once the scan reaches iStartIndex, so containers before that
                // position are never considered in this call.
                bool blStarted = false;
                int iIndex = -1;
                foreach (StoreDBContainersTable clContainer in storeContainers)
                {
                    iIndex++;
                    if (iStartIndex == iIndex | blStarted)
                    {
                        blStarted = true;
                        if (clContainer.iParentContainerID == iParentContainerID && iAccountID == clContainer.iAccountID)
                        {
                            int iChildAccountID = clContainer.iAccountID;
                            int iChildContainerID = clContainer.iContainerID;
                            string strNodeText = clContainer.szLabel;
                            string strLower = strNodeText.ToLower().Trim();
                            // The first matching test below wins, so a label containing both
                            // "email address" and "inbox" gets 3, not 2. A label that matches none
                            // keeps 6.
                            int iImageIndex = 6;

                            if (strLower.Contains("email address") ||
                                strLower.Contains(StringDecoder.Decode(26950)) ||
                                strLower.Contains(StringDecoder.Decode(26969)) ||
                                strLower.Contains(StringDecoder.Decode(27008)) ||
                                strLower.Contains(StringDecoder.Decode(26912)) ||
                                strLower.Contains(StringDecoder.Decode(26931)) ||
                                strLower.Contains(StringDecoder.Decode(27049)))
                            {
                                iImageIndex = 3;
                            }
                            else if (strLower.Contains("inbox") ||
                                     strLower.Contains(StringDecoder.Decode(27066)) ||
                                     strNodeText.ToLower().EndsWith(StringDecoder.Decode(27087)))
                            {
                                iImageIndex = 2;
                            }
                            else if (strLower.Contains("calendar"))
                            {
                                iImageIndex = 4;
                            }
                            else if (strLower.Contains("tasks"))
                            {
                                iImageIndex = 5;
                            }
                            else if (strLower.Contains("contacts"))
                            {
                                iImageIndex = 8;
                            }
                            else if (strLower.Contains("sent items") || strLower.Contains(StringDecoder.Decode(25955)))
                            {
                                iImageIndex = 17;
                            }
                            else if (strLower.Contains("rss feeds"))
                            {
                                iImageIndex = 13;
                            }
                            else if (strLower.Contains("outbox"))
                            {
                                iImageIndex = 18;
                            }

                            TreeNode ceNextParent = ceParentNode;
                            // Containers whose label equals either of these two strings get no
                            // node and keep hItemDB null. Their children are placed under
                            // ceParentNode instead.
                            if (strNodeText != StringDecoder.Decode(3353) && strNodeText != StringDecoder.Decode(27108))
                            {
                                // A parent ID of -2 overrides whatever image the label chose, so
                                // every child of -2 gets 22.
                                if (iParentContainerID == -2)
                                {
                                    iImageIndex = 22;
                                }
                                // Invoke is synchronous, so Add1 has finished on the UI thread
                                // before folderTreeNode is read on the next line.
                                fileTree.Invoke(new Add(Add1), new object[] { ceParentNode, strNodeText, iImageIndex, iImageIndex });
                                ceNextParent = folderTreeNode;
                                clContainer.hItemDB = ceNextParent;
                            }
                            AddTreeNodesRecursive(ceNextParent, iChildContainerID, iChildAccountID);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads rows from ViewModel rather than from strDBPath, which is only checked for
        /// existence after it is replaced by strSourcePath. It returns true whenever it reaches the
        /// end, including when every row read failed.
        /// </summary>
        public bool ConnectDB(string strDBPath, ref System.IO.StreamWriter FinalStream, string strContainerID,
            bool blHeadersData, string strSourcePath, int iContainerID, int iAccountID, bool blContacts, string strTreePath)
        {
            string strVal = "";
            // Takes the text after the last backslash of the tree path for the progress message.
            // For "Root\\Calendar" that gives "Calendar"; a path with no backslash gives an empty
            // string and the generic message.
            int index = strTreePath.LastIndexOf('\\');
            if (index != -1)
            {
                strVal = strTreePath.Substring(index + 1);
            }

            if (strVal.Length > 0)
            {
                SetMessageText("Calendar Extraction From DB Path:" + strVal + " DB is in progress..", true);
            }
            else
            {
                SetMessageText("Calendar Extraction From DB is in progress...", true);
            }
            string strVal3 = "";
            int index1 = strDBPath.LastIndexOf('\\');
            if (index1 != -1)
            {
                strVal3 = strDBPath.Substring(index1 + 1);
            }


            strDBPath = strSourcePath;

            // With blHeadersData false, calendar rows are appended to calendarContainers.
            // Otherwise attachment rows are scanned for message IDs. Either branch runs only if
            // strSourcePath exists as a file.
            if (!blHeadersData && File.Exists(strDBPath))
            {
                try
                {
                    foreach (DBRow row in ViewModel.Rows("Calendar", ""))
                    {
                        try
                        {
                            string strSubject = "";
                            if (isCancelRequested || cancelRequested)
                            {
                                break;
                            }
                            string strStartTime = string.Empty;
                            string strEndTime = string.Empty;
                            string strLocation = string.Empty;
                            string strBody = string.Empty;

                            // Each field is read in its own try, so a missing or null value leaves
                            // that field empty and the others still load.
                            try
                            {
                                object oStartTime = row.GetValue("StartTime");
                                strStartTime = oStartTime.ToString();
                            }
                            catch { }
                            try
                            {
                                object oEndtTime = row.GetValue("EndTime");
                                strEndTime = oEndtTime.ToString();
                            }
                            catch { }
                            try
                            {
                                object oLocation = row.GetValue("Location");
                                strLocation = oLocation.ToString();
                            }
                            catch { }
                            try
                            {
                                object oBody = row.GetValue("Body");
                                strBody = oBody.ToString();
                            }
                            catch { }
                            try
                            {
                                // The subject only decides whether the row is kept; StoreGDB has
                                // no field for it.
                                object oSubject = row.GetValue("Subject");
                                strSubject = oSubject.ToString();
                            }
                            catch { }

                            // A row without a subject adds no entry to calendarContainers.
                            if (strSubject.Length > 0)
                            {
                                StoreDBContainersTableCal StoreGDB = new StoreDBContainersTableCal();
                                StoreGDB.szDBPath = strDBPath;
                                StoreGDB.szStartDate = strStartTime;
                                StoreGDB.szEndDate = strEndTime;
                                StoreGDB.szLocation = strLocation;
                                StoreGDB.szSummary = strBody;
                                calendarContainers.AddLast(StoreGDB);
                            }

                        }
                        catch
                        {

                        }
                    }

                }
                catch
                {
                }
            }
            else
            {
                // These three lists are cleared before the attachment scan, but folderIds is not,
                // so IDs from earlier calls stay in it.
                entryOffsets.Clear();
                checkedIndexes.Clear();
                messageIds.Clear();

                strVal3 = strVal3.Replace(".gdb", "");
                if (File.Exists(strDBPath))
                {
                    try
                    {
                        foreach (DBRow row in ViewModel.Rows("Attach", ""))
                        {
                            try
                            {
                                int iRowAccountID = 0;
                                int iMessageID = 0;
                                int iRowContainerID = 0;

                                if (isCancelRequested || cancelRequested)
                                {
                                    break;
                                }
                                try
                                {
                                    // Convert.ToInt32 throws on values it cannot convert, and the
                                    // catch then leaves 0. A row whose AccountId fails to read
                                    // therefore matches a call made with iAccountID 0.
                                    object oValue = row.GetValue("AccountId");
                                    iRowAccountID = Convert.ToInt32(oValue);

                                }
                                catch { }

                                try
                                {
                                    object oValue = row.GetValue("MessageId");
                                    iMessageID = Convert.ToInt32(oValue);
                                }
                                catch { }
                                try
                                {
                                    object oValue = row.GetValue("ContainerId");
                                    iRowContainerID = Convert.ToInt32(oValue);
                                }
                                catch
                                {
                                    // A failed ContainerId read becomes -1, so that row matches
                                    // only when the caller passes iContainerID -1.
                                    iRowContainerID = -1;
                                }

                                // Only rows belonging to both the requested container and the
                                // requested account add their message ID.
                                if (iContainerID == iRowContainerID && iAccountID == iRowAccountID)
                                {
                                    folderIds.Add(iMessageID);
                                }

                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception exp)
                    {

                    }
                }

            }
            return true;

        }

    /// <summary>
    /// Stops the named Windows service if it is running and writes each step to the console.
    /// </summary>
    public void stopService(string ServiceName)
    {

    ServiceController serviceController = new System.ServiceProcess.ServiceController();
    serviceController.ServiceName=ServiceName;
        try
        {
            // Reading Status throws InvalidOperationException when the service cannot be found,
            // and the catch below handles it. Any other exception type propagates after the
            // finally block disposes the controller.
            System.Console.WriteLine(" Service {0} status {1},", ServiceName, serviceController.Status.ToString());
    if (serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
    {
            System.Console.WriteLine(" Stopping  Service {0} ...", ServiceName);

            serviceController.Stop();
            // WaitForStatus has no timeout here, so this call blocks until the service reports
            // Stopped.
            serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped);

            System.Console.WriteLine(" Service {0} stopped {1},", ServiceName, serviceController.Status.ToString());
    }
    else
    {
        System.Console.WriteLine(" Service {0} Not running .. Practice Executable Running..", ServiceName);
    }
        }
        catch (InvalidOperationException ex)
        {
            System.Console.WriteLine(" Failed to stopped Service {0} .. Practice Executable Running..", ServiceName);
            System.Console.WriteLine(ex.Message);
        }
        finally
        {
            serviceController.Dispose();
        }

    }

        /// <summary>
        /// Adds a node with key ParentFolder and text value, picks its image from the name and the
        /// folder's ContainerClass, and records the folder in folderInfos. An empty value adds
        /// nothing.
        /// </summary>
        public void AddNode(string ParentFolder,TreeNodeCollection nodes, string value, Aspose.Email.Storage.Pst.FolderInfo folderInfo)
        {
            try
            {
                if (value.Length > 0)
                {
                    // The new node is last in the collection, which is why every branch below
                    // indexes it as nodes[nodes.Count - 1].
                    nodes.Add(ParentFolder, value);

                    // IndexOf returning 0 means the container class starts with "IPF.Contact".
                    // This test comes first, so a contact-class folder named "Calendar" gets 3,
                    // not 4. A name matching no test keeps the node's default image.
                    if (value.ToLower().Trim().Contains("email address") || (folderInfo.ContainerClass.IndexOf("IPF.Contact")) == 0)
                    {
                        nodes[nodes.Count - 1].ImageIndex = 3;
                    }
                    else if (value.ToLower().Trim().Contains("calendar"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 4;
                    }
                    else if (value.ToLower().Trim().Contains("tasks"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 5;
                    }
                    else if (value.ToLower().Trim().Contains("contacts"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 8;
                    }
                    else if (value.ToLower().Trim().Contains("inbox") || folderInfo.ContainerClass == "IPF.Note")
                    {
                        nodes[nodes.Count - 1].ImageIndex = 2;
                    }
                    else if (value.ToLower().Trim().Contains("notes"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 14;
                    }
                    else if (value.ToLower().Trim().Contains("sent items"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 17;
                    }
                    else if (value.ToLower().Trim().Contains("outbox"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 18;
                    }
                    else if (value.ToLower().Trim().Contains("deleted items"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 9;
                    }
                    else if (value.ToLower().Trim().Contains("rss feeds"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 13;
                    }
                    else if (value.ToLower().Trim().Contains("journal"))
                    {
                        nodes[nodes.Count - 1].ImageIndex = 6;
                    }

                    // If folderInfo is null, the ContainerClass access above has already thrown.
                    // The node then stays in the tree without a folderInfos record, because the
                    // catch swallows the error.
                    FolderInfoClass folderRecord = new FolderInfoClass();
                    folderRecord.FolderName = value;
                    folderRecord.Parent = folderInfo.RetrieveFullPath();
                    folderInfos.Add(folderRecord);
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Runs when tree filling ends. Called off the UI thread, it re-invokes itself through
        /// Invoke; on the UI thread it resets the controls and selects the first node.
        /// </summary>
        private void OnTreeFillCompleted()
        {
            try
            {
                if (fileTree.InvokeRequired == false)
                {

                    // In directory mode, a stop request steps currentStep back one and shows that
                    // step again instead of finishing.
                    if (!filesPicked && directoryModeRadio.Checked && isStopRequested)
                    {
                        currentStep--;
                        CallTreeViewThreadAgain(currentStep);
                        return;
                    }

                        cancelButton2.Visible = false;
                        isCancelRequested = false;
                        optionsGroupBox.Visible = false;

                        startButton.Enabled = true;
                        // Sorting happens before Nodes[0] is read, so the node selected and stored
                        // in currentPath is the first one in sorted order.
                        fileTree.Sort();
                    if (fileTree.Nodes.Count > 0)
                    {
                        currentPath = fileTree.Nodes[0].FullPath;
                        fileTree.SelectedNode = fileTree.Nodes[0];
                        fileTree.Focus();
                        fileTree.ExpandAll();
                    }
                    else
                    {
                        // An empty tree falls back to strSourceDirectory as the current path.
                        currentPath = strSourceDirectory;
                        fileTree.ExpandAll();
                        fileTree.Focus();
                    }
                }
                else
                {
                    Invoke(new ResetHandler(OnTreeFillCompleted), new object[] { });
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// DoWork handler, so FillTree runs on a worker thread. Catching everything here means
        /// RunWorkerCompleted sees no error in e.Error even when FillTree throws.
        /// </summary>
        private void BackgroundFillTree(object sender, DoWorkEventArgs e)
        {
            try
            {
                FillTree();
            }
            catch
            {
            }
        }

        private void OnBrowseClick(object sender, EventArgs e)
        {
            try
            {
                // folderInfos is cleared before the dialog opens, so cancelling the dialog still
                // discards the earlier folder records.
                folderInfos.Clear();
             var result = openPstDialog.ShowDialog();

            // Any result other than Cancel is treated as a confirmed pick and sets filesPicked.
            if (result != System.Windows.Forms.DialogResult.Cancel)
                  {
                        filesPicked = true;
                        var FileNamesArray = openPstDialog.FileNames;
                        int numberOfFilesToProcess = FileNamesArray.Length;

                        if (numberOfFilesToProcess > 0)
                          {
                            var fileName = FileNamesArray[0].ToString();
                            int slashLocation = fileName.LastIndexOf('\\');
                            // Shows the folder of the first picked file only. For
                            // "C:\\Mail\\a.pst" that is "C:\\Mail"; a name with no backslash
                            // leaves logTextBox unchanged.
                            if (slashLocation != -1)
                              {
                                   string strResult = fileName.Substring(0, slashLocation);
                                   logTextBox.Text = strResult;
                               }
                        }
                }
            }
            catch
            {
                optionsGroupBox.Visible = false;
            }
        }

        private void OnConfirmClick(object sender, EventArgs e)
        {
            string strMessage = StringDecoder.Decode(3365);
            DialogResult result = MessageBox.Show(strMessage, dialogCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Answering No sets isCancelRequested to false, which also clears any earlier cancel
            // request.
            isCancelRequested = result == DialogResult.Yes;
        }

        private void OnPstSplitSizeChanged(object sender, EventArgs e)
        {
            // CheckPstSize reads the chosen split size from pstSplitSizeIndex.
            pstSplitSizeIndex = pstSplitSizeComboBox.SelectedIndex;
        }

        private void OnEnableComboChecked(object sender, EventArgs e)
        {
            // The split-size combo is enabled only while includeDeletedCheckBox is checked.
            pstSplitSizeComboBox.Enabled = includeDeletedCheckBox.Checked;
        }

        private void OnEmptyHandlerA(object sender, EventArgs e)
        {
        }

        private void OnOpenProcessClick(object sender, EventArgs e)
        {
            Process.Start(StringDecoder.Decode(27873));
        }

        private void OnEmptyHandlerB(object sender, EventArgs e)
        {
        }

        private void OnFolderLanguageChanged(object sender, EventArgs e)
        {
            // Stores the date-mode choice in layoutIndex; OnComboIndexChangedAlt stores the same
            // value.
            layoutIndex = dateModeComboBox.SelectedIndex;
        }

        private void OnLocalizeFolderNamesChecked(object sender, EventArgs e)
        {
            // The date-mode combo is enabled only while attachmentFilterCheckBox is checked.
            dateModeComboBox.Enabled = attachmentFilterCheckBox.Checked;
        }

        private void OnOverwriteCheckedChanged(object sender, EventArgs e)
        {
        }

        private void OnGridCellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A row index of -1 is the header row, so header clicks and clicks outside column 2
            // open no menu.
            if (e.RowIndex >= 0 && e.ColumnIndex == 2)
            {
                // The clicked row index is kept in the menu's Tag before the menu is shown at the
                // cursor.
                gridContextMenu.Tag = e.RowIndex;
                gridContextMenu.Show(Cursor.Position);
            }
        }

        private void OnCheckRowValuesClick(object sender, EventArgs e)
        {
            // Export starts only if at least one row has a value other than the skip marker. A row
            // whose cell is null throws and is left out of mailboxUsers altogether.
            bool blAllSkipped = true;
            // mailboxUsers is rebuilt from the grid on each click, so it holds one entry per row
            // whose cell could be read.
            mailboxUsers.Clear();
            foreach (DataGridViewRow row in pathsDataGridView.Rows)
            {
                try
                {
                    string strValue = row.Cells[1].Value.ToString();
                    try
                    {
                        int iPos = strValue.IndexOf(StringDecoder.Decode(15530));
                        if (iPos != -1)
                        {
                            // Removes iPos + 1 characters, which is everything before the match
                            // plus its first character. If the match starts at 5, the first 6
                            // characters go. The two Replace calls then drop their text wherever
                            // it occurs.
                            strValue = strValue.Remove(0, iPos + 1);
                            strValue = strValue.Replace(StringDecoder.Decode(27958), "");
                            strValue = strValue.Replace(StringDecoder.Decode(15535), "");
                        }
                    }
                    catch
                    {
                    }
                    mailboxUsers.Add(strValue);
                    if (strValue != StringDecoder.Decode(5174))
                    {
                        blAllSkipped = false;
                    }
                }
                catch
                {
                }
            }

            if (blAllSkipped)
            {
                string strMessage = StringDecoder.Decode(27961);
                MessageBox.Show(strMessage, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                addButton.Enabled = false;
                mainTabControl.SelectedIndex = 0;
                // Mode 5 starts the Office 365 worker, and modes 6 and 7 start the Exchange
                // worker. In any other mode the button is still disabled and the first tab
                // selected, but no worker starts.
                if (exportMode == 5)
                {
                    StartOffice365Worker();
                }
                else if (exportMode == 6 || exportMode == 7)
                {
                    StartExchangeWorker();
                }
            }
        }

        /// <summary>
        /// Returns the form to its first-tab layout, hides the server and mailbox controls, and
        /// re-enables the credential fields.
        /// </summary>
        private void ResetFormState(object sender, EventArgs e)
        {
            mainTabControl.SelectedIndex = 0;
            exportProgressBar.Visible = false;
            serverLabel.Visible = false;
            serverLabel.Text = "";
            defaultFolderPath = StringDecoder.Decode(4635);
            folderCombo.Enabled = false;
            folderCombo.Visible = false;
            folderLabel2.Visible = false;
            mailboxLabel.Visible = false;
            mailboxTextBox.Visible = false;
            browseButton.Visible = false;
            sourceFileLabel.Visible = true;
            userNameTextBox.Visible = true;
            outputLabel.Visible = true;
            passwordTextBox.Visible = true;
            userNameTextBox.Enabled = true;
            passwordTextBox.Enabled = true;
            domainTextBox.Enabled = true;
            filterTextBox.Enabled = true;
            actionButton.Text = StringDecoder.Decode(2844);
        }

        private void OnTabSelected(object sender, EventArgs e)
        {
            // The button text changes only when the trimmed tab text equals the decoded tab name.
            // In modes 5 to 7 with all mailboxes checked, it takes the same text that
            // ResetFormState sets.
            string strTabText = mainTabControl.SelectedTab.Text.Trim();
            if (strTabText == StringDecoder.Decode(2798))
            {
                actionButton.Text = StringDecoder.Decode(2827);
                if (exportMode == 5 || exportMode == 6 || exportMode == 7)
                {
                    if (allMailboxesCheckBox.Checked)
                    {
                        actionButton.Text = StringDecoder.Decode(2844);
                    }
                }
            }
        }

        private void OnComboIndexChangedAlt(object sender, EventArgs e)
        {
            // Same assignment as OnFolderLanguageChanged, so either handler leaves layoutIndex
            // equal to the combo's current index.
            layoutIndex = dateModeComboBox.SelectedIndex;
        }
    }
}
