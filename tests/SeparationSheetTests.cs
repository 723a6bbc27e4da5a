using System.IO;
using System.Linq;
using ElleVel.JalleroTrennblattgenerierung;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Xunit;
using ZXing;

namespace Program.Tests
{
    public class SeparationSheetTests
    {
        /// <summary>The sheets saved and read back: per page its size, its text (the shown strings, a line each) and its QR code.</summary>
        static (double Width, double Height, string Text, string Qr)[] Make(string mail, string autoprocessing, params string[][] sheets)
        {
            using (var scratch = new Scratch())
            {
                var sheet = new SeperationSheet("10234", "Müller", mail, autoprocessing);
                foreach (var s in sheets) sheet.addSeperationSheet(s[0], s[1], s[2]);
                sheet.Save(scratch["sheets.pdf"]);
                using (var pdf = PdfReader.Open(scratch["sheets.pdf"], PdfDocumentOpenMode.Import))
                {
                    return pdf.Pages.Cast<PdfPage>().Select(p => (p.Width.Point, p.Height.Point, Text(p), Qr(p))).ToArray();
                }
            }
        }

        static string Text(PdfPage page) => string.Join("\n", ContentReader.ReadContent(page).OfType<COperator>()
            .Where(o => o.OpCode.Name == "Tj").Select(o => ((CString)o.Operands[0]).Value));

        /// <summary>The page's image (Flate-encoded RGB pixels) decoded by ZXing.</summary>
        static string Qr(PdfPage page)
        {
            var image = (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)page.Resources.Elements.GetDictionary("/XObject").Elements.Values.Single()).Value;
            int width = image.Elements.GetInteger("/Width"), height = image.Elements.GetInteger("/Height");
            var source = new RGBLuminanceSource(image.Stream.UnfilteredValue, width, height, RGBLuminanceSource.BitmapFormat.RGB24);
            return new BarcodeReaderGeneric().Decode(source)?.Text;
        }

        [Fact]
        public void TwoSheetsGiveTwoA4PagesWithTheirHeadingPathFirstMailAndQrCode()
        {
            var pages = Make("a@x.de;b@y.de", "True", new[] { "Archiv", "BIL", "2024" }, new[] { "Dauerakte", "Ustju", "" });
            Assert.Equal(2, pages.Length);
            string[] paths = { Path.Combine("Archiv", "2024", "BIL"), Path.Combine("Dauerakte", "USt-jahresunabh") };
            string[] headings = { "Trennblatt \"Bilanz 2024\"", "Trennblatt \"USt-jahresunabhängig\"" };
            for (int i = 0; i < 2; i++)
            {
                var (width, height, text, qr) = pages[i];
                Assert.Equal(595.3, width, 1);
                Assert.Equal(841.9, height, 1);
                var lines = text.Split('\n');
                Assert.Equal(headings[i], lines[0]);
                Assert.Contains("Seite " + (i + 1), lines);
                Assert.Contains(" von 2", lines);
                Assert.Contains(lines, l => l.StartsWith("Mandant: ") && l.EndsWith(" 10234"));
                Assert.Contains(lines, l => l.StartsWith("Digitalisiert von: ") && l.EndsWith(" Müller"));
                Assert.Contains(lines, l => l.StartsWith("Gespeichert in: ") && l.EndsWith(" " + paths[i]));
                Assert.Contains(lines, l => l.StartsWith("E-Mail-Benachrichtigung: ") && l.EndsWith(" a@x.de; ..."));
                Assert.DoesNotContain("b@y.de", text);
                Assert.Contains(lines, l => l.StartsWith("Autoverarbeitung: ") && l.EndsWith(" Ja"));
                Assert.Equal("IXVARIA_AGROQR:{\"MA\":\"10234\",\"PA\":\"" + paths[i] + "\",\"EM\":\"a@x.de;b@y.de\",\"AP\":\"True\"}", qr);
            }
        }

        [Fact]
        public void EmptyMailLeavesEmOutOfTheQrCodeAndDarlehenIsStoredInSonstige()
        {
            var (_, _, text, qr) = Make("", "false", new[] { "Dauerakte", "Darlehen", "" }).Single();
            string path = Path.Combine("Dauerakte", "Sonstige");
            Assert.StartsWith("Trennblatt \"Darlehen\"\n", text);
            Assert.Contains(" von 1", text);
            Assert.Contains("Autoverarbeitung: ............  Nein", text);
            Assert.Equal("IXVARIA_AGROQR:{\"MA\":\"10234\",\"PA\":\"" + path + "\",\"AP\":\"false\"}", qr);
        }

        [Fact]
        public void AutoprocessingNeitherTrueNorFalseThrowsFormatException()
        {
            var sheet = new SeperationSheet("10234", "Müller", "a@x.de", "ja");
            Assert.Throws<System.FormatException>(() => sheet.addSeperationSheet("Archiv", "BIL", "2024"));
        }
    }
}
