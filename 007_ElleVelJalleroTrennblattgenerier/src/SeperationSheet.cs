/*
 * Builds a PDF of separation sheets for one client, with one A4 page per archive folder. Each page
 * carries a header, two horizontal rules, a list of fields, a QR code and printed instructions.
 * The constructor creates the empty document and fixes the client, digitalizer, mail, date and
 * autoprocessing flag that every page shares. Each call to addSeperationSheet appends one page.
 * Save comes last, because it stamps the final page total on every page before writing the file.
 */
using ElleVel.Common;
using Gma.QrCodeNet.Encoding;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BaseClasses;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;

namespace ElleVel.JalleroTrennblattgenerierung
{
    class SeperationSheet
    {
        /// <summary>
        /// Vorlage der PDF-Datei
        /// </summary>
        public PdfDocument document;
        private string client;
        private string digitalizer;
        private string location;
        private string date;
        /// <summary>
        /// Must not be null when a sheet is added, because Contains is called on it while the page
        /// is drawn.
        /// </summary>
        private string mail;
        /// <summary>
        /// Kept as text and only parsed with bool.Parse when a page is drawn, so a value other than
        /// "true" or "false" (any case) throws in addSeperationSheet, not here.
        /// </summary>
        private string autoprocessing;

        /// <summary>
        /// Vorlage
        /// </summary>
        /// <param name="mandant">Mandanten-Nr des Mandanten</param>
        /// <param name="digitalizer">Nachname des Digitalisierers</param>
        /// <param name="mail">E-Mail-Addresse an die, eine Benachrichtigung bei Ablauf der AutoprocesingTask gesendet werden soll</param>
        /// <param name="autoprocessing">Festlegung, ob es sich um eine Task handelt, die nach Scan bei Ablauf der autoprocessingTask OCR- und Volltextindex-basiert bearbeitet werden soll.</param>
        public SeperationSheet(string mandant, string digitalizer, string mail, string autoprocessing)
        {
            this.client = mandant;
            this.digitalizer = digitalizer;
            this.mail = mail;
            // The date is fixed when the object is built and uses the current culture's short date
            // format; the PDF creation date takes the same day in the PDF date format.
            this.date = DateTime.Today.ToShortDateString();
            this.autoprocessing = autoprocessing;

            document = PdfDocument.CreateNew(null);
            document.Author = digitalizer;
            document.CreationDate = DateTime.Today.ToString("'D:'yyyyMMdd");
            document.Title = "Trennblatt für Mandant " + this.client;
        }

        /// <summary>
        /// Speichern der pdf-Datei
        /// </summary>
        /// <param name="path">Speicherpfad inkl. Dateiname</param>
        public void Save(string path)
        {
            // Runs over the final page count, so each page gets " von N" at x=504 beside its
            // "Seite k" at x=432; with three sheets, the second page reads "Seite 2" and " von 3".
            for (int page = 0; page < document.Pages.Count; page++)
            {
                PdfPage currentPage = document.Pages[page];

                PdfFont font = PdfFont.CreateFont(document, "Helvetica", FontCharSet.DEFAULT_CHARSET, false, false, false);
                string str = " von " + document.Pages.Count.ToString();
                PdfTextObject ofPageObj = PdfTextObject.Create(str, 504f, 806.4f, font, 20.04f);
                currentPage.PageObjects.Add(ofPageObj);
                // This is the only place page content is regenerated, so the objects added in
                // addSeperationSheet are written out together with the page total here.
                currentPage.GenerateContent(false);
            }

            document.Save(path, SaveFlags.Incremental, 0);
        }

