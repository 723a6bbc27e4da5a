// Plain stand-in for the PDF viewer's tool bars: each is bound to a viewer and renders nothing of it.
using System.Windows;
using System.Windows.Controls;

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

    /// <summary>Its first item is the Open button; nothing is rendered, so it opens nothing here.</summary>
    public class PdfToolBarMain : PdfToolBar
    {
        public PdfToolBarMain()
        {
            Items.Add(new Button { Content = "Öffnen" });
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
