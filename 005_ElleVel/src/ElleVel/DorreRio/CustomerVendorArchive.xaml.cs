/*
 * Window that shows archive items as a tree and previews PDF files in two linked viewers, a
 * thumbnail strip and a primary view. The constructor sorts the items by ItemSortIndex, binds them
 * to the tree and sets up the PDF library. Picking a file remembers it, and a .pdf file is loaded
 * into both viewers, whose page changes are mirrored both ways. Double-click and a menu item open
 * other files through Process, and another menu item mails the remembered file.
 * OnSourceInitialized hooks WndProc, and Window_Loaded then publishes the native handle and sends
 * WindowLoaded, so messages can reach the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Patagames.Pdf.Net.Controls.Wpf;
using ElleVel.Common;
using DatevDocumentManagement;
using Patagames.Pdf.Net;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Interop;
using Page = ElleVel.Common.Page;

namespace ElleVel.DorreRio
{
    /// <summary> Kunden- und Lieferanten-Archiv Ansicht </summary>
    public partial class CustomerVendorArchive : Window
    {
        /// <summary>
        /// Per window, so a second window does not overwrite the first one's messenger.
        /// </summary>
        internal LoadFilesAndFolders LFAF;
        /// <summary>
        /// Used to register this window's id and send the loaded/closed notifications; WndProc
        /// checks incoming messages against LFAF.Messaging instead.
        /// </summary>
        internal WinMessaging WinMessaging;
        /// <summary>
        /// Rebuilt by LoadDocument with one entry per page of the primary viewer's document, each
        /// with FileDirectory null.
        /// </summary>
        private List<Page> DocumentPages { get; set; }
        /// <summary>
        /// Set only when a File item is selected and not cleared when a folder is picked, so the
        /// menu actions act on the last file chosen.
        /// </summary>
        private JalleroListItem CurrentSelectedItem;
        private List<JalleroListItem> ArchiveListItems { get; set; }

        internal CustomerVendorArchive(List<JalleroListItem> archiveListItems, WinMessaging messaging, LoadFilesAndFolders lfaf)
        {
            LFAF = lfaf;
            WinMessaging = messaging;

            // OrderBy plus ToList yields a new sorted list, leaving the caller's list order
            // untouched; e.g. sort indexes 3, 1, 2 appear in the tree as 1, 2, 3.
            this.ArchiveListItems = archiveListItems.OrderBy(i => i.ItemSortIndex).ToList();

            Logging.InitializeLogging();

            this.DocumentPages = new List<Page>();

            // Must come before the named XAML elements (ArchivTreeViewer, pdfViewerPrimary) are
            // used below, as they are not created until it runs.
            this.InitializeComponent();

            // Runs before any document is loaded; viewers only load files later, on tree
            // selection.
            Patagames.Pdf.Net.PdfCommon.Initialize("YOUR-PDFIUM-LICENSE-KEY");

            this.ArchivTreeViewer.ItemsSource = this.ArchiveListItems;

            // Fills DocumentPages from whatever document the primary viewer holds now; with none,
            // the list stays empty.
            this.LoadDocument();
        }

        /// <summary>
        /// Clears first, so repeated calls from the constructor and the MandantRestart branch of
        /// WndProc do not duplicate pages; PageNumber takes each PdfPage.PageIndex unchanged.
        /// </summary>
        private void LoadDocument()
        {
            this.DocumentPages.Clear();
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
        /// Pushes the thumbnail strip's page into the primary viewer; the primary's handler is
        /// detached first so setting its page does not fire back into the thumbnails and bounce
        /// between the two, and finally re-attaches it even if scrolling throws.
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
        /// Mirror of the handler above, pushing the primary viewer's page to the thumbnails with
        /// the same detach and re-attach guard.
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
        /// The PDF grid is hidden first and made visible only for a File whose name ends in .pdf
        /// (any case), so folders and other files leave it hidden; both viewers load the same
        /// ItemSourcePath.
        /// </summary>
        private void ArchivTreeViewer_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.GridPdf.Visibility = System.Windows.Visibility.Hidden;
            
            var treeView = (TreeView)sender;
            var selectedItem = (JalleroListItem)treeView.SelectedItem;
            
            // SelectedItem can be null, e.g. when the tree's items are replaced, so null is
            // checked before the type test.
            if (selectedItem != null && selectedItem.ItemType.Equals("File", StringComparison.OrdinalIgnoreCase))
            {
                this.CurrentSelectedItem = selectedItem;
                if (selectedItem.ItemName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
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
            // Only File items whose names do not end in arx are started, with the item's path as
            // the FileName.
            if (selectedItem != null && selectedItem.ItemType.Equals("File", StringComparison.OrdinalIgnoreCase) && !selectedItem.ItemName.EndsWith("arx", StringComparison.OrdinalIgnoreCase))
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

        /// <summary>
        /// Get Handle from this Window for Messaging
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Handle von diesem Window als String an BaseFunctions senden
            Window _this = Window.GetWindow(this);
            // The native handle exists only once the window's source is created, so this runs in
            // Loaded; it is written as text to LFAF.MappedMem and registered as this window's id
            // before WindowLoaded is sent.
            WindowInteropHelper helper = new WindowInteropHelper(_this);
            IntPtr handle = helper.Handle;
            LFAF.MappedMem.WriteMappedMemory(handle.ToString());
            WinMessaging.SetThisWinID(handle.ToInt32());

            // JalleroMessageService Name des neuen Fensters senden
            WinMessaging.SendMessage((int)Parameter.WindowLoaded);
        }

        /// <summary>
        /// Sends WindowClosed on every close, including the close triggered by a WindowClosed
        /// message in WndProc.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WinMessaging.SendMessage((int)Parameter.WindowClosed);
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
        /// Looks only at messages whose id equals LFAF.Messaging.MsgId, with wParam carrying a
        /// Parameter value. MandantRestart re-reads the shared JSON values and replaces the tree's
        /// items; WindowClosed closes the window. Every matching message, these two included, is
        /// then passed to ProceedParam. Returning IntPtr.Zero with handled left false lets normal
        /// processing continue.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Überprüfung, ob Message für BaseForm
            if (msg == LFAF.Messaging.MsgId)
            {
                int messageValue = wParam.ToInt32();

                // Visualisierung der Datei, die mit dem Viewer vom BK angestartet wurde
                if (messageValue.Equals((int)Parameter.MandantRestart))
                {
                    LFAF.GetMemoryJsonValues(string.Empty);

                    // neue Items Akte Datei
                    this.ArchivTreeViewer.ItemsSource = LFAF.LoadArchiveFilesAndDirectories(null);
                    // The tree gets the new list as returned, unsorted, and the ArchiveListItems
                    // field keeps the old items.
                    this.LoadDocument();
                }

                // Fenster schließen
                else if (messageValue.Equals((int)Parameter.WindowClosed))
                {
                    this.Close();
                }

                LFAF.Messaging.ProceedParam(messageValue);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Does nothing until a file has been selected; otherwise that file's path is the single
        /// attachment.
        /// </summary>
        private void miSendDocuments_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentSelectedItem == null)
            {
                return;
            }

            List<string> eMailFilePath = new List<string>();
            eMailFilePath.Add(this.CurrentSelectedItem.ItemSourcePath);

            var outlook = new JalleroMailer();
            outlook.SendMailWithAttachments(eMailFilePath);
        }


        /// <summary>
        /// Same launch rule as the double-click handler, but uses the remembered
        /// CurrentSelectedItem rather than the tree's live selection.
        /// </summary>
        private void miOpenPdf_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = this.CurrentSelectedItem;
            if (selectedItem != null && selectedItem.ItemType.Equals("File", StringComparison.OrdinalIgnoreCase) && !selectedItem.ItemName.EndsWith("arx", StringComparison.OrdinalIgnoreCase))
            {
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
