/*
 * Draws the image file named by the first argument at the top-left of a one-page A4 PDF and saves
 * it to the path in the second argument.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace BELVANIX {
	class Program {
		static void Main(string[] args) {
			var input = args[0];
			var output = args[1];

			using (PdfDocument doc = new PdfDocument()) {
				doc.AddPage(new PdfPage());
				doc.Pages[0].Size = PdfSharp.PageSize.A4;
				XGraphics xgr = XGraphics.FromPdfPage(doc.Pages[0]);
				XImage img = XImage.FromFile(input);

				double width = img.Width;
				double height = img.Height;

				XUnit pageWidth = doc.Pages[0].Width;
				XUnit pageHeight = doc.Pages[0].Height;

				// Width and height are clamped separately, so an oversized image loses its aspect
				// ratio.
				if (width > pageWidth) {
					width = pageWidth;
				}
				if (height > pageHeight) {
					height = pageHeight;
				}

				xgr.DrawImage(img, 0, 0, width, height);
				doc.Save(output);
			}

		}
	}
}
