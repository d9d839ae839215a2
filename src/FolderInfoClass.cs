namespace PSTConverterWizard
{
    /// <summary>
    /// A folder found in a store: its name and the full path of its parent folder.
    /// </summary>
    public class FolderInfoClass
    {
        public string FolderName;
        public string Parent;
    }
}
