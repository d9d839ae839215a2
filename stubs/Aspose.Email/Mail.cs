// Stand-in for Aspose.Email (core mail part): License, MailAddress, MailAddressCollection,
// MailMessage, AlternateView, Attachment, AttachmentCollection, MailConversionOptions and
// Aspose.Email.Mime.ContentType. Messages are in-memory objects; MimeKit parses and writes
// their MIME form (mbox messages, .eml files).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Aspose.Email
{
    /// <summary>
    /// The licence loader. The program's licence belongs to the real library, so this stand-in
    /// accepts none: every licence is refused the way an invalid one is, by an exception. The
    /// stand-in has no evaluation limits, so nothing else changes.
    /// </summary>
    public class License
    {
        public void SetLicense(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            throw new InvalidOperationException(
                "The license is not valid: this Aspose.Email stand-in accepts no license.");
        }
    }

    /// <summary>
    /// One e-mail address, or several when made from a MailAddressCollection (Count and the
    /// indexer then reach each of them; Address and User are those of the first).
    /// </summary>
    public class MailAddress
    {
        private readonly List<MailAddress> group;

        public MailAddress(string address)
        {
            string display, addr;
            if (!TryParse(address, out display, out addr))
                throw new FormatException("The specified string is not in the form required for an e-mail address: '" + address + "'.");
            DisplayName = display;
            Address = addr;
        }

        internal MailAddress(string displayName, string address, bool check)
        {
            if (check && !IsValidAddress(address))
                throw new FormatException("The specified string is not in the form required for an e-mail address: '" + address + "'.");
            DisplayName = string.IsNullOrEmpty(displayName) ? null : displayName;
            Address = address ?? string.Empty;
        }

        private MailAddress(List<MailAddress> addresses)
        {
            group = addresses;
            DisplayName = addresses[0].DisplayName;
            Address = addresses[0].Address;
        }

        /// <summary>The address itself, e.g. alice@example.com.</summary>
        public string Address { get; private set; }

        /// <summary>The user part of the address, before the '@'.</summary>
        public string User
        {
            get
            {
                int at = Address.LastIndexOf('@');
                return at < 0 ? Address : Address.Substring(0, at);
            }
        }

        /// <summary>
        /// DisplayName is internal in this stub, whereas Aspose.Email makes it public on
        /// MailAddress.
        /// </summary>
        internal string DisplayName { get; private set; }

        public int Count { get { return group == null ? 1 : group.Count; } }

        public MailAddress this[int index]
        {
            get
            {
                if (group != null) return group[index];
                if (index != 0) throw new ArgumentOutOfRangeException("index");
                return this;
            }
        }

        public static implicit operator MailAddress(MailAddressCollection addresses)
        {
            if (addresses == null || addresses.Count == 0) return null;
            return addresses.Count == 1 ? addresses[0] : new MailAddress(addresses.Items.ToList());
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? Address : "\"" + DisplayName + "\" <" + Address + ">";
        }

        internal IEnumerable<MailAddress> All()
        {
            return group ?? (IEnumerable<MailAddress>)new[] { this };
        }

        internal MailboxAddress ToMailbox()
        {
            return new MailboxAddress(DisplayName ?? string.Empty, Address);
        }

        internal static bool IsValidAddress(string address)
        {
            if (string.IsNullOrEmpty(address)) return false;
            int at = address.LastIndexOf('@');
            return at > 0 && at < address.Length - 1 && !address.Any(char.IsWhiteSpace);
        }

        internal static bool TryParse(string text, out string display, out string address)
        {
            display = null;
            address = null;
            if (text == null) return false;
            text = text.Trim();
            if (text.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) text = text.Substring(7);
            MailboxAddress mailbox;
            if (!MailboxAddress.TryParse(text, out mailbox) || !IsValidAddress(mailbox.Address)) return false;
            display = string.IsNullOrEmpty(mailbox.Name) ? null : mailbox.Name;
            address = mailbox.Address;
            return true;
        }

        internal static MailAddress FromMime(InternetAddressList list)
        {
            var all = list.Mailboxes.Select(m => new MailAddress(m.Name, m.Address, false)).ToList();
            if (all.Count == 0) return null;
            return all.Count == 1 ? all[0] : new MailAddress(all);
        }
    }

    /// <summary>A list of addresses (To, CC, attendees).</summary>
    public class MailAddressCollection
    {
        private readonly List<MailAddress> items = new List<MailAddress>();

        public void Add(MailAddress address)
        {
            if (address == null) throw new ArgumentNullException("address");
            items.AddRange(address.All());
        }

        /// <summary>Adds one address, or each address of a comma-separated list.</summary>
        public void Add(string address)
        {
            InternetAddressList list;
            if (address != null && address.IndexOf(',') >= 0 && InternetAddressList.TryParse(address, out list) && list.Mailboxes.Any())
            {
                foreach (var mailbox in list.Mailboxes) items.Add(new MailAddress(mailbox.Name, mailbox.Address, true));
                return;
            }
            items.Add(new MailAddress(address));
        }

        public int Count { get { return items.Count; } }

        public MailAddress this[int index] { get { return items[index]; } }

        internal IEnumerable<MailAddress> Items { get { return items; } }

        internal void AddMime(InternetAddressList list)
        {
            foreach (var mailbox in list.Mailboxes) items.Add(new MailAddress(mailbox.Name, mailbox.Address, false));
        }

        internal void CopyTo(InternetAddressList list)
        {
            foreach (var address in items) list.Add(address.ToMailbox());
        }
    }

    /// <summary>Options of MapiMessage.ToMailMessage.</summary>
    public class MailConversionOptions
    {
        /// <summary>
        /// Accepted but without effect: the stand-in has no TNEF writer, so the message is
        /// always converted to plain MIME (calendar data as a text/calendar part).
        /// </summary>
        public bool ConvertAsTnef { get; set; }
    }

    /// <summary>An alternative body of a message, e.g. the text/calendar part of a meeting request.</summary>
    public class AlternateView
    {
        internal AlternateView(string content, string mediaType, string method)
        {
            Content = content;
            MediaType = mediaType;
            Method = method;
        }

        internal string Content { get; private set; }
        internal string MediaType { get; private set; }
        internal string Method { get; private set; }

        internal bool IsCalendar
        {
            get { return string.Equals(MediaType, "text/calendar", StringComparison.OrdinalIgnoreCase); }
        }
    }

    /// <summary>A file attached to a MailMessage.</summary>
    public class Attachment
    {
        internal Attachment(string name, string mediaType, byte[] data, string contentId)
        {
            Name = name;
            ContentType = new Mime.ContentType(mediaType);
            Data = data ?? new byte[0];
            ContentId = contentId;
        }

        public string Name { get; private set; }

        public Mime.ContentType ContentType { get; private set; }

        internal byte[] Data { get; private set; }
        internal string ContentId { get; private set; }

        /// <summary>Writes the attachment's content to a file.</summary>
        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, Data);
        }
    }

    public class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly List<Attachment> items = new List<Attachment>();

        internal AttachmentCollection() { }

        public int Count { get { return items.Count; } }

        public IEnumerator<Attachment> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Add(Attachment attachment) { items.Add(attachment); }
    }

    /// <summary>An e-mail message held in memory.</summary>
    public class MailMessage
    {
        private readonly List<AlternateView> alternateViews = new List<AlternateView>();

        public MailMessage()
        {
            To = new MailAddressCollection();
            CC = new MailAddressCollection();
            Attachments = new AttachmentCollection();
            Date = DateTime.Now;
        }

        /// <summary>
        /// Subject, Date and From can be set only inside this stub, where a parsed message fills
        /// them; in Aspose.Email all three have public setters.
        /// </summary>
        public string Subject { get; internal set; }
        public DateTime Date { get; internal set; }
        public MailAddress From { get; internal set; }
        public MailAddressCollection To { get; private set; }
        public MailAddressCollection CC { get; private set; }
        public AttachmentCollection Attachments { get; private set; }

        /// <summary>Charset of the text bodies when the message is written as MIME.</summary>
        public Encoding BodyEncoding { get; set; }

        /// <summary>Charset of the encoded Subject header when the message is written as MIME.</summary>
        public Encoding SubjectEncoding { get; set; }

        /// <summary>
        /// Both bodies are internal here, so callers can neither read nor write them; Aspose.Email
        /// exposes Body and HtmlBody as public properties.
        /// </summary>
        internal string TextBody { get; set; }
        internal string HtmlBody { get; set; }

        public void AddAlternateView(AlternateView view)
        {
            if (view == null) throw new ArgumentNullException("view");
            alternateViews.Add(view);
        }

        internal AlternateView CalendarView
        {
            get { return alternateViews.FirstOrDefault(v => v.IsCalendar); }
        }

        /// <summary>Builds the message from a parsed MIME message.</summary>
        internal static MailMessage FromMime(MimeMessage mime)
        {
            var message = new MailMessage();
            message.Subject = mime.Subject;
            message.Date = mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : mime.Date.LocalDateTime;
            message.From = MailAddress.FromMime(mime.From);
            message.To.AddMime(mime.To);
            message.CC.AddMime(mime.Cc);
            message.TextBody = mime.TextBody;
            message.HtmlBody = mime.HtmlBody;
            foreach (var part in mime.BodyParts.OfType<TextPart>())
            {
                if (part.IsAttachment || !part.ContentType.IsMimeType("text", "calendar")) continue;
                message.alternateViews.Add(new AlternateView(part.Text, "text/calendar", part.ContentType.Parameters["method"]));
            }
            foreach (var part in mime.Attachments.OfType<MimePart>())
            {
                var data = new MemoryStream();
                if (part.Content != null) part.Content.DecodeTo(data);
                message.Attachments.Add(new Attachment(part.FileName ?? "attachment", part.ContentType.MimeType, data.ToArray(), part.ContentId));
            }
            return message;
        }

        /// <summary>Builds the MIME form (used for .eml files).</summary>
        internal MimeMessage ToMime()
        {
            var mime = new MimeMessage();
            if (From != null) foreach (var address in From.All()) mime.From.Add(address.ToMailbox());
            To.CopyTo(mime.To);
            CC.CopyTo(mime.Cc);
            if (SubjectEncoding != null) mime.Headers.Replace(HeaderId.Subject, SubjectEncoding, Subject ?? string.Empty);
            else mime.Subject = Subject ?? string.Empty;
            if (Date != DateTime.MinValue) mime.Date = new DateTimeOffset(Date);

            Encoding bodyEncoding = BodyEncoding ?? Encoding.UTF8;
            var bodies = new List<MimeEntity>();
            if (TextBody != null || (HtmlBody == null && alternateViews.Count == 0))
                bodies.Add(MakeText("plain", TextBody ?? string.Empty, bodyEncoding));
            if (HtmlBody != null) bodies.Add(MakeText("html", HtmlBody, bodyEncoding));
            foreach (var view in alternateViews)
            {
                var parts = view.MediaType.Split('/');
                var part = MakeText(parts.Length > 1 ? parts[1] : "plain", view.Content ?? string.Empty, Encoding.UTF8);
                if (!string.IsNullOrEmpty(view.Method)) part.ContentType.Parameters.Add("method", view.Method);
                bodies.Add(part);
            }
            MimeEntity body = bodies.Count == 1 ? bodies[0] : MakeMultipart("alternative", bodies);

            if (Attachments.Count > 0)
            {
                var mixed = new Multipart("mixed");
                mixed.Add(body);
                foreach (var attachment in Attachments)
                {
                    mixed.Add(new MimePart(attachment.ContentType.MediaType ?? "application/octet-stream")
                    {
                        Content = new MimeContent(new MemoryStream(attachment.Data)),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = attachment.Name,
                        ContentId = attachment.ContentId,
                    });
                }
                body = mixed;
            }
            mime.Body = body;
            return mime;
        }

        private static TextPart MakeText(string subtype, string text, Encoding encoding)
        {
            var part = new TextPart(subtype);
            part.SetText(encoding, text);
            return part;
        }

        private static Multipart MakeMultipart(string subtype, IEnumerable<MimeEntity> parts)
        {
            var multipart = new Multipart(subtype);
            foreach (var part in parts) multipart.Add(part);
            return multipart;
        }
    }
}

namespace Aspose.Email.Mime
{
    /// <summary>The MIME type of an attachment.</summary>
    public class ContentType
    {
        internal ContentType(string mediaType)
        {
            MediaType = string.IsNullOrEmpty(mediaType) ? "application/octet-stream" : mediaType;
        }

        /// <summary>The media type, e.g. application/pdf.</summary>
        public string MediaType { get; private set; }
    }
}
