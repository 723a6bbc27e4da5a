// Plain stand-in for the Outlook program (not its interop assembly): items become files under <LocalApplicationData>/Outlook.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1 }

    public enum OlImportance { olImportanceHigh = 2 }

    public enum OlBusyStatus { olBusy = 2 }

    public class Application
    {
        public object CreateItem(OlItemType ItemType)
            => ItemType == OlItemType.olAppointmentItem ? new AppointmentItem() : (object)new MailItem();
    }

    public class AppointmentItem
    {
        readonly string uid = Guid.NewGuid().ToString("N");

        public string Subject { get; set; }
        public string Body { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool ReminderSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public OlImportance Importance { get; set; } = (OlImportance)1; // Outlook's normal
        public OlBusyStatus BusyStatus { get; set; } = OlBusyStatus.olBusy;

        /// <summary>Writes (or rewrites) the appointment as Calendar/&lt;uid&gt;.ics.</summary>
        public void Save() => Store.Write("Calendar", uid + ".ics", Encoding.UTF8.GetBytes(ToICalendar()));

        /// <summary>A new mail carrying the appointment as a .vcs attachment.</summary>
        public MailItem ForwardAsVcal()
        {
            var mail = new MailItem { Subject = Subject };
            mail.Attachments.Add(Store.SafeName(Subject) + ".vcs", Encoding.UTF8.GetBytes(ToICalendar()));
            return mail;
        }

        string ToICalendar()
        {
            var busy = new[] { "FREE", "TENTATIVE", "BUSY", "OOF", "WORKINGELSEWHERE" }[(int)BusyStatus];
            var lines = new List<string>
            {
                "BEGIN:VCALENDAR", "VERSION:2.0", "PRODID:-//Program//Outlook stand-in//EN", "BEGIN:VEVENT",
                "UID:" + uid, "DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture),
                "DTSTART:" + Local(Start), "DTEND:" + Local(End),
                "SUMMARY:" + Text(Subject), "DESCRIPTION:" + Text(Body), "LOCATION:" + Text(Location),
                "PRIORITY:" + (9 - 4 * (int)Importance), // high 1, normal 5, low 9
                "TRANSP:" + (BusyStatus == 0 ? "TRANSPARENT" : "OPAQUE"), "X-MICROSOFT-CDO-BUSYSTATUS:" + busy,
            };
            if (ReminderSet)
                lines.AddRange(new[] { "BEGIN:VALARM", "ACTION:DISPLAY", "DESCRIPTION:Reminder", "TRIGGER:-PT" + ReminderMinutesBeforeStart + "M", "END:VALARM" });
            lines.AddRange(new[] { "END:VEVENT", "END:VCALENDAR", "" });
            return string.Join("\r\n", lines);
        }

        static string Local(DateTime time) => time.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);

        static string Text(string value) => (value ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
    }

    public class MailItem
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public Attachments Attachments { get; } = new Attachments();

        /// <summary>Sends the mail: Outbox/&lt;id&gt;.eml.</summary>
        public void Send() => Store.Write("Outbox", Guid.NewGuid().ToString("N") + ".eml", ToMime());

        /// <summary>Shows the mail for the user to finish: Drafts/&lt;id&gt;.eml.</summary>
        public void Display() => Store.Write("Drafts", Guid.NewGuid().ToString("N") + ".eml", ToMime());

        byte[] ToMime()
        {
            var boundary = "=_" + Guid.NewGuid().ToString("N");
            var now = DateTime.Now;
            var mime = new StringBuilder()
                .Append("To: ").Append(Store.Header(To)).Append("\r\n")
                .Append("Subject: ").Append(Store.Header(Subject)).Append("\r\n")
                .Append("Date: ").Append(now.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture)).Append(now.ToString("zzz").Replace(":", "")).Append("\r\n")
                .Append("MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n")
                .Append("--").Append(boundary).Append("\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n")
                .Append((Body ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n")).Append("\r\n");
            foreach (var (name, data) in Attachments.Items)
                mime.Append("--").Append(boundary).Append("\r\nContent-Type: application/octet-stream\r\n")
                    .Append("Content-Disposition: attachment; filename=\"").Append(Store.Header(name)).Append("\"\r\n")
                    .Append("Content-Transfer-Encoding: base64\r\n\r\n")
                    .Append(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            mime.Append("--").Append(boundary).Append("--\r\n");
            return Encoding.UTF8.GetBytes(mime.ToString());
        }
    }

    public class Attachments
    {
        internal readonly List<(string Name, byte[] Data)> Items = new List<(string, byte[])>();

        /// <summary>Attaches a copy of the file at <paramref name="Source"/> (a path), as Outlook does.</summary>
        public void Add(object Source) => Add(Path.GetFileName((string)Source), File.ReadAllBytes((string)Source));

        internal void Add(string name, byte[] data) => Items.Add((name, data));
    }

    static class Store
    {
        public static void Write(string folder, string name, byte[] content)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Outlook", folder));
            File.WriteAllBytes(Path.Combine(dir.FullName, name), content);
        }

        /// <summary>A header value; text beyond ASCII as an RFC 2047 encoded word.</summary>
        public static string Header(string value)
        {
            value = (value ?? "").Replace("\r", " ").Replace("\n", " ");
            return value.All(c => c >= ' ' && c < 127) ? value : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) + "?=";
        }

        public static string SafeName(string value)
            => string.Concat((string.IsNullOrWhiteSpace(value) ? "appointment" : value).Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '"' ? '_' : c));
    }
}
