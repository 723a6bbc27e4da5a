/*
 * Window that lists archive items as a tree, keeps a set of chosen files and previews .pdf and
 * .pde files in two linked viewers. The constructor stores the loader and messaging objects in
 * static fields, then builds the UI, binds the tree and hides the toolbar's first button. Picking
 * a file resets or, with Ctrl held, extends SelectedPdfFiles, and PDF-type files load into both
 * viewers, whose page changes are mirrored both ways. Double-click opens other files through
 * Process. Window_Loaded and Window_Closing report to LFAF.Messaging and swallow any error, while
 * WndProc only forwards matching messages.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Patagames.Pdf.Net.Controls.Wpf;
using ElleVel.Common;
using DatevDocumentManagement;
using Patagames.Pdf.Net;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Interop;
using Page = ElleVel.Common.Page;

namespace ElleVel.DorreRio
{
    /// <summary>A receipt manager open archivs</summary>
    public partial class ReceiptManager : Window
    {
        /// <summary>
        /// Static, so it is shared by every ReceiptManager and each constructor call replaces it;
        /// Window_Loaded, Window_Closing and WndProc all read it.
        /// </summary>
        internal static LoadFilesAndFolders LFAF;
        /// <summary>
        /// Assigned in the constructor; the messaging calls in this class go through LFAF.Messaging
        /// instead.
        /// </summary>
        internal static WinMessaging WinMessaging;

        private List<Page> DocumentPages { get; set; }

        /// <summary>
        /// Holds the items in the caller's order, with no sorting; the tree binds to this
        /// collection.
        /// </summary>
        public ObservableCollection<JalleroListItem> ArchiveListItems { get; set; }

        /// <summary>
        /// Null until the first File selection; it then holds every File item picked, PDF or not,
        /// and grows while Ctrl is held.
        /// </summary>
        public ObservableCollection<JalleroListItem> SelectedPdfFiles { get; set; }


        internal ReceiptManager(List<JalleroListItem> archiveListItems, WinMessaging messaging, LoadFilesAndFolders lfaf)
        {
            LFAF = lfaf;

            WinMessaging = messaging;

            this.ArchiveListItems = new ObservableCollection<JalleroListItem>(archiveListItems);
            this.InitializeComponent();

            // Comes after InitializeComponent because it uses the named elements ArchivTreeViewer
            // and toolbarMain1.
            this.Initialize();

            this.LoadDocument();
        }

        private void Initialize()
        {
            this.DocumentPages = new List<Page>();

            this.ArchivTreeViewer.ItemsSource = this.ArchiveListItems;

            Patagames.Pdf.Net.PdfCommon.Initialize("YOUR-PDFIUM-LICENSE-KEY");

            // Button 'Open' ausblenden
            var buttonOpen = (Button)this.toolbarMain1.Items[0];
            // The cast above expects the toolbar's first item to be a Button and throws during
            // construction otherwise; Hidden still reserves the button's space, unlike Collapsed.
            buttonOpen.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Appends without clearing; its only caller is the constructor, just after Initialize
        /// created the empty list.
        /// </summary>
        private void LoadDocument()
        {
            if (this.pdfViewerPrimary.Document != null)
            {
                foreach (PdfPage page in this.pdfViewerPrimary.Document.Pages)
                {
                    var p = new Page() { PageNumber = page.PageIndex, FileDirectory = null };
                    this.DocumentPages.Add(p);
                }
            }
        }

        /// <summary>
        /// Get Handle from this Window for Messaging
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception while registering the handle or sending WindowLoaded is caught and
            // dropped, so the window still opens.
            try
            {
                Window _this = GetWindow(this);
                WindowInteropHelper helper = new WindowInteropHelper(_this);
                IntPtr handle = helper.Handle;
                LFAF.Messaging.SetThisWinID(handle.ToInt32());

                // JalleroMessageService Name des neuen Fensters senden
                LFAF.Messaging.SendMessage((int)Parameter.WindowLoaded);
            }

            catch (Exception)
            {
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A failed WindowClosed notification is ignored, so closing goes ahead.
            try
            {
                LFAF.Messaging.SendMessage((int)Parameter.WindowClosed);
            }

            catch (Exception)
            {

            }


        }

        /// <summary>
        /// The hook is attached as soon as the HwndSource exists, before Loaded fires.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;

            source.AddHook(WndProc);
        }

        /// <summary>
        /// Matching messages are only forwarded to ProceedParam; nothing here reloads items or
        /// closes the window. It returns IntPtr.Zero and leaves handled false.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == LFAF.Messaging.MsgId)
            {
                int messageValue = wParam.ToInt32();
                LFAF.Messaging.ProceedParam(messageValue);
            }

            return IntPtr.Zero;
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            // Highlights the viewer's selected text in yellow, RGB 255, 255, 0.
            this.pdfViewerPrimary.HilightSelectedText(Color.FromRgb(255, 255, 0));
        }

        /// <summary>
        /// Pushes the thumbnail page into the primary viewer, detaching the primary's handler for
        /// the duration so the change does not echo back; finally re-attaches it.
        /// </summary>
        private void pdfViewerThumbnails_CurrentPageChanged(object sender, EventArgs e)
        {
            try
            {
                this.pdfViewerPrimary.CurrentPageChanged -= new EventHandler(pdfViewerPrimary_CurrentPageChanged);
                this.pdfViewerPrimary.ScrollToPage(this.pdfViewerThumbnails.CurrentIndex);
                this.pdfViewerPrimary.CurrentIndex = this.pdfViewerThumbnails.CurrentIndex;
            }
            finally
            {
                this.pdfViewerPrimary.CurrentPageChanged += new EventHandler(pdfViewerPrimary_CurrentPageChanged);
            }
        }

        /// <summary>
        /// Mirror of the handler above, from the primary viewer to the thumbnails.
        /// </summary>
        private void pdfViewerPrimary_CurrentPageChanged(object sender, EventArgs e)
        {
            try
            {
                this.pdfViewerThumbnails.CurrentPageChanged -= new EventHandler(pdfViewerThumbnails_CurrentPageChanged);
                this.pdfViewerThumbnails.ScrollToPage(this.pdfViewerPrimary.CurrentIndex);
                this.pdfViewerThumbnails.CurrentIndex = this.pdfViewerPrimary.CurrentIndex;
            }
            finally
            {
                this.pdfViewerThumbnails.CurrentPageChanged += new EventHandler(pdfViewerThumbnails_CurrentPageChanged);
            }
        }

        private void pdfViewerPrimary_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ContextMenuItem_Clicked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Requires a non-null selection, and the File check is case-sensitive. The first file
        /// creates the list; with either Ctrl key down the item is appended, even if already
        /// present; otherwise the list becomes just this item. E.g. click A, Ctrl-click B, then
        /// click C leaves [C].
        /// </summary>
        private void ArchivTreeViewer_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.GridPdf.Visibility = System.Windows.Visibility.Hidden;

            var treeView = (TreeView)sender;
            var selectedItem = (JalleroListItem)treeView.SelectedItem;

            if (selectedItem.ItemType.Equals("File"))
            {
                if (this.SelectedPdfFiles == null)
                {
                    this.SelectedPdfFiles = new ObservableCollection<JalleroListItem>();
                    this.SelectedPdfFiles.Add(selectedItem);
                }

                else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    this.SelectedPdfFiles.Add(selectedItem);
                }

                else if (!Keyboard.IsKeyDown(Key.LeftCtrl) || !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Reached only when no Ctrl key is down, so the list is reset to the single
                    // new item.
                    this.SelectedPdfFiles.Clear();
                    this.SelectedPdfFiles.Add(selectedItem);
                }

                // Case-sensitive: 'a.PDF' keeps the viewers hidden, though it is still added to
                // SelectedPdfFiles above.
                if (selectedItem.ItemName.EndsWith(".pdf") || selectedItem.ItemName.EndsWith(".pde"))
                {
                    this.GridPdf.Visibility = System.Windows.Visibility.Visible;
                    this.pdfViewerThumbnails.LoadDocument(selectedItem.ItemSourcePath, null);
                    this.pdfViewerPrimary.LoadDocument(selectedItem.ItemSourcePath, null);
                }

            }
        }

        /// <summary>
        /// Datei was doppelt angeklickt wurde mit dem externen Programm des Herstellers im Auenformat 
        /// anzeigen. Nur Bei nicht PDF-Dateien.
        /// </summary>
        private void ArchivTreeViewer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var treeView = (TreeView)sender;
            var selectedItem = (JalleroListItem)treeView.SelectedItem;
            // Starts only File items whose names end in neither .pdf nor .pde (case-sensitive),
            // with the item's path as the FileName.
            if (selectedItem.ItemType.Equals("File") && !(selectedItem.ItemName.EndsWith(".pdf") || selectedItem.ItemName.EndsWith(".pde")))
            {
                // Disposing releases only this Process object; the started program keeps running.
                using (Process externalProcess = new Process())
                {
                    externalProcess.StartInfo.FileName = selectedItem.ItemSourcePath;
                    externalProcess.StartInfo.CreateNoWindow = true;
                    externalProcess.Start();
                }
            }
        }
    }
}
