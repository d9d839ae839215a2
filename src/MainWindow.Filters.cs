/*
 * Decides whether a mail message passes the subject, folder path, recipient and date filters set
 * in the window. It also builds the file tree of .pst, .ost and .msg files and folders, and
 * handles closing, output-folder and launch events of the main window. LoadFolderTree and
 * AddPathNodes add nodes only by calling Add1 through fileTree.Invoke. Both read folderTreeNode
 * straight after each call to get the node just added, so that field is shared state tying the
 * three together. Long scans stop early when isCancelRequested is set, and HandleFormClosing
 * refuses to close while workerThread is non-null.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Text;
using Aspose.Email.Mapi;

namespace PSTConverterWizard
{
    /// <remarks>
    /// MainWindow : System.Windows.Forms.Form
    /// This is the main window of the application..
    /// </remarks>
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Decodes the bytes as UTF-8. Invalid sequences become replacement characters instead of
        /// throwing, while a null array throws.
        /// </summary>
        public string BinaryToText(byte[] data)
        {
            return System.Text.Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Returns true when no filter box is ticked, and otherwise only when every ticked filter
        /// is met. A ticked text filter with empty filter text, or with an empty message field, is
        /// counted but can never be met, so the message is rejected. An exception inside one check
        /// is swallowed and leaves that condition counted but unmet. Example: with subject and date
        /// ticked, a matching subject and an out-of-range date give 2 conditions and 1 met, so the
        /// result is false.
        /// </summary>
        private bool MatchesFilters(MapiMessage message, string strFolderPath, DateTime sourceDate)
        {
            string strMessageSubject = message.Subject;
            string strMessageBody = string.Empty;
            try{
                // The folder path, not the message body, is what the folder filter later tests
                // against folderFilterTextBox.
                strMessageBody = strFolderPath;
            }
            catch{}
            string strMessageTo = string.Empty;
            try{
                // If reading DisplayTo throws, the recipient text stays empty, and a ticked
                // recipient filter then fails.
                strMessageTo = message.DisplayTo;
            }
            catch{}
            DateTime messageDate = sourceDate;
            // The message's DeliveryTime date is used when sourceDate is unset, that is the year
            // 1601 (the zero file time, shown in any time zone) or earlier.
            if(sourceDate.Year > 1601){
                messageDate = sourceDate;
            }
            else{
                messageDate = message.DeliveryTime.Date;
            }
            int numConditions = 0;
            int satisfiedConditions = 0;
            try{
                //Check Item-Subject
                if(filterBySubjectCheckBox.Checked == true){
                    numConditions++;
                    if(strMessageSubject.Length > 0){
                        // Characters not allowed in Windows file names become underscores before
                        // matching, but the filter text is left as typed. Example: the subject
                        // "Re: Plan" becomes "Re_ Plan", so the filter "re:" fails while "re_"
                        // matches.
                        strMessageSubject = strMessageSubject.Replace(':', '_');
                        strMessageSubject = strMessageSubject.Replace('*', '_');
                        strMessageSubject = strMessageSubject.Replace('?', '_');
			            strMessageSubject = strMessageSubject.Replace('>', '_');
                        strMessageSubject = strMessageSubject.Replace('<', '_');
                        strMessageSubject = strMessageSubject.Replace('|', '_');
                        strMessageSubject = strMessageSubject.Replace('\"', '_');
                        strMessageSubject = strMessageSubject.Replace('\\', '_');
                        strMessageSubject = strMessageSubject.Replace('/', '_');
                        strMessageSubject = strMessageSubject.Replace('\t', '_');
                        strMessageSubject = strMessageSubject.Replace('\n', '_');
                    }
                    string strSubString = subjectFilterTextBox.Text.ToString();
                    if (strMessageSubject.Length > 0 && strSubString.Length > 0){
                        // This is a case-insensitive substring test that lowercases both sides. A
                        // hit adds to satisfiedConditions and a miss adds nothing.
                        if (strMessageSubject.ToLower().IndexOf(strSubString.ToLower(), 0) == -1) { 
                        }
                        else
                            satisfiedConditions++;
                    }
                }
            }
            catch{
            }

            try{
                //Check Item-FolderPath
                if(folderFilterCheckBox.Checked == true){
                    numConditions++;
                    if(strMessageBody.Length > 0){
                        // The same replacement turns backslashes in the folder path into
                        // underscores. Example: "Inbox\Work" becomes "Inbox_Work", so the filter
                        // "inbox\work" fails while "inbox_work" matches.
                        strMessageBody = strMessageBody.Replace(':', '_');
                        strMessageBody = strMessageBody.Replace('*', '_');
                        strMessageBody = strMessageBody.Replace('?', '_');
			            strMessageBody = strMessageBody.Replace('>', '_');
                        strMessageBody = strMessageBody.Replace('<', '_');
                        strMessageBody = strMessageBody.Replace('|', '_');
                        strMessageBody = strMessageBody.Replace('\"', '_');
                        strMessageBody = strMessageBody.Replace('\\', '_');
                        strMessageBody = strMessageBody.Replace('/', '_');
                        strMessageBody = strMessageBody.Replace('\t', '_');
                        strMessageBody = strMessageBody.Replace('\n', '_');
                    }
                    string strSubString = folderFilterTextBox.Text.ToString();
                    if (strMessageBody.Length > 0 && strSubString.Length > 0){
                        if (strMessageBody.ToLower().IndexOf(strSubString.ToLower(), 0) == -1) { 
                        }
                        else
                            satisfiedConditions++;

                    }
                }
            }
            catch{
            }

            try{
                //Check Item-To
                if(toFilterCheckBox.Checked == true){
                    numConditions++;
                    if(strMessageTo.Length > 0){
                        // Separators such as ';' between recipients are kept, so filter text can
                        // match across several names in the DisplayTo list.
                        strMessageTo = strMessageTo.Replace(':', '_');
                        strMessageTo = strMessageTo.Replace('*', '_');
                        strMessageTo = strMessageTo.Replace('?', '_');
			            strMessageTo = strMessageTo.Replace('>', '_');
                        strMessageTo = strMessageTo.Replace('<', '_');
                        strMessageTo = strMessageTo.Replace('|', '_');
                        strMessageTo = strMessageTo.Replace('\"', '_');
                        strMessageTo = strMessageTo.Replace('\\', '_');
                        strMessageTo = strMessageTo.Replace('/', '_');
                        strMessageTo = strMessageTo.Replace('\t', '_');
                        strMessageTo = strMessageTo.Replace('\n', '_');
                    }
                    string strSubString = toFilterTextBox.Text.ToString();
                    if (strMessageTo.Length > 0 && strSubString.Length > 0){
                        if (strMessageTo.ToLower().IndexOf(strSubString.ToLower(), 0) == -1) { 
                        }
                        else
                            satisfiedConditions++;
                    }
                }
            }
            catch{
            }

            try{
                
                //Check Item-DateRange
                if (dateFilterCheckBox.Checked == true){
                    numConditions++;
                    DateTime dtStartPicked = startDatePicker.Value;
                    DateTime dtEndPicked = endDatePicker.Value;

                    // Only the calendar day of each value is compared, and the time of day is
                    // dropped from the pickers and from the message date.
                    DateTime theStartDate = new DateTime(dtStartPicked.Year, dtStartPicked.Month, dtStartPicked.Day);
                    DateTime messageDate1 = new DateTime(messageDate.Year, messageDate.Month, messageDate.Day);
                    int numComparedResult = DateTime.Compare(messageDate1, theStartDate);
                    // The start day is inclusive and the end day is exclusive. With a start of 1
                    // Jan and an end of 31 Jan, a message dated 30 Jan passes and one dated 31 Jan
                    // does not. If the end is on or before the start, no message passes.
                    if (numComparedResult >= 0) { 
                        DateTime theEndDate = new DateTime(dtEndPicked.Year, dtEndPicked.Month, dtEndPicked.Day);
                        numComparedResult = DateTime.Compare(messageDate1, theEndDate);
                        if (numComparedResult < 0){
                            satisfiedConditions ++;
                        }
                    }
                }
            }
            catch{
            }

            if(numConditions == 0)
                return true;
            else{
                // Since numConditions is above zero here, equality alone already implies at least
                // one satisfied condition.
                if(satisfiedConditions >0){
                    if(numConditions == satisfiedConditions)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the tree under parentNode from the .pst, .ost and .msg files directly in
        /// rootFolder, then recurses into subfolders that contain such a file at any depth. Every
        /// tree change is marshalled through fileTree.Invoke, so this can run off the UI thread.
        /// A subfolder whose subtree cannot be read is logged and skipped; any other exception ends
        /// the scan silently.
        /// </summary>
        private void LoadFolderTree(string rootFolder, TreeNode parentNode)
        {
            try{
            string strTemp = string.Empty;
            // Only files directly in rootFolder are listed here, and the extension test ignores
            // case.
            string[] files = Directory.GetFiles(rootFolder, "*.*", SearchOption.TopDirectoryOnly);
            for (int i0 = 0; i0 < files.Length; i0++)
            {
                if (isCancelRequested == true) break;
                                 
                strTemp = files[i0];
                if (strTemp.ToLower().EndsWith(".pst") || strTemp.ToLower().EndsWith(".ost") || strTemp.ToLower().EndsWith(".msg"))
                {
                    string newFileName = string.Empty;
                    // The node text is the part after the last backslash, so a path with no
                    // backslash gives empty node text.
                    if (strTemp.ToString().LastIndexOf('\\') != -1)
                    {
                        newFileName = strTemp.ToString().Substring(strTemp.ToString().LastIndexOf('\\') + 1);
                    }
                    if (strTemp.ToLower().EndsWith(".msg"))
                    {
                        // A .msg file gets image 3 in both states, while .pst and .ost files get
                        // image 19 unselected and image 20 selected.
                        fileTree.Invoke(new Add(Add1), new object[] { parentNode, newFileName, 3, 3 });
                    }
                    else
                    {
                        fileTree.Invoke(new Add(Add1), new object[] { parentNode, newFileName, 19, 20 });
                    }
                }

            }

            strTemp = string.Empty;
            string[] directories = Directory.GetDirectories(rootFolder, "*.*", SearchOption.TopDirectoryOnly);
            for (int i1 = 0; i1 < directories.Length; i1++)
            {
                if (isCancelRequested == true) break;
                strTemp = directories[i1];
                string newFolderName = string.Empty;
                if (strTemp.ToString().LastIndexOf('\\') != -1)
                {
                    newFolderName = strTemp.ToString().Substring(strTemp.ToString().LastIndexOf('\\') + 1);
                }
                bool isNotQue = true;
                // A folder whose path contains the marker "..GarviTorQue" (ignoring case) is
                // checked this way. If no backslash follows, counting from nine characters past
                // the marker's start, and text remains, the folder is added with image 6 and is
                // not scanned or recursed into. Otherwise it falls through to the normal scan.
                if (strTemp.IndexOf((@"..GarviTorQue"), 0, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    string temp = strTemp;
                    int iTemp = strTemp.IndexOf((@"..GarviTorQue"), 0, StringComparison.OrdinalIgnoreCase);
                    temp = temp.Substring(iTemp + 9);
                    iTemp = temp.IndexOf((@"\"), 0 );
                    if (iTemp == -1 && temp.Length > 0)
                    {
                        isNotQue = false;
                        fileTree.Invoke(new Add(Add1), new object[] { parentNode, newFolderName, 6, 6 });
                    }
                }
                if (isNotQue)
                {
                    // This scans the whole subtree just to decide whether the folder is shown. On
                    // deep trees this repeats work that the later recursion will do again. A
                    // subtree that cannot be read is logged and skipped, and the scan goes on.
                    string[] tempfiles;
                    try
                    {
                        tempfiles = Directory.GetFiles(strTemp, "*.*", SearchOption.AllDirectories);
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.Message);
                        continue;
                    }
                    if (tempfiles.Length != 0)
                    {
                        string strTempFiles = string.Empty;
                        bool isPstOstMsg = false;
                        // The loop stops at the first mail file found at any depth. strTempFiles
                        // keeps that file, and its extension then picks the folder's image. If
                        // cancellation breaks the loop before a hit, the folder is skipped.
                        for (int j = 0; j < tempfiles.Length; j++)
                        {
                            if (isCancelRequested == true) break;
                            strTempFiles = tempfiles[j];                            
                            if (strTempFiles.ToLower().EndsWith(".pst") || strTempFiles.ToLower().EndsWith(".ost") || strTempFiles.ToLower().EndsWith(".msg"))
                            {
                                isPstOstMsg = true;
                                break;
                            }
                        }
                        if (isPstOstMsg == true)
                        {
                            if (strTempFiles.ToLower().EndsWith(".msg"))
                            {
                                fileTree.Invoke(new Add(Add1), new object[] { parentNode, newFolderName, 3, 3 });
                            }
                            else if (newFolderName.IndexOf("_SENT_TO_", 0, StringComparison.OrdinalIgnoreCase) != -1) { 
                                fileTree.Invoke(new Add(Add1), new object[] { parentNode, newFolderName, 6, 6 });
                            }
                            else{
                                fileTree.Invoke(new Add(Add1), new object[] { parentNode, newFolderName, 19, 20 });
                            }
                            // folderTreeNode has just been set by Add1 to the folder node added
                            // above, so the recursion nests the folder's contents under it.
                            LoadFolderTree(strTemp, folderTreeNode);
                        }
                    }
                }

            }
        }
        catch{}
        }

        private string GetParentPath(string path)
        {
            string parentPath;
            // Example: "C:\Mail\a.pst" gives "C:\Mail". A path with no backslash is returned
            // unchanged.
            int pos = path.LastIndexOf("\\");
            parentPath = pos != -1 ? path.Substring(0, pos) : path;
            return parentPath;
        }

        #region [....onMainWindow Closing....]

        /// <summary>
        /// HandleFormClosing()
        /// This function will trigger before the form is exit..
        /// </summary>
        /// <returns>void</returns>
        private void HandleFormClosing(object sender, FormClosingEventArgs c)
        {
            try
            {
                // While workerThread is non-null, closing is cancelled after the notice. If the
                // user answers Yes, every process whose lowercased name contains "msadm" is
                // killed, kill failures are ignored, and the close goes ahead. No cancels the
                // close. An exception thrown before Cancel is set lets the close proceed.
                if( workerThread != null ){
                    string strMsg = "Closing Processing Please wait!";
                    DialogResult result = MessageBox.Show(strMsg, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                    c.Cancel = true;
                }
                else{
                    string msg = "Do you want to force close the application?";
			        DialogResult result = MessageBox.Show(msg, dialogCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			        if (result == DialogResult.Yes) {
				        Process[] processes = Process.GetProcesses();
				        for (int i = 0; i < processes.Length; i++) {
					        Process process = processes[i];
					        string processName = process.ProcessName.ToLower();
					        if (processName.Contains("msadm")) {
						        try {
							        process.Kill();
						        } catch {
						        }
					        }
				        }
			        }
			        else {
				        c.Cancel = true;
			        }
                }
            }catch{
            }
        }

        #endregion

        private void HandleResizeBegin( Object sender , EventArgs eventArgs )
        {
        }

        private void HandleResizeEnd( Object sender , EventArgs eventArgs )
        {
        }

        private void HandleSizeChanged( Object sender , EventArgs eventArgs )
        {
        }

        private void HandleUseSourceFolderChanged (object sender, System.EventArgs e){
            // Nothing happens while the subfolder checkbox is hidden. Both branches set
            // defaultFolderPath to "FromSource".
            if (includeSubfoldersCheckBox.Visible == true){
                if (includeSubfoldersCheckBox.Checked == true){
                    // Output goes beside the source: mailboxTextBox gets strSourceDirectory up to
                    // its last backslash, and browsing is disabled.
                    int pst_pos = strSourceDirectory.ToString().LastIndexOf('\\');
                    if (pst_pos != -1){
                        mailboxTextBox.Text = strSourceDirectory.Substring(0, pst_pos);
                    }
                    else
                        mailboxTextBox.Text = strSourceDirectory;

                    defaultFolderPath = "FromSource";
                    browseButton.Enabled = false;
                }

                else{
                    // When unticked, output goes to a new folder named by the current time in the
                    // pattern yyyy-MM-dd--HH-mm-ss, under exportFolderName on the desktop, and
                    // browsing is enabled again.
                    string strCurTimeFolder = DateTime.Now.ToString( "yyyy'-'MM'-'dd'--'HH'-'mm'-'ss" );
                    string curDir1 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    curDir1 = curDir1 + @"\" + exportFolderName+@"\" + strCurTimeFolder;
                    mailboxTextBox.Text = curDir1;
                    defaultFolderPath = "FromSource";
                    browseButton.Enabled = true;
                }
            }
        }
        private void OpenExternalTool (object sender, System.EventArgs e){
            try{
                // The program at the decoded path starts only if that file exists. WaitForExit
                // blocks the calling thread until the program ends, and then settings and defaults
                // are reloaded. Any exception is swallowed.
                if (File.Exists(Localization.StringDecoder.Decode(26721)))
                {
                    Process toolProcess = Process.Start(Localization.StringDecoder.Decode(26721), programArguments);
	                toolProcess.WaitForExit();
                    LoadRegistrySettings();
                    InitializeDefaults();

                }
            }catch{}
        }

        private void OpenHelpLink (object sender, System.EventArgs e){
            // There is no exception handling here, so a failure to start the decoded target
            // propagates out of the click handler.
            Process.Start(new System.Diagnostics.ProcessStartInfo(Localization.StringDecoder.Decode(5040)));
        }

        /// <summary>
        /// Must run on the UI thread. The first node ever added becomes the root regardless of
        /// parentNode. folderTreeNode is left pointing at the new node, and callers read it right
        /// after Invoke returns.
        /// </summary>
        public void Add1( TreeNode parentNode, string strNodeText, int iImage, int iSelectedImage)
        {
            // The status label shows the text of the last node added, which is how scan progress
            // appears.
            statusLabel2.Text = strNodeText + " : Processing...";
            if (fileTree.Nodes.Count == 0)
            {
                // The node key is set to the node text, and AddPathNodes relies on this when it
                // looks up existing children with ContainsKey.
                folderTreeNode = fileTree.Nodes.Add(strNodeText, strNodeText, iImage, iSelectedImage);
                folderTreeNode.Checked = true;
                fileTree.SelectedNode = fileTree.Nodes[0];
                fileTree.Focus();
            }
            else
            {
                folderTreeNode = parentNode.Nodes.Add(strNodeText, strNodeText, iImage, iSelectedImage);
                folderTreeNode.Checked = true;
            }
        }

        private void AddPathNodes (string strSubDirectoryPath, TreeNode TreeItem)
        {
            // Splits strSubDirectoryPath on forward slashes and makes sure there is a chain of
            // child nodes under TreeItem, one per segment, reusing any child whose key already
            // matches. Each call handles one segment and recurses with the rest, so the while loop
            // body runs once per call. Example: "Top/Inbox/Work" adds Top, then Inbox under Top,
            // then Work under Inbox. Any exception ends the walk silently.
            try{
            string strShortPath = string.Empty;
            bool bHasDirPoint = true;
            while (bHasDirPoint == true)
            {
                // Only forward slashes split the path, so backslashes stay inside a segment.
                int pointer = strSubDirectoryPath.IndexOf(@"/", 0);
                if (pointer != -1)
                {
                    bHasDirPoint = true;
                    strShortPath = strSubDirectoryPath.Substring(0, pointer);
                }
                else
                {
                    bHasDirPoint = false;
                    strShortPath = strSubDirectoryPath;
                }
                string strThisFolder = strShortPath;
                // Image 22 is the default. The segment is lowercased and trimmed, then tested in
                // this order, and the first match wins. Most tests need the bracketed name with a
                // leading space, such as " [sent items]", while the inbox and drafts tests also
                // accept a backslash form.
                int iImageIndex = 22;
                if (strThisFolder.ToLower().Trim().Contains(@"\inbox") || strThisFolder.ToLower().Trim().Contains(@"//inbox") || strThisFolder.ToLower().Trim().Contains(@" [inbox]") || strThisFolder.ToLower().Trim().Contains(Localization.StringDecoder.Decode(25871)))
                {
                    iImageIndex = 3;
                }
                else if (strThisFolder.ToLower().Trim().Contains(@"\drafts"))
                {
                    iImageIndex = 2;
                }
                else if (strThisFolder.ToLower().Trim().Contains(@" [sent items]"))
                {
                    iImageIndex = 4;
                }
                else if (strThisFolder.ToLower().Trim().Contains(@" [deleted items]"))
                {
                    iImageIndex = 5;
                }
                else if (strThisFolder.ToLower().Trim().Contains(@" [outbox]"))
                {
                    iImageIndex = 8;
                }
                else if (strThisFolder.ToLower().Trim().Contains(@" [contacts]"))
                {
                    iImageIndex = 17;
                }
                else if (strThisFolder.ToLower().Trim().Contains(@" [calendar]"))
                {
                    iImageIndex = 13;
                }
                else if (strThisFolder.ToLower().Trim().Contains(@" [tasks]"))
                {
                    iImageIndex = 18;
                }
                TreeNode childNode = null;
                if ((TreeItem.Nodes.ContainsKey(strThisFolder) == false))
                {
                    fileTree.Invoke(new Add(Add1), new object[] { TreeItem, strThisFolder, iImageIndex, iImageIndex });
                    // folderTreeNode is read right after Invoke returns, because Add1 sets it to
                    // the new node on the UI thread.
                    childNode = folderTreeNode;
                }
                else
                    childNode = TreeItem.Nodes[strThisFolder];
                if (bHasDirPoint)
                {
                    // Removing through the slash leaves the remaining segments. An empty
                    // remainder, from a trailing slash such as "a/", ends the walk after adding
                    // "a".
                    strSubDirectoryPath = strSubDirectoryPath.Remove(0, pointer + 1);
                    if (strSubDirectoryPath.Length > 0)
                    {
                        AddPathNodes(strSubDirectoryPath, childNode);
                        return;
                    }
                    else
                        bHasDirPoint = false;
                }
            }
            }
            catch{}
        }
    }
}
