// Stand-in for Aspose.Email (calendar part): Appointment, AppointmentLoadOptions,
// AppointmentMethodType, AppointmentSaveFormat and RecurrencePattern, plus the small
// iCalendar (RFC 5545) writer and reader they use. Ical.Net is not used: on net48 it needs a
// package that is not served here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Calendar
{
    public enum AppointmentSaveFormat
    {
        Ics,
        Msg,
    }

    /// <summary>The iCalendar METHOD of an appointment.</summary>
    public enum AppointmentMethodType
    {
        Publish,
        Request,
    }

    public class AppointmentLoadOptions
    {
        /// <summary>When true, ORGANIZER and ATTENDEE values that are not valid addresses are kept instead of failing the load.</summary>
        public bool IgnoreSmtpAddressCheck { get; set; }
    }

    /// <summary>The recurrence rule of an appointment (its iCalendar RRULE).</summary>
    public class RecurrencePattern
    {
        internal RecurrencePattern(string rule) { Rule = rule; }

        internal string Rule { get; private set; }
    }

    /// <summary>A calendar event, saved and loaded as iCalendar text.</summary>
    public class Appointment
    {
        private readonly IcsEvent data;

        public Appointment(string location, DateTime startDate, DateTime endDate, MailAddress organizer, MailAddressCollection attendees)
        {
            data = new IcsEvent
            {
                Location = location,
                Start = startDate,
                End = endDate,
                Organizer = organizer,
            };
            if (attendees != null) data.Attendees.AddRange(attendees.Items);
        }

        private Appointment(IcsEvent loaded) { data = loaded; }

        public string Summary { get { return data.Summary; } set { data.Summary = value; } }
        public string Description { get { return data.Description; } set { data.Description = value; } }

        /// <summary>Time zone id of the start; the start is then a wall-clock time in that zone.</summary>
        public string StartTimeZone { get { return data.StartTz; } set { data.StartTz = value; } }

        /// <summary>Time zone id of the end; the end is then a wall-clock time in that zone.</summary>
        public string EndTimeZone { get { return data.EndTz; } set { data.EndTz = value; } }

        public AppointmentMethodType MethodType
        {
            get { return string.Equals(data.Method, "REQUEST", StringComparison.OrdinalIgnoreCase) ? AppointmentMethodType.Request : AppointmentMethodType.Publish; }
            set { data.Method = value == AppointmentMethodType.Request ? "REQUEST" : "PUBLISH"; }
        }

        public RecurrencePattern Recurrence
        {
            get { return data.Rrule == null ? null : new RecurrencePattern(data.Rrule); }
            set { data.Rrule = value == null ? null : value.Rule; }
        }

        /// <summary>The appointment as a meeting request (text/calendar, METHOD:REQUEST) to add to a MailMessage.</summary>
        public AlternateView RequestApointment()
        {
            return data.ToRequestView();
        }

        public void Save(string fileName, AppointmentSaveFormat format)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                if (format == AppointmentSaveFormat.Msg) MapiCalendar.FromEvent(data).Save(stream, AppointmentSaveFormat.Msg);
                else IcsEvent.WriteTo(stream, data.ToIcs());
            }
        }

        public static Appointment Load(string fileName)
        {
            return Load(fileName, new AppointmentLoadOptions());
        }

        public static Appointment Load(string fileName, AppointmentLoadOptions options)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            bool check = options == null || !options.IgnoreSmtpAddressCheck;
            return new Appointment(IcsEvent.Parse(File.ReadAllText(fileName, Encoding.UTF8), check));
        }
    }

    /// <summary>
    /// One VEVENT with the fields the program uses, and its iCalendar text. Times without a
    /// time zone are written in UTC and read back as local times; times with a time zone id
    /// are wall-clock times in that zone (TZID parameter plus a VTIMEZONE block).
    /// </summary>
    internal sealed class IcsEvent
    {
        public string Uid = Guid.NewGuid().ToString();
        public string Method;
        public string Summary, Description, Location;
        public DateTime Start, End;
        public string StartTz, EndTz;
        public bool AllDay;
        public string Rrule;
        public MailAddress Organizer;
        public List<MailAddress> Attendees = new List<MailAddress>();
        public List<string> Categories = new List<string>();
        public bool ReminderSet;
        public int ReminderMinutes = 15;
        public string ReminderFile;
        // VTIMEZONE blocks read from a file, by TZID, written back unchanged.
        public Dictionary<string, List<string>> TimeZoneBlocks = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public IcsEvent Clone()
        {
            var copy = (IcsEvent)MemberwiseClone();
            copy.Attendees = new List<MailAddress>(Attendees);
            copy.Categories = new List<string>(Categories);
            copy.TimeZoneBlocks = new Dictionary<string, List<string>>(TimeZoneBlocks, StringComparer.OrdinalIgnoreCase);
            return copy;
        }

        /// <summary>The event as a meeting request (text/calendar, METHOD:REQUEST) to add to a MailMessage.</summary>
        internal AlternateView ToRequestView()
        {
            IcsEvent request = Clone();
            request.Method = "REQUEST";
            return new AlternateView(request.ToIcs(), "text/calendar", "REQUEST");
        }

        internal static void WriteTo(Stream stream, string text)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        // ---------------------------------------------------------------- writer

        public string ToIcs()
        {
            var lines = new List<string>
            {
                "BEGIN:VCALENDAR",
                "PRODID:-//PSTConverterWizard//Aspose.Email stand-in//EN",
                "VERSION:2.0",
                "METHOD:" + (string.IsNullOrEmpty(Method) ? "PUBLISH" : Method.ToUpperInvariant()),
            };
            foreach (string tz in new[] { StartTz, EndTz }.Where(t => !string.IsNullOrEmpty(t)).Distinct(StringComparer.OrdinalIgnoreCase))
                lines.AddRange(TimeZoneBlock(tz));
            lines.Add("BEGIN:VEVENT");
            lines.Add("UID:" + EscapeText(Uid));
            lines.Add("DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
            lines.Add(DateLine("DTSTART", Start, StartTz));
            lines.Add(DateLine("DTEND", End, EndTz));
            if (Summary != null) lines.Add("SUMMARY:" + EscapeText(Summary));
            if (Location != null) lines.Add("LOCATION:" + EscapeText(Location));
            if (Description != null) lines.Add("DESCRIPTION:" + EscapeText(Description));
            if (!string.IsNullOrEmpty(Rrule)) lines.Add("RRULE:" + Rrule);
            if (Organizer != null) lines.Add("ORGANIZER" + NameParam(Organizer) + ":mailto:" + Organizer.Address);
            foreach (var attendee in Attendees)
                lines.Add("ATTENDEE" + NameParam(attendee) + ";ROLE=REQ-PARTICIPANT;PARTSTAT=NEEDS-ACTION;RSVP=TRUE:mailto:" + attendee.Address);
            if (Categories.Count > 0) lines.Add("CATEGORIES:" + string.Join(",", Categories.Select(EscapeText)));
            if (ReminderSet)
            {
                lines.Add("BEGIN:VALARM");
                lines.Add("TRIGGER:-PT" + ReminderMinutes.ToString(CultureInfo.InvariantCulture) + "M");
                if (!string.IsNullOrEmpty(ReminderFile))
                {
                    lines.Add("ACTION:AUDIO");
                    lines.Add("ATTACH:" + ReminderFile);
                }
                else
                {
                    lines.Add("ACTION:DISPLAY");
                    lines.Add("DESCRIPTION:Reminder");
                }
                lines.Add("END:VALARM");
            }
            lines.Add("END:VEVENT");
            lines.Add("END:VCALENDAR");
            var text = new StringBuilder();
            foreach (string line in lines) text.Append(Fold(line)).Append("\r\n");
            return text.ToString();
        }

        private string DateLine(string name, DateTime value, string tz)
        {
            if (AllDay) return name + ";VALUE=DATE:" + value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(tz))
            {
                TimeZoneInfo zone = FindZone(tz);
                if (value.Kind == DateTimeKind.Utc && zone != null) value = TimeZoneInfo.ConvertTimeFromUtc(value, zone);
                return name + ";TZID=" + ParamValue(tz) + ":" + value.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            }
            DateTime utc = value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
            return name + ":" + utc.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
        }

        private static string NameParam(MailAddress address)
        {
            return string.IsNullOrEmpty(address.DisplayName) ? string.Empty : ";CN=" + ParamValue(address.DisplayName);
        }

        private static string ParamValue(string value)
        {
            value = value.Replace("\"", "'");
            return value.IndexOfAny(new[] { ':', ';', ',' }) >= 0 ? "\"" + value + "\"" : value;
        }

        internal static TimeZoneInfo FindZone(string id)
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// A VTIMEZONE for the id: the block read from the loaded file if there was one, else one
        /// built from this system's time zone data for the year of the start (its offset changes
        /// found by sampling), else nothing (the TZID parameter stays as the only reference).
        /// </summary>
        private IEnumerable<string> TimeZoneBlock(string tz)
        {
            List<string> block;
            if (TimeZoneBlocks.TryGetValue(tz, out block)) return block;
            TimeZoneInfo zone = FindZone(tz);
            var lines = new List<string>();
            if (zone == null) return lines;
            lines.Add("BEGIN:VTIMEZONE");
            lines.Add("TZID:" + tz);
            int year = Math.Max(1900, Math.Min(2100, Start.Year));
            var transitions = new List<DateTime>();
            DateTime day = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            while (day.Year == year)
            {
                DateTime next = day.AddDays(1);
                if (zone.GetUtcOffset(day) != zone.GetUtcOffset(next))
                {
                    DateTime t = day;
                    while (zone.GetUtcOffset(t.AddMinutes(15)) == zone.GetUtcOffset(day)) t = t.AddMinutes(15);
                    transitions.Add(t.AddMinutes(15));
                }
                day = next;
            }
            if (transitions.Count == 0)
            {
                TimeSpan offset = zone.GetUtcOffset(new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                lines.AddRange(new[] { "BEGIN:STANDARD", "DTSTART:" + year + "0101T000000", "TZOFFSETFROM:" + Offset(offset), "TZOFFSETTO:" + Offset(offset), "END:STANDARD" });
            }
            foreach (DateTime t in transitions)
            {
                TimeSpan from = zone.GetUtcOffset(t.AddMinutes(-1)), to = zone.GetUtcOffset(t);
                string kind = zone.IsDaylightSavingTime(t) ? "DAYLIGHT" : "STANDARD";
                lines.Add("BEGIN:" + kind);
                lines.Add("DTSTART:" + (t + from).ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture));
                lines.Add("TZOFFSETFROM:" + Offset(from));
                lines.Add("TZOFFSETTO:" + Offset(to));
                lines.Add("END:" + kind);
            }
            lines.Add("END:VTIMEZONE");
            return lines;
        }

        private static string Offset(TimeSpan offset)
        {
            return (offset < TimeSpan.Zero ? "-" : "+") + offset.Duration().ToString("hhmm", CultureInfo.InvariantCulture);
        }

        private static string EscapeText(string value)
        {
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        /// <summary>Folds a content line into chunks of at most 75 UTF-8 octets.</summary>
        private static string Fold(string line)
        {
            var result = new StringBuilder();
            int octets = 0;
            for (int i = 0; i < line.Length; i++)
            {
                int length = char.IsHighSurrogate(line[i]) && i + 1 < line.Length ? 2 : 1;
                int size = Encoding.UTF8.GetByteCount(line.ToCharArray(i, length));
                if (octets + size > 75)
                {
                    result.Append("\r\n ");
                    octets = 1;
                }
                result.Append(line, i, length);
                octets += size;
                i += length - 1;
            }
            return result.ToString();
        }

        // ---------------------------------------------------------------- reader

        /// <summary>Reads the first VEVENT of an iCalendar text. Lines outside VCALENDAR are ignored.</summary>
        public static IcsEvent Parse(string text, bool checkAddresses)
        {
            var unfolded = new List<string>();
            foreach (string raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                if (raw.Length > 0 && (raw[0] == ' ' || raw[0] == '\t') && unfolded.Count > 0) unfolded[unfolded.Count - 1] += raw.Substring(1);
                else unfolded.Add(raw.TrimStart('\uFEFF'));
            }

            var ev = new IcsEvent { Uid = null };
            var stack = new Stack<string>();
            List<string> zoneBlock = null;
            string zoneId = null;
            bool sawEvent = false, inEvent = false, hasEnd = false;
            TimeSpan? duration = null;
            foreach (string line in unfolded)
            {
                if (line.Length == 0) continue;
                string name, value;
                Dictionary<string, string> param;
                if (!SplitLine(line, out name, out param, out value)) continue;
                if (stack.Count == 0 && !(name == "BEGIN" && value.Equals("VCALENDAR", StringComparison.OrdinalIgnoreCase))) continue;
                if (zoneBlock != null) zoneBlock.Add(line);
                if (name == "BEGIN")
                {
                    string component = value.ToUpperInvariant();
                    stack.Push(component);
                    if (component == "VTIMEZONE") { zoneBlock = new List<string> { line }; zoneId = null; }
                    if (component == "VEVENT" && !sawEvent) { inEvent = true; sawEvent = true; }
                    if (component == "VALARM" && inEvent) ev.ReminderSet = true;
                    continue;
                }
                if (name == "END")
                {
                    string component = stack.Count > 0 ? stack.Pop() : string.Empty;
                    if (component == "VTIMEZONE" && zoneBlock != null)
                    {
                        if (zoneId != null) ev.TimeZoneBlocks[zoneId] = zoneBlock;
                        zoneBlock = null;
                    }
                    if (component == "VEVENT") inEvent = false;
                    if (component == "VCALENDAR" && stack.Count == 0 && sawEvent) break;
                    continue;
                }
                string current = stack.Count > 0 ? stack.Peek() : string.Empty;
                if (current == "VCALENDAR" && name == "METHOD") ev.Method = value.Trim().ToUpperInvariant();
                if (current == "VTIMEZONE" && name == "TZID") zoneId = value.Trim();
                if (current == "VALARM" && inEvent)
                {
                    if (name == "ATTACH") ev.ReminderFile = value;
                    if (name == "TRIGGER")
                    {
                        TimeSpan trigger;
                        if (TryParseDuration(value, out trigger)) ev.ReminderMinutes = (int)Math.Abs(trigger.TotalMinutes);
                    }
                    continue;
                }
                if (current != "VEVENT" || !inEvent) continue;
                switch (name)
                {
                    case "UID": ev.Uid = UnescapeText(value); break;
                    case "SUMMARY": ev.Summary = UnescapeText(value); break;
                    case "LOCATION": ev.Location = UnescapeText(value); break;
                    case "DESCRIPTION": ev.Description = UnescapeText(value); break;
                    case "RRULE": ev.Rrule = value.Trim(); break;
                    case "CATEGORIES": ev.Categories.AddRange(SplitList(value).Select(UnescapeText)); break;
                    case "DTSTART":
                        ev.Start = ParseDate(value, param, out ev.StartTz, out ev.AllDay);
                        break;
                    case "DTEND":
                        bool allDayEnd;
                        ev.End = ParseDate(value, param, out ev.EndTz, out allDayEnd);
                        hasEnd = true;
                        break;
                    case "DURATION":
                        TimeSpan d;
                        if (TryParseDuration(value, out d)) duration = d;
                        break;
                    case "ORGANIZER": ev.Organizer = ParseAddress(value, param, checkAddresses); break;
                    case "ATTENDEE": ev.Attendees.Add(ParseAddress(value, param, checkAddresses)); break;
                }
            }
            if (!sawEvent) throw new FormatException("The iCalendar data has no VEVENT.");
            if (!hasEnd)
            {
                ev.End = duration.HasValue ? ev.Start + duration.Value : (ev.AllDay ? ev.Start.AddDays(1) : ev.Start);
                ev.EndTz = ev.StartTz;
            }
            if (ev.Uid == null) ev.Uid = Guid.NewGuid().ToString();
            return ev;
        }

        private static bool SplitLine(string line, out string name, out Dictionary<string, string> param, out string value)
        {
            name = value = null;
            param = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool quoted = false;
            int colon = -1;
            for (int i = 0; i < line.Length && colon < 0; i++)
            {
                if (line[i] == '"') quoted = !quoted;
                else if (line[i] == ':' && !quoted) colon = i;
            }
            if (colon <= 0) return false;
            value = line.Substring(colon + 1);
            List<string> head = SplitOutsideQuotes(line.Substring(0, colon), ';');
            name = head[0].Trim().ToUpperInvariant();
            foreach (string p in head.Skip(1))
            {
                int eq = p.IndexOf('=');
                if (eq > 0) param[p.Substring(0, eq).Trim()] = p.Substring(eq + 1).Trim().Trim('"');
            }
            return true;
        }

        private static List<string> SplitOutsideQuotes(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"') quoted = !quoted;
                if (c == separator && !quoted) { parts.Add(current.ToString()); current.Clear(); }
                else current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }

        private static IEnumerable<string> SplitList(string value)
        {
            var current = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length) { current.Append(value[i]).Append(value[++i]); continue; }
                if (value[i] == ',') { yield return current.ToString(); current.Clear(); continue; }
                current.Append(value[i]);
            }
            yield return current.ToString();
        }

        private static string UnescapeText(string value)
        {
            var result = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != '\\' || i + 1 == value.Length) { result.Append(value[i]); continue; }
                char next = value[++i];
                result.Append(next == 'n' || next == 'N' ? "\r\n" : next.ToString());
            }
            return result.ToString();
        }

        private static DateTime ParseDate(string value, Dictionary<string, string> param, out string tz, out bool allDay)
        {
            value = value.Trim();
            string type;
            allDay = (param.TryGetValue("VALUE", out type) && type.Equals("DATE", StringComparison.OrdinalIgnoreCase)) || value.Length == 8;
            param.TryGetValue("TZID", out tz);
            if (tz != null && tz.StartsWith("/")) tz = tz.Substring(1);
            if (allDay)
            {
                tz = null;
                return DateTime.ParseExact(value.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            bool utc = value.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            DateTime parsed = DateTime.ParseExact(value.TrimEnd('Z', 'z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            if (utc)
            {
                tz = null;
                return DateTime.SpecifyKind(parsed, DateTimeKind.Utc).ToLocalTime();
            }
            return parsed;
        }

        private static MailAddress ParseAddress(string value, Dictionary<string, string> param, bool check)
        {
            string address = value.Trim();
            if (address.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) address = address.Substring(7);
            string name;
            param.TryGetValue("CN", out name);
            if (check && !MailAddress.IsValidAddress(address))
                throw new FormatException("The iCalendar data holds an invalid address: '" + address + "'.");
            return new MailAddress(name, address, false);
        }

        /// <summary>Parses an RFC 5545 duration such as -PT15M, P1D or P1W.</summary>
        private static bool TryParseDuration(string value, out TimeSpan result)
        {
            result = TimeSpan.Zero;
            value = value.Trim().ToUpperInvariant();
            int sign = 1, i = 0;
            if (i < value.Length && (value[i] == '+' || value[i] == '-')) { if (value[i] == '-') sign = -1; i++; }
            if (i >= value.Length || value[i] != 'P') return false;
            i++;
            bool time = false;
            var number = new StringBuilder();
            for (; i < value.Length; i++)
            {
                char c = value[i];
                if (c == 'T') { time = true; continue; }
                if (char.IsDigit(c)) { number.Append(c); continue; }
                if (number.Length == 0) return false;
                int n = int.Parse(number.ToString(), CultureInfo.InvariantCulture);
                number.Clear();
                if (c == 'W') result += TimeSpan.FromDays(7 * n);
                else if (c == 'D') result += TimeSpan.FromDays(n);
                else if (c == 'H' && time) result += TimeSpan.FromHours(n);
                else if (c == 'M' && time) result += TimeSpan.FromMinutes(n);
                else if (c == 'S' && time) result += TimeSpan.FromSeconds(n);
                else return false;
            }
            result = sign < 0 ? result.Negate() : result;
            return true;
        }
    }
}
