namespace PSTConverterWizard {
    using System;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.IO;
    using Localization;

public partial class MainWindow : Form{

	/// <summary>
	/// Each source file is read into folders under mailboxTextBox.Text. That folder is then packed
	/// into tarGzPath and deleted, but only if the archive was written. A failure on one file is
	/// logged and the loop moves on to the next.
	/// </summary>
	private async void ExportToTarGz() {
		try {
			string readError = null;
			// The index i also selects srchItemDB[i], so the two lists must stay paired by
			// position. Cancelling stops before the next file, not partway through one.
			for (int i=0; i<srcMboxFiles.Count; i = (i + 1)) {
				if (cancelRequested) { break;}
				try {
					string fnameOnly = string.Empty;
					int charLoc = srcMboxFiles[i].ToString().LastIndexOf('\\');
					if (charLoc != -1){
						fnameOnly = srcMboxFiles[i].ToString().Substring(charLoc + 1);
					}
					string pstFolder = mailboxTextBox.Text;
					archiveDirectory = string.Empty;
					
					// Here the path relative to strSourceDirectory becomes archiveDirectory, and
					// output goes straight into mailboxTextBox.Text. For example, C:\mail with
					// C:\mail\a\b.mbox gives a\b.mbox. Otherwise each file gets its own subfolder
					// named after it.
					if (isLoadingTree || (fnameOnly.IndexOf(StringDecoder.Decode(37173), 0, StringComparison.OrdinalIgnoreCase) == 0)) {
						try {
							int loc = strSourceDirectory.Length;
							archiveDirectory = srcMboxFiles[i].ToString().Substring(loc + 1);
						} catch (Exception) {
							continue;
						}
					}else{
						pstFolder = mailboxTextBox.Text + StringDecoder.Decode(3353) + fnameOnly;
						DirectoryInfo dirPstFolder = System.IO.Directory.CreateDirectory(pstFolder);
						dirPstFolder = null;
					}
					await ReadFolderStructure(9, null, pstFolder, srcMboxFiles[i].ToString(), "", null, null, null, archiveDirectory, srchItemDB[i]);
					fnameOnly = null;
					pstFolder = null;
				}catch(Exception ex){ readError = ex.Message; WriteLog(ex.Message); }
			}
			
			// Put all created files in a TAR
			try {
				string folderToTar = mailboxTextBox.Text;
				SetProgressState(-1);
				Chilkat.Tar tar = new Chilkat.Tar();
				// Any failure in this block is swallowed, so the final message reflects only the
				// read results.
				bool success = tar.UnlockComponent(StringDecoder.Decode(39661));
				if (success){
					tar.WriteFormat = StringDecoder.Decode(39716);
					success = tar.AddDirRoot(folderToTar);
					if (success){
						success = tar.WriteTarGz( tarGzPath );
						if (success){
							SetProgressState(-2);
							// This runs only after WriteTarGz returned true, so a failed write
							// leaves the exported files on disk.
							System.IO.Directory.Delete(folderToTar, true);
						}
					}
				}
				folderToTar = null;
				tar = null;
			} catch {}
			
			
			// Cancellation takes priority over a read error, and readError holds only the last
			// failure's message.
			string statusmessage = ""; if (cancelRequested) { statusmessage = StringDecoder.Decode(36510); }else if (readError != null) { statusmessage = readError; }else{ statusmessage = StringDecoder.Decode(36549); }
			statusmessage = statusmessage + StringDecoder.Decode(36618) + mailboxTextBox.Text.Trim();
			string parentFolder = mailboxTextBox.Text;
			// For example, C:\out\export gives C:\out. A path with no backslash is used whole.
			int sepLoc = parentFolder.LastIndexOf('\\');
			if (sepLoc != -1){
				parentFolder = parentFolder.Substring(0, sepLoc);
			}
			try {
				string strForProcess = StringDecoder.Decode(36685) + parentFolder;
				WriteLog(strForProcess);
				if (cancelRequested) { WriteLog(StringDecoder.Decode(36724)); } else if (readError == null) { WriteLog(StringDecoder.Decode(36779)); }
				strForProcess = null;
			} catch {}
			
			ResetUiState();
			DialogResult result1 = TopMostMessageBox.Show(statusmessage, dialogCaption);
			if (useDefaultSettings) {
				statusmessage = StringDecoder.Decode(36864);
				result1 = TopMostMessageBox.Show(statusmessage, dialogCaption);
			}
			
			string strForOpenExplo = exportDirectory + StringDecoder.Decode(3996);
			if (File.Exists(strForOpenExplo)) {
				Process winExplorer = Process.Start(StringDecoder.Decode(37148), strForOpenExplo);
			}
			
			if (Directory.Exists(parentFolder)) {
				Process winExplorer1 = Process.Start(StringDecoder.Decode(37148), parentFolder);
			}
			statusmessage = null;
			parentFolder = null;
			strForOpenExplo = null;
		} 
		catch (Exception excep){
			DialogResult showResult = MessageBox.Show(excep.Message);
		}
	}
        // getting information from files and folders
        public async Task<int> ScanFoldersAsync(string folderPath, TreeNode parentNode) {  // this is only a graphical reader
            try {
                string currentPath = string.Empty;
                string[] fileEntriesOnly = System.IO.Directory.GetFiles(folderPath, StringDecoder.Decode(25579), SearchOption.TopDirectoryOnly);
                if (fileEntriesOnly.Length != 0) { // checks file enteries
                    string fnme = string.Empty; // file name
                    bool found = false;
                    for (int iTmp = 0; iTmp < fileEntriesOnly.Length; iTmp = iTmp + 1) {
                        if (isCancelRequested) { break;}
                        fnme = fileEntriesOnly[iTmp];
                        if (fnme.ToLower().EndsWith(StringDecoder.Decode(39723))) {
                            found = true;
                            break;
                        }
                    }
                    // When nothing matched, fnme still holds the last file checked, but fnameOnly
                    // is only used if found is true.
                    string fnameOnly = string.Empty;
                    int charLoc = fnme.ToString().LastIndexOf('\\');
                    if (charLoc != -1){  //Not -1
                        fnameOnly = fnme.ToString().Substring( charLoc + 1);
                    }
                    if (found) {
                        fileTree.Invoke(new Add(Add1), new object[] { parentNode, fnameOnly, 6, 6 });
                        TreeNode fileNode = folderTreeNode;
                        fileTree.Invoke(new Add(Add1), new object[] { fileNode, StringDecoder.Decode(39730), 2, 2 });
                        fileNode = folderTreeNode;
                        fileNode = null;
                    }
                    fnme = null;
                    fnameOnly = null;
                }
                currentPath = string.Empty;
                string[] subDirectories = System.IO.Directory.GetDirectories(folderPath, StringDecoder.Decode(25579), SearchOption.TopDirectoryOnly);
                for (int iTmp2 = 0; iTmp2 < subDirectories.Length; iTmp2++) {
                    if (isCancelRequested) { break;}
                    currentPath = subDirectories[iTmp2];
                    string folderName = string.Empty;
                    int charLoc = currentPath.ToString().LastIndexOf('\\');
                    if (charLoc != -1){  //Not -1
                        folderName = currentPath.ToString().Substring( charLoc + 1);
                    }
                    bool proceedFolder = true;
                    // Exceptions
                    if (folderName.Contains(StringDecoder.Decode(39747))) { proceedFolder = false; }
                    if (proceedFolder) {
                        try {
                            // AllDirectories lists the subfolder when any descendant holds a
                            // matching file. A listing error is logged and only that subfolder is
                            // skipped.
                            fileEntriesOnly = System.IO.Directory.GetFiles(currentPath, StringDecoder.Decode(25579), SearchOption.AllDirectories);
                        } catch (Exception ex) { WriteLog(ex.Message); continue; }
                        if (fileEntriesOnly.Length != 0) { // checks file enteries
                            string fnme = string.Empty; // file name
                            bool foundNested = false;
							int l=0;
							for (l=0; l < fileEntriesOnly.Length; l++){
								if (isCancelRequested) { break;}
								fnme = fileEntriesOnly[l];
								if (fnme.ToLower().EndsWith(StringDecoder.Decode(39723))) {
									foundNested = true;
									break;
								}
							}
							if (foundNested) {
								fileTree.Invoke(new Add(Add1), new object[] { parentNode, folderName, 6, 6 });
								TreeNode n0 = folderTreeNode;
								// The method contains no await, so this call runs to completion
								// before the loop continues. The returned Task is not used.
								Task<int> task = ScanFoldersAsync(currentPath, n0);
								n0 = null;
							}
                            fnme = null;
                        }
                    }
                    folderName = null;
                }
                currentPath = null;
                fileEntriesOnly = null;
                subDirectories = null;
            } catch { }
            return 1;
        }
    }
}
