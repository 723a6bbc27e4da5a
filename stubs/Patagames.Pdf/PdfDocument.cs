// Stand-in for the PDF engine's documents and pages, kept as a PDFsharp document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BaseClasses;
using PdfSharp.Drawing;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Sharp = PdfSharp.Pdf;

namespace Patagames.Pdf.Net
{
    /// <summary>The engine's licence check. No key can be verified here, so every key is refused.</summary>
    public static class PdfCommon
    {
        /// <summary>Refuses the key and returns false; documents work without it.</summary>
        public static bool Initialize(string licenseKey, string path = null, string options = null)
        {
            Trace.TraceWarning("PdfCommon.Initialize: the licence key cannot be verified here and is refused.");
            return false;
        }
    }

    public class PdfDocument
    {
        internal readonly Sharp.PdfDocument Doc;

        private PdfDocument(Sharp.PdfDocument doc)
        {
            Doc = doc;
            Pages = new PdfPageCollection(this);
            foreach (Sharp.PdfPage page in doc.Pages)
            {
                Pages.Items.Add(new PdfPage(this, page));
            }
        }

        /// <summary>A new document without pages; no creation options are known here.</summary>
        public static PdfDocument CreateNew(object options)
        {
            return new PdfDocument(new Sharp.PdfDocument());
        }

        /// <summary>Opens a PDF file; password may be null.</summary>
        public static PdfDocument Load(string path, string password)
        {
            return new PdfDocument(PdfReader.Open(path, password, PdfDocumentOpenMode.Modify));
        }

        public PdfPageCollection Pages { get; }

        public string Author
        {
            set => Doc.Info.Author = value;
        }

        public string Title
        {
            set => Doc.Info.Title = value;
        }

        /// <summary>The creation date, given as a PDF date string (D:YYYYMMDD...), kept as it is.</summary>
        public string CreationDate
        {
            set => Doc.Info.Elements.SetString("/CreationDate", value);
        }

        /// <summary>Writes the whole document to path; version 0 keeps the PDF version, e.g. 17 sets 1.7.</summary>
        public void Save(string path, SaveFlags flags, int version)
        {
            if (version != 0)
            {
                Doc.Version = version;
            }
            Doc.Save(path);
        }
    }

    public class PdfPageCollection : IEnumerable<PdfPage>
    {
        private readonly PdfDocument document;
        internal readonly List<PdfPage> Items = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public int Count => Items.Count;

        public PdfPage this[int index] => Items[index];

        /// <summary>Inserts an empty page of width x height points at index.</summary>
        public PdfPage InsertPageAt(int index, float width, float height)
        {
            Sharp.PdfPage page = document.Doc.Pages.Insert(index);
            page.MediaBox = new Sharp.PdfRectangle(new XPoint(0, 0), new XPoint(width, height));
            var added = new PdfPage(document, page);
            Items.Insert(index, added);
            return added;
        }

        public IEnumerator<PdfPage> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    public class PdfPage
    {
        private readonly PdfDocument document;
        internal readonly Sharp.PdfPage Page;
        private PdfContent generated;

        internal PdfPage(PdfDocument document, Sharp.PdfPage page)
        {
            this.document = document;
            Page = page;
        }

        public int PageIndex => document.Pages.Items.IndexOf(this);

        /// <summary>Objects added here reach the page when GenerateContent is called.</summary>
        public List<PdfPageObject> PageObjects { get; } = new List<PdfPageObject>();

        /// <summary>
        /// Writes every object in PageObjects, in order, into a content stream of its own that is
        /// appended to the page's content; calling it again rewrites that stream. The flag is taken
        /// as the callers pass it: this engine has nothing it would switch.
        /// </summary>
        public void GenerateContent(bool option)
        {
            var content = new StringBuilder();
            foreach (PdfPageObject obj in PageObjects)
            {
                obj.Write(content, Page);
            }
            byte[] bytes = Encoding.ASCII.GetBytes(content.ToString());
            if (generated == null)
            {
                generated = Page.Contents.AppendContent();
            }
            if (generated.Stream == null)
            {
                generated.CreateStream(bytes);
            }
            else
            {
                generated.Stream.Value = bytes;
            }
        }
    }
}
