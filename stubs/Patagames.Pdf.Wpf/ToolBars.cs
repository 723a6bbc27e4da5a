// Plain stand-in for the PDF viewer's tool bars: each is bound to a viewer and renders nothing of it.
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Patagames.Pdf.Net.Controls.Wpf.ToolBars
{
    public class PdfToolBar : ToolBar
    {
        public static readonly DependencyProperty PdfViewerProperty =
            DependencyProperty.Register(nameof(PdfViewer), typeof(PdfViewer), typeof(PdfToolBar));

        /// <summary>The viewer this tool bar works on.</summary>
        public PdfViewer PdfViewer
        {
            get => (PdfViewer)GetValue(PdfViewerProperty);
            set => SetValue(PdfViewerProperty, value);
        }
    }

    /// <summary>Its first item is the Open button, which opens a PDF file chosen by the user in the viewer.</summary>
    public class PdfToolBarMain : PdfToolBar
    {
        public PdfToolBarMain()
        {
            var open = new Button { Content = "Öffnen" };
            open.Click += (s, e) =>
            {
                var dialog = new OpenFileDialog { Filter = "PDF (*.pdf)|*.pdf" };
                if (PdfViewer != null && dialog.ShowDialog() == true)
                {
                    PdfViewer.LoadDocument(dialog.FileName);
                }
            };
            Items.Add(open);
        }
    }

    public class PdfToolBarClipboard : PdfToolBar
    {
    }

    public class PdfToolBarRotate : PdfToolBar
    {
    }

    public class PdfToolBarSearch : PdfToolBar
    {
    }

    public class PdfToolBarZoomEx : PdfToolBar
    {
    }

    public class PdfToolBarPages : PdfToolBar
    {
    }
}
