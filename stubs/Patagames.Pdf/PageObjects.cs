// Stand-in for the PDF engine's page objects (text, filled paths, images), written as PDF content operators.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BaseClasses;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Advanced;
using Sharp = PdfSharp.Pdf;

namespace Patagames.Pdf.Net.BaseClasses
{
    /// <summary>An object on a page; it writes its content operators and adds its resources to the page.</summary>
    public abstract class PdfPageObject
    {
        internal abstract void Write(StringBuilder content, Sharp.PdfPage page);

        internal static string Num(float value) => value.ToString("0.####", CultureInfo.InvariantCulture);
    }
}

namespace Patagames.Pdf.Net
{
    /// <summary>One of PDF's standard fonts, used without a font file; text is WinAnsi encoded.</summary>
    public class PdfFont
    {
        private readonly Sharp.PdfDictionary font;

        private PdfFont(Sharp.PdfDictionary font)
        {
            this.font = font;
        }

        /// <summary>A font resource naming a standard font (e.g. Helvetica); the char set and flags are taken as given.</summary>
        public static PdfFont CreateFont(PdfDocument document, string name, FontCharSet charset, bool bold, bool italic, bool symbolic)
        {
            var font = new Sharp.PdfDictionary(document.Doc);
            font.Elements.SetName("/Type", "/Font");
            font.Elements.SetName("/Subtype", "/Type1");
            font.Elements.SetName("/BaseFont", "/" + name);
            font.Elements.SetName("/Encoding", "/WinAnsiEncoding");
            document.Doc.Internals.AddObject(font);
            return new PdfFont(font);
        }

        /// <summary>The font's name in the page's /Font resources, added there on first use.</summary>
        internal string NameOn(Sharp.PdfPage page)
        {
            var fonts = (Sharp.PdfDictionary)page.Resources.Elements.GetValue("/Font", Sharp.VCF.Create);
            foreach (KeyValuePair<string, Sharp.PdfItem> entry in fonts.Elements)
            {
                if (entry.Value is PdfReference reference && reference.Value == font)
                {
                    return entry.Key;
                }
            }
            int n = 1;
            while (fonts.Elements.ContainsKey("/F" + n))
            {
                n++;
            }
            fonts.Elements.SetReference("/F" + n, font);
            return "/F" + n;
        }
    }

    public class PdfTextObject : PdfPageObject
    {
        private readonly string text;
        private readonly float x, y, size;
        private readonly PdfFont font;

        private PdfTextObject(string text, float x, float y, PdfFont font, float size)
        {
            this.text = text;
            this.x = x;
            this.y = y;
            this.font = font;
            this.size = size;
        }

        /// <summary>Text whose baseline starts at (x, y) in PDF points, in the given font and size.</summary>
        public static PdfTextObject Create(string text, float x, float y, PdfFont font, float size)
        {
            return new PdfTextObject(text, x, y, font, size);
        }

        internal override void Write(StringBuilder content, Sharp.PdfPage page)
        {
            content.Append("BT ").Append(font.NameOn(page)).Append(' ').Append(Num(size)).Append(" Tf ")
                .Append(Num(x)).Append(' ').Append(Num(y)).Append(" Td (");
            // WinAnsiEncoding is Windows code page 1252; bytes outside ASCII are written as octal escapes.
            foreach (byte b in Encoding.GetEncoding(1252).GetBytes(text))
            {
                if (b == '(' || b == ')' || b == '\\')
                {
                    content.Append('\\').Append((char)b);
                }
                else if (b < 32 || b > 126)
                {
                    content.Append('\\').Append(System.Convert.ToString(b, 8).PadLeft(3, '0'));
                }
                else
                {
                    content.Append((char)b);
                }
            }
            content.Append(") Tj ET\n");
        }
    }

    public class PdfPathObject : PdfPageObject
    {
        private readonly bool stroke;

        private PdfPathObject(bool stroke)
        {
            this.stroke = stroke;
        }

        /// <summary>A path filled by the even-odd rule (Alternate), also stroked when stroke is true.</summary>
        public static PdfPathObject Create(FillModes fillMode, bool stroke)
        {
            return new PdfPathObject(stroke);
        }

        public FS_COLOR FillColor { get; set; }

        public List<FS_PATHPOINTF> Path { get; } = new List<FS_PATHPOINTF>();

        internal override void Write(StringBuilder content, Sharp.PdfPage page)
        {
            content.Append("q ").Append(Num(FillColor.R / 255f)).Append(' ').Append(Num(FillColor.G / 255f)).Append(' ')
                .Append(Num(FillColor.B / 255f)).Append(" rg");
            foreach (FS_PATHPOINTF point in Path)
            {
                content.Append(' ').Append(Num(point.X)).Append(' ').Append(Num(point.Y))
                    .Append((point.Flags & PathPointFlags.MoveTo) != 0 ? " m" : " l");
                if ((point.Flags & PathPointFlags.CloseFigure) != 0)
                {
                    content.Append(" h");
                }
            }
            content.Append(stroke ? " B* Q\n" : " f* Q\n");
        }
    }

    /// <summary>A bitmap to draw on (Image) that becomes a PDF image.</summary>
    public class PdfBitmap : IDisposable
    {
        /// <summary>A width x height bitmap, with an alpha channel if alpha is true; white unless clear is true.</summary>
        public PdfBitmap(int width, int height, bool alpha, bool clear)
        {
            Image = new Bitmap(width, height, alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
            if (!clear)
            {
                using (Graphics g = Graphics.FromImage(Image))
                {
                    g.Clear(Color.White);
                }
            }
        }

        public Bitmap Image { get; }

        public void Dispose()
        {
            Image.Dispose();
        }
    }

    public class PdfImageObject : PdfPageObject
    {
        private readonly PdfImage image;

        private PdfImageObject(PdfImage image)
        {
            this.image = image;
        }

        /// <summary>
        /// The bitmap as it is now, as an image of the document placed with its lower left corner at
        /// (x, y) and one point per pixel, until Matrix places it otherwise.
        /// </summary>
        public static PdfImageObject Create(PdfDocument document, PdfBitmap bitmap, float x, float y)
        {
            var png = new MemoryStream();
            bitmap.Image.Save(png, ImageFormat.Png);
            png.Position = 0;
            var image = new PdfImage(document.Doc, XImage.FromStream(png));
            return new PdfImageObject(image)
            {
                Matrix = new FS_MATRIX(bitmap.Image.Width, 0, 0, bitmap.Image.Height, x, y)
            };
        }

        /// <summary>Maps the image's unit square onto the page.</summary>
        public FS_MATRIX Matrix { get; set; }

        internal override void Write(StringBuilder content, Sharp.PdfPage page)
        {
            FS_MATRIX m = Matrix;
            content.Append("q ").Append(Num(m.A)).Append(' ').Append(Num(m.B)).Append(' ').Append(Num(m.C)).Append(' ')
                .Append(Num(m.D)).Append(' ').Append(Num(m.E)).Append(' ').Append(Num(m.F)).Append(" cm ")
                .Append(page.Resources.AddImage(image)).Append(" Do Q\n");
        }
    }
}
