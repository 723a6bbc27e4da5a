// Plain stand-in for the PDF viewer control: it opens the document through the engine stand-in and renders nothing.
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Patagames.Pdf.Net.Controls.Wpf
{
    public class PdfViewer : Control
    {
        private int currentIndex;

        /// <summary>The open document, or null.</summary>
        public PdfDocument Document { get; private set; }

        /// <summary>Raised when CurrentIndex changes.</summary>
        public event EventHandler CurrentPageChanged;

        /// <summary>The zero-based index of the current page.</summary>
        public int CurrentIndex
        {
            get => currentIndex;
            set
            {
                if (currentIndex != value)
                {
                    currentIndex = value;
                    CurrentPageChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Opens the PDF file (password may be null) on its first page, closing any open one.</summary>
        public void LoadDocument(string path, string password = null)
        {
            CloseDocument();
            Document = PdfDocument.Load(path, password);
        }

        public void CloseDocument()
        {
            Document = null;
            CurrentIndex = 0;
        }

        /// <summary>Nothing is rendered, so scrolling to a page makes it the current one.</summary>
        public void ScrollToPage(int index)
        {
            CurrentIndex = index;
        }

        /// <summary>Nothing is rendered, so no text can be selected and there is nothing to highlight.</summary>
        public void HilightSelectedText(Color color)
        {
        }
    }
}
