/*
 * Holds the state and controls of a step-by-step mail conversion wizard. At construction it builds
 * the controls, shows the first step, reads per-user settings from the registry and adds three
 * columns to the paths grid. LoadRegistrySettings builds a registry subkey path by running a
 * decoded string's UTF-8 bytes through GetBytes (XOR with 10) and prefixing a second decoded
 * string, then opens that key under the current user hive. From the key it takes an installation
 * path and an export directory, creating the directory when it is missing and falling back to the
 * installation path when no directory is set. It then uses two more values to set
 * useDefaultSettings and isNewOutlookFormat. Those two flags choose the window title and whether
 * the connect and disconnect buttons stay visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using Domino;
using System.Threading;
using EseView;
using Microsoft.Win32;

//Email API
using Aspose.Email.Common;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Mbox.Options;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.PersonalInfo;
using Chilkat;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        private EseView.MainViewModel ViewModel = new EseView.MainViewModel();
        private int layoutIndex;
        private Contact[] contacts;
        private Chilkat.Imap chilkatImap;
        private Aspose.Email.Clients.Imap.ImapClient imapSession;
        private TreeNode folderTreeNode;
        private int pstSplitSizeIndex;
        private FolderInfo pstFolder;
        private bool isPstSplit;
        private string exportFolderPath;
        private string sourcePath;
        private string outputPath;
        private string storeDisplayName;
        private NotesSession notesSession;
        private NotesDatabase notesMailDatabase;
        private NotesDatabase notesAddressDatabase;
        private NotesDatabase notesArchiveDatabase;
        private string notesServerName;
        private string sourceFileName;
        private string targetFolderName;

        //Exchange Variables 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Aspose.Email.Clients.Exchange.WebService.IEWSClient ewsClient;
        private ExchangeMailboxInfo currentMailboxInfo;
        private ExchangeMailboxInfo archiveMailbox;
        private ExchangeFolderInfo selectedExchangeFolder;
        public List<string> ListSelectedPath;
        private int nameOrder;
        private int exportMode;
        public String strSourceDirectory;
        private bool cancelRequested;
        private Thread workerThread;
        private string currentFolderName;
        private Thread exportThread;
        private TreeNode selectedTreeNode;
        private bool useDefaultSettings;
        private bool isNewOutlookFormat;

        private TabControl mainTabControl;
        private TabPage mainTabPage;
        private Button startButton;
        private ImageList treeImageList;
        private RichTextBox infoRichTextBox;
        private Button cancelButton;
        private Panel headerPanel;
        private Label headerLabel;
        private Panel filePanel;
        private Panel optionsPanel;
        private Label optionsLabel;
        private Panel destinationPanel;
        private Label destinationLabel;
        private Panel progressPanel;
        private Label progressLabel;
        private Button actionButton;
        private Label statusLabel;
        private Panel footerPanel;
        private ToolStripMenuItem fileMenuItem;
        private ToolStripSeparator fileMenuSeparator;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripSeparator exitMenuSeparator;
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem saveMenuItem;
        private ToolStripSeparator saveMenuSeparator;
        private ToolStripMenuItem helpMenuItem;
        private ToolStripMenuItem aboutMenuItem;
        private ContextMenuStrip treeContextMenu;
        private TabPage aboutTabPage;
        private Label aboutTitleLabel;
        private LinkLabel websiteLinkLabel;
        private Label versionLabel;
        private LinkLabel supportLinkLabel;
        private Label copyrightLabel;
        private Label authorLabel;
        private Label licenseLabel;
        private Label contactLabel;
        private LinkLabel donateLinkLabel;
        private FolderBrowserDialog folderBrowser;
        private SaveFileDialog saveFileDialog;
        private OpenFileDialog openMboxDialog;
        private BackgroundWorker scanWorker;
        private Panel mainPanel;
        private ComboBox folderCombo;
        private Label folderLabel2;
        private Label sourceFileLabel;
        private TextBox userNameTextBox;
        private Label outputLabel;
        private TextBox passwordTextBox;
        private Button browseButton;
        private Label mailboxLabel;
        private Label passwordLabel;
        private ComboBox formatCombo;
        private TextBox mailboxTextBox;
        private Label serverLabel;
        private ProgressBar exportProgressBar;
        private Panel exportPanel;
        private Panel logPanel;
        private TextBox logTextBox;
        private TreeView fileTree;
        private Label folderLabel;
        private Label itemCountLabel;
        private Label selectedLabel;
        private CheckBox includeSubfoldersCheckBox;
        private Button connectButton;
        private Button disconnectButton;
        private Button browseButton2;
        private BackgroundWorker exportWorker;
        private Button browseSourceButton;
        private OpenFileDialog openPstDialog;
        private Label messageLabel;
        private CheckBox includeDeletedCheckBox;
        private CheckBox includeAttachmentsCheckBox;
        private ComboBox pstSplitSizeComboBox;
        private CheckBox overwriteCheckBox;
        private TextBox filterTextBox;
        private Label filterLabel;
        private TextBox domainTextBox;
        private Label domainLabel;
        private CheckBox splitFilesCheckBox;
        private CheckBox compressCheckBox;
        private Label formatLabel;
        private RadioButton directoryModeRadio;
        private RadioButton fileModeRadio;
        private Label modeLabel;
        private CheckBox allMailboxesCheckBox;
        private ComboBox dateModeComboBox;
        private CheckBox attachmentFilterCheckBox;
        private TabPage resultsTabPage;
        private DataGridViewTextBoxColumn nameColumn;
        private DataGridViewTextBoxColumn pathColumn;
        private DataGridViewButtonColumn removeColumn;
        private ContextMenuStrip gridContextMenu;
        private Panel gridPanel;
        private Panel gridButtonPanel;
        private Button addButton;
        private Button deleteButton;
        private GroupBox pathsGroupBox;
        private DataGridView pathsDataGridView;
        private Label pathsLabel;
        private CheckBox hasFilesCheck;
        private ImageList smallImageList;
        private ImageList largeImageList;
        private GroupBox optionsGroupBox;
        private Button cancelButton2;
        private Label statusLabel2;
        private ProgressBar timeProgressBar;
        private Label etaLabel;
        private ComboBox formatCombo2;
        private LinkLabel helpLinkLabel;
        private TabPage settingsTabPage;
        private CheckBox filterEnabledCheck;
        private Panel filterPanel;
        private CheckBox autoStartCheckBox;
        private CheckBox minimizeCheckBox;
        private CheckBox optionEightCheck;
        private CheckBox optionSevenCheck;
        private Button saveFilterSettingsButton;
        private Button loadFilterSettingsButton;
        private TextBox attachmentsBox;
        private CheckBox attachmentsFilterCheck;
        private Label prefixLabel;
        private TextBox bccBox;
        private CheckBox bccFilterCheck;
        private Label suffixLabel;
        private Button clearCcButton;
        private TextBox ccBox;
        private CheckBox ccFilterCheck;
        private Label dateLabel;
        private CheckBox folderFilterCheckBox;
        private Label logLabel;
        private TextBox folderFilterTextBox;
        private CheckBox dateFilterCheckBox;
        private TextBox toFilterTextBox;
        private DateTimePicker endDatePicker;
        private TextBox subjectFilterTextBox;
        private DateTimePicker startDatePicker;
        private CheckBox filterBySubjectCheckBox;
        private CheckBox toFilterCheckBox;
        private OpenFileDialog openConfigDialog;
        private SaveFileDialog saveConfigDialog;
        private Label footerLabel;

        private bool isStopRequested = false;
        /// <summary>
        /// Assigned by a field initializer, so it is set before the constructor body runs and
        /// before LoadRegistrySettings reads anything.
        /// </summary>
        private string exportFolderName = Localization.StringDecoder.Decode(3497);
        private int retryCount = 0;
        private int errorCount = 0;
        /// <summary>
        /// Starts empty so that LoadRegistrySettings can use a length of zero to tell that no
        /// export directory came from the registry.
        /// </summary>
        private string exportDirectory = string.Empty;
        private string archiveDirectory = string.Empty;

        LinkedList<StoreAccountsTable> storeAccounts = new LinkedList<StoreAccountsTable>();
        LinkedList<StoreDBContainersTableCal> calendarContainers = new LinkedList<StoreDBContainersTableCal>();
        LinkedList<AppointmentRecord> storeRecords = new LinkedList<AppointmentRecord>();
        LinkedList<StoreDBContainersTable> storeContainers = new LinkedList<StoreDBContainersTable>();
        LinkedList<StoreMessagesTable> storeMessages = new LinkedList<StoreMessagesTable>();

        List<int> folderIds = new List<int>();
        List<string> folderNames = new List<string>();
        List<int> messageIds = new List<int>();
        List<int> entryOffsets = new List<int>();
        List<int> checkedIndexes = new List<int>();
        /// <summary>
        /// Starts at -1, below any valid list index, so no entry counts as selected until one is
        /// assigned.
        /// </summary>
        private int lastSelectedIndex = -1;
        bool isLoadingTree = false;
        private int nodeCounter = 0;
        bool isUiEnabled = true;
        Thread loadThread = null;
        List<TreeNode> loadedNodes = new List<TreeNode>();
        private MboxrdStorageWriter mboxWriter = null;
        private List<string> storeFolderNames = new List<string>();
        private List<string> mailboxUsers = new List<string>();
        bool isPaused = false;
        bool isAborted = false;
        private string defaultOutputPath = string.Empty;
        int exportedCount = 0;
        System.Random randomGenerator = new System.Random();
        bool isPreviewing = false;
        public string strInstallationPath = string.Empty;
        private string configFilePath = string.Empty;
        private string helpFilePath = string.Empty;
        /// <summary>
        /// 993 is the standard port for IMAP over TLS.
        /// </summary>
        int defaultPort = 993;
        string serverHost = string.Empty;
        string serverUser = string.Empty;
        string serverPassword = string.Empty;
        string mailboxPath = string.Empty;
        string tempFileName = string.Empty;
        string outputFileName = null;
        string currentPath = string.Empty;
        private List<FolderInfoClass> folderInfos = new List<FolderInfoClass>();
        bool filesPicked = false;
        int pstPartNumber = 0;
        private PersonalStorage pstStorage = null;
        private string selectedFolderPath = string.Empty;
        public ArrayList srcMboxFiles = new ArrayList();
        public List<TreeNode> srchItemDB = new List<TreeNode>();
        bool isMailboxLoaded = false;
        private string searchText = string.Empty;
        private string tarGzPath = string.Empty;
        public bool blNsfURL = false;
        private string notesDataPath = string.Empty;
        private string notesIniPath = string.Empty;
        private string defaultFolderPath = string.Empty;
        private bool isCancelRequested = false;
        private string windowTitleSuffix = string.Empty;
        private string programArguments = string.Empty;
        private string dialogCaption = string.Empty;
        private int currentStep = 1;
        /// <summary>
        /// Created but not started, so it reports zero elapsed time until Start is called.
        /// </summary>
        Stopwatch elapsedTimer = new Stopwatch();
        private IContainer components = null;

        /// <summary>
        /// The order matters here. InitializeComponent must run first because every later line
        /// reads or writes controls it creates, and LoadRegistrySettings hides buttons and sets the
        /// window title.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The Rtf setter expects valid RTF content; text that is not valid RTF makes it throw,
            // and this constructor has no handler for that.
            infoRichTextBox.Rtf = Localization.StringDecoder.Decode(31194);
            // currentStep is initialised to 1, so the wizard always opens on its first step.
            ShowStep(currentStep);
            LoadRegistrySettings();

            // AddRange appends the columns in array order, so the grid shows name, then path, then
            // the remove button column.
            pathsDataGridView.Columns.AddRange(new DataGridViewColumn[]
            {
                nameColumn,
                pathColumn,
                removeColumn,
            });
        }

        /// <summary>
        /// Gets and sets the Exchange web service client with no checks, so it returns null until a
        /// caller assigns one.
        /// </summary>
        public Aspose.Email.Clients.Exchange.WebService.IEWSClient Client
        {
            get { return ewsClient; }
            set { ewsClient = value; }
        }

        /// <summary>
        /// Returns true on every path, even when registry access throws, because each failure is
        /// caught and swallowed. Callers therefore cannot tell from the result whether settings
        /// were read. Its effects are the installation and export paths, the two format flags, the
        /// window title and the connect button visibility.
        /// </summary>
        private bool LoadRegistrySettings()
        {
            // Both flags are set to true before any registry access, so a missing key or an early
            // exception leaves the default-settings branch in force.
            useDefaultSettings = true;
            isNewOutlookFormat = true;
            string k1 = Localization.StringDecoder.Decode(2072);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(k1);
            // The decoded string's bytes are XOR-ed with 10 to produce the subkey name that is
            // opened below.
            byte[] blResult = GetBytes(bytes, 10);
            programArguments = System.Text.Encoding.UTF8.GetString(blResult);
            // The second decoded string is prepended, so programArguments holds the full subkey
            // path relative to the current user hive.
            programArguments = Localization.StringDecoder.Decode(2103) + programArguments;
            try
            {
                //checking only for current user reg type migration
                RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(programArguments);
                if (currentUserKey != null)
                {
                    object regValForLicenseCheck;
                    // Each value is read inside its own try block, so a failure on one value does
                    // not stop the reads that follow.
                    try
                    {
                        object installPathValue = currentUserKey.GetValue(Localization.StringDecoder.Decode(2122));

                        // A null value and an empty string are both ignored, which leaves
                        // strInstallationPath at its empty default.
                        if (installPathValue != null && installPathValue.ToString() != "")
                        {
                            strInstallationPath = installPathValue.ToString();
                        }
                    }
                    catch
                    {

                    }
                    try
                    {
                        object directoryValue = currentUserKey.GetValue(Localization.StringDecoder.Decode(2139));

                        if (directoryValue != null && directoryValue.ToString() != "")
                        {
                            exportDirectory = directoryValue.ToString();
                            // If CreateDirectory throws, for example on an invalid path, the catch
                            // swallows it and exportDirectory still keeps the registry value.
                            if (!Directory.Exists(exportDirectory))
                            {
                                //create the directory if not exists
                                Directory.CreateDirectory(exportDirectory);
                            }
                        }
                    }
                    catch
                    {

                    }

                    try
                    {
                        // Falls back to the installation path only when no export directory was
                        // read. If that path is also empty, exportDirectory stays empty.
                        if (exportDirectory.Length == 0)
                        {
                            exportDirectory = strInstallationPath;
                        }
                    }
                    catch
                    {

                    }
                    // This read is not wrapped in its own try, so an exception here goes to the
                    // outer catch. Both flags then keep the values they held at that moment.
                    regValForLicenseCheck = currentUserKey.GetValue(Localization.StringDecoder.Decode(2154));
                    if (regValForLicenseCheck != null && regValForLicenseCheck.ToString() != "")
                    {
                        // When the first value is present, both flags are cleared before the
                        // second value is checked. If the second value is missing, the result is
                        // useDefaultSettings false and isNewOutlookFormat false.
                        useDefaultSettings = false;
                        isNewOutlookFormat = false;
                        regValForLicenseCheck = currentUserKey.GetValue(Localization.StringDecoder.Decode(2181));
                        if (regValForLicenseCheck != null && regValForLicenseCheck.ToString() != "")
                        {

                            string k2 = string.Empty;
                            k2 = regValForLicenseCheck.ToString();
                            // Only an exact match with one of the two decoded strings changes the
                            // flag. Any other text leaves isNewOutlookFormat false, because it was
                            // cleared just above.
                            if (k2 == Localization.StringDecoder.Decode(2190))
                                isNewOutlookFormat = false;
                            else if (k2 == Localization.StringDecoder.Decode(2193))
                                isNewOutlookFormat = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Three outcomes are possible: default settings, non-default with the new format, or
            // non-default with the old format. Each gives a different title, while dialogCaption
            // gets the same decoded string in both branches.
            if (useDefaultSettings)
            {
                dialogCaption = Localization.StringDecoder.Decode(2196);
                windowTitleSuffix = Localization.StringDecoder.Decode(2295);
            }
            else
            {
                dialogCaption = Localization.StringDecoder.Decode(2196);
                if (isNewOutlookFormat)
                    windowTitleSuffix = Localization.StringDecoder.Decode(2420);
                else
                    windowTitleSuffix = Localization.StringDecoder.Decode(2558);

                // The buttons are hidden only in the non-default branch. In the default branch
                // they keep whatever visibility InitializeComponent gave them.
                connectButton.Visible = false;
                disconnectButton.Visible = false;
            }
            // windowTitleSuffix is assigned in every branch above, so the form title is always
            // replaced here.
            this.Text = windowTitleSuffix;
            return true;
        }
        
        /// <summary>
        /// Returns a new array of the same length in which each byte is XOR-ed with iValue; the
        /// input array is left unchanged. Applying it twice with the same iValue gives back the
        /// original bytes. For example, 0x41 ^ 10 gives 0x4B, and 0x4B ^ 10 gives 0x41. An empty
        /// input returns an empty array.
        /// </summary>
        public byte[] GetBytes(byte[] szData, int iValue)
        {
            byte[] szRet = new byte[szData.Length];
            for (int i = 0; i < szData.Length; i++)
            {
                // The XOR result is an int, and Convert.ToByte throws OverflowException if it
                // falls outside 0 to 255. That happens, for example, when iValue is 256 (0x41 ^
                // 256 = 321) or when iValue is negative. Values from 0 to 255, such as the 10 used
                // above, always stay in range.
                szRet[i] = System.Convert.ToByte(szData[i] ^ iValue);
            }
            return szRet;
        }
    }
}