        /// <summary>
        /// Appends one sheet for the storage path folder\year\subfolder, where subfolder is a key
        /// that is mapped to the name shown in the title.
        /// </summary>
        public void addSeperationSheet(string folder, string subfolder, string year)
        {
            
            string subf = string.Empty;
            // Darlehen and Aktennotiz are filed under "Sonstige" but keep their own name in the
            // title; with folder "A" and year "Y", "Darlehen" gives the path A\Y\Sonstige and the
            // title "Trennblatt "Darlehen Y"".
            if (subfolder.Equals("Darlehen") || subfolder.Equals("Aktennotiz"))
            {
                subf = subfolder;
                subfolder = "Sonstige";
            }
            else if (subfolder.Equals("Ustju"))
            {
                subf = "USt-jahresunabhängig";
                subfolder = "USt-jahresunabh";
            }
            else
            {
                // Uses the display name stored under this key; FirstOrDefault yields null for an
                // unknown key, and the title then shows only the year while the path still uses
                // the raw key.
                subf = ArchiveStructure.STRUCTURE.Where(s => s.Key.Equals(subfolder)).Select(fs => fs.Value).FirstOrDefault();
            }

            // An empty year is skipped by Path.Combine, giving folder\subfolder, while a null
            // argument throws here.
            string searchstring = Path.Combine(folder,year,subfolder);

            // Append a new page to the end.
            document.Pages.InsertPageAt(document.Pages.Count, 595.2756f, 841.8898f);

            // The new page is 595.2756 by 841.8898 points, which is A4, and PDF coordinates start
            // at its bottom-left corner, so y=806.4 lies near the top edge.
            PdfPage currentPage = document.Pages[document.Pages.Count - 1];

            PdfFont font = PdfFont.CreateFont(document, "Helvetica", FontCharSet.DEFAULT_CHARSET, false, false, false);
            string str = "Trennblatt \"" + (!String.IsNullOrEmpty(subf) ? subf: String.Empty)  + (!String.IsNullOrEmpty(year) ? " " +year : String.Empty) + "\"";
            PdfTextObject textObj = PdfTextObject.Create(str, 43.2f, 806.4f, font, 20.04f);
            currentPage.PageObjects.Add(textObj);

            // The count taken just after the insert is this page's one-based position.
            str = String.Format("Seite {0}", document.Pages.Count);
            textObj = PdfTextObject.Create(str, 432f, 806.4f, font, 20.04f);
            currentPage.PageObjects.Add(textObj);
            
            // A filled rectangle 0.72 points high spanning x 29.52 to 565.92 draws a rule under
            // the header; the second one at y=540 closes off the field list.
            PdfPathObject pathObj = PdfPathObject.Create(FillModes.Alternate, false);
            pathObj.FillColor = FS_COLOR.Black;
            pathObj.Path.Add(new FS_PATHPOINTF(29.52f, 792f, PathPointFlags.MoveTo));
            pathObj.Path.Add(new FS_PATHPOINTF(565.92f, 792f, PathPointFlags.LineTo));
            pathObj.Path.Add(new FS_PATHPOINTF(565.92f, 792.72f, PathPointFlags.LineTo));
            pathObj.Path.Add(new FS_PATHPOINTF(29.52f, 792.72f, PathPointFlags.LineTo));
            pathObj.Path.Add(new FS_PATHPOINTF(29.52f, 792f, PathPointFlags.LineTo | PathPointFlags.CloseFigure));
            currentPage.PageObjects.Add(pathObj);

            pathObj = PdfPathObject.Create(FillModes.Alternate, false);
            pathObj.FillColor = FS_COLOR.Black;
            pathObj.Path.Add(new FS_PATHPOINTF(29.52f, 540f, PathPointFlags.MoveTo));
            pathObj.Path.Add(new FS_PATHPOINTF(565.92f, 540f, PathPointFlags.LineTo));
            pathObj.Path.Add(new FS_PATHPOINTF(565.92f, 540.72f, PathPointFlags.LineTo));
            pathObj.Path.Add(new FS_PATHPOINTF(29.52f, 540.72f, PathPointFlags.LineTo));
            pathObj.Path.Add(new FS_PATHPOINTF(29.52f, 540f, PathPointFlags.LineTo | PathPointFlags.CloseFigure));
            currentPage.PageObjects.Add(pathObj);

            str = "Mandant: .........................  " + this.client;
            textObj = PdfTextObject.Create(str, 43.2f, 748.8f, font, 13);
            currentPage.PageObjects.Add(textObj);

            str = "Digitalisiert am: ...............  " + this.date;
            textObj = PdfTextObject.Create(str, 43.2f, 712.8f, font, 13);
            currentPage.PageObjects.Add(textObj);

            str = "Digitalisiert von: ...............  " + this.digitalizer;
            textObj = PdfTextObject.Create(str, 43.2f, 676.8f, font, 13);
            currentPage.PageObjects.Add(textObj);

            str = "Gespeichert in: ................  " + searchstring;
            textObj = PdfTextObject.Create(str, 43.2f, 640.8f, font, 13);
            currentPage.PageObjects.Add(textObj);

            // Only the first address before a semicolon is printed, followed by "; ..."; the QR
            // payload keeps the whole string.
            str = "E-Mail-Benachrichtigung:   " + (mail.Contains(";") ?  mail.Substring(0, mail.IndexOf(";")) + "; ...": mail);
            textObj = PdfTextObject.Create(str, 43.2f, 604.8f, font, 13);
            currentPage.PageObjects.Add(textObj);

            str = "Autoverarbeitung: ............  " + (bool.Parse(this.autoprocessing) ? "Ja" : "Nein");
            textObj = PdfTextObject.Create(str, 43.2f, 568.8f, font, 13);
            currentPage.PageObjects.Add(textObj);


            // The format string yields IXVARIA_AGROQR: followed by a JSON-like object with keys
            // MA, PA, optional EM and AP; values are inserted unescaped, so a quote or backslash
            // in client, path or mail breaks the object. EM is left out when mail is empty.
            string msg = String.Format("IXVARIA_AGROQR:" + "{{\"{0}\":\"{1}\",\"{2}\":\"{3}\"" + (String.IsNullOrEmpty(mail) ? "" : ",\"{4}\":\"{5}\"") + ",\"{6}\":\"{7}\"" + "}}", "MA", client, "PA", searchstring, "EM", mail,"AP",this.autoprocessing);


            // Error correction level Q lets the code be read even when part of the printed sheet
            // is damaged.
            var encoder = new QrEncoder(ErrorCorrectionLevel.Q);
            var qrcode = encoder.Encode(msg);

            // Each module is rendered 15 pixels wide, with a two-module white quiet zone around
            // the code.
            var renderer = new Gma.QrCodeNet.Encoding.Windows.Render.GraphicsRenderer(
                new Gma.QrCodeNet.Encoding.Windows.Render.FixedModuleSize(15,
                Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules.Two),Brushes.Black,Brushes.White);


            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The code is rendered as a BMP into memory and read back as an Image, so that it
                // can be copied onto a PdfBitmap.
                renderer.WriteToStream(qrcode.Matrix, ImageFormat.Bmp, memoryStream);
                System.Drawing.Image img = System.Drawing.Image.FromStream(memoryStream);
                

                PdfBitmap barcodeBitmap = new PdfBitmap(img.Width, img.Height, true, false);
                using (Graphics gr = Graphics.FromImage(barcodeBitmap.Image))
                {
                    gr.DrawImage(img, 0, 0, img.Width, img.Height);
                }

                PdfImageObject pdfImage = PdfImageObject.Create(document, barcodeBitmap, 576f, 734.4f);
                // The matrix scales the image to 120 by 120 points with its lower-left corner at
                // (439.2, 619.2), so it sits at the right between the two rules.
                pdfImage.Matrix = new FS_MATRIX(120, 0, 0, 120, 439.2f, 619.2f);
                currentPage.PageObjects.Add(pdfImage);
                // Both bitmaps are released once the image object has been added to the page.
                img.Dispose();
                barcodeBitmap.Dispose();
            }


            str = "Legen Sie dieses Trennblatt an den Beginn der Unterlagen für \"" + searchstring + "\".";
            textObj = PdfTextObject.Create(str, 43.2f, 144f, font, 12f);
            currentPage.PageObjects.Add(textObj);

            // The instruction is split over two lines at y=108 and y=93.6, because a text object
            // does not wrap.
            str = "Sie können dieses Trennblatt auch mehrmals verwenden, um Unterlagen des Mandanten";
            textObj = PdfTextObject.Create(str, 43.2f, 108f, font, 12f);
            currentPage.PageObjects.Add(textObj);

            str = client + " nach \"" + searchstring + "\" zu sortieren.";
            textObj = PdfTextObject.Create(str, 43.2f, 93.6f, font, 12f);
            currentPage.PageObjects.Add(textObj);
        }

    }
}
