using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Program.Tests
{
    public class MergePdfTests
    {
        /// <summary>A PDF whose pages are told apart by their widths.</summary>
        static void MakePdf(string path, params int[] widths)
        {
            using (var doc = new PdfDocument())
            {
                foreach (var width in widths) doc.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(width);
                doc.Save(path);
            }
        }

        [Fact]
        public void MergesAllPagesInOrderAndSkipsArgumentsWithoutPdf()
        {
            using (var scratch = new Scratch())
            {
                MakePdf(scratch["a.pdf"], 201, 202);
                MakePdf(scratch["b.pdf"], 303);
                MakePdf(scratch["c.PDFX"], 404);
                var run = Run.Mono("MergePdf.exe", scratch.Dir, null, scratch["a.pdf"], scratch["c.PDFX"], scratch["b.pdf"], scratch["out.pdf"]);
                Assert.Equal(0, run.Code);
                using (var merged = PdfReader.Open(scratch["out.pdf"], PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(new[] { 201.0, 202, 303 }, merged.Pages.Cast<PdfPage>().Select(p => p.Width.Point));
                    Assert.Equal(PdfPageLayout.TwoColumnLeft, merged.PageLayout);
                }
            }
        }
    }
}
