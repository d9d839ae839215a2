// Stand-in for Aspose.Email (MAPI part): MapiMessage, MapiCalendar, MapiContact and their
// attachments, recipients, properties and property sets. Items live in memory; calendars are
// written as iCalendar text or as Outlook .msg (MsgKit), and .msg files are read with MsgReader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Calendar;
using MsgStorage = MsgReader.Outlook.Storage;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// Only PlainText and Html are defined in this stub; Aspose.Email also has Rtf.
    /// </summary>
    public enum BodyContentType
    {
        PlainText,
        Html,
    }

    /// <summary>
    /// Only Unspecified is defined here, and FromMsg never sets Gender, so every contact keeps it;
    /// Aspose.Email also defines Female and Male.
    /// </summary>
    public enum MapiContactGender
    {
        Unspecified,
    }

    /// <summary>An item that a PST folder can hold: a message, a calendar item or a contact.</summary>
    public interface IMapiMessageItem
    {
    }

    /// <summary>Options of MapiMessage.FromMailMessage.</summary>
    public class MapiConversionOptions
    {
        private MapiConversionOptions() { }

        /// <summary>Conversion to a Unicode MAPI message.</summary>
        public static MapiConversionOptions UnicodeFormat { get { return new MapiConversionOptions(); } }
    }

    public static class MapiPropertyTag
    {
        public const long PR_ATTACH_CONTENT_ID = 0x3712001E;
        public const long PR_ATTACH_CONTENT_ID_W = 0x3712001F;
    }

    public class MapiProperty
    {
        private readonly object value;

        internal MapiProperty(object value) { this.value = value; }

        public string GetString() { return value == null ? null : value.ToString(); }
    }

    /// <summary>
    /// In this stub the collection holds only what Set puts in, which is just
    /// PR_ATTACH_CONTENT_ID_W when an attachment has a content id; Aspose.Email's collection
    /// carries the item's MAPI properties, so ContainsKey on other tags is false here even when the
    /// data exists.
    /// </summary>
    public class MapiPropertyCollection
    {
        private readonly Dictionary<long, MapiProperty> items = new Dictionary<long, MapiProperty>();

        internal MapiPropertyCollection() { }

        public bool ContainsKey(long tag) { return items.ContainsKey(tag); }

        public MapiProperty this[long tag] { get { return items[tag]; } }

        internal void Set(long tag, object value) { items[tag] = new MapiProperty(value); }
    }

    public class MapiAttachment
    {
        internal MapiAttachment(string name, byte[] data, string mimeTag, string contentId)
        {
            LongFileName = name;
            FileName = name;
            DisplayName = name;
            string extension = string.IsNullOrEmpty(name) ? null : Path.GetExtension(name);
            Extension = string.IsNullOrEmpty(extension) ? null : extension;
            MimeTag = string.IsNullOrEmpty(mimeTag) ? "application/octet-stream" : mimeTag;
            Data = data ?? new byte[0];
            ContentId = contentId;
            Properties = new MapiPropertyCollection();
            if (!string.IsNullOrEmpty(contentId)) Properties.Set(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W, contentId);
        }

        public string DisplayName { get; private set; }
        public string Extension { get; private set; }
        public string FileName { get; private set; }
        public string LongFileName { get; private set; }
        public string MimeTag { get; private set; }
        public MapiPropertyCollection Properties { get; private set; }

        internal byte[] Data { get; private set; }
        internal string ContentId { get; private set; }

        /// <summary>Writes the attachment's content to a file.</summary>
        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, Data);
        }
    }

    public class MapiAttachmentCollection : IEnumerable<MapiAttachment>
    {
        private readonly List<MapiAttachment> items = new List<MapiAttachment>();

        internal MapiAttachmentCollection() { }

        public int Count { get { return items.Count; } }

        public MapiAttachment this[int index] { get { return items[index]; } }

        public IEnumerator<MapiAttachment> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Add(MapiAttachment attachment) { items.Add(attachment); }
    }

    public class MapiRecipient
    {
        internal MapiRecipient(string emailAddress, string displayName, bool cc)
        {
            EmailAddress = emailAddress;
            DisplayName = string.IsNullOrEmpty(displayName) ? emailAddress : displayName;
            IsCc = cc;
        }

        public string EmailAddress { get; private set; }

        internal string DisplayName { get; private set; }
        internal bool IsCc { get; private set; }
    }

    public class MapiRecipientCollection : IEnumerable<MapiRecipient>
    {
        private readonly List<MapiRecipient> items = new List<MapiRecipient>();

        internal MapiRecipientCollection() { }

        public IEnumerator<MapiRecipient> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Add(MapiRecipient recipient) { items.Add(recipient); }

        internal int Count { get { return items.Count; } }
    }

    /// <summary>What messages, calendar items and contacts have in common.</summary>
    public abstract class MapiMessageItemBase : IMapiMessageItem
    {
        internal MapiMessageItemBase()
        {
            Attachments = new MapiAttachmentCollection();
            Recipients = new MapiRecipientCollection();
        }

        public string Subject { get; internal set; }
        public string Body { get; internal set; }
        public string BodyHtml { get; internal set; }
        public BodyContentType BodyType { get; internal set; }
        public MapiAttachmentCollection Attachments { get; private set; }
        public MapiRecipientCollection Recipients { get; private set; }

        internal abstract string MessageClass { get; }

        /// <summary>The item as readable text, for the PST stand-in's file.</summary>
        internal abstract string ToText();

        internal void CopyAttachmentsFrom(MapiMessageItemBase other)
        {
            foreach (var attachment in other.Attachments) Attachments.Add(attachment);
        }
    }

    /// <summary>An e-mail message, possibly carrying a meeting request or read from a .msg file.</summary>
    public class MapiMessage : MapiMessageItemBase
    {
        private MapiMessage() { }

        public DateTime DeliveryTime { get; private set; }
        public string SenderEmailAddress { get; private set; }

        public string DisplayTo { get { return Display(false); } }
        public string DisplayCc { get { return Display(true); } }

        internal string SenderName { get; private set; }
        internal IcsEvent Calendar { get; private set; }
        internal MapiContact Contact { get; private set; }

        internal override string MessageClass
        {
            get { return Calendar != null ? "IPM.Schedule.Meeting.Request" : Contact != null ? "IPM.Contact" : "IPM.Note"; }
        }

        private string Display(bool cc)
        {
            return string.Join("; ", Recipients.Where(r => r.IsCc == cc).Select(r => r.DisplayName));
        }

        /// <summary>
        /// The options argument is ignored here, and every result is built the same way; in
        /// Aspose.Email it selects the MAPI message format.
        /// </summary>
        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
        {
            if (message == null) throw new ArgumentNullException("message");
            var result = new MapiMessage();
            result.Subject = message.Subject;
            result.Body = message.TextBody;
            result.BodyHtml = message.HtmlBody;
            result.BodyType = message.HtmlBody != null ? BodyContentType.Html : BodyContentType.PlainText;
            result.DeliveryTime = message.Date;
            if (message.From != null)
            {
                result.SenderEmailAddress = message.From.Address;
                result.SenderName = message.From.DisplayName;
            }
            foreach (var address in message.To.Items) result.Recipients.Add(new MapiRecipient(address.Address, address.DisplayName, false));
            foreach (var address in message.CC.Items) result.Recipients.Add(new MapiRecipient(address.Address, address.DisplayName, true));
            foreach (var attachment in message.Attachments)
                result.Attachments.Add(new MapiAttachment(attachment.Name, attachment.Data, attachment.ContentType.MediaType, attachment.ContentId));
            AlternateView view = message.CalendarView;
            if (view != null)
            {
                result.Calendar = IcsEvent.Parse(view.Content, false);
                if (result.Subject == null) result.Subject = result.Calendar.Summary;
                if (result.SenderEmailAddress == null && result.Calendar.Organizer != null)
                {
                    // A meeting request is sent by its organizer.
                    result.SenderEmailAddress = result.Calendar.Organizer.Address;
                    result.SenderName = result.Calendar.Organizer.DisplayName;
                }
                if (result.Body == null) result.Body = result.Calendar.Description;
                if (result.Recipients.Count == 0)
                    foreach (var attendee in result.Calendar.Attendees) result.Recipients.Add(new MapiRecipient(attendee.Address, attendee.DisplayName, false));
            }
            return result;
        }

        /// <summary>Reads a .msg file from the stream, starting at its current position.</summary>
        public static MapiMessage FromStream(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            if (copy.Length == 0) throw new InvalidDataException("The stream holds no MSG data at its current position.");
            copy.Position = 0;
            using (var msg = new MsgStorage.Message(copy, FileAccess.Read, false))
            {
                var result = new MapiMessage();
                result.Subject = msg.Subject;
                result.Body = msg.BodyText;
                result.BodyHtml = msg.BodyHtml;
                result.BodyType = string.IsNullOrEmpty(msg.BodyHtml) ? BodyContentType.PlainText : BodyContentType.Html;
                // Delivery time falls back to the sent time, then the creation time, and finally
                // to DateTime.MinValue, whereas Aspose.Email's DeliveryTime reflects only the
                // delivery-time property.
                DateTimeOffset? time = msg.ReceivedOn ?? msg.SentOn ?? msg.CreationTime;
                result.DeliveryTime = time.HasValue ? time.Value.LocalDateTime : DateTime.MinValue;
                if (msg.Sender != null)
                {
                    result.SenderEmailAddress = msg.Sender.Email;
                    result.SenderName = msg.Sender.DisplayName;
                }
                foreach (var recipient in msg.Recipients)
                {
                    // Bcc recipients are dropped here, so Recipients, DisplayTo and DisplayCc
                    // never include them; Aspose.Email keeps them in Recipients with their
                    // recipient type.
                    if (recipient.Type == MsgReader.Outlook.RecipientType.Bcc) continue;
                    result.Recipients.Add(new MapiRecipient(recipient.Email, recipient.DisplayName, recipient.Type == MsgReader.Outlook.RecipientType.Cc));
                }
                foreach (var attachment in msg.Attachments.OfType<MsgStorage.Attachment>())
                    result.Attachments.Add(new MapiAttachment(attachment.FileName, attachment.Data, attachment.MimeType, attachment.ContentId));
                if (msg.Appointment != null && msg.Type.ToString().StartsWith("Appointment", StringComparison.Ordinal))
                    result.Calendar = FromMsgAppointment(msg);
                if (msg.Contact != null && msg.Type == MsgReader.Outlook.MessageType.Contact)
                    result.Contact = MapiContact.FromMsg(msg);
                return result;
            }
        }

        private static IcsEvent FromMsgAppointment(MsgStorage.Message msg)
        {
            MsgStorage.Appointment appointment = msg.Appointment;
            var ev = new IcsEvent
            {
                Summary = msg.Subject,
                Description = msg.BodyText,
                Location = appointment.Location,
                Start = appointment.Start.HasValue ? appointment.Start.Value.LocalDateTime : DateTime.MinValue,
                End = appointment.End.HasValue ? appointment.End.Value.LocalDateTime : DateTime.MinValue,
            };
            if (msg.Sender != null && !string.IsNullOrEmpty(msg.Sender.Email))
                ev.Organizer = new MailAddress(msg.Sender.DisplayName, msg.Sender.Email, false);
            foreach (var recipient in msg.Recipients.Where(r => !string.IsNullOrEmpty(r.Email)))
                ev.Attendees.Add(new MailAddress(recipient.DisplayName, recipient.Email, false));
            return ev;
        }

        /// <summary>
        /// The options argument is ignored in this stub.
        /// </summary>
        public MailMessage ToMailMessage(MailConversionOptions options)
        {
            var mail = new MailMessage();
            mail.Subject = Subject;
            if (DeliveryTime != DateTime.MinValue) mail.Date = DeliveryTime;
            if (!string.IsNullOrEmpty(SenderEmailAddress)) mail.From = new MailAddress(SenderName, SenderEmailAddress, false);
            foreach (var recipient in Recipients.Where(r => !string.IsNullOrEmpty(r.EmailAddress)))
                (recipient.IsCc ? mail.CC : mail.To).Add(new MailAddress(recipient.DisplayName, recipient.EmailAddress, false));
            mail.TextBody = Body;
            mail.HtmlBody = BodyHtml;
            foreach (var attachment in Attachments)
                mail.Attachments.Add(new Attachment(attachment.LongFileName ?? "attachment", attachment.MimeTag, attachment.Data, attachment.ContentId));
            if (Calendar != null) mail.AddAlternateView(Calendar.ToRequestView());
            return mail;
        }

        /// <summary>The specific item the message holds: a MapiCalendar for a meeting request or appointment, a MapiContact for a contact, else the message itself.</summary>
        public IMapiMessageItem ToMapiMessageItem()
        {
            if (Calendar != null)
            {
                IcsEvent ev = Calendar;
                if (ev.Organizer == null && !string.IsNullOrEmpty(SenderEmailAddress))
                {
                    // The sender of a meeting request is its organizer.
                    ev = ev.Clone();
                    ev.Organizer = new MailAddress(SenderName, SenderEmailAddress, false);
                }
                MapiCalendar calendar = MapiCalendar.FromEvent(ev);
                if (calendar.Subject == null) calendar.Subject = Subject;
                if (string.IsNullOrEmpty(calendar.Body) && !string.IsNullOrEmpty(Body)) calendar.Body = Body;
                if (BodyHtml != null)
                {
                    calendar.BodyHtml = BodyHtml;
                    calendar.BodyType = BodyType;
                }
                calendar.CopyAttachmentsFrom(this);
                return calendar;
            }
            // Only calendar and contact items are recognized here, and anything else comes back as
            // the message itself; Aspose.Email also returns tasks, notes, journal entries and
            // distribution lists as their own types.
            return Contact ?? (IMapiMessageItem)this;
        }

        internal override string ToText()
        {
            var text = new StringBuilder();
            text.Append("Subject: ").Append(Subject).Append("\r\n");
            text.Append("From: ").Append(SenderEmailAddress).Append("\r\n");
            text.Append("To: ").Append(DisplayTo).Append("\r\n");
            text.Append("Cc: ").Append(DisplayCc).Append("\r\n");
            text.Append("Date: ").Append(DeliveryTime.ToString("yyyy-MM-dd HH:mm:ss")).Append("\r\n");
            if (Attachments.Count > 0) text.Append("Attachments: ").Append(string.Join("; ", Attachments.Select(a => a.LongFileName))).Append("\r\n");
            text.Append("\r\n").Append(Body ?? BodyHtml).Append("\r\n");
            if (Calendar != null) text.Append(Calendar.ToIcs());
            return text.ToString();
        }
    }

    public class MapiCalendarRecurrencePattern
    {
        internal MapiCalendarRecurrencePattern(string rule) { Rule = rule; }

        internal string Rule { get; private set; }
    }

    public class MapiCalendarEventRecurrence
    {
        internal MapiCalendarEventRecurrence() { }

        /// <summary>The recurrence rule, or null when the item does not recur.</summary>
        public MapiCalendarRecurrencePattern RecurrencePattern { get; internal set; }
    }

    public class MapiCalendarAttendees
    {
        internal MapiCalendarAttendees() { AppointmentRecipients = new MapiRecipientCollection(); }

        public MapiRecipientCollection AppointmentRecipients { get; private set; }
    }

    public class MapiCalendarTimeZone
    {
        public MapiCalendarTimeZone(TimeZoneInfo timeZone)
        {
            if (timeZone == null) throw new ArgumentNullException("timeZone");
            KeyName = timeZone.Id;
        }

        internal MapiCalendarTimeZone(string keyName) { KeyName = keyName; }

        /// <summary>The time zone id.</summary>
        public string KeyName { get; private set; }
    }

    /// <summary>A calendar item.</summary>
    public class MapiCalendar : MapiMessageItemBase
    {
        private string uid;
        private MailAddress organizer;
        private int reminderMinutes = 15;

        private MapiCalendar()
        {
            Attendees = new MapiCalendarAttendees();
            Recurrence = new MapiCalendarEventRecurrence();
        }

        public string Location { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public MapiCalendarTimeZone StartDateTimeZone { get; set; }
        public MapiCalendarTimeZone EndDateTimeZone { get; set; }
        public bool IsAllDay { get; private set; }
        public MapiCalendarAttendees Attendees { get; private set; }
        public MapiCalendarEventRecurrence Recurrence { get; private set; }
        public string[] Categories { get; private set; }
        public bool ReminderSet { get; private set; }
        public string ReminderFileParameter { get; private set; }

        /// <summary>Billing information; no source the stand-in reads carries it, so it is null.</summary>
        public string Billing { get; private set; }

        /// <summary>Mileage; no source the stand-in reads carries it, so it is null.</summary>
        public string Mileage { get; private set; }

        internal override string MessageClass { get { return "IPM.Appointment"; } }

        internal static MapiCalendar FromEvent(IcsEvent ev)
        {
            var calendar = new MapiCalendar
            {
                uid = ev.Uid,
                organizer = ev.Organizer,
                reminderMinutes = ev.ReminderMinutes,
                Location = ev.Location,
                StartDate = ev.Start,
                EndDate = ev.End,
                StartDateTimeZone = string.IsNullOrEmpty(ev.StartTz) ? null : new MapiCalendarTimeZone(ev.StartTz),
                EndDateTimeZone = string.IsNullOrEmpty(ev.EndTz) ? null : new MapiCalendarTimeZone(ev.EndTz),
                IsAllDay = ev.AllDay,
                Categories = ev.Categories.ToArray(),
                ReminderSet = ev.ReminderSet,
                ReminderFileParameter = ev.ReminderFile,
            };
            calendar.Subject = ev.Summary;
            calendar.Body = ev.Description ?? string.Empty;
            calendar.BodyType = BodyContentType.PlainText;
            if (!string.IsNullOrEmpty(ev.Rrule)) calendar.Recurrence.RecurrencePattern = new MapiCalendarRecurrencePattern(ev.Rrule);
            foreach (var attendee in ev.Attendees)
            {
                calendar.Recipients.Add(new MapiRecipient(attendee.Address, attendee.DisplayName, false));
                calendar.Attendees.AppointmentRecipients.Add(new MapiRecipient(attendee.Address, attendee.DisplayName, false));
            }
            return calendar;
        }

        internal IcsEvent ToEvent()
        {
            var ev = new IcsEvent
            {
                Uid = uid ?? Guid.NewGuid().ToString(),
                Summary = Subject,
                Description = string.IsNullOrEmpty(Body) ? BodyHtml : Body,
                Location = Location,
                Start = StartDate,
                End = EndDate,
                StartTz = StartDateTimeZone == null ? null : StartDateTimeZone.KeyName,
                EndTz = EndDateTimeZone == null ? null : EndDateTimeZone.KeyName,
                AllDay = IsAllDay,
                Rrule = Recurrence.RecurrencePattern == null ? null : Recurrence.RecurrencePattern.Rule,
                Organizer = organizer,
                ReminderSet = ReminderSet,
                ReminderMinutes = reminderMinutes,
                ReminderFile = ReminderFileParameter,
            };
            if (Categories != null) ev.Categories.AddRange(Categories);
            foreach (var attendee in Attendees.AppointmentRecipients)
                ev.Attendees.Add(new MailAddress(attendee.DisplayName, attendee.EmailAddress, false));
            return ev;
        }

        public void Save(string fileName, AppointmentSaveFormat format)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write)) Save(stream, format);
        }

        /// <summary>Writes the item as iCalendar text or as an Outlook .msg (subject, body, location, start, end, organizer, attendees, attachments).</summary>
        public void Save(Stream stream, AppointmentSaveFormat format)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            // Any format other than Ics writes a .msg in this stub; categories, recurrence and
            // reminder settings are written only to the Ics output, not to the .msg, unlike
            // Aspose.Email, which saves them in both.
            if (format == AppointmentSaveFormat.Ics)
            {
                IcsEvent.WriteTo(stream, ToEvent().ToIcs());
                return;
            }
            var sender = organizer == null ? new MsgKit.Sender(string.Empty, string.Empty) : new MsgKit.Sender(organizer.Address, organizer.DisplayName ?? organizer.Address);
            using (var appointment = new MsgKit.Appointment(sender, Subject ?? string.Empty, false))
            {
                appointment.Location = Location;
                appointment.MeetingStart = ToUtc(StartDate, StartDateTimeZone);
                appointment.MeetingEnd = ToUtc(EndDate, EndDateTimeZone);
                appointment.AllDay = IsAllDay;
                appointment.BodyText = Body;
                if (!string.IsNullOrEmpty(BodyHtml)) appointment.BodyHtml = BodyHtml;
                foreach (var attendee in Attendees.AppointmentRecipients)
                    appointment.Recipients.AddTo(attendee.EmailAddress, attendee.DisplayName);
                foreach (var attachment in Attachments)
                    appointment.Attachments.Add(new MemoryStream(attachment.Data), attachment.LongFileName ?? "attachment", -1, false, attachment.ContentId ?? string.Empty);
                appointment.Save(stream);
            }
        }

        private static DateTime ToUtc(DateTime value, MapiCalendarTimeZone zone)
        {
            if (value.Kind == DateTimeKind.Utc) return value;
            TimeZoneInfo info = zone == null ? null : IcsEvent.FindZone(zone.KeyName);
            if (info != null) return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), info);
            return DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime();
        }

        internal override string ToText()
        {
            return ToEvent().ToIcs();
        }
    }

    // ------------------------------------------------------------------ contacts

    public class MapiContactNamePropertySet
    {
        internal MapiContactNamePropertySet() { }

        public string DisplayName { get; internal set; }
        public string DisplayNamePrefix { get; internal set; }
        public string GivenName { get; internal set; }
        public string MiddleName { get; internal set; }
        public string Surname { get; internal set; }
        public string Generation { get; internal set; }
        public string Nickname { get; internal set; }
    }

    public class MapiContactElectronicAddress
    {
        internal MapiContactElectronicAddress() { }

        public string EmailAddress { get; internal set; }
        public string FaxNumber { get; internal set; }
    }

    public class MapiContactElectronicAddressPropertySet
    {
        internal MapiContactElectronicAddressPropertySet()
        {
            Email1 = new MapiContactElectronicAddress();
            Email2 = new MapiContactElectronicAddress();
            Email3 = new MapiContactElectronicAddress();
            BusinessFax = new MapiContactElectronicAddress();
            HomeFax = new MapiContactElectronicAddress();
        }

        public MapiContactElectronicAddress Email1 { get; private set; }
        public MapiContactElectronicAddress Email2 { get; private set; }
        public MapiContactElectronicAddress Email3 { get; private set; }
        public MapiContactElectronicAddress BusinessFax { get; private set; }
        public MapiContactElectronicAddress HomeFax { get; private set; }

        /// <summary>The first of Email1, Email2 and Email3 that has an address.</summary>
        public MapiContactElectronicAddress DefaultEmailAddress
        {
            get { return new[] { Email1, Email2, Email3 }.FirstOrDefault(e => !string.IsNullOrEmpty(e.EmailAddress)) ?? Email1; }
        }
    }

    public class MapiContactPhysicalAddress
    {
        internal MapiContactPhysicalAddress() { }

        /// <summary>The whole postal address as one text.</summary>
        public string Address { get; internal set; }
        public string Street { get; internal set; }
        public string City { get; internal set; }
        public string StateOrProvince { get; internal set; }
        public string PostalCode { get; internal set; }
        public string Country { get; internal set; }
    }

    public class MapiContactPhysicalAddressPropertySet
    {
        internal MapiContactPhysicalAddressPropertySet()
        {
            HomeAddress = new MapiContactPhysicalAddress();
            WorkAddress = new MapiContactPhysicalAddress();
        }

        public MapiContactPhysicalAddress HomeAddress { get; private set; }
        public MapiContactPhysicalAddress WorkAddress { get; private set; }
    }

    public class MapiContactProfessionalPropertySet
    {
        internal MapiContactProfessionalPropertySet() { }

        public string CompanyName { get; internal set; }
        public string DepartmentName { get; internal set; }
        public string Title { get; internal set; }
    }

    public class MapiContactTelephonePropertySet
    {
        internal MapiContactTelephonePropertySet() { }

        public string BusinessTelephoneNumber { get; internal set; }
        public string HomeTelephoneNumber { get; internal set; }
        public string MobileTelephoneNumber { get; internal set; }
        public string OtherTelephoneNumber { get; internal set; }
        public string PagerTelephoneNumber { get; internal set; }
    }

    public class MapiContactPersonalInfoPropertySet
    {
        internal MapiContactPersonalInfoPropertySet() { }

        public MapiContactGender Gender { get; internal set; }
        public string Notes { get; internal set; }
    }

    /// <summary>A contact item (made from a contact .msg).</summary>
    public class MapiContact : MapiMessageItemBase
    {
        private MapiContact()
        {
            NameInfo = new MapiContactNamePropertySet();
            ElectronicAddresses = new MapiContactElectronicAddressPropertySet();
            PhysicalAddresses = new MapiContactPhysicalAddressPropertySet();
            ProfessionalInfo = new MapiContactProfessionalPropertySet();
            Telephones = new MapiContactTelephonePropertySet();
            PersonalInfo = new MapiContactPersonalInfoPropertySet();
        }

        public MapiContactNamePropertySet NameInfo { get; private set; }
        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; private set; }
        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; private set; }
        public MapiContactProfessionalPropertySet ProfessionalInfo { get; private set; }
        public MapiContactTelephonePropertySet Telephones { get; private set; }
        public MapiContactPersonalInfoPropertySet PersonalInfo { get; private set; }

        internal override string MessageClass { get { return "IPM.Contact"; } }

        internal static MapiContact FromMsg(MsgStorage.Message msg)
        {
            MsgStorage.Contact c = msg.Contact;
            var contact = new MapiContact();
            contact.Subject = msg.Subject;
            contact.Body = msg.BodyText;
            contact.BodyHtml = msg.BodyHtml;
            contact.BodyType = string.IsNullOrEmpty(msg.BodyHtml) ? BodyContentType.PlainText : BodyContentType.Html;
            var n = contact.NameInfo;
            n.DisplayName = c.DisplayName; n.DisplayNamePrefix = c.Prefix; n.GivenName = c.GivenName;
            n.MiddleName = c.MiddleName; n.Surname = c.SurName; n.Generation = c.Generation;
            var e = contact.ElectronicAddresses;
            e.Email1.EmailAddress = c.Email1EmailAddress; e.Email2.EmailAddress = c.Email2EmailAddress; e.Email3.EmailAddress = c.Email3EmailAddress;
            e.BusinessFax.FaxNumber = c.BusinessFaxNumber; e.HomeFax.FaxNumber = c.HomeFaxNumber;
            var w = contact.PhysicalAddresses.WorkAddress;
            w.Address = c.WorkAddress; w.Street = c.BusinessAddressStreet; w.City = c.BusinessAddressCity;
            w.StateOrProvince = c.BusinessAddressState; w.PostalCode = c.BusinessAddressPostalCode; w.Country = c.BusinessAddressCountry;
            var h = contact.PhysicalAddresses.HomeAddress;
            h.Address = c.HomeAddress; h.Street = c.HomeAddressStreet; h.City = c.HomeAddressCity;
            h.StateOrProvince = c.HomeAddressState; h.PostalCode = c.HomeAddressPostalCode; h.Country = c.HomeAddressCountry;
            var p = contact.ProfessionalInfo;
            p.CompanyName = c.Company; p.DepartmentName = c.Department; p.Title = c.Function;
            var t = contact.Telephones;
            t.BusinessTelephoneNumber = c.BusinessTelephoneNumber; t.HomeTelephoneNumber = c.HomeTelephoneNumber;
            t.MobileTelephoneNumber = c.CellularTelephoneNumber; t.OtherTelephoneNumber = c.OtherTelephoneNumber;
            t.PagerTelephoneNumber = c.BeeperTelephoneNumber;
            contact.PersonalInfo.Notes = msg.BodyText;
            return contact;
        }

        internal override string ToText()
        {
            var text = new StringBuilder();
            text.Append("Name: ").Append(NameInfo.DisplayName ?? string.Join(" ", new[] { NameInfo.GivenName, NameInfo.Surname }.Where(s => !string.IsNullOrEmpty(s)))).Append("\r\n");
            text.Append("E-mail: ").Append(ElectronicAddresses.DefaultEmailAddress.EmailAddress).Append("\r\n");
            text.Append("Company: ").Append(ProfessionalInfo.CompanyName).Append("\r\n");
            text.Append("Business phone: ").Append(Telephones.BusinessTelephoneNumber).Append("\r\n");
            text.Append("Home phone: ").Append(Telephones.HomeTelephoneNumber).Append("\r\n");
            text.Append("Mobile phone: ").Append(Telephones.MobileTelephoneNumber).Append("\r\n");
            if (!string.IsNullOrEmpty(Body)) text.Append("\r\n").Append(Body).Append("\r\n");
            return text.ToString();
        }
    }
}
