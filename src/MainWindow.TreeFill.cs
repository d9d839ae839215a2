/*
 * Handles the submit button by rebuilding the source tree. It clears a temp work folder, then adds
 * a machine-name root and a source-directory node to fileTree. Each picked file goes under these
 * as a node, or a folder scan fills them in. Nodes are added through Invoke of Add1. After each
 * call, folderTreeNode is read and used as the parent for the next level. OnTreeFillCompleted ends
 * each branch. The one exception is when the file picker returns no names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Localization;


namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Delegate shapes used to marshal tree, progress and message updates onto the UI thread.
        /// Only Add is used in this part of the class.
        /// </summary>
        public delegate void Add(TreeNode treeNodes, string strSource, int iImage, int yImage);
        public delegate void _FillTree();
        private delegate void ProgressTotalHandler(int Total);
        private delegate void StartWorkerDelegate();
        private delegate void ProgressDelegate(int Total);
        private delegate void AddFolderHandler(TreeNode treeNodes, string strFolderName);
        private delegate void ScreenHandler(int iScreenNo);
        private delegate void MessageDelegate(string strMessage, bool blShow);
        private delegate void RefreshHandler();
        private delegate void AddContainerHandler(TreeNode hRoot, int iParentContainerID, int iAccountID);
        private delegate void CompleteHandler();
        private delegate void ResetHandler();
        private delegate void ProgressHandler(int Total);
        private delegate void MailboxTextDelegate(string strPath);
        private delegate void SetBusyIndicatorVisibleDelegate(bool blShow);


        /// <summary>
        /// Clears the temp work folder, then fills fileTree either from the files picked in
        /// openPstDialog or by scanning a folder. A failure is shown, and the fill is completed.
        /// </summary>
        private async void btnSubmit_Click(object sender, EventArgs e)
        {
            // GetTempPath returns a path that ends with a separator, so the folder name is
            // appended directly.
            string tempPath = System.IO.Path.GetTempPath();
            tempPath += "PSTConverter";

            try
            {
                // Determine whether the directory exists.
                if (!Directory.Exists(tempPath))
                {
                    // Try to create the directory.
                    DirectoryInfo di = Directory.CreateDirectory(tempPath);
                }
                else
                {
                    // An existing folder is deleted recursively and then recreated, so each run
                    // starts empty. Any IO failure here is ignored by the empty catch, and the
                    // fill still goes ahead.
                    Directory.Delete(tempPath, true);
                    DirectoryInfo di = Directory.CreateDirectory(tempPath);

                }
            }
            catch { }



            try
            {
                // Resets the stop flag and clears nodes from any earlier run before building the
                // new tree.
                isStopRequested = false;
                loadedNodes.Clear();

                if (filesPicked)
                {
                    string sFileName = string.Empty;
                    string[] fileNames = openPstDialog.FileNames;
                    int iCount = fileNames.Length;
                    if (fileNames.Length != 0)
                    {
                        // The source directory is the part of the first picked path before its
                        // last backslash. If that path has no backslash, no nodes are added, but
                        // completion still runs.
                        int iPos = fileNames[0].LastIndexOf('\\');
                        if (iPos != -1)
                        {
                            strSourceDirectory = fileNames[0].Substring(0, iPos);
                            fileTree.Invoke(new Add(Add1), null, System.Environment.MachineName, 21, 21);
                            TreeNode tRoot = folderTreeNode;
                            fileTree.Invoke(new Add(Add1), tRoot, strSourceDirectory, 0, 0);
                            tRoot = folderTreeNode;
                            for (int i = 0; i < iCount; i++)
                            {
                                try
                                {
                                    isLoadingTree = true;
                                    sFileName = fileNames[i];
                                    string strName = string.Empty;
                                    int iNamePos = sFileName.LastIndexOf('\\');
                                    if (iNamePos != -1)
                                        strName = sFileName.Substring(iNamePos + 1);
                                    // Names longer than five characters have their last five
                                    // characters compared with decoded string 38300. On a match,
                                    // Replace removes every occurrence of that text from the name,
                                    // not only the suffix.
                                    if (strName.Length > 5)
                                    {
                                        string strExt = strName.Substring(strName.Length - 5, 5);
                                        if (strExt == StringDecoder.Decode(38300))
                                            strName = strName.Replace(StringDecoder.Decode(38300), "");
                                    }
                                    // Each file gets a node with images 19/20 under the directory
                                    // node. The file node then gets a child labelled with decoded
                                    // string 39730.
                                    fileTree.Invoke(new Add(Add1), tRoot, strName, 19, 20);
                                    fileTree.Invoke(new Add(Add1), folderTreeNode, StringDecoder.Decode(39730), 2, 2);
                                }
                                catch { }
                            }
                        }
                        // The dialog's FileName is reset to the first pick, and that path becomes
                        // currentPath.
                        openPstDialog.FileName = fileNames[0];
                        currentPath = openPstDialog.FileName;
                        OnTreeFillCompleted();
                    }
                }
                else
                {
                    // In directory mode, any running process whose lowercased name contains
                    // "notes" stops the fill. A message is shown and completion runs before
                    // returning. If the process list can't be read, the check is skipped.
                    if (directoryModeRadio.Checked == true)
                    {
                        try
                        {
                            var allprocess = Process.GetProcesses();
                            for (int i = 0; i < allprocess.Length; i++)
                            {
                                var p = allprocess[i];
                                string pName = p.ProcessName.ToLower();
                                if (pName.Contains("notes"))
                                {
                                    isStopRequested = true;
                                    var message = "You have selected Lotus Notes destination but Notes is running. Please close Notes and Restart";
                                    MessageBox.Show(message, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Question);
                                    OnTreeFillCompleted();
                                    return;
                                }
                            }
                            allprocess = null;
                        }
                        catch
                        {

                        }

                    }
                    fileTree.Invoke(new Add(Add1), null, System.Environment.MachineName, 21, 21);
                    TreeNode t1 = folderTreeNode;
                    fileTree.Invoke(new Add(Add1), t1, strSourceDirectory, 0, 0);
                    t1 = folderTreeNode;



                    // These collections are emptied before the scan so results from an earlier run
                    // don't mix in.
                    folderNames.Clear();
                    messageIds.Clear();
                    storeContainers.Clear();

                    // Scans the path held in logTextBox.Text, adding nodes under the
                    // source-directory node. Completion runs only after the scan finishes.
                    await ScanFoldersAsync(logTextBox.Text, t1);

                    OnTreeFillCompleted();


                    t1 = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping either mode is shown to the user, and completion still
                // runs.
                MessageBox.Show(ex.Message, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                OnTreeFillCompleted();
            }
        }
    }

    /// <summary>
    /// Adds a TreeNode helper that removes a node's checkbox through a raw Win32 tree-view message.
    /// </summary>
    public static class TreeViewExtensions
    {
        
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, ref TreeViewItemInfo lp);

        /// <summary>
        /// Field order and packing must match the native TVITEM structure, or SendMessage would
        /// read the wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 8)]
        private struct TreeViewItemInfo
        {
            public int Mask;
            public IntPtr ItemHandle;
            public int State;
            public int StateMask;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Text;
            public int TextMax;
            public int Image;
            public int SelectedImage;
            public int Children;
            public IntPtr LParam;
        }

        private const int TVIF_STATE = 8;
        private const int TVIS_STATEIMAGEMASK = 61440;
        private const int TV_FIRST = 4352;
        /// <summary>
        /// TVM_SETITEM equals TV_FIRST + 63, that is 4352 + 63.
        /// </summary>
        private const int TVM_SETITEM = 4415;

        /// <summary>
        /// Sets only the state-image bits (mask 0xF000) to zero, which clears the image used to
        /// draw the checkbox. The node must already belong to a TreeView with a created handle.
        /// </summary>
        public static void HideCheckBox(this TreeNode node)
        {
            TreeViewItemInfo tvi = new TreeViewItemInfo();
            tvi.ItemHandle = node.Handle;
            tvi.Mask = TVIF_STATE;
            tvi.StateMask = TVIS_STATEIMAGEMASK;
            tvi.State = 0;
            SendMessage(node.TreeView.Handle, TVM_SETITEM, IntPtr.Zero, ref tvi);
        }
    }
}
