/*
 * Resolves a destination folder for one calendar source and then turns the rows of a storage
 * database into appointments placed there. Folder resolution walks the backslash-separated path in
 * MailboxName one segment at a time, creating or reusing PST subfolders, Exchange folders through
 * Client, or directories on disk, and then writes the results back into the method's folder
 * values. The row phase opens a database whose path is derived from FileName through ViewModel. It
 * drops rows that repeat an earlier row's summary, start and end, and round-trips each remaining
 * row through an ICS file in a scratch folder under the temp directory. The MAPI calendar item
 * loaded back from that file goes to the writer for the chosen target. Shared form state changes
 * along the way: lookup lists and storeRecords are cleared, cancel flags and filters are checked
 * per row, and mboxWriter and selectedFolderPath are left set when Index is 12.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using Aspose.Email;
using Aspose.Email.Calendar;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;

using Localization;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Converts the calendar rows of one source database into the target chosen by Index and
        /// returns 1 when processing ran to the end. Index 0 adds items to a PST folder, 9 writes
        /// ICS files, 10 creates Notes documents, 11 and 24 go to an Exchange mailbox through
        /// Client, 12 opens an mbox writer, and 19 appends CalendarToCsvLine output to a file. It
        /// returns 0 early when FileName already exists, when Index is 18 or 21, when the
        /// storage database cannot be found, or after logging an error that ends it. The folder
        /// arguments are copied into locals and written back after the folder tree is built, so
        /// everything below uses the resolved target folder.
        /// </summary>
        async Task<int> ConvertStoreCalendar(string FileName, string MailboxName, int Index, FolderInfo PstFolder, string FolderPath, ExchangeFolderInfo ExchangeFolder)
        {
            // Everything below runs inside this try. An exception that no inner handler catches,
            // such as one from File.GetAttributes, is written with WriteLog and makes the result
            // 0, so a return of 0 covers both skipped inputs and failures.
            try
            {
                // An output that already exists counts as done. The call returns 0 before the
                // scratch folder is reset, before any shared list is cleared and before any target
                // folder is created, so a rerun over the same name touches nothing.
                if (File.Exists(FileName))
                {
                    return 0;
                }
                // Path.GetTempPath returns a path that ends in a directory separator, so appending
                // the literal name gives a subfolder of the temp directory, for example C:\Temp\
                // becomes C:\Temp\PSTConverterWizard. The same folder is rebuilt again before the
                // row loop and deleted once the rows are done.
                string OutputFolderPath = Path.GetTempPath();

                OutputFolderPath = OutputFolderPath + "PSTConverterWizard";

                try
                {
                    // An existing folder is deleted recursively and recreated, so the run starts
                    // with an empty scratch folder and no ICS file left from an earlier run is
                    // read back as one of this run's items. Any IO error, such as a file still
                    // held open, is swallowed, and the method goes on with whatever the folder
                    // holds.
                    if (!Directory.Exists(OutputFolderPath))
                        Directory.CreateDirectory(OutputFolderPath);
                    else
                    {
                        Directory.Delete(OutputFolderPath, true);
                        Directory.CreateDirectory(OutputFolderPath);
                    }
                }
                catch { }

                // ItemSubject ends up holding the last path segment that the disk branches leave
                // in BccText. The PST, Exchange, Index 22 and Index 12 branches leave it empty.
                string ItemSubject = string.Empty;
                FolderInfo SourceFolder = PstFolder;
                string FolderName = FolderPath;
                // ExchangeSourceFolder keeps the passed-in Exchange folder unless a lookup or
                // creation in the Exchange branch assigns it. When every such call throws before
                // assigning, items are appended to the folder that was passed in.
                ExchangeFolderInfo ExchangeSourceFolder = ExchangeFolder;
                // IsCalendar and IsContacts choose between the appointment, contact and
                // plain-folder paths in the Exchange branch, and they also guard Index 18 and the
                // row phase. With the values set here, only the appointment paths and the row
                // phase are taken.
                bool IsCalendar = true;
                bool IsContacts = false;
                // OutputStream is the file stream underneath the mboxWriter field for Index 12. It
                // is closed and cleared before each new mbox file is opened, so this method holds
                // at most one such stream at a time.
                FileStream OutputStream = null;
                // StorageDbPath is filled in just before the row loop from FileName. It names the
                // database that ViewModel opens and reads.
                string StorageDbPath = string.Empty;
                // This reads the attributes of strSourceDirectory. If that path does not exist,
                // the exception skips the whole method through the outer catch, which logs it and
                // returns 0 without converting anything.
                FileAttributes FileAttributeFlags = File.GetAttributes(strSourceDirectory);
                // TargetDirectory takes the text after the last backslash of strSourceDirectory,
                // so C:\data\mail gives mail, and a path with no backslash leaves it empty.
                // ItemCount serves here only as a scratch index and is set again before every loop
                // that depends on it.
                string TargetDirectory = string.Empty;
                int ItemCount = strSourceDirectory.LastIndexOf('\\');
                if (ItemCount != -1)
                {
                    TargetDirectory = strSourceDirectory.Substring(ItemCount + 1);
                }
                string ErrorText = string.Empty;
                // ErrorText gets the bare file name of FileName the same way, so C:\out\a.db gives
                // a.db.
                ItemCount = FileName.LastIndexOf('\\');
                if (ItemCount != -1)
                {
                    ErrorText = FileName.Substring(ItemCount + 1);
                }
                // These shared collections are cleared on every call that gets past the existence
                // check, so lookup entries from the previous conversion never mix with this one.
                // storeRecords, which drives duplicate detection, is cleared separately just
                // before the row loop.
                entryOffsets.Clear();
                checkedIndexes.Clear();
                folderNames.Clear();
                messageIds.Clear();
                folderIds.Clear();
                storeMessages.Clear();
                // SourcePath ends up equal to MailboxName. The Exchange branch searches it for a
                // marker, and the Notes branch files each document into a folder of that name.
                string SourcePath = string.Empty;

                try
                {
                    // Because IsContacts is false, Index 18 always returns 0 here. This happens
                    // after the shared lists were cleared but before the status text changes or
                    // any folder is created.
                    if (Index == 18 && !IsContacts)
                    {
                        return 0;
                    }
                    string SenderAddress = MailboxName;
                    // These assignments copy the holding values back into the parameters, which
                    // still hold the same values at this point. Every walk below therefore starts
                    // from the folder or path that was passed in.
                    PstFolder = SourceFolder;
                    FolderPath = FolderName;
                    SourcePath = SenderAddress;
                    string RecipientText = SourcePath;
                    // Names longer than 40 characters are cut to their last 40 for the status
                    // display, and a decoded prefix is put in front. For a 55-character name,
                    // Remove(0, 15) drops the first 15 characters and keeps 40. A name of 40
                    // characters or fewer is shown as it is.
                    if (RecipientText.Length > 40)
                    {
                        RecipientText = RecipientText.Remove(0, RecipientText.Length - 40);
                        RecipientText = StringDecoder.Decode(5174) + RecipientText;
                    }
                    // The display text is stored in the shared currentFolderName field before
                    // SetStatusMessage is called with -2. Inside the row loop, SetStatusMessage
                    // gets the running item count instead.
                    currentFolderName = RecipientText;
                    SetStatusMessage(-2);
                    // BccText is the remaining folder path, and each branch consumes it one
                    // backslash-separated segment at a time. ItemCount starts at 1 so that each
                    // while loop below is entered at least once; the first IndexOf inside the loop
                    // overwrites it.
                    string BccText = MailboxName;
                    ItemCount = 1;

                    // For a PST target, each segment of the path becomes a subfolder one level
                    // below the previous one. A\B\C ends with PstFolder at C, under B, under A,
                    // inside the passed-in folder. Existing subfolders are reused and missing ones
                    // are created.
                    if (Index == 0)
                    {
                        while (ItemCount != -1)
                        {
                            // IndexOf gives the position of the next backslash. It returns -1 when
                            // BccText holds only the last segment, which the else part handles
                            // before breaking out of the loop.
                            ItemCount = BccText.IndexOf('\\');
                            if (ItemCount != -1)
                            {
                                // For a BccText of A!1\B, ItemCount is 3 and the segment taken
                                // here is A!1.
                                string SubjectText = BccText.Substring(0, ItemCount);
                                try
                                {
                                    // The segment is cut back to the last occurrence of the
                                    // decoded marker. When the marker is absent, LastIndexOf
                                    // returns -1, Substring(0, -1) throws
                                    // ArgumentOutOfRangeException, and the empty catch leaves the
                                    // segment unchanged.
                                    SubjectText = SubjectText.Substring(0, SubjectText.LastIndexOf(StringDecoder.Decode(15530)));
                                }
                                catch
                                {
                                }
                                // Everything from the first '!' onward is dropped, so A!1 becomes
                                // A. Remove(index, Length - index) removes exactly that tail, and
                                // a segment with no '!' is left untouched.
                                int AttachmentCount = SubjectText.IndexOf('!', 0);
                                if (AttachmentCount != -1)
                                {
                                    SubjectText = SubjectText.Remove(AttachmentCount, SubjectText.Length - AttachmentCount);
                                }
                                string BodyText = string.Empty;
                                // With attachmentFilterCheckBox checked, GetLocalizedFolderName
                                // receives the segment by reference and may return a different
                                // name. HtmlBody keeps the segment as it stands after that call
                                // and is used for the suffix tests below. A non-empty return value
                                // becomes the name used to find or create the folder.
                                if (attachmentFilterCheckBox.Checked)
                                {
                                    BodyText = GetLocalizedFolderName(ref SubjectText);
                                }
                                string HtmlBody = SubjectText;
                                if (BodyText.Length > 0) SubjectText = BodyText;
                                // An existing subfolder with this name is reused, so processing
                                // the same path twice does not create a second folder. Only when
                                // no subfolder is found does the suffix chain decide how to create
                                // one.
                                FolderInfo TargetFolder = PstFolder.GetSubFolder(SubjectText, true);
                                if (TargetFolder == null)
                                {
                                    // The suffix tests run on the lowercased segment in a fixed
                                    // order, and the first match wins, so a name that matches two
                                    // suffixes gets the earlier folder kind. The first two cases
                                    // add a subfolder with a decoded container class string.
                                    if (HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25944)))
                                    {
                                        PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37782));
                                    }
                                    else if (HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25916)))
                                    {
                                        PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37811));
                                    }
                                    else if (HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25813)))
                                    {
                                        // A predefined Inbox is created only directly under the
                                        // storage root. When CreatePredefinedFolder throws, or
                                        // when the parent is not the root, an ordinary subfolder
                                        // is added with the same decoded container class as the
                                        // other mail-type cases.
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                PstFolder = pstStorage.CreatePredefinedFolder(SubjectText, StandardIpmFolder.Inbox);
                                            }
                                            catch
                                            {
                                                PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37828));
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37828));
                                    }
                                    else if (HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25786)))
                                    {
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                // Unlike the other predefined cases, a failure here
                                                // switches to the storage's existing DeletedItems
                                                // folder instead of adding a new subfolder. The walk
                                                // then continues from that existing folder.
                                                PstFolder = pstStorage.CreatePredefinedFolder(SubjectText, StandardIpmFolder.DeletedItems);
                                            }
                                            catch
                                            {
                                                PstFolder = pstStorage.GetPredefinedFolder(StandardIpmFolder.DeletedItems);
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37828));
                                    }
                                    else if (HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25837)))
                                    {
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                PstFolder = pstStorage.CreatePredefinedFolder(SubjectText, StandardIpmFolder.Drafts);
                                            }
                                            catch
                                            {
                                                PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37828));
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37828));
                                    }
                                    else if (HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25850)) || HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25955)))
                                    {
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                PstFolder = pstStorage.CreatePredefinedFolder(SubjectText, StandardIpmFolder.SentItems);
                                            }
                                            catch
                                            {
                                                PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37828));
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37828));
                                    }
                                    else if (HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25824)))
                                    {
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                PstFolder = pstStorage.CreatePredefinedFolder(SubjectText, StandardIpmFolder.Outbox);
                                            }
                                            catch
                                            {
                                                PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37828));
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(37828));
                                    }
                                    else if (HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25888)))
                                    {
                                        // These two suffixes produce subfolders with their own
                                        // decoded container class strings, separate from the one
                                        // used for the mail-type folders above.
                                        PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(27820));
                                    }
                                    else if (HtmlBody.ToLower().EndsWith(StringDecoder.Decode(25871)))
                                    {
                                        PstFolder = PstFolder.AddSubFolder(SubjectText, StringDecoder.Decode(27797));
                                    }
                                    else PstFolder = PstFolder.AddSubFolder(SubjectText);
                                }
                                else PstFolder = TargetFolder;
                                // Removing ItemCount + 1 characters drops the segment and its
                                // backslash. For example, A\B\C with ItemCount 1 leaves B\C for
                                // the next pass.
                                BccText = BccText.Remove(0, ItemCount + 1);
                            }
                            else
                            {
                                // This is the last segment of the path. It gets the same '!'
                                // trimming and folder choice as the loop body, but not the marker
                                // cut made in the loop body, and the loop ends afterwards.
                                int MessageIndex = BccText.IndexOf('!', 0);
                                if (MessageIndex != -1)
                                {
                                    BccText = BccText.Remove(MessageIndex, BccText.Length - MessageIndex);
                                }
                                string ContentType = string.Empty;
                                if (attachmentFilterCheckBox.Checked)
                                {
                                    ContentType = GetLocalizedFolderName(ref BccText);
                                }
                                string Charset = BccText;
                                if (ContentType.Length > 0) BccText = ContentType;
                                // After this lookup or creation, PstFolder is the folder that
                                // every converted item is added to when Index is 0.
                                FolderInfo ParentFolder = PstFolder.GetSubFolder(BccText, true);
                                if (ParentFolder == null)
                                {
                                    if (Charset.ToLower().EndsWith(StringDecoder.Decode(25944)))
                                    {
                                        PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37782));
                                    }
                                    else if (Charset.ToLower().EndsWith(StringDecoder.Decode(25916)))
                                    {
                                        PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37811));
                                    }
                                    else if (Charset.ToLower().EndsWith(StringDecoder.Decode(25813)))
                                    {
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                PstFolder = pstStorage.CreatePredefinedFolder(BccText, StandardIpmFolder.Inbox);
                                            }
                                            catch
                                            {
                                                PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37828));
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37828));
                                    }
                                    else if (Charset.ToLower().EndsWith(StringDecoder.Decode(25786)))
                                    {
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                PstFolder = pstStorage.CreatePredefinedFolder(BccText, StandardIpmFolder.DeletedItems);
                                            }
                                            catch
                                            {
                                                PstFolder = pstStorage.GetPredefinedFolder(StandardIpmFolder.DeletedItems);
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37828));
                                    }
                                    else if (Charset.ToLower().EndsWith(StringDecoder.Decode(25837)))
                                    {
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                PstFolder = pstStorage.CreatePredefinedFolder(BccText, StandardIpmFolder.Drafts);
                                            }
                                            catch
                                            {
                                                PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37828));
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37828));
                                    }
                                    else if (Charset.ToLower().EndsWith(StringDecoder.Decode(25850)) || Charset.ToLower().EndsWith(StringDecoder.Decode(25955)))
                                    {
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                PstFolder = pstStorage.CreatePredefinedFolder(BccText, StandardIpmFolder.SentItems);
                                            }
                                            catch
                                            {
                                                PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37828));
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37828));
                                    }
                                    else if (Charset.ToLower().EndsWith(StringDecoder.Decode(25824)))
                                    {
                                        if (PstFolder == pstStorage.RootFolder)
                                        {
                                            try
                                            {
                                                PstFolder = pstStorage.CreatePredefinedFolder(BccText, StandardIpmFolder.Outbox);
                                            }
                                            catch
                                            {
                                                PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37828));
                                            }
                                        }
                                        else PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(37828));
                                    }
                                    else if (Charset.ToLower().EndsWith(StringDecoder.Decode(25888)))
                                    {
                                        PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(27820));
                                    }
                                    else if (Charset.ToLower().EndsWith(StringDecoder.Decode(25871)))
                                    {
                                        PstFolder = PstFolder.AddSubFolder(BccText, StringDecoder.Decode(27797));
                                    }
                                    else PstFolder = PstFolder.AddSubFolder(BccText);
                                }
                                else PstFolder = ParentFolder;
                                // The break ends the walk, so PstFolder stays on the folder made
                                // or found for the final segment.
                                break;
                            }
                        }
                    }
                    else if (Index == 11 || Index == 24)
                    {
                        try
                        {
                            string EntryId = string.Empty;
                            // EntryId is the part of SourcePath that begins 12 characters after
                            // the start of the last occurrence of the decoded marker. Without the
                            // marker, EntryId is BccText, which at this point still equals
                            // MailboxName.
                            int RetryCount = SourcePath.LastIndexOf(StringDecoder.Decode(37847));
                            if (RetryCount != -1)
                            {
                                EntryId = SourcePath.Substring(RetryCount + 12);
                            }
                            else
                            {
                                EntryId = BccText;
                            }
                            // With splitFilesCheckBox set, the folder is placed under a well-known
                            // Exchange folder chosen from the source name. Otherwise the whole
                            // path is recreated under a name built from targetFolderName.
                            if (splitFilesCheckBox.Checked && (Index == 11 || Index == 24))
                            {
                                // These seven decoded defaults are folder names, and six of them
                                // are also matched as path prefixes below. With
                                // attachmentFilterCheckBox checked, LoadLocalizedFolderNames may
                                // overwrite them through its ref parameters before they are used.
                                string DisplayName = StringDecoder.Decode(25786);
                                string LocalPath = StringDecoder.Decode(25813);
                                string RemotePath = StringDecoder.Decode(25824);
                                string FilterText = StringDecoder.Decode(25837);
                                string ExtensionText = StringDecoder.Decode(25850);
                                string ExportText = StringDecoder.Decode(25888);
                                string HeaderText = StringDecoder.Decode(25871);
                                if (attachmentFilterCheckBox.Checked)
                                {
                                    LoadLocalizedFolderNames(ref DisplayName, ref LocalPath, ref RemotePath, ref FilterText, ref ExtensionText, ref ExportText, ref HeaderText);
                                }
                                try
                                {
                                    string FooterText = string.Empty;
                                    if (attachmentFilterCheckBox.Checked)
                                    {
                                        // The suffix tests use SenderAddress as it stands after
                                        // GetLocalizedFolderName. A non-empty return value
                                        // replaces SenderAddress, which then names the fallback
                                        // folder under the mailbox root.
                                        FooterText = GetLocalizedFolderName(ref SenderAddress);
                                    }
                                    string ContentIdText = SenderAddress;
                                    if (FooterText.Length > 0) SenderAddress = FooterText;
                                    // When the mailbox name ends with a known suffix, the matching
                                    // well-known mailbox folder is used directly and nothing is
                                    // created. The calendar and contacts tests read BccText, which
                                    // still holds MailboxName as passed in, while the other tests
                                    // read ContentIdText.
                                    if (ContentIdText.ToLower().EndsWith(StringDecoder.Decode(25944)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.NotesUri);
                                    else if (ContentIdText.ToLower().EndsWith(StringDecoder.Decode(25916)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.TasksUri);
                                    else if (ContentIdText.ToLower().EndsWith(StringDecoder.Decode(25813)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.InboxUri);
                                    else if (ContentIdText.ToLower().EndsWith(StringDecoder.Decode(25786)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.DeletedItemsUri);
                                    else if (ContentIdText.ToLower().EndsWith(StringDecoder.Decode(25837)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.DraftsUri);
                                    else if (ContentIdText.ToLower().EndsWith(StringDecoder.Decode(25850)) || ContentIdText.ToLower().EndsWith(StringDecoder.Decode(25955)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.SentItemsUri);
                                    else if (ContentIdText.ToLower().EndsWith(StringDecoder.Decode(25824)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.OutboxUri);
                                    else if (ContentIdText.ToLower().EndsWith(StringDecoder.Decode(27851)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.JournalUri);
                                    else if (BccText.ToLower().EndsWith(StringDecoder.Decode(25888)) || BccText.ToLower().EndsWith(StringDecoder.Decode(37870)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.CalendarUri);
                                    else if (BccText.ToLower().EndsWith(StringDecoder.Decode(25871)) || BccText.ToLower().EndsWith(StringDecoder.Decode(26887)))
                                        ExchangeSourceFolder = Client.GetFolderInfo(currentMailboxInfo.ContactsUri);
                                    else
                                    {
                                        // Otherwise EntryId is searched for folder markers in a
                                        // fixed order, and the first branch that matches decides.
                                        // Each hit strips its marker text and turns one decoded
                                        // separator into the other. It then finds or creates the
                                        // remaining path under the matching well-known folder.
                                        if (EntryId.IndexOf(StringDecoder.Decode(37889), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // A second decoded string is located, and six
                                            // characters are removed where it starts. Replace then
                                            // removes any further copies of it before the
                                            // separator swap.
                                            int LineNumber = EntryId.IndexOf(StringDecoder.Decode(37902), StringComparison.OrdinalIgnoreCase);
                                            if (LineNumber != -1)
                                            {
                                                EntryId = EntryId.Remove(LineNumber, 6);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(37902), "");
                                            string SearchText = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            // FolderExists hands any folder it finds back through
                                            // its out parameter. Only a null result leads to
                                            // CreateFolder, so repeated runs reuse the same Notes
                                            // folder.
                                            Client.FolderExists(currentMailboxInfo.NotesUri, SearchText, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.NotesUri, SearchText);
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(37915), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            int ColumnIndex = EntryId.IndexOf(StringDecoder.Decode(37928), StringComparison.OrdinalIgnoreCase);
                                            if (ColumnIndex != -1)
                                            {
                                                EntryId = EntryId.Remove(ColumnIndex, 6);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(37928), "");
                                            string TableName = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.TasksUri, TableName, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.TasksUri, TableName);
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(37941), StringComparison.OrdinalIgnoreCase) != -1 || EntryId.IndexOf(LocalPath + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            int RowCount = EntryId.IndexOf(LocalPath + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase);
                                            if (RowCount != -1)
                                            {
                                                EntryId = EntryId.Remove(RowCount, LocalPath.Length + 1);
                                            }
                                            RowCount = EntryId.IndexOf(StringDecoder.Decode(37941), StringComparison.OrdinalIgnoreCase);
                                            if (RowCount != -1)
                                            {
                                                EntryId = EntryId.Remove(RowCount, 6);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(37954), "");
                                            string ColumnName = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.InboxUri, ColumnName, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.InboxUri, ColumnName);
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(37967), StringComparison.OrdinalIgnoreCase) != -1 || EntryId.IndexOf(DisplayName + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The deleted-items branch uses the same two-way match
                                            // with DisplayName, and its marker removal takes 14
                                            // characters.
                                            int ValueOffset = EntryId.IndexOf(DisplayName + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase);
                                            if (ValueOffset != -1)
                                            {
                                                EntryId = EntryId.Remove(ValueOffset, DisplayName.Length + 1);
                                            }
                                            ValueOffset = EntryId.IndexOf(StringDecoder.Decode(37967), StringComparison.OrdinalIgnoreCase);
                                            if (ValueOffset != -1)
                                            {
                                                EntryId = EntryId.Remove(ValueOffset, 14);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(37996), "");
                                            string ValueText = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.DeletedItemsUri, ValueText, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.DeletedItemsUri, ValueText);
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(38025), StringComparison.OrdinalIgnoreCase) != -1 || EntryId.IndexOf(FilterText + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The drafts branch matches on FilterText in the same
                                            // way, and its marker removal takes seven characters.
                                            int TotalCount = EntryId.IndexOf(FilterText + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase);
                                            if (TotalCount != -1)
                                            {
                                                EntryId = EntryId.Remove(TotalCount, FilterText.Length + 1);
                                            }
                                            TotalCount = EntryId.IndexOf(StringDecoder.Decode(38025), StringComparison.OrdinalIgnoreCase);
                                            if (TotalCount != -1)
                                            {
                                                EntryId = EntryId.Remove(TotalCount, 7);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(38040), "");
                                            string Identifier = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.DraftsUri, Identifier, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.DraftsUri, Identifier);
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(38055), StringComparison.OrdinalIgnoreCase) != -1 || EntryId.IndexOf(StringDecoder.Decode(38078), StringComparison.OrdinalIgnoreCase) != -1 || EntryId.IndexOf(ExtensionText + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // Sent items accept two markers as well as the
                                            // ExtensionText prefix. Each one found is removed in
                                            // turn, the markers with 11 and 5 characters.
                                            int Flags = EntryId.IndexOf(ExtensionText + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase);
                                            if (Flags != -1)
                                            {
                                                EntryId = EntryId.Remove(Flags, ExtensionText.Length + 1);
                                            }
                                            Flags = EntryId.IndexOf(StringDecoder.Decode(38055), StringComparison.OrdinalIgnoreCase);
                                            if (Flags != -1)
                                            {
                                                EntryId = EntryId.Remove(Flags, 11);
                                            }
                                            Flags = EntryId.IndexOf(StringDecoder.Decode(38078), StringComparison.OrdinalIgnoreCase);
                                            if (Flags != -1)
                                            {
                                                EntryId = EntryId.Remove(Flags, 5);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(38089), "");
                                            string FileNameText = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.SentItemsUri, FileNameText, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.SentItemsUri, FileNameText);
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(38112), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The outbox, journal and junk e-mail branches match
                                            // by marker only, with no localized name prefix. Each
                                            // removes a fixed count at the marker: 7, 8 and 12
                                            // characters.
                                            int Version = EntryId.IndexOf(StringDecoder.Decode(38112), StringComparison.OrdinalIgnoreCase);
                                            if (Version != -1)
                                            {
                                                EntryId = EntryId.Remove(Version, 7);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(38127), "");
                                            string VersionText = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.OutboxUri, VersionText, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.OutboxUri, VersionText);
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(38142), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            int ProgressValue = EntryId.IndexOf(StringDecoder.Decode(38142), StringComparison.OrdinalIgnoreCase);
                                            if (ProgressValue != -1)
                                            {
                                                EntryId = EntryId.Remove(ProgressValue, 8);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(38159), "");
                                            string ProgressText = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.JournalUri, ProgressText, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.JournalUri, ProgressText);
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(38176), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            int Timeout = EntryId.IndexOf(StringDecoder.Decode(38176), StringComparison.OrdinalIgnoreCase);
                                            if (Timeout != -1)
                                            {
                                                EntryId = EntryId.Remove(Timeout, 12);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(38201), "");
                                            string UserName = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.JunkeMailsUri, UserName, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.JunkeMailsUri, UserName);
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(38224), StringComparison.OrdinalIgnoreCase) != -1 || EntryId.IndexOf(ExportText + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // Calendar names use ExportText as the localized
                                            // prefix, and a new folder is created with
                                            // ExchangeFolderType.Appointment instead of a plain
                                            // folder.
                                            int Port = EntryId.IndexOf(ExportText + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase);
                                            if (Port != -1)
                                            {
                                                EntryId = EntryId.Remove(Port, ExportText.Length + 1);
                                            }
                                            Port = EntryId.IndexOf(StringDecoder.Decode(38224), StringComparison.OrdinalIgnoreCase);
                                            if (Port != -1)
                                            {
                                                EntryId = EntryId.Remove(Port, 9);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(38243), "");
                                            string HostName = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.CalendarUri, HostName, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null)
                                            {
                                                // Slash separation is switched off only around this
                                                // CreateFolder call that takes a folder type, and it
                                                // is set back to true straight afterwards, or by the
                                                // catch when CreateFolder throws.
                                                Client.UseSlashAsFolderSeparator = false;
                                                ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.CalendarUri, HostName, ExchangeFolderType.Appointment);
                                                Client.UseSlashAsFolderSeparator = true;
                                            }
                                        }
                                        else if (EntryId.IndexOf(StringDecoder.Decode(38262), StringComparison.OrdinalIgnoreCase) != -1 || EntryId.IndexOf(HeaderText + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase) != -1)
                                        {
                                            // The contacts branch mirrors the calendar one:
                                            // HeaderText is the prefix, and a missing folder is
                                            // created with ExchangeFolderType.Contact under
                                            // ContactsUri.
                                            int Attempts = EntryId.IndexOf(HeaderText + StringDecoder.Decode(3353), StringComparison.OrdinalIgnoreCase);
                                            if (Attempts != -1)
                                            {
                                                EntryId = EntryId.Remove(Attempts, HeaderText.Length + 1);
                                            }
                                            Attempts = EntryId.IndexOf(StringDecoder.Decode(38262), StringComparison.OrdinalIgnoreCase);
                                            if (Attempts != -1)
                                            {
                                                EntryId = EntryId.Remove(Attempts, 9);
                                            }
                                            EntryId = EntryId.Replace(StringDecoder.Decode(38281), "");
                                            string Password = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                            Client.FolderExists(currentMailboxInfo.ContactsUri, Password, out ExchangeSourceFolder);
                                            if (ExchangeSourceFolder == null)
                                            {
                                                Client.UseSlashAsFolderSeparator = false;
                                                ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.ContactsUri, Password, ExchangeFolderType.Contact);
                                                Client.UseSlashAsFolderSeparator = true;
                                            }
                                        }
                                        else
                                        {
                                            // IsCalendar is set to true at the top and never
                                            // changed, so this fallback always goes to the
                                            // appointment branch below.
                                            if (!IsCalendar && !IsContacts)
                                            {
                                                // The full converted path is tried first under the
                                                // mailbox root. If that throws, the folder is looked
                                                // up or created under SenderAddress alone.
                                                string Token = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                                try
                                                {
                                                    Client.FolderExists(currentMailboxInfo.RootUri, Token, out ExchangeSourceFolder);
                                                    if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.RootUri, Token);
                                                }
                                                catch
                                                {
                                                    Client.FolderExists(currentMailboxInfo.RootUri, SenderAddress, out ExchangeSourceFolder);
                                                    if (ExchangeSourceFolder == null) ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.RootUri, SenderAddress);
                                                }
                                            }
                                            else
                                            {
                                                if (IsContacts)
                                                {
                                                    string Signature = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                                    try
                                                    {
                                                        Client.FolderExists(currentMailboxInfo.RootUri, Signature, out ExchangeSourceFolder);
                                                        if (ExchangeSourceFolder == null)
                                                        {
                                                            Client.UseSlashAsFolderSeparator = false;
                                                            ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.RootUri, Signature, ExchangeFolderType.Contact);
                                                            Client.UseSlashAsFolderSeparator = true;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // Each catch first sets UseSlashAsFolderSeparator
                                                        // back to true, because a throw inside CreateFolder
                                                        // would otherwise leave it false. It then retries
                                                        // with SenderAddress as the folder name.
                                                        Client.UseSlashAsFolderSeparator = true;
                                                        Client.FolderExists(currentMailboxInfo.RootUri, SenderAddress, out ExchangeSourceFolder);
                                                        if (ExchangeSourceFolder == null)
                                                        {
                                                            Client.UseSlashAsFolderSeparator = false;
                                                            ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.RootUri, SenderAddress, ExchangeFolderType.Contact);
                                                            Client.UseSlashAsFolderSeparator = true;
                                                        }
                                                    }
                                                }
                                                else if (IsCalendar)
                                                {
                                                    // The appointment folder is looked up and created
                                                    // directly under RootUri rather than under
                                                    // CalendarUri. The same SenderAddress fallback
                                                    // applies if that throws.
                                                    string Location = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                                    try
                                                    {
                                                        Client.FolderExists(currentMailboxInfo.RootUri, Location, out ExchangeSourceFolder);
                                                        if (ExchangeSourceFolder == null)
                                                        {
                                                            Client.UseSlashAsFolderSeparator = false;
                                                            ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.RootUri, Location, ExchangeFolderType.Appointment);
                                                            Client.UseSlashAsFolderSeparator = true;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        Client.UseSlashAsFolderSeparator = true;
                                                        Client.FolderExists(currentMailboxInfo.RootUri, SenderAddress, out ExchangeSourceFolder);
                                                        if (ExchangeSourceFolder == null)
                                                        {
                                                            Client.UseSlashAsFolderSeparator = false;
                                                            ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.RootUri, SenderAddress, ExchangeFolderType.Appointment);
                                                            Client.UseSlashAsFolderSeparator = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    // Whatever failed, the separator flag is restored and
                                    // ExchangeSourceFolder keeps the last value assigned to it.
                                    // The method goes on to the row phase either way.
                                    Client.UseSlashAsFolderSeparator = true;
                                }
                            }
                            else
                            {
                                // On this path, a checked attachmentFilterCheckBox rebuilds
                                // EntryId from BccText one segment at a time. Each segment is
                                // localized, and the segments are joined with the decoded
                                // separator.
                                if (attachmentFilterCheckBox.Checked)
                                {
                                    ItemCount = 0;
                                    int Category = 0;
                                    string MimeType = string.Empty;
                                    if (ItemCount != -1)
                                    {
                                        while (ItemCount != -1)
                                        {
                                            ItemCount = BccText.IndexOf('\\');
                                            if (ItemCount != -1)
                                            {
                                                string Extension = BccText.Substring(0, ItemCount);
                                                // A segment longer than five characters whose last
                                                // five characters equal the decoded key has every
                                                // copy of that key removed by Replace, not only the
                                                // one at the end.
                                                if (Extension.Length > 5)
                                                {
                                                    string Key = Extension.Substring(Extension.Length - 5, 5);
                                                    if (Key == StringDecoder.Decode(38300)) Extension = Extension.Replace(StringDecoder.Decode(38300), "");
                                                }
                                                string Hash = string.Empty;
                                                if (attachmentFilterCheckBox.Checked)
                                                {
                                                    Hash = GetLocalizedFolderName(ref Extension);
                                                }
                                                if (Hash.Length > 0) Extension = Hash;
                                                if (Category == 0 && splitFilesCheckBox.Checked)
                                                {
                                                    Extension = string.Empty;
                                                }
                                                // MimeType gathers the joined path: the first piece
                                                // goes in without a separator and later pieces are
                                                // prefixed by it. Segments A, B and C give A,
                                                // separator, B, separator, C.
                                                if (MimeType.Length == 0)
                                                {
                                                    MimeType += Extension;
                                                }
                                                else
                                                {
                                                    MimeType = MimeType + StringDecoder.Decode(3353) + Extension;
                                                }
                                                BccText = BccText.Remove(0, ItemCount + 1);
                                            }
                                            else
                                            {
                                                string Guid = string.Empty;
                                                if (attachmentFilterCheckBox.Checked)
                                                {
                                                    Guid = GetLocalizedFolderName(ref BccText);
                                                }
                                                if (Guid.Length > 0) BccText = Guid;
                                                if (MimeType.Length == 0)
                                                {
                                                    MimeType += BccText;
                                                }
                                                else
                                                {
                                                    MimeType = MimeType + StringDecoder.Decode(3353) + BccText;
                                                }
                                                break;
                                            }
                                            // Category counts the segments processed so far, which
                                            // is how the first segment is told apart from the
                                            // later ones.
                                            Category++;
                                        }
                                    }
                                    // EntryId is replaced only when the checkbox is set. Otherwise
                                    // it keeps the value taken from SourcePath or BccText.
                                    EntryId = MimeType;
                                }
                                if (IsContacts)
                                {
                                    string Note = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                    // The new folder is created under a name that starts with
                                    // targetFolderName and the separator, followed by the source
                                    // path. It is created every time with no existence check.
                                    string Tag = targetFolderName + StringDecoder.Decode(19500) + Note;
                                    Client.UseSlashAsFolderSeparator = false;
                                    ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.ContactsUri, Tag, ExchangeFolderType.Contact);
                                    Client.UseSlashAsFolderSeparator = true;
                                }
                                else if (IsCalendar)
                                {
                                    // The folder is created under CalendarUri as an appointment
                                    // folder, with the same targetFolderName prefix and no lookup
                                    // beforehand. A failing CreateFolder ends in the catch below.
                                    string Label = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                    string Title = targetFolderName + StringDecoder.Decode(19500) + Label;
                                    Client.UseSlashAsFolderSeparator = false;
                                    ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.CalendarUri, Title, ExchangeFolderType.Appointment);
                                    Client.UseSlashAsFolderSeparator = true;
                                }
                                else
                                {
                                    string Summary = EntryId.Replace(StringDecoder.Decode(3353), StringDecoder.Decode(19500));
                                    string Description = targetFolderName + StringDecoder.Decode(19500) + Summary;
                                    // The plain branch creates the folder under RootUri without a
                                    // folder type and without toggling the separator flag.
                                    ExchangeSourceFolder = Client.CreateFolder(currentMailboxInfo.RootUri, Description);
                                }
                            }
                        }
                        catch (Exception ConversionError)
                        {
                            // After a failure the separator flag is reset, and
                            // ExchangeSourceFolder keeps its earlier value, which may be the
                            // passed-in folder.
                            Client.UseSlashAsFolderSeparator = true;
                        }
                    }
                    else if (Index == 22)
                    {
                        // IsContacts is set to false at the top, so the Index 22 block always
                        // runs here. It recreates the path as directories below FolderPath and
                        // marks each directory it creates with WriteOPIM.
                        if (!IsContacts)
                        {
                            // The segment trimming matches the PST walk. A directory is created
                            // only when it is missing, and WriteOPIM runs only for a directory
                            // made here, so existing directories are entered without being marked
                            // again.
                            while (ItemCount != -1)
                            {
                                ItemCount = BccText.IndexOf('\\');
                                if (ItemCount != -1)
                                {
                                    string Reason = BccText.Substring(0, ItemCount);
                                    try
                                    {
                                        Reason = Reason.Substring(0, Reason.LastIndexOf(StringDecoder.Decode(15530)));
                                    }
                                    catch
                                    {
                                    }
                                    int Code = Reason.IndexOf('!', 0);
                                    if (Code != -1)
                                    {
                                        Reason = Reason.Remove(Code, Reason.Length - Code);
                                    }
                                    // Either way FolderPath grows by one level. D:\out with the
                                    // segment Work becomes D:\out, the decoded separator, and
                                    // Work.
                                    if (!Directory.Exists(FolderPath + StringDecoder.Decode(3353) + Reason))
                                    {
                                        FolderPath = FolderPath + StringDecoder.Decode(3353) + Reason;
                                        Directory.CreateDirectory(FolderPath);
                                        OpimWriter.WriteOPIM(FolderPath, OPIMType.Directory);
                                    }
                                    else FolderPath = FolderPath + StringDecoder.Decode(3353) + Reason;
                                    BccText = BccText.Remove(0, ItemCount + 1);
                                }
                                else
                                {
                                    // The last segment gets only the '!' trim, not the marker cut,
                                    // before its directory is checked or created.
                                    int DirectoryCount = BccText.IndexOf('!', 0);
                                    if (DirectoryCount != -1)
                                    {
                                        BccText = BccText.Remove(DirectoryCount, BccText.Length - DirectoryCount);
                                    }
                                    string DirectoryName = BccText;
                                    if (!Directory.Exists(FolderPath + StringDecoder.Decode(3353) + DirectoryName))
                                    {
                                        FolderPath = FolderPath + StringDecoder.Decode(3353) + DirectoryName;
                                        Directory.CreateDirectory(FolderPath);
                                        OpimWriter.WriteOPIM(FolderPath, OPIMType.Directory);
                                    }
                                    else
                                    {
                                        FolderPath = FolderPath + StringDecoder.Decode(3353) + DirectoryName;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else if (Index == 12)
                    {
                        // For mbox output, each segment becomes a file in the current directory
                        // plus a sibling directory named with a decoded suffix, and the next
                        // segment goes inside that directory. For D:\out and A\B, file A is opened
                        // and then closed when file B is opened inside the suffixed A directory.
                        // At the end, mboxWriter writes to B.
                        while (ItemCount != -1)
                        {
                            ItemCount = BccText.IndexOf('\\');
                            if (ItemCount != -1)
                            {
                                string InputPath = BccText.Substring(0, ItemCount);
                                int InputCount = InputPath.IndexOf('!', 0);
                                if (InputCount != -1)
                                {
                                    InputPath = InputPath.Remove(InputCount, InputPath.Length - InputCount);
                                }
                                try
                                {
                                    // The previous stream and writer are released before the next
                                    // file is opened, so each intermediate file is created or
                                    // appended to and then closed straight away. Errors during the
                                    // close are ignored.
                                    if (OutputStream != null)
                                    {
                                        OutputStream.Close();
                                        OutputStream = null;
                                    }
                                    if (mboxWriter != null)
                                    {
                                        mboxWriter.Dispose();
                                        mboxWriter = null;
                                    }
                                }
                                catch
                                {
                                }
                                string NormalizedPath = FolderPath + StringDecoder.Decode(3353) + InputPath;
                                // The shared selectedFolderPath field holds the mbox file path,
                                // while FolderPath moves into the suffixed directory where the
                                // child segments go.
                                FolderPath = FolderPath + StringDecoder.Decode(3353) + InputPath + StringDecoder.Decode(38311);
                                selectedFolderPath = NormalizedPath;
                                if (!Directory.Exists(FolderPath))
                                {
                                    Directory.CreateDirectory(FolderPath);
                                }
                                // A missing file is created, while an existing one is opened in
                                // Append mode, so its earlier content is kept and new messages
                                // follow it.
                                if (!File.Exists(selectedFolderPath))
                                {
                                    OutputStream = new FileStream(selectedFolderPath, FileMode.Create, FileAccess.Write);
                                    mboxWriter = new MboxrdStorageWriter(OutputStream, false);
                                }
                                else
                                {
                                    OutputStream = new FileStream(selectedFolderPath, FileMode.Append, FileAccess.Write);
                                    mboxWriter = new MboxrdStorageWriter(OutputStream, false);
                                }
                                BccText = BccText.Remove(0, ItemCount + 1);
                            }
                            else
                            {
                                int BackupCount = BccText.IndexOf('!', 0);
                                if (BackupCount != -1)
                                {
                                    BccText = BccText.Remove(BackupCount, BccText.Length - BackupCount);
                                }
                                try
                                {
                                    if (OutputStream != null)
                                    {
                                        OutputStream.Close();
                                        OutputStream = null;
                                    }
                                    if (mboxWriter != null)
                                    {
                                        mboxWriter.Dispose();
                                        mboxWriter = null;
                                    }
                                }
                                catch
                                {
                                }
                                string BackupPath = BccText;
                                string ArchiveName = FolderPath + StringDecoder.Decode(3353) + BackupPath;
                                FolderPath = FolderPath + StringDecoder.Decode(3353) + BackupPath + StringDecoder.Decode(38311);
                                selectedFolderPath = ArchiveName;
                                if (!Directory.Exists(FolderPath))
                                {
                                    Directory.CreateDirectory(FolderPath);
                                }
                                if (!File.Exists(selectedFolderPath))
                                {
                                    OutputStream = new FileStream(selectedFolderPath, FileMode.Create, FileAccess.Write);
                                    mboxWriter = new MboxrdStorageWriter(OutputStream, false);
                                }
                                else
                                {
                                    FileStream ArchiveStream = null;
                                    try
                                    {
                                        // For an existing file, the file is briefly opened with a
                                        // reader and closed again before it is reopened for
                                        // appending. Any error during that check is ignored, but
                                        // the read stream is still closed.
                                        ArchiveStream = new FileStream(selectedFolderPath, FileMode.Open, FileAccess.Read);
                                        MboxrdStorageReader MboxReader = new MboxrdStorageReader(ArchiveStream, false);
                                        if (ArchiveStream != null)
                                        {
                                            ArchiveStream.Close();
                                            ArchiveStream = null;
                                        }
                                        if (MboxReader != null)
                                        {
                                            MboxReader.Dispose();
                                            MboxReader = null;
                                        }
                                    }
                                    catch
                                    {
                                        if (ArchiveStream != null) ArchiveStream.Close();
                                    }
                                    OutputStream = new FileStream(selectedFolderPath, FileMode.Append, FileAccess.Write);
                                    mboxWriter = new MboxrdStorageWriter(OutputStream, false);
                                }
                                // The break leaves mboxWriter and OutputStream open on the last
                                // file. mboxWriter is a form field, so the open writer stays
                                // reachable after this method returns.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // For Index 9, the last directory of FolderPath is replaced by its name
                        // plus a decoded suffix, and that directory is created. D:\out\Cal becomes
                        // D:\out, the separator, Cal and the suffix. A FolderPath with no
                        // backslash is left as it is.
                        if (Index == 9 & IsCalendar)
                        {
                            int MboxOffset = FolderPath.LastIndexOf('\\');
                            if (MboxOffset != -1)
                            {
                                string MboxLine = FolderPath.Substring(MboxOffset + 1);
                                FolderPath = FolderPath.Remove(MboxOffset, FolderPath.Length - MboxOffset);
                                FolderPath = FolderPath + StringDecoder.Decode(3353) + MboxLine + StringDecoder.Decode(38320);
                                if (!Directory.Exists(FolderPath)) Directory.CreateDirectory(FolderPath);
                            }
                        }
                        // The same directory walk as Index 22 follows, but without WriteOPIM.
                        // Missing directories are created and existing ones are entered.
                        while (ItemCount != -1)
                        {
                            ItemCount = BccText.IndexOf('\\');
                            if (ItemCount != -1)
                            {
                                string MessageText = BccText.Substring(0, ItemCount);
                                try
                                {
                                    MessageText = MessageText.Substring(0, MessageText.LastIndexOf(StringDecoder.Decode(15530)));
                                }
                                catch
                                {
                                }
                                int MessageSize = MessageText.IndexOf('!', 0);
                                if (MessageSize != -1)
                                {
                                    MessageText = MessageText.Remove(MessageSize, MessageText.Length - MessageSize);
                                }
                                if (!Directory.Exists(FolderPath + StringDecoder.Decode(3353) + MessageText))
                                {
                                    FolderPath = FolderPath + StringDecoder.Decode(3353) + MessageText;
                                    Directory.CreateDirectory(FolderPath);
                                }
                                else FolderPath = FolderPath + StringDecoder.Decode(3353) + MessageText;
                                BccText = BccText.Remove(0, ItemCount + 1);
                            }
                            else
                            {
                                // For Index 4, the final segment is not turned into a directory.
                                // FolderPath stays at its parent, and BccText still holds that
                                // segment without the '!' trim.
                                if (Index == 22 || Index == 4)
                                {
                                    break;
                                }
                                int ProfileCount = BccText.IndexOf('!', 0);
                                if (ProfileCount != -1)
                                {
                                    BccText = BccText.Remove(ProfileCount, BccText.Length - ProfileCount);
                                }
                                string ProfileName = BccText;
                                if (!Directory.Exists(FolderPath + StringDecoder.Decode(3353) + ProfileName))
                                {
                                    FolderPath = FolderPath + StringDecoder.Decode(3353) + ProfileName;
                                    Directory.CreateDirectory(FolderPath);
                                }
                                else
                                {
                                    FolderPath = FolderPath + StringDecoder.Decode(3353) + ProfileName;
                                }
                                break;
                            }
                        }
                        // ItemSubject keeps the text that the walk leaves in BccText, which is the
                        // final segment.
                        ItemSubject = BccText;
                    }
                    // The resolved folders are written back here. An exception earlier in the try
                    // is logged and ends the call with 0, so no item goes to a partly resolved
                    // folder.
                    SourceFolder = PstFolder;
                    FolderName = FolderPath;
                    ExchangeFolder = ExchangeSourceFolder;
                }
                catch (Exception FolderError)
                {
                    WriteLog(FolderError.Message);
                    return 0;
                }

                // PendingPaths collects each combined ICS file written by the default branch, so
                // the closing text is appended to each file exactly once after the loop.
                List<string> PendingPaths = new List<string>();
                // IsCalendar is always true at this point, so the conversion below always runs
                // unless Index is 21.
                if (IsCalendar)
                {
                    // Index 21 returns 0 only after its folders were resolved, so anything created
                    // above stays in place.
                    if (Index == 21)
                    {
                        return 0;
                    }
                    // RowsRead counts every row taken from the query, and Sequence counts items
                    // saved, added or sent. Limit copies Sequence at the start of each row and
                    // numbers that row's files. A duplicate lowers Limit by one, so Sequence 3
                    // gives Limit 2 for the skipped row.
                    int RowsRead = 0;
                    int Sequence = 0;
                    string Mode = string.Empty;
                    int Limit = 0;
                    int DuplicateCount = 0;
                    // storeRecords holds the summary, start and end of the rows accepted in this
                    // call. It is cleared here so that duplicates are detected only within one
                    // database.
                    storeRecords.Clear();
                    // The scratch folder is emptied again so the per-row ICS files start from a
                    // clean folder. Errors are ignored, as at the top.
                    OutputFolderPath = Path.GetTempPath();
                    OutputFolderPath = OutputFolderPath + "PSTConverterWizard";
                    try
                    {
                        if (!Directory.Exists(OutputFolderPath))
                        {
                            Directory.CreateDirectory(OutputFolderPath);
                        }
                        else
                        {
                            Directory.Delete(OutputFolderPath, true);
                            Directory.CreateDirectory(OutputFolderPath);
                        }
                    }
                    catch { }
                    try
                    {
                        // The database path is FileName with every case-sensitive occurrence of
                        // DataMgration replaced by Storage, so C:\x\DataMgration\a.db gives
                        // C:\x\Storage\a.db. When FileName lacks that text, StorageDbPath equals
                        // FileName, which the top of the method found missing, so the call
                        // normally returns 0 here. Errors from opening the database are swallowed,
                        // and the query still runs against ViewModel.
                        StorageDbPath = FileName;
                        StorageDbPath = StorageDbPath.Replace("DataMgration", "Storage");

                        if (File.Exists(StorageDbPath))
                            await ViewModel.OpenDatabaseAsync(StorageDbPath, false);
                        else
                            return 0;
                    }
                    catch
                    {
                    }

                    // Each row of the messages table yields at most one appointment. Every step
                    // inside is wrapped, so a bad row is skipped and the loop moves on to the next
                    // one.
                    foreach (var CurrentDbRow in ViewModel.Rows("Select * From messages", ""))
                    {
                        try
                        {
                            RowsRead++;
                            Limit = Sequence;
                            // Cancellation is checked before any work on the row, and again right
                            // after the status update.
                            if (cancelRequested)
                            {
                                break;
                            }
                            // With useDefaultSettings, the loop stops once 25 items were written.
                            // Limit equals Sequence at this point, so rows are processed while
                            // Sequence is 0 to 24, and the row after the 25th item breaks.
                            if (useDefaultSettings && Limit > 24)
                            {
                                break;
                            }
                            SetStatusMessage(Sequence);
                            if (isCancelRequested || cancelRequested)
                            {
                                break;
                            }
                            // Each column read sits in its own try, so a missing column or a null
                            // value leaves an empty string. The first two values supply the start
                            // and end times. The next three are base64 text decoded as UTF-16 for
                            // location, summary and description, and the last is a key into a
                            // second query.
                            string ColumnText = string.Empty;
                            string IndexText = string.Empty;
                            string ConstraintText = string.Empty;
                            string ViewName = string.Empty;
                            string QueryText = string.Empty;
                            string CommandText = string.Empty;
                            try
                            {
                                object RawValue = CurrentDbRow.GetValue(StringDecoder.Decode(27307));
                                ColumnText = RawValue.ToString();
                            }
                            catch
                            {
                            }
                            try
                            {
                                object PlainValue = CurrentDbRow.GetValue(StringDecoder.Decode(38439));
                                IndexText = PlainValue.ToString();
                            }
                            catch
                            {
                            }
                            try
                            {
                                object ObjectValue = CurrentDbRow.GetValue(StringDecoder.Decode(38454));
                                // Invalid base64 makes Convert.FromBase64String throw
                                // FormatException, which the catch turns into an empty value.
                                // Valid bytes are read as UTF-16 little-endian through
                                // Encoding.Unicode.
                                byte[] ByteBuffer = Convert.FromBase64String(ObjectValue.ToString());
                                ConstraintText = Encoding.Unicode.GetString(ByteBuffer);
                            }
                            catch
                            {
                            }
                            try
                            {
                                object BinaryValue = CurrentDbRow.GetValue(StringDecoder.Decode(38471));
                                byte[] BinaryBuffer = Convert.FromBase64String(BinaryValue.ToString());
                                ViewName = Encoding.Unicode.GetString(BinaryBuffer);
                            }
                            catch
                            {
                            }
                            try
                            {
                                object PayloadValue = CurrentDbRow.GetValue(StringDecoder.Decode(38486));
                                byte[] PayloadBuffer = Convert.FromBase64String(PayloadValue.ToString());
                                QueryText = Encoding.Unicode.GetString(PayloadBuffer);
                            }
                            catch
                            {
                            }
                            try
                            {
                                object OpaqueValue = CurrentDbRow.GetValue(StringDecoder.Decode(38509));
                                CommandText = OpaqueValue.ToString();
                            }
                            catch
                            {
                            }
                            string ScriptText = string.Empty;
                            // When the row has a key, the second query is scanned row by row for
                            // the same key. The first match supplies ScriptText and stops the
                            // scan, and this query runs again for every row that has a key.
                            if (CommandText.Length > 0)
                            {
                                foreach (var CurrentRow in ViewModel.Rows(StringDecoder.Decode(38514), ""))
                                {
                                    string RowText = string.Empty;
                                    try
                                    {
                                        try
                                        {
                                            object ValueObject = CurrentRow.GetValue(StringDecoder.Decode(38509));
                                            RowText = ValueObject.ToString();
                                            if (RowText == CommandText)
                                            {
                                                try
                                                {
                                                    ValueObject = CurrentRow.GetValue(StringDecoder.Decode(38533));
                                                    byte[] ValueBytes = Convert.FromBase64String(ValueObject.ToString());
                                                    ScriptText = Encoding.Unicode.GetString(ValueBytes);
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            try
                            {
                                // Mode is the scratch ICS path for this row, with Limit placed
                                // between two decoded parts. A row that fails after this point
                                // does not raise Sequence, so the next row reuses and overwrites
                                // the same file name.
                                Mode = OutputFolderPath + StringDecoder.Decode(38554) + Limit.ToString() + StringDecoder.Decode(38569);
                                // The start and end texts sit in one-element lists, and both the
                                // duplicate check and the new record read element 0 of each.
                                List<string> RecipientList = new List<string>();
                                List<string> CcList = new List<string>();
                                RecipientList.Add(ColumnText);
                                CcList.Add(IndexText);
                                MailAddressCollection ToAddresses = new MailAddressCollection();
                                bool IsDuplicate = false;
                                try
                                {
                                    // A row is a duplicate when any stored record has the same
                                    // summary text, start and end. If the date text does not
                                    // parse, the catch leaves IsDuplicate false. The same text
                                    // then fails again when the record is built, and the outer
                                    // catch drops the whole row without raising Sequence.
                                    foreach (AppointmentRecord CurrentQueueItem in storeRecords)
                                    {
                                        if (CurrentQueueItem.Subject == ViewName && CurrentQueueItem.StartDate == Convert.ToDateTime(RecipientList[0]) && CurrentQueueItem.EndDate == Convert.ToDateTime(CcList[0]))
                                        {
                                            IsDuplicate = true;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                if (!IsDuplicate)
                                {
                                    AppointmentRecord PreviousQueueItem = new AppointmentRecord();
                                    PreviousQueueItem.Subject = ViewName;
                                    PreviousQueueItem.StartDate = Convert.ToDateTime(RecipientList[0]);
                                    PreviousQueueItem.EndDate = Convert.ToDateTime(CcList[0]);
                                    // The record is added before the row is converted. A row that
                                    // later fails to convert still makes a later row with the same
                                    // summary and times count as a duplicate.
                                    storeRecords.AddLast(PreviousQueueItem);
                                }
                                else
                                {
                                    // A duplicate counts toward RowsRead but is not converted, so
                                    // DuplicateCount counts the rows that were skipped.
                                    DuplicateCount++;
                                    Limit--;
                                }
                                if (!IsDuplicate)
                                {
                                    string QueueText = RecipientList[0];
                                    string QueueKey = CcList[0];
                                    try
                                    {
                                        // The appointment gets ConstraintText as its location, the
                                        // parsed start and end, no organizer and an empty attendee
                                        // collection. It is saved as ICS to the scratch path so
                                        // its text can be edited before it is loaded back.
                                        Appointment CalendarAppointment = new Appointment(ConstraintText, Convert.ToDateTime(QueueText), Convert.ToDateTime(QueueKey), (MailAddress)null, ToAddresses);
                                        try
                                        {
                                            CalendarAppointment.Summary = ViewName;
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            CalendarAppointment.Description = QueryText;
                                        }
                                        catch
                                        {
                                        }
                                        CalendarAppointment.Save(Mode, AppointmentSaveFormat.Ics);
                                        // ScriptText is inserted into the saved text. After the
                                        // first occurrence of one decoded string, the next decoded
                                        // line separator is found, and the separator plus the
                                        // prefixed ScriptText goes in right before it. If no
                                        // separator follows, Insert gets -1 and throws, and the
                                        // file stays as saved.
                                        if (ScriptText.Length > 0)
                                        {
                                            try
                                            {
                                                byte[] MessageBytes = File.ReadAllBytes(Mode);
                                                string ItemText = Encoding.UTF8.GetString(MessageBytes);
                                                int ItemOrdinal = ItemText.IndexOf(StringDecoder.Decode(38578));
                                                if (ItemOrdinal != -1)
                                                {
                                                    int ItemIndex = ItemText.IndexOf(StringDecoder.Decode(25574), ItemOrdinal);
                                                    ScriptText = StringDecoder.Decode(38589) + ScriptText;
                                                    ItemText = ItemText.Insert(ItemIndex, StringDecoder.Decode(25574) + ScriptText);
                                                    File.WriteAllBytes(Mode, Encoding.UTF8.GetBytes(ItemText));
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        try
                                        {
                                            // Every occurrence of one decoded string in the saved
                                            // file is replaced with another before the file is
                                            // loaded back.
                                            byte[] AttachmentBytes = File.ReadAllBytes(Mode);
                                            string AttachmentName = Encoding.UTF8.GetString(AttachmentBytes);
                                            AttachmentName = AttachmentName.Replace(StringDecoder.Decode(38602), StringDecoder.Decode(38617));
                                            File.WriteAllBytes(Mode, Encoding.UTF8.GetBytes(AttachmentName));
                                        }
                                        catch
                                        {
                                        }
                                        MapiCalendar MapiCalendarItem = null;
                                        MapiMessage MapiMessageItem = null;
                                        MailMessage MailMessageItem = new MailMessage();
                                        try
                                        {
                                            // The file is loaded back with IgnoreSmtpAddressCheck
                                            // and marked as a request. Passing it through a
                                            // MailMessage and a Unicode MapiMessage yields a
                                            // MapiCalendar. Any failure in this chain sets
                                            // MapiCalendarItem to null, and the null check below
                                            // then skips the row without counting it.
                                            CalendarAppointment = Appointment.Load(Mode, new AppointmentLoadOptions() { IgnoreSmtpAddressCheck = true });
                                            CalendarAppointment.MethodType = AppointmentMethodType.Request;
                                            MailMessageItem.AddAlternateView(CalendarAppointment.RequestApointment());
                                            MapiMessageItem = MapiMessage.FromMailMessage(MailMessageItem, MapiConversionOptions.UnicodeFormat);
                                            MapiCalendarItem = (MapiCalendar)MapiMessageItem.ToMapiMessageItem();
                                        }
                                        catch
                                        {
                                            MapiCalendarItem = null;
                                        }
                                        try
                                        {
                                            // MapiMessageItem is replaced with a message read back
                                            // from MSG bytes of the calendar item. If FromStream
                                            // throws, the message made above is kept.
                                            MemoryStream AttachmentStream = new MemoryStream();
                                            MapiCalendarItem.Save(AttachmentStream, AppointmentSaveFormat.Msg);
                                            AttachmentStream.Position = 0;
                                            MapiMessageItem = MapiMessage.FromStream(AttachmentStream);
                                        }
                                        catch
                                        {
                                        }
                                        // With the filters on (settings tab), an item that fails them is skipped.
                                        if (MapiCalendarItem != null && (!filterEnabledCheck.Checked || MatchesFilters(MapiMessageItem, FolderPath, MapiCalendarItem.StartDate)))
                                        {
                                            if (Index == 0)
                                            {
                                                if (MapiCalendarItem != null)
                                                {
                                                    // Items are added to PstFolder, the folder resolved
                                                    // by the PST walk, and Sequence counts each one.
                                                    PstFolder.AddMapiMessageItem(MapiCalendarItem);
                                                    Sequence++;
                                                }
                                            }
                                            else if (Index == 9)
                                            {
                                                try
                                                {
                                                    // Each item is first saved to its own numbered ICS
                                                    // file. Its text is then appended to one combined
                                                    // file in FolderPath, and the numbered file is
                                                    // deleted. The decoded separator is added only when
                                                    // the combined file already exists, so the first
                                                    // item starts the file without it.
                                                    string AttachmentLabel = string.Empty;
                                                    AttachmentLabel = FolderPath + StringDecoder.Decode(3353) + StringDecoder.Decode(38632) + Limit.ToString() + StringDecoder.Decode(38569);
                                                    string RecipientHeader = string.Empty;
                                                    RecipientHeader = FolderPath + StringDecoder.Decode(3353) + StringDecoder.Decode(38651) + StringDecoder.Decode(38569);
                                                    if (MapiCalendarItem != null)
                                                    {
                                                        MapiCalendarItem.Save(AttachmentLabel, AppointmentSaveFormat.Ics);
                                                        Sequence++;
                                                        try
                                                        {
                                                            byte[] EncodedBytes = File.ReadAllBytes(AttachmentLabel);
                                                            string EncodedText = Encoding.UTF8.GetString(EncodedBytes);
                                                            if (File.Exists(RecipientHeader)) File.AppendAllText(RecipientHeader, StringDecoder.Decode(25574));
                                                            File.AppendAllText(RecipientHeader, EncodedText);
                                                            File.Delete(AttachmentLabel);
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
                                            else if (Index == 10)
                                            {
                                                try
                                                {
                                                    // A Notes document is created in
                                                    // notesAddressDatabase, and its items are set one by
                                                    // one. Each sits in its own try, so a failing field
                                                    // is left out instead of losing the document. The
                                                    // start date is written to four items and the end
                                                    // date to one.
                                                    MapiCalendar SecondaryCalendar = MapiCalendarItem;
                                                    Domino.NotesDocument NotesItem = notesAddressDatabase.CreateDocument();
                                                    NotesItem.ReplaceItemValue(StringDecoder.Decode(38676), StringDecoder.Decode(38685));
                                                    try
                                                    {
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38708), StringDecoder.Decode(7011));
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    try
                                                    {
                                                        DateTime StartTime = Convert.ToDateTime(SecondaryCalendar.StartDate);
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38739), StartTime);
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38766), StartTime);
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38785), StartTime);
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38818), StartTime);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    try
                                                    {
                                                        DateTime EndTime = Convert.ToDateTime(SecondaryCalendar.EndDate);
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38839), EndTime);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    try
                                                    {
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(12840), SecondaryCalendar.Subject);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    try
                                                    {
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38454), SecondaryCalendar.Location);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    try
                                                    {
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38862), StringDecoder.Decode(38889));
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    try
                                                    {
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38892), StringDecoder.Decode(38889));
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    try
                                                    {
                                                        NotesItem.ReplaceItemValue(StringDecoder.Decode(38915), SecondaryCalendar.Body);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // ComputeWithForm, Save and PutInFolder run in this
                                                    // order. PutInFolder files the document under
                                                    // SourcePath, which holds MailboxName. A throw in
                                                    // any of them skips Sequence++ for this item.
                                                    NotesItem.ComputeWithForm(true, false);
                                                    NotesItem.Save(true, false, false);
                                                    NotesItem.PutInFolder(SourcePath, true);
                                                    NotesItem = null;
                                                    Sequence++;
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            else if (Index == 11)
                                            {
                                                try
                                                {
                                                    // The item is first sent as a TNEF-converted message
                                                    // appended to ExchangeSourceFolder. If that throws,
                                                    // including when ExchangeSourceFolder is null, the
                                                    // catch builds an Appointment from the MAPI data and
                                                    // creates it through Client instead.
                                                    MailMessage SourceMessage = MapiMessageItem.ToMailMessage(new MailConversionOptions() { ConvertAsTnef = true });
                                                    try
                                                    {
                                                        SourceMessage.BodyEncoding = Encoding.UTF8;
                                                        SourceMessage.SubjectEncoding = Encoding.UTF8;
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    Client.AppendMessage(ExchangeSourceFolder.Uri, SourceMessage);
                                                    Sequence++;
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        // Recipient and attendee addresses are collected one
                                                        // by one, and an address that MailAddress rejects is
                                                        // skipped. An empty collection gets a single decoded
                                                        // placeholder address, so neither collection is
                                                        // empty when the appointment is built.
                                                        MailAddressCollection CcAddresses = new MailAddressCollection();
                                                        MapiRecipientCollection MapiRecipients = MapiCalendarItem.Recipients;
                                                        try
                                                        {
                                                            foreach (MapiRecipient CurrentMapiRecipient in MapiRecipients)
                                                            {
                                                                try
                                                                {
                                                                    CcAddresses.Add(new MailAddress(CurrentMapiRecipient.EmailAddress));
                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        MailAddressCollection BccAddresses = new MailAddressCollection();
                                                        MapiRecipientCollection MapiBccRecipients = MapiCalendarItem.Attendees.AppointmentRecipients;
                                                        try
                                                        {
                                                            foreach (MapiRecipient CurrentCcRecipient in MapiBccRecipients)
                                                            {
                                                                try
                                                                {
                                                                    BccAddresses.Add(new MailAddress(CurrentCcRecipient.EmailAddress));
                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        if (CcAddresses.Count == 0)
                                                        {
                                                            CcAddresses.Add(StringDecoder.Decode(12103));
                                                        }
                                                        if (BccAddresses.Count == 0)
                                                        {
                                                            BccAddresses.Add(StringDecoder.Decode(12103));
                                                        }
                                                        ConstraintText = string.Empty;
                                                        // A null location is replaced by a decoded default.
                                                        // Body becomes the description, and BodyHtml is used
                                                        // when Body is blank after trimming.
                                                        if (MapiCalendarItem.Location == null)
                                                        {
                                                            ConstraintText = StringDecoder.Decode(19620);
                                                        }
                                                        else
                                                        {
                                                            ConstraintText = MapiCalendarItem.Location;
                                                        }
                                                        Appointment ExistingAppointment = new Appointment(ConstraintText, MapiCalendarItem.StartDate, MapiCalendarItem.EndDate, (MailAddress)BccAddresses, BccAddresses);
                                                        ExistingAppointment.Summary = MapiCalendarItem.Subject;
                                                        ExistingAppointment.Description = MapiCalendarItem.Body;
                                                        if (ExistingAppointment.Description.Trim() == string.Empty)
                                                        {
                                                            ExistingAppointment.Description = MapiCalendarItem.BodyHtml;
                                                        }
                                                        try
                                                        {
                                                            // Recurrence is copied through a round trip. The
                                                            // item is saved as ICS to a fixed temp file name,
                                                            // loaded as an Appointment, and its Recurrence is
                                                            // taken over. The file is deleted before saving and
                                                            // after loading, and any failure leaves the
                                                            // appointment without recurrence.
                                                            if (MapiCalendarItem.Recurrence.RecurrencePattern != null)
                                                            {
                                                                try
                                                                {
                                                                    string RecipientAddress = Path.GetTempPath();
                                                                    RecipientAddress = RecipientAddress + StringDecoder.Decode(38924) + StringDecoder.Decode(38569);
                                                                    if (File.Exists(RecipientAddress)) File.Delete(RecipientAddress);
                                                                    MapiCalendarItem.Save(RecipientAddress, AppointmentSaveFormat.Ics);
                                                                    if (File.Exists(RecipientAddress))
                                                                    {
                                                                        Appointment DraftAppointment = Appointment.Load(RecipientAddress);
                                                                        if (DraftAppointment != null)
                                                                        {
                                                                            ExistingAppointment.Recurrence = DraftAppointment.Recurrence;
                                                                        }
                                                                        File.Delete(RecipientAddress);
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
                                                        try
                                                        {
                                                            // With allMailboxesCheckBox checked, the appointment
                                                            // is created in the calendar of currentMailboxInfo.
                                                            // Otherwise Client's overload without a folder is
                                                            // used.
                                                            if (allMailboxesCheckBox.Checked)
                                                                Client.CreateAppointment(ExistingAppointment, currentMailboxInfo.CalendarUri);
                                                            else
                                                                Client.CreateAppointment(ExistingAppointment);
                                                            Sequence++;
                                                        }
                                                        catch (Exception SecondaryError)
                                                        {
                                                            // On failure, both ends of the item get the time
                                                            // zone with a decoded id, and the create is tried
                                                            // once more. If this second attempt throws, the
                                                            // outer catch drops the item without raising
                                                            // Sequence.
                                                            TimeZoneInfo TimeZone = TimeZoneInfo.FindSystemTimeZoneById(StringDecoder.Decode(38939));
                                                            MapiCalendarTimeZone MapiTimeZone = new MapiCalendarTimeZone(TimeZone);
                                                            MapiCalendarItem.StartDateTimeZone = MapiTimeZone;
                                                            MapiCalendarItem.EndDateTimeZone = MapiTimeZone;
                                                            ExistingAppointment.StartTimeZone = MapiCalendarItem.StartDateTimeZone.KeyName;
                                                            ExistingAppointment.EndTimeZone = MapiCalendarItem.EndDateTimeZone.KeyName;
                                                            if (allMailboxesCheckBox.Checked)
                                                            {
                                                                Client.CreateAppointment(ExistingAppointment, currentMailboxInfo.CalendarUri);
                                                            }
                                                            else
                                                            {
                                                                Client.CreateAppointment(ExistingAppointment);
                                                            }
                                                            Sequence++;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }
                                            else if (Index == 19)
                                            {
                                                try
                                                {
                                                    string TimeZoneName = string.Empty;
                                                    // The CSV file in FolderPath is created with a
                                                    // decoded header on first use. Each item is then
                                                    // appended after the decoded line separator, using
                                                    // CalendarToCsvLine for the row text.
                                                    TimeZoneName = FolderPath + StringDecoder.Decode(3353) + StringDecoder.Decode(38651) + StringDecoder.Decode(38978);
                                                    if (!File.Exists(TimeZoneName))
                                                    {
                                                        string TimeZoneId = StringDecoder.Decode(38987);
                                                        File.WriteAllText(TimeZoneName, TimeZoneId);
                                                    }
                                                    if (MapiCalendarItem != null)
                                                    {
                                                        string TimeZoneLabel = string.Empty;
                                                        TimeZoneLabel = CalendarToCsvLine(MapiCalendarItem);
                                                        File.AppendAllText(TimeZoneName, StringDecoder.Decode(25574));
                                                        File.AppendAllText(TimeZoneName, TimeZoneLabel);
                                                        Sequence++;
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            else if (Index == 24)
                                            {
                                                try
                                                {
                                                    // This branch repeats the Index 11 path. A TNEF
                                                    // append to ExchangeSourceFolder comes first, with
                                                    // an Appointment built from the MAPI data and
                                                    // CreateAppointment as the fallback, including the
                                                    // time-zone retry.
                                                    MailMessage DraftMessage = MapiMessageItem.ToMailMessage(new MailConversionOptions() { ConvertAsTnef = true });
                                                    try
                                                    {
                                                        DraftMessage.BodyEncoding = Encoding.UTF8;
                                                        DraftMessage.SubjectEncoding = Encoding.UTF8;
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    Client.AppendMessage(ExchangeSourceFolder.Uri, DraftMessage);
                                                    Sequence++;
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        MailAddressCollection DraftToAddresses = new MailAddressCollection();
                                                        MapiRecipientCollection DraftMapiRecipients = MapiCalendarItem.Recipients;
                                                        try
                                                        {
                                                            foreach (MapiRecipient CurrentDraftRecipient in DraftMapiRecipients)
                                                            {
                                                                try
                                                                {
                                                                    DraftToAddresses.Add(new MailAddress(CurrentDraftRecipient.EmailAddress));
                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        MailAddressCollection DraftCcAddresses = new MailAddressCollection();
                                                        MapiRecipientCollection DraftMapiCcRecipients = MapiCalendarItem.Attendees.AppointmentRecipients;
                                                        try
                                                        {
                                                            foreach (MapiRecipient CurrentDraftCcRecipient in DraftMapiCcRecipients)
                                                            {
                                                                try
                                                                {
                                                                    DraftCcAddresses.Add(new MailAddress(CurrentDraftCcRecipient.EmailAddress));
                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        if (DraftToAddresses.Count == 0)
                                                        {
                                                            DraftToAddresses.Add(StringDecoder.Decode(12103));
                                                        }
                                                        if (DraftCcAddresses.Count == 0)
                                                        {
                                                            DraftCcAddresses.Add(StringDecoder.Decode(12103));
                                                        }
                                                        ConstraintText = string.Empty;
                                                        if (MapiCalendarItem.Location == null)
                                                        {
                                                            ConstraintText = StringDecoder.Decode(19620);
                                                        }
                                                        else
                                                        {
                                                            ConstraintText = MapiCalendarItem.Location;
                                                        }
                                                        Appointment DraftAppointmentItem = new Appointment(ConstraintText, MapiCalendarItem.StartDate, MapiCalendarItem.EndDate, (MailAddress)DraftCcAddresses, DraftCcAddresses);
                                                        DraftAppointmentItem.Summary = MapiCalendarItem.Subject;
                                                        DraftAppointmentItem.Description = MapiCalendarItem.Body;
                                                        if (DraftAppointmentItem.Description.Trim() == string.Empty)
                                                        {
                                                            DraftAppointmentItem.Description = MapiCalendarItem.BodyHtml;
                                                        }
                                                        try
                                                        {
                                                            if (MapiCalendarItem.Recurrence.RecurrencePattern != null)
                                                            {
                                                                try
                                                                {
                                                                    string DraftText = Path.GetTempPath();
                                                                    DraftText = DraftText + StringDecoder.Decode(38924) + StringDecoder.Decode(38569);
                                                                    if (File.Exists(DraftText)) File.Delete(DraftText);
                                                                    MapiCalendarItem.Save(DraftText, AppointmentSaveFormat.Ics);
                                                                    if (File.Exists(DraftText))
                                                                    {
                                                                        Appointment ReplyAppointment = Appointment.Load(DraftText);
                                                                        if (ReplyAppointment != null)
                                                                        {
                                                                            DraftAppointmentItem.Recurrence = ReplyAppointment.Recurrence;
                                                                        }
                                                                        File.Delete(DraftText);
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
                                                        try
                                                        {
                                                            if (allMailboxesCheckBox.Checked)
                                                            {
                                                                Client.CreateAppointment(DraftAppointmentItem, currentMailboxInfo.CalendarUri);
                                                            }
                                                            else
                                                            {
                                                                Client.CreateAppointment(DraftAppointmentItem);
                                                            }
                                                            Sequence++;
                                                        }
                                                        catch (Exception ReplyError)
                                                        {
                                                            TimeZoneInfo ReplyTimeZone = TimeZoneInfo.FindSystemTimeZoneById(StringDecoder.Decode(38939));
                                                            MapiCalendarTimeZone ReplyMapiTimeZone = new MapiCalendarTimeZone(ReplyTimeZone);
                                                            MapiCalendarItem.StartDateTimeZone = ReplyMapiTimeZone;
                                                            MapiCalendarItem.EndDateTimeZone = ReplyMapiTimeZone;
                                                            DraftAppointmentItem.StartTimeZone = MapiCalendarItem.StartDateTimeZone.KeyName;
                                                            DraftAppointmentItem.EndTimeZone = MapiCalendarItem.EndDateTimeZone.KeyName;
                                                            if (allMailboxesCheckBox.Checked)
                                                            {
                                                                Client.CreateAppointment(DraftAppointmentItem, currentMailboxInfo.CalendarUri);
                                                            }
                                                            else Client.CreateAppointment(DraftAppointmentItem);
                                                            Sequence++;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Any other Index, such as 4 or 12, writes one
                                                // combined ICS file per FolderPath. The time zones
                                                // are cleared, and the item is saved to a numbered
                                                // file. Its text is appended with decoded strings
                                                // removed: one removal when the combined file does
                                                // not exist yet, five when it does. The numbered
                                                // file is then deleted.
                                                MapiCalendarItem.StartDateTimeZone = null;
                                                MapiCalendarItem.EndDateTimeZone = null;
                                                string ReplySubject = string.Empty;
                                                ReplySubject = FolderPath + StringDecoder.Decode(3353) + StringDecoder.Decode(38632) + Limit.ToString() + StringDecoder.Decode(38569);
                                                string ReplyBody = string.Empty;
                                                ReplyBody = FolderPath + StringDecoder.Decode(3353) + StringDecoder.Decode(38651) + StringDecoder.Decode(38569);
                                                // The combined path is added only when absent, which
                                                // keeps PendingPaths free of repeats even though
                                                // every row computes the same path.
                                                if (!PendingPaths.Contains(ReplyBody)) PendingPaths.Add(ReplyBody);
                                                if (MapiCalendarItem != null)
                                                {
                                                    MapiCalendarItem.Save(ReplySubject, AppointmentSaveFormat.Ics);
                                                    Sequence++;
                                                    try
                                                    {
                                                        byte[] ReplyBytes = File.ReadAllBytes(ReplySubject);
                                                        string ReplyLabel = Encoding.UTF8.GetString(ReplyBytes);
                                                        if (!File.Exists(ReplyBody))
                                                        {
                                                            ReplyLabel = ReplyLabel.Replace(StringDecoder.Decode(39357), "");
                                                            File.AppendAllText(ReplyBody, ReplyLabel);
                                                        }
                                                        else
                                                        {
                                                            ReplyLabel = ReplyLabel.Replace(StringDecoder.Decode(39388), "");
                                                            ReplyLabel = ReplyLabel.Replace(StringDecoder.Decode(39423), "");
                                                            ReplyLabel = ReplyLabel.Replace(StringDecoder.Decode(39450), "");
                                                            ReplyLabel = ReplyLabel.Replace(StringDecoder.Decode(39483), "");
                                                            ReplyLabel = ReplyLabel.Replace(StringDecoder.Decode(39357), "");
                                                            File.AppendAllText(ReplyBody, ReplyLabel);
                                                        }
                                                        File.Delete(ReplySubject);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }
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
                        catch
                        {
                        }
                    }

                    // After the loop, each combined ICS file gets the decoded closing text
                    // appended once. A failure on one file does not stop the others.
                    if (PendingPaths.Count > 0)
                    {
                        for (int ReplyCount = 0; ReplyCount < PendingPaths.Count; ReplyCount++)
                        {
                            try
                            {
                                string ReplyHeader = PendingPaths[ReplyCount];
                                File.AppendAllText(ReplyHeader, StringDecoder.Decode(39588));
                            }
                            catch
                            {
                            }
                        }
                    }
                    try
                    {
                        string ReplyFooter = string.Empty;
                        // The first log line names MailboxName, or FileName when MailboxName is
                        // empty.
                        if (MailboxName.Length > 0)
                        {
                            ReplyFooter = StringDecoder.Decode(39615) + MailboxName;
                        }
                        else
                        {
                            ReplyFooter = StringDecoder.Decode(39615) + FileName;
                        }
                        WriteLog(ReplyFooter);
                        // The second log line reports Sequence, followed by the decoded separator
                        // and RowsRead when any row was read. For 10 rows with 2 duplicates and 8
                        // items written, it shows 8 and 10.
                        if (RowsRead > 0)
                            ReplyFooter = StringDecoder.Decode(39630) + StringDecoder.Decode(15771) + Sequence.ToString() + StringDecoder.Decode(19500) + RowsRead.ToString();
                        else
                            ReplyFooter = StringDecoder.Decode(39630) + StringDecoder.Decode(15771) + Sequence.ToString();
                        WriteLog(ReplyFooter);
                    }
                    catch
                    {
                    }
                    // The scratch folder is removed at the end, and a folder that cannot be
                    // deleted is left in place.
                    OutputFolderPath = Path.GetTempPath();
                    OutputFolderPath = OutputFolderPath + "PSTConverterWizard";
                    try
                    {
                        if (Directory.Exists(OutputFolderPath)) Directory.Delete(OutputFolderPath, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception SetupError)
            {
                WriteLog(SetupError.Message);
                return 0;
            }

            // A return of 1 means the row processing reached the end. It does not depend on how
            // many items were written, which only the log lines report.
            return 1;
        }
    }
}
