using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests
{
    public class AddkalenderTests
    {
        static readonly string[] Appointment = { "2026-12-24T10:00", "2026-12-24T11:30", "Anna_Muster", "Rechnung_4711", "Unterlagen_mitbringen", "Büro_Köln" };

        /// <summary>Starts addkalender with its Outlook store (XDG_DATA_HOME/Outlook) in the scratch folder; returns the store.</summary>
        static string Start(Scratch scratch, params string[] args)
        {
            var run = Run.Mono("addkalender.exe", scratch.Dir, new Dictionary<string, string> { ["XDG_DATA_HOME"] = scratch.Dir }, args);
            Assert.True(run.Code == 0, run.Err);
            return scratch["Outlook"];
        }

        static string[] Files(string store, string folder)
            => Directory.Exists(Path.Combine(store, folder)) ? Directory.GetFiles(Path.Combine(store, folder)) : new string[0];

        [Fact]
        public void SavesTheAppointmentAndForwardsItAsVcalMail()
        {
            using (var scratch = new Scratch())
            {
                var store = Start(scratch, Appointment.Concat(new[] { "anna@example.com" }).ToArray());

                var ics = File.ReadAllText(Files(store, "Calendar").Single());
                foreach (var line in new[] { "SUMMARY:Rechnung 4711 (Anna Muster)", "DESCRIPTION:Unterlagen mitbringen", "LOCATION:Büro Köln",
                    "DTSTART:20261224T100000", "DTEND:20261224T113000", "PRIORITY:1", "X-MICROSOFT-CDO-BUSYSTATUS:BUSY", "TRIGGER:-PT15M" })
                    Assert.Contains("\r\n" + line + "\r\n", ics);

                var eml = File.ReadAllText(Files(store, "Outbox").Single());
                Assert.StartsWith("To: anna@example.com\r\n", eml);
                Assert.Contains("\r\nSubject: Rechnung 4711\r\n", eml);
                var body = Regex.Match(eml, "8bit\r\n\r\n(.*)\r\n--").Groups[1].Value;
                Assert.StartsWith("Unterlagen mitbringen", body);
                Assert.EndsWith("Büro Köln", body);
                var attached = Regex.Match(eml, "filename=\"(.+?)\"\r\nContent-Transfer-Encoding: base64\r\n\r\n([^-]+)");
                Assert.Equal("Rechnung 4711 (Anna Muster).vcs", attached.Groups[1].Value);
                Assert.Contains("SUMMARY:Rechnung 4711 (Anna Muster)", Encoding.UTF8.GetString(Convert.FromBase64String(attached.Groups[2].Value)));
            }
        }

        [Fact]
        public void NoMailForAddressAtOrNoneAndNothingBelowSixArguments()
        {
            foreach (var (args, saved) in new[] { (Appointment.Concat(new[] { "@" }).ToArray(), 1), (Appointment, 1), (Appointment.Take(5).ToArray(), 0) })
                using (var scratch = new Scratch())
                {
                    var store = Start(scratch, args);
                    Assert.Equal(saved, Files(store, "Calendar").Length);
                    Assert.Empty(Files(store, "Outbox"));
                }
        }
    }
}
