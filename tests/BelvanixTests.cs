using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Program.Tests
{
    public class BelvanixTests
    {
        /// <summary>Runs BELVANIX on a made image and gives the page size and the "w 0 0 h x y cm" that draws it.</summary>
        static (double PageWidth, double PageHeight, double[] Matrix) Convert(int width, int height, ImageFormat format, string ext)
        {
            using (var scratch = new Scratch())
            {
                using (var bitmap = new Bitmap(width, height)) bitmap.Save(scratch["in" + ext], format);
                var run = Run.Mono("BELVANIX.exe", scratch.Dir, null, scratch["in" + ext], scratch["out.pdf"]);
                Assert.Equal(0, run.Code);
                using (var doc = PdfReader.Open(scratch["out.pdf"], PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(1, doc.PageCount);
                    var page = doc.Pages[0];
                    var content = new StringBuilder();
                    foreach (var item in page.Contents.Elements)
                        content.Append(Encoding.ASCII.GetString(((PdfSharp.Pdf.Advanced.PdfReference)item).Value is PdfSharp.Pdf.PdfDictionary d ? d.Stream.UnfilteredValue : new byte[0]));
                    var cm = Regex.Matches(content.ToString(), @"([-\d.]+) ([-\d.]+) ([-\d.]+) ([-\d.]+) ([-\d.]+) ([-\d.]+) cm\s*/I0 Do");
                    Assert.Single(cm);
                    var m = new double[6];
                    for (int i = 0; i < 6; i++) m[i] = double.Parse(cm[0].Groups[i + 1].Value, System.Globalization.CultureInfo.InvariantCulture);
                    return (page.Width.Point, page.Height.Point, m);
                }
            }
        }

        [Fact]
        public void SmallPngKeepsItsSizeAtTheTopLeftOfAnA4Page()
        {
            var (w, h, m) = Convert(100, 50, ImageFormat.Png, ".png");
            Assert.Equal(595, w, 0);
            Assert.Equal(842, h, 0);
            Assert.Equal(new[] { 100.0, 0, 0, 50, 0, 842 - 50 }, m);
        }

        [Fact]
        public void OversizedJpegIsClampedOnTheTooLargeAxisOnly()
        {
            var (w, h, m) = Convert(1000, 300, ImageFormat.Jpeg, ".jpg");
            Assert.Equal(new[] { w, 0, 0, 300, 0, h - 300 }, m);
        }
    }
}
