// Stand-in for Aspose.Email (Exchange Web Services client part): EWSClient, IEWSClient,
// ItemChoice, ExchangeMailboxInfo, ExchangeFolderInfo, ExchangeFolderType, the
// PersonalInfo contact types that GetMailboxes returns, the ImapClient type and the
// Aspose.Email.Common namespace.
//
// There is no Exchange server here. The "server" is a directory named by the environment
// variable EWS_ROOT: each subdirectory is a mailbox (its name is the mailbox's address), each
// directory inside a mailbox is a folder, a folder's Uri is its directory path, and items are
// files (.eml for messages, .ics for appointments). The URLs given to GetEWSClient are ignored
// and no network call is made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Aspose.Email.Calendar;
using Aspose.Email.PersonalInfo;

namespace Aspose.Email.Clients.Exchange
{
    public enum ExchangeFolderType
    {
        Appointment,
        Contact,
    }

    /// <summary>A folder of a mailbox; its Uri is the folder's directory path.</summary>
    public class ExchangeFolderInfo
    {
        internal ExchangeFolderInfo(string uri) { Uri = uri; }

        public string Uri { get; private set; }
    }

    /// <summary>A mailbox: the Uris of its root and its well-known folders (directory paths).</summary>
    public class ExchangeMailboxInfo
    {
        internal static readonly string[] WellKnownFolders =
            { "Inbox", "Drafts", "Sent Items", "Deleted Items", "Outbox", "Junk Email", "Calendar", "Contacts", "Tasks", "Notes", "Journal" };

        internal ExchangeMailboxInfo(string mailboxDirectory)
        {
            RootUri = mailboxDirectory;
            InboxUri = Path.Combine(mailboxDirectory, "Inbox");
            DraftsUri = Path.Combine(mailboxDirectory, "Drafts");
            SentItemsUri = Path.Combine(mailboxDirectory, "Sent Items");
            DeletedItemsUri = Path.Combine(mailboxDirectory, "Deleted Items");
            OutboxUri = Path.Combine(mailboxDirectory, "Outbox");
            JunkeMailsUri = Path.Combine(mailboxDirectory, "Junk Email");
            CalendarUri = Path.Combine(mailboxDirectory, "Calendar");
            ContactsUri = Path.Combine(mailboxDirectory, "Contacts");
            TasksUri = Path.Combine(mailboxDirectory, "Tasks");
            NotesUri = Path.Combine(mailboxDirectory, "Notes");
            JournalUri = Path.Combine(mailboxDirectory, "Journal");
        }

        public string RootUri { get; private set; }
        public string InboxUri { get; private set; }
        public string DraftsUri { get; private set; }
        public string SentItemsUri { get; private set; }
        public string DeletedItemsUri { get; private set; }
        public string OutboxUri { get; private set; }
        public string JunkeMailsUri { get; private set; }
        public string CalendarUri { get; private set; }
        public string ContactsUri { get; private set; }
        public string TasksUri { get; private set; }
        public string NotesUri { get; private set; }
        public string JournalUri { get; private set; }
    }
}

namespace Aspose.Email.Clients.Exchange.WebService
{
    public enum ItemChoice
    {
        SmtpAddress,
    }

    /// <summary>A connection to a mailbox server.</summary>
    public interface IEWSClient
    {
        /// <summary>When true, '/' in a folder name passed to FolderExists and CreateFolder separates nested folders.</summary>
        bool UseSlashAsFolderSeparator { get; set; }

        /// <summary>The mailbox of the connection: the impersonated user's, else the logged-in user's.</summary>
        ExchangeMailboxInfo GetMailboxInfo();

        ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress);

        Contact[] GetMailboxes();

        void ImpersonateUser(ItemChoice itemChoice, string value);

        ExchangeFolderInfo GetFolderInfo(string folderUri);

        bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folderInfo);

        ExchangeFolderInfo CreateFolder(string parentUri, string folderName);

        ExchangeFolderInfo CreateFolder(string parentUri, string folderName, ExchangeFolderType folderType);

        /// <summary>Stores the message in the folder; returns the new item's Uri.</summary>
        string AppendMessage(string folder, MailMessage message);

        /// <summary>Stores the appointment in the calendar of the connection's mailbox; returns the new item's Uri.</summary>
        string CreateAppointment(Appointment appointment);

        string CreateAppointment(Appointment appointment, string folderUri);
    }

    /// <summary>
    /// Opens a connection. The server is the directory named by EWS_ROOT; a missing or unset
    /// root fails like a server that cannot be reached, and a user without a mailbox directory
    /// fails like refused credentials. The password is not checked (the stand-in has none).
    /// </summary>
    public static class EWSClient
    {
        public static IEWSClient GetEWSClient(string mailboxUri, ICredentials credentials)
        {
            if (credentials == null) throw new ArgumentNullException("credentials");
            NetworkCredential credential = credentials as NetworkCredential;
            if (credential == null)
            {
                Uri uri;
                if (System.Uri.TryCreate(mailboxUri, UriKind.Absolute, out uri)) credential = credentials.GetCredential(uri, "Basic");
            }
            if (credential == null) throw new ArgumentException("The credentials hold no user name.", "credentials");
            return new DirectoryEwsClient(credential.UserName, credential.Domain);
        }

        public static IEWSClient GetEWSClient(string mailboxUri, string username, string password, string domain)
        {
            return new DirectoryEwsClient(username, domain);
        }
    }

    internal sealed class DirectoryEwsClient : IEWSClient
    {
        private readonly string root;
        private readonly string userMailbox;
        private string impersonated;

        public DirectoryEwsClient(string user, string domain)
        {
            string configured = Environment.GetEnvironmentVariable("EWS_ROOT");
            if (string.IsNullOrEmpty(configured) || !Directory.Exists(configured))
                throw new WebException("Unable to connect to the remote server: the mailbox root directory (EWS_ROOT) "
                    + (string.IsNullOrEmpty(configured) ? "is not set." : "'" + configured + "' does not exist."), WebExceptionStatus.ConnectFailure);
            root = Path.GetFullPath(configured);
            userMailbox = ResolveMailbox(user);
            if (userMailbox == null && !string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(user) && user.IndexOf('@') < 0)
                userMailbox = ResolveMailbox(user + "@" + domain);
            if (userMailbox == null)
                throw new WebException("The remote server returned an error: (401) Unauthorized. No mailbox for user '" + user + "'.", WebExceptionStatus.ProtocolError);
        }

        public bool UseSlashAsFolderSeparator { get; set; }

        public ExchangeMailboxInfo GetMailboxInfo()
        {
            return MailboxInfo(impersonated ?? userMailbox);
        }

        public ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress)
        {
            return MailboxInfo(RequireMailbox(mailboxAddress));
        }

        public Contact[] GetMailboxes()
        {
            return Directory.GetDirectories(root)
                .Select(Path.GetFileName)
                .Where(name => !name.StartsWith(".", StringComparison.Ordinal))
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                .Select(name => new Contact(name, name))
                .ToArray();
        }

        public void ImpersonateUser(ItemChoice itemChoice, string value)
        {
            impersonated = RequireMailbox(value);
        }

        public ExchangeFolderInfo GetFolderInfo(string folderUri)
        {
            string path = InsideRoot(folderUri);
            if (!Directory.Exists(path)) throw new InvalidOperationException("The folder '" + folderUri + "' does not exist.");
            return new ExchangeFolderInfo(path);
        }

        public bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folderInfo)
        {
            folderInfo = null;
            string path = Path.Combine(InsideRoot(parentFolderUri), Path.Combine(FolderSegments(folderName)));
            if (!Directory.Exists(path)) return false;
            folderInfo = new ExchangeFolderInfo(path);
            return true;
        }

        public ExchangeFolderInfo CreateFolder(string parentUri, string folderName)
        {
            string parent = InsideRoot(parentUri);
            if (!Directory.Exists(parent)) throw new InvalidOperationException("The parent folder '" + parentUri + "' does not exist.");
            string path = Path.Combine(parent, Path.Combine(FolderSegments(folderName)));
            if (Directory.Exists(path)) throw new InvalidOperationException("A folder with the specified name already exists: '" + folderName + "'.");
            Directory.CreateDirectory(path);
            return new ExchangeFolderInfo(path);
        }

        public ExchangeFolderInfo CreateFolder(string parentUri, string folderName, ExchangeFolderType folderType)
        {
            return CreateFolder(parentUri, folderName);
        }

        public string AppendMessage(string folder, MailMessage message)
        {
            if (message == null) throw new ArgumentNullException("message");
            string path = NewItemPath(folder, message.Subject, ".eml");
            message.ToMime().WriteTo(path);
            return path;
        }

        public string CreateAppointment(Appointment appointment)
        {
            return CreateAppointment(appointment, GetMailboxInfo().CalendarUri);
        }

        public string CreateAppointment(Appointment appointment, string folderUri)
        {
            if (appointment == null) throw new ArgumentNullException("appointment");
            string path = NewItemPath(folderUri, appointment.Summary, ".ics");
            appointment.Save(path, AppointmentSaveFormat.Ics);
            return path;
        }

        /// <summary>The mailbox info; a mailbox always has its well-known folders, so missing ones are made.</summary>
        private static ExchangeMailboxInfo MailboxInfo(string mailboxDirectory)
        {
            foreach (string folder in ExchangeMailboxInfo.WellKnownFolders) Directory.CreateDirectory(Path.Combine(mailboxDirectory, folder));
            return new ExchangeMailboxInfo(mailboxDirectory);
        }

        private string RequireMailbox(string address)
        {
            string mailbox = ResolveMailbox(address);
            if (mailbox == null) throw new InvalidOperationException("The SMTP address has no mailbox associated with it: '" + address + "'.");
            return mailbox;
        }

        /// <summary>
        /// The mailbox directory for an address or user name: the directory of that name (any
        /// case; "Name &lt;address&gt;", "mailto:" and "DOMAIN\user" forms are accepted), else
        /// the only mailbox whose name before '@' is that user name. Null if none.
        /// </summary>
        private string ResolveMailbox(string who)
        {
            if (string.IsNullOrEmpty(who)) return null;
            who = who.Trim();
            int open = who.LastIndexOf('<'), close = who.LastIndexOf('>');
            if (open >= 0 && close > open) who = who.Substring(open + 1, close - open - 1).Trim();
            if (who.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) who = who.Substring(7);
            int slash = who.LastIndexOf('\\');
            if (slash >= 0) who = who.Substring(slash + 1);
            if (who.Length == 0) return null;
            string[] names = Directory.GetDirectories(root).Select(Path.GetFileName).Where(n => !n.StartsWith(".", StringComparison.Ordinal)).ToArray();
            string match = names.FirstOrDefault(n => string.Equals(n, who, StringComparison.OrdinalIgnoreCase));
            if (match == null && who.IndexOf('@') < 0)
            {
                string[] byUser = names.Where(n => n.IndexOf('@') > 0 && string.Equals(n.Substring(0, n.IndexOf('@')), who, StringComparison.OrdinalIgnoreCase)).ToArray();
                if (byUser.Length == 1) match = byUser[0];
            }
            return match == null ? null : Path.Combine(root, match);
        }

        /// <summary>The full path of a Uri, which must lie inside the root.</summary>
        private string InsideRoot(string uri)
        {
            if (string.IsNullOrEmpty(uri)) throw new ArgumentException("A folder Uri is required.");
            string path = Path.GetFullPath(uri);
            string prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            if (!path.StartsWith(prefix, StringComparison.Ordinal) && path != root)
                throw new ArgumentException("The Uri '" + uri + "' is not a folder of this server.");
            return path.TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The directory names for a folder name: split at '/' when UseSlashAsFolderSeparator is
        /// set, and each part escaped (%XX) where a character cannot be in a file name.
        /// </summary>
        private string[] FolderSegments(string folderName)
        {
            if (string.IsNullOrEmpty(folderName)) throw new ArgumentException("A folder name is required.");
            IEnumerable<string> parts = UseSlashAsFolderSeparator ? folderName.Split('/') : new[] { folderName };
            string[] segments = parts.Where(p => p.Length > 0).Select(EscapeName).ToArray();
            if (segments.Length == 0) throw new ArgumentException("A folder name is required.");
            return segments;
        }

        private static string EscapeName(string name)
        {
            if (name == "." || name == "..") return name.Replace(".", "%2E");
            var result = new StringBuilder();
            foreach (char c in name)
            {
                if (c < ' ' || "<>:\"/\\|?*%".IndexOf(c) >= 0) result.Append('%').Append(((int)c).ToString("X2"));
                else result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>A new file name in the folder, from the item's subject: "subject.eml", "subject (2).eml", ...</summary>
        private string NewItemPath(string folderUri, string subject, string extension)
        {
            string folder = InsideRoot(folderUri);
            if (!Directory.Exists(folder)) throw new InvalidOperationException("The folder '" + folderUri + "' does not exist.");
            string name = new string((subject ?? string.Empty).Select(c => c < ' ' || "<>:\"/\\|?*".IndexOf(c) >= 0 ? '_' : c).ToArray()).Trim().TrimEnd('.');
            if (name.Length > 60) name = name.Substring(0, 60).Trim();
            if (name.Length == 0) name = "item";
            string path = Path.Combine(folder, name + extension);
            for (int n = 2; File.Exists(path); n++) path = Path.Combine(folder, name + " (" + n + ")" + extension);
            return path;
        }
    }
}

namespace Aspose.Email.Clients.Imap
{
    /// <summary>The IMAP client type; the program only declares a field of it.</summary>
    public class ImapClient
    {
        private ImapClient() { }
    }
}

namespace Aspose.Email.PersonalInfo
{
    /// <summary>An e-mail address of a contact.</summary>
    public class EmailAddress : MailAddress
    {
        internal EmailAddress(string displayName, string address) : base(displayName, address, false) { }
    }

    public class EmailAddressList
    {
        private readonly List<EmailAddress> items = new List<EmailAddress>();

        internal EmailAddressList() { }

        public int Count { get { return items.Count; } }

        public EmailAddress this[int index] { get { return items[index]; } }

        internal void Add(EmailAddress address) { items.Add(address); }
    }

    /// <summary>A contact, e.g. one mailbox of the server.</summary>
    public class Contact
    {
        internal Contact(string displayName, string address)
        {
            DisplayName = displayName;
            EmailAddresses = new EmailAddressList();
            EmailAddresses.Add(new EmailAddress(displayName, address));
        }

        public string DisplayName { get; private set; }

        public EmailAddressList EmailAddresses { get; private set; }
    }
}

namespace Aspose.Email.Common
{
    // Placeholder: the program imports this namespace but uses nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}
