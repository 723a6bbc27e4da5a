using System;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace MergePdf
{
    class Program
    {
        static void Main (string[] args)
        {
            var singlePdf = new PdfDocument();
            singlePdf.PageLayout = PdfPageLayout.TwoColumnLeft;

            string final = string.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                // Only arguments containing ".pdf" are merged, and the last argument is never read
                // as input even if it names a PDF, because it is the output path.
                if (args [i].Contains (".pdf") && i + 1 != args.Length)
                {
                    //open the document in import mode
                    PdfDocument pdf = PdfReader.Open (args [i], PdfDocumentOpenMode.Import);

                    // Iterate pages
                    int count = pdf.PageCount;
                    for (int idx = 0; idx < count; idx++)
                    {
                        // Get the page from the external document...
                        PdfPage page = pdf.Pages [idx];
                        // ...and add it to the output document.
                        singlePdf.AddPage (page);
                    }
                }
                // The last argument becomes the output path.
                if (i + 1 == args.Length) {
                    final = args [i];
                }
            }
            // Without an input page (no arguments, or only the output path) nothing is saved.
            if (singlePdf.PageCount > 0) { singlePdf.Save(final); }
        }
    }
}
