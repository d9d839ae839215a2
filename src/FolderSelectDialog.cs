using System;
using System.Windows.Forms;

namespace FolderSelect
{
    /// <summary>
    /// Lets the user pick a folder; FileName is the chosen folder.
    /// </summary>
    public class FolderSelectDialog
    {
        private readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

        public string FileName
        {
            get { return dialog.SelectedPath; }
        }

        public bool ShowDialog(IntPtr hWndOwner)
        {
            return dialog.ShowDialog(Control.FromHandle(hWndOwner)) == DialogResult.OK;
        }
    }
}
