/*
 * Runs the digital-file window: a tree of archive folders and files on the left, PDF viewers and
 * an inbox grid on the right, and the handlers that move, copy, delete and distribute files
 * between client folders. The constructor stores the shared collaborators in static fields, binds
 * the sorted archive items to the tree and reads the fixed-width client list. Tree selection
 * decides which panel is visible. It also fills SelectedListItems and CurrentSelectedItem, which
 * drag-and-drop, delete and mail then act on. Every file transfer, whether from a tree drop, an
 * Explorer or Outlook drop, or inbox distribution, ends in HandleDroppedFiles and is followed by
 * ReloadTreeView. When a host window is connected, Win32 messages go both ways through
 * WinMessaging and the hook installed in OnSourceInitialized.
 */
using ElleVel.JalleroTrennblattgenerierung;
using ElleVel.Common;
using DatevDocumentManagement;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace ElleVel.DorreRio
{
    /// <summary>
    /// Interaction logic for DigitalFile.xaml
    /// </summary>
    public partial class DigitalFile : Window
    {
        /// <summary>
        /// Folder of the current client. Its parent folder is used twice: to find the client list,
        /// and to build another client's root by swapping the last segment. For example "R\100" has
        /// the parent "R", so client 200 becomes "R\200".
        /// </summary>
        internal static string? ClientRoot = string.Empty;
        /// <summary>
        /// Static, so it is shared by every instance. A successful drop sets it; it is cleared
        /// again on a restart message from the host and on a client change from the menu.
        /// </summary>
        internal static bool DigitaleAkteChanged;
        /// <summary>
        /// Static and used by nearly every handler, so the constructor must run before any event
        /// arrives. Its Messaging member is set to null after a failed move, which disables scan,
        /// archive and the Win32 hook from then on.
        /// </summary>
        internal static LoadFilesAndFolders LFAF;
        /// <summary>
        /// Null means there is no host window. HandleDroppedFiles also sets it to null after a move
        /// fails, which turns on the client-change menu item and stops the close notification.
        /// </summary>
        internal static WinMessaging WinMessaging;
        internal static NLog.Logger? Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set only when a file is selected in the tree or a row in the inbox grid; folder
        /// selections leave it null. Drag-enter and tree-item drops do nothing while it is null.
        /// </summary>
        internal static JalleroListItem? CurrentSelectedItem;
        /// <summary>
        /// True from a right-button press until the next PreviewMouseDown. While it is set,
        /// drag-enter highlighting and moving tree items are blocked, so a context-menu click
        /// cannot start a move.
        /// </summary>
        internal bool RightMouseButtonClicked = false;
        /// <summary>
        /// Starts true, so the first click on the expand item collapses every level below the
        /// roots. ReloadTreeView sets it back to true.
        /// </summary>
        internal bool ListIsExpanded = true;
        /// <summary>
        /// Extensions that a user-typed new file name may keep. Any other extension is replaced by
        /// the extension of the source file in HandleDroppedFiles.
        /// </summary>
        internal static string[]? FileExtensions;
        /// <summary>
        /// Handed to the separation-sheet window as it is; its first element is also used as the
        /// head of the transfer arguments.
        /// </summary>
        internal static string[]? SeparationSheetArgs;
        /// <summary>
        /// Window coordinates of the last mouse press, used by MouseMove to measure the drag
        /// distance.
        /// </summary>
        private Point StartPoint = new Point();

        private List<ElleVel.Common.Page> DocumentPages { get; set; }
        /// <summary>
        /// Items chosen with Ctrl in the tree or inbox grid; a click without Ctrl replaces the
        /// list. Mail, delete and multi-item drops all work on this list.
        /// </summary>
        private List<JalleroListItem> SelectedListItems { get; set; }
        private List<JalleroListItem> ArchiveListItems { get; set; }
        /// <summary>
        /// Built from the grandchildren of the "Eingangskorb" node, one level down from its roots,
        /// when that node is selected.
        /// </summary>
        private List<JalleroListItem> InboxGridItems { get; set; }
        private List<JalleroListItem> LastClients { get; set; }
        /// <summary>
        /// Rebuilt from the client file by every call to LoadRamClients; looked up by
        /// ClientNo_LostFocus and handed to the picker dialog.
        /// </summary>
        private ObservableCollection<Client> RamClients { get; set; }
        public DependencyProperty IsReactsOnKeyDownProperty { get; private set; }

        /// <summary>
        /// Any exception here is only logged with its stack trace. The window is still constructed,
        /// and any step after the failing one never ran.
        /// </summary>
        internal DigitalFile(List<JalleroListItem> archiveListItems, WinMessaging messaging, LoadFilesAndFolders lfaf, string[] extensions, string[] separationSheetArgs, string clientRoot)
        {
            try
            {
                Logging.InitializeLogging();
                Logging.JalleroLogTarget.FileName = "DorreRio.log";
                LFAF = lfaf;
                WinMessaging = messaging;
                FileExtensions = extensions;
                SeparationSheetArgs = separationSheetArgs;
                ClientRoot = clientRoot;
                // The tree shows the roots in ItemSortIndex order; ReloadTreeView keeps the same
                // ordering.
                ArchiveListItems = archiveListItems.OrderBy(i => i.ItemSortIndex).ToList();
                LastClients = LFAF.GetLastClients();
                Logging.InitializeLogging();
                DocumentPages = new List<ElleVel.Common.Page>();
                // Must come before the lines below, which reach the named controls (tree, grid,
                // viewers) that the XAML creates here.
                InitializeComponent();

                // Sets up the PDF engine once per window, before any viewer loads a document
                // through selection.
                Patagames.Pdf.Net.PdfCommon.Initialize("YOUR-PDFIUM-LICENSE-KEY", null, null); ;
                DigitaleAkteChanged = false;
                // Binding the list fires no selection yet; Window_Loaded picks the first root once
                // the containers exist.
                ArchivTreeViewer.ItemsSource = ArchiveListItems;
                // Needs InitializeComponent first, because a missing client file removes columns
                // from InboxGrid.
                LoadRamClients();
            }
            catch(Exception e)
            {
                Logger.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Loads the clients from the fixed-width client RAM file (925 characters per record).
        /// </summary>
        private void LoadRamClients()
        {
            try
            {
                RamClients = new ObservableCollection<Client>();
                // Each record is 925 characters long. The loop below cuts fields at fixed offsets
                // inside each record, measured from its start.
                var recordLength = 925;
                var clientNoLength = 10;
                var lastnameLength = 35;
                var taxOfficeLength = 8;
                var cityLength = 38;
                var streetLength = 33;
                // The client RAM file sits in a sibling folder, found by replacing the client
                // number segment (the last one) of the client root with "a_fms".
                var path = Path.Combine(ClientRoot.Substring(0, ClientRoot.LastIndexOf(@"\")), "a_fms", "adnxlist1.ram");
                
                // With no client file, client lookup is impossible, so the two client-related grid
                // columns are removed. RamClients stays empty.
                if (File.Exists(path))
                {
                    byte[] ramData = File.ReadAllBytes(path);
                    // Code page 857 is single-byte, so each byte becomes one character and the
                    // character offsets below match byte offsets in the file.
                    string rawLine = Encoding.GetEncoding(857).GetString(ramData);
                    // Record i starts at i*925, and the loop runs while a whole record remains. A
                    // 1900-character file gives records at 0 and 925; 1850+925 exceeds 1900, so
                    // the 50-character tail is ignored.
                    for (int i = 0, current = 0; !(rawLine.Length < current + recordLength); i++, current = i * recordLength)
                    {
                        // The number is the first 10 characters. The name joins two 35-character
                        // fields at offsets 31 and 67 with a space. The address is 33 characters
                        // at 190, then ", ", 8 characters at 142, a space and 38 characters at
                        // 151. Each part is trimmed.
                        RamClients.Add(new Client()
                        {
                            ClientNo = rawLine.Substring(current, clientNoLength).Trim(),
                            ClientName = rawLine.Substring(current+31, lastnameLength).Trim() + " " + rawLine.Substring(current+67, lastnameLength).Trim(),
                            ClientAddress = rawLine.Substring(current+190, streetLength).Trim() + ", " + rawLine.Substring(current+142, taxOfficeLength).Trim() + " " + rawLine.Substring(current+151, cityLength).Trim()
                        });
                    }
                }
                else
                {
                    // Columns are matched by their exact header text, so a renamed header in XAML
                    // leaves its column in place.
                    var dataGridColumn = InboxGrid.Columns.Where(c => c.Header.ToString().Equals("Mandant")).FirstOrDefault();
                    if (dataGridColumn != null)
                    {
                        InboxGrid.Columns.Remove(dataGridColumn);
                    }
                    var dataGridColumn1 = InboxGrid.Columns.Where(c => c.Header.ToString().Equals("Name")).FirstOrDefault();
                    if (dataGridColumn1 != null)
                    {
                        InboxGrid.Columns.Remove(dataGridColumn1);
                    }
                }
            }
            catch (Exception ex) 
            {
                // A client root without a backslash, or a file that cannot be read, ends up here.
                // Any clients already added stay in RamClients.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs once the window exists on screen, so its native handle is available to publish to
        /// the host.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (LFAF.MappedMem != null)
            {
                var interopHelper = new WindowInteropHelper(window);
                var identifier = interopHelper.Handle;
                // The host reads the handle as a decimal string from mapped memory; WinMessaging
                // gets the same handle as an int, and the host is then told the window has loaded.
                LFAF.MappedMem.WriteMappedMemory(identifier.ToString());
                WinMessaging.SetThisWinID(identifier.ToInt32());
                WinMessaging.SendMessage((int)Parameter.WindowLoaded);
            }
            Version? version = Assembly.GetExecutingAssembly().GetName().Version;
            // The title shows all four parts of the executing assembly's version.
            DigitalFileWindow.Title = string.Format("D.H.D. Digitale Akte (Version: {0}.{1}.{2}.{3})", version.Major, version.Minor, version.Build, version.Revision);
            // Selecting the first root raises SelectedItemChanged, which sets up the right-hand
            // panels for it. No container means nothing is selected.
            if (ArchivTreeViewer.Items.Count > 0)
            {
                TreeViewItem treeViewItem = ArchivTreeViewer.ItemContainerGenerator.ContainerFromItem(ArchivTreeViewer.Items[0]) as TreeViewItem;
                if (treeViewItem != null)
                {
                    treeViewItem.IsSelected = true;
                }
            }
        }
        private void TreeViewScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered with handledEventsToo set to true, so wheel turns that child elements
            // already handled still scroll the outer ScrollViewer.
            ArchivTreeViewer.AddHandler(MouseWheelEvent, new RoutedEventHandler(ArchivTreeViewer_MouseWheel), true);
        }

        /// <summary>
        /// The WndProc hook is installed only when LFAF has messaging, so without a host no Win32
        /// messages are inspected.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            if (LFAF.Messaging != null)
            {
                base.OnSourceInitialized(e);
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                source.AddHook(WndProc);
            }
        }

        /// <summary>
        /// Only the message id registered by the messaging object is looked at, and wParam carries
        /// the command. The return is always zero and handled is never set, so default processing
        /// still runs.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (LFAF.Messaging != null && msg == LFAF.Messaging.MsgId)
            {
                var messageValue = wParam.ToInt32();
                if (messageValue.Equals((int)Parameter.MandantRestart))
                {
                    // A restart re-reads the shared values from memory, clears the change flag and
                    // rebuilds the tree from the default roots.
                    LFAF.GetMemoryJsonValues(string.Empty);
                    DigitaleAkteChanged = false;
                    ReloadTreeView(null);
                }
                else if (messageValue.Equals((int)Parameter.AreUStillAlive))
                {
                    WinMessaging.SendMessage((int)Parameter.StillAlive);
                }
                else if (messageValue.Equals((int)Parameter.WindowClosed))
                {
                    Close();
                }
                // Every message value, including the three handled above, is also passed on to the
                // messaging object.
                LFAF.Messaging.ProceedParam(messageValue);
            }
            return IntPtr.Zero;
        }

        private void ArchivTreeViewer_MouseWheel(object sender, RoutedEventArgs e)
        {
            MouseWheelEventArgs eargs = (MouseWheelEventArgs)e;
            // takes the value of currently used MouseWheel
            double val = eargs.Delta;
            // take vertical scroll position
            double v = TreeViewScrollViewer.VerticalOffset;
            // Delta is positive when the wheel turns away from the user, 120 per notch, so one
            // notch up moves an offset of 300 to 180.
            TreeViewScrollViewer.ScrollToVerticalOffset(v - val);
        }

        /// <summary>
        /// Sends the close notification whenever a host is still connected, whether or not anything
        /// changed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (WinMessaging != null)
            {
                WinMessaging.SendMessage((int)Parameter.WindowClosedWithChanges);
            }
        }

        private void ArchivTreeViewer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeView temp = (TreeView)sender;
            JalleroListItem jalleroListItem = (JalleroListItem)temp.SelectedItem;
            if (jalleroListItem != null && jalleroListItem.ItemType.Equals("File", StringComparison.OrdinalIgnoreCase))
            {
                // The item's path is started as a process. Disposing the Process object only
                // releases the local handle and leaves the started program running.
                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo.FileName = jalleroListItem.ItemSourcePath;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                }
            }
        }

        private void ArchivTreeViewer_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both menu items are hidden first and then shown only when the clicked item
            // qualifies, so nothing carries over from an earlier click.
            ArchivTreeViewer.ContextMenu.Visibility = Visibility.Visible;
            miSendDocuments.Visibility = Visibility.Hidden;
            miDeleteDocuments.Visibility = Visibility.Hidden;
            // Selects the item under the pointer before SelectedItem is read below; otherwise the
            // menu would act on the previously selected item.
            TreeViewItem? treeViewItem = SelectCurrentItem(sender, e);
            // Blocks drag-enter and tree drops until the next PreviewMouseDown clears it.
            RightMouseButtonClicked = true;
            TreeView temp = (TreeView)sender;
            JalleroListItem jalleroListItem = (JalleroListItem)temp.SelectedItem;
            if (treeViewItem != null)
            {
                ChangeSelectedState(sender, treeViewItem);
            }
            if (jalleroListItem != null && jalleroListItem.ItemType.Equals("File", StringComparison.OrdinalIgnoreCase))
            {
                miSendDocuments.Visibility = Visibility.Visible;
            }
            // Delete is offered only for items whose father is "Privat", "Global" or "Mandant".
            // miDeleteDocuments_Click checks the same three names again for every selected item.
            if (jalleroListItem != null && jalleroListItem.ItemFather != null
                && (jalleroListItem.ItemFather.Equals("Privat", StringComparison.OrdinalIgnoreCase)
                   || jalleroListItem.ItemFather.Equals("Global", StringComparison.OrdinalIgnoreCase)
                   || jalleroListItem.ItemFather.Equals("Mandant", StringComparison.OrdinalIgnoreCase)))
            {
                miDeleteDocuments.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs for every button before the tree's own handling. It clears the right-click flag,
        /// records the drag start in window coordinates and selects the item under the pointer.
        /// </summary>
        private void ArchivTreeViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RightMouseButtonClicked = false;
            StartPoint = e.GetPosition(null);
            TreeViewItem? treeViewItem = SelectCurrentItem(sender, e);
            if (treeViewItem != null)
            {
                ChangeSelectedState(sender, treeViewItem);
            }
        }

        /// <summary>
        /// Sender must be the tree, and SelectedItem must already point to the item. It links that
        /// item to its container tvi and then paints every selected item as highlighted.
        /// </summary>
        internal void ChangeSelectedState(object sender, TreeViewItem tvi)
        {
            TreeView temp = (TreeView)sender;
            JalleroListItem jalleroListItem = (JalleroListItem)temp.SelectedItem;
            jalleroListItem.ItemTreeViewItem = tvi;
            ChangeBackgroundForegroundColor(true);
        }

        private void ArchivTreeViewer_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(DigitalFileWindow);
                Vector diff = StartPoint - position;
                // A drag starts only after the pointer has moved past the system drag threshold on
                // either axis while the left button is held.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    TreeView treeView = sender as TreeView;
                    TreeViewItem? treeViewItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);

                    if (treeView == null || treeViewItem == null)
                        return;

                    var selectedItem = treeView.SelectedItem as JalleroListItem;
                    if (selectedItem == null)
                        return;

                    // The selected item is wrapped as it is, so DragEnter and Drop see the
                    // JalleroListItem format, while Drop itself moves CurrentSelectedItem or the
                    // multi-selection.
                    DataObject dataObject = new DataObject(selectedItem);
                    DragDrop.DoDragDrop(treeViewItem, dataObject, System.Windows.DragDropEffects.Move);
                }
            }
        }
        /// <summary>
        /// Walks up the visual tree from current, including current itself, and returns the first
        /// element of type T, or null at the root.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        private void ArchivTreeViewer_DragOver(object sender, DragEventArgs e)
        {
            Point point = e.GetPosition(DigitalFileWindow);
            double buffer = 50;
            double scroll = 20;

            // Within 50 units of the window's top or bottom edge, each DragOver moves the tree by
            // 20, so holding an item near an edge keeps scrolling.
            if (point.Y < buffer)
            {
                TreeViewScrollViewer.ScrollToVerticalOffset(TreeViewScrollViewer.VerticalOffset - scroll);
            }
            else if (point.Y > DigitalFileWindow.ActualHeight - buffer)
            {
                TreeViewScrollViewer.ScrollToVerticalOffset(TreeViewScrollViewer.VerticalOffset + scroll);
            }
        }

        private void ArchivTreeViewer_DragEnter(object sender, DragEventArgs e)
        {
            // A drag counts only when the last press was not a right-click and a file was
            // selected.
            if (!RightMouseButtonClicked && CurrentSelectedItem != null)
            {
                // Tree items move, while files from Explorer or Outlook are copied. Any other data
                // leaves the effects unchanged.
                if (e.Data.GetDataPresent(typeof(JalleroListItem)) || sender == e.Source)
                {
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;
                }
                else if (e.Data.GetDataPresent("FileGroupDescriptor") || e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                }

                // Folder nodes under the pointer turn yellow and open if they have children, so a
                // drop can go deeper into the tree. DragLeave clears the colour.
                TreeViewItem? treeViewItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);
                if (treeViewItem != null)
                {
                    JalleroListItem alItem = treeViewItem.Header as JalleroListItem;
                    alItem.ItemTreeViewItem = treeViewItem;
                    if (alItem.ItemType.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                    {
                        alItem.ItemTreeViewItem.Background = Brushes.Yellow;
                        if (alItem.Children.Count > 0)
                        {
                            alItem.ItemTreeViewItem.IsExpanded = true;
                        }
                    }
                }
            }
        }

        private void ArchivTreeViewer_DragLeave(object sender, DragEventArgs e)
        {
            TreeViewItem? treeViewItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);
            if (treeViewItem != null)
            {
                JalleroListItem alItem = treeViewItem.Header as JalleroListItem;
                alItem.ItemTreeViewItem = treeViewItem;
                if (alItem.ItemType.Equals("Folder", StringComparison.OrdinalIgnoreCase))
                {
                    alItem.ItemTreeViewItem.Background = Brushes.Transparent;
                }
            }
        }

        private void ArchivTreeViewer_Drop(object sender, DragEventArgs e)
        {
            JalleroListItem droppedItem = null;
            bool retVal = false;
            try
            {
                TreeViewItem? treeViewItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);
                if (treeViewItem != null)
                {
                    // Three data formats are tried in order: internal tree items, Explorer file
                    // paths, then Outlook file descriptors.
                    if (e.Data.GetDataPresent(typeof(JalleroListItem)))
                    {
                        droppedItem = e.Data.GetData(typeof(JalleroListItem)) as JalleroListItem;
                        if (!RightMouseButtonClicked && CurrentSelectedItem != null)
                        {
                            // With several items selected, every selected item is moved, and any
                            // one moved sets retVal, so the tree reloads.
                            if (SelectedListItems != null && SelectedListItems.Count > 1)
                            {
                                foreach(JalleroListItem selectedItem in SelectedListItems)
                                {
                                    retVal = HandleDroppedFiles(treeViewItem, selectedItem, false) || retVal;
                                }
                            }
                            else
                            {
                                retVal = HandleDroppedFiles(treeViewItem, CurrentSelectedItem, false);
                            }
                        }
                    }
                    else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        // Each Explorer path becomes a temporary File item and is copied, not
                        // moved. retVal becomes true if any one copy succeeds.
                        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                        if (files.Length > 0)
                        {
                            foreach (var f in files)
                            {
                                droppedItem = new JalleroListItem(null);
                                droppedItem.ItemSourcePath = f;
                                droppedItem.ItemType = "File";
                                droppedItem.ItemName = Path.GetFileName(f);
                                retVal = HandleDroppedFiles(treeViewItem, droppedItem, true) || retVal;
                            }
                        }
                    }
                    else if (e.Data.GetDataPresent("FileGroupDescriptor"))
                    {
                        // Outlook hands over names and streams as parallel arrays. Each stream is
                        // written to a temp file with the same name, copied into the target
                        // folder, then the temp file is deleted.
                        Helpers.OutlookDataObject outlookDataObject = new Helpers.OutlookDataObject(e.Data);
                        string[] fileGroupDescriptor = (string[])outlookDataObject.GetData("FileGroupDescriptor");
                        MemoryStream[] data = (MemoryStream[])outlookDataObject.GetData("FileContents");
                        for (int i = 0; i < fileGroupDescriptor.Length; i++)
                        {
                            string name = Path.GetFileName(fileGroupDescriptor[i]);
                            MemoryStream mStream = data[i];
                            string path = Path.Combine(Path.GetTempPath(), name);
                            FileStream fStream = File.Create(path);
                            mStream.WriteTo(fStream);
                            fStream.Close();
                            droppedItem = new JalleroListItem(null);
                            droppedItem.ItemSourcePath = path;
                            droppedItem.ItemType = "File";
                            droppedItem.ItemName = name;
                            retVal = HandleDroppedFiles(treeViewItem, droppedItem, true) || retVal;
                            File.Delete(path);
                        }
                    }
                    // The flag only ever turns on here, and the tree is rebuilt only when at least
                    // one file actually moved or was copied.
                    DigitaleAkteChanged = DigitaleAkteChanged || retVal;
                    if (retVal)
                    {
                        ReloadTreeView(null);
                    }
                    // Clears the yellow drag highlight from the node that received the drop.
                    treeViewItem.Background = Brushes.Transparent;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void pdfViewerThumbnails_CurrentPageChanged(object sender, EventArgs e)
        {
            try
            {
                // The primary viewer's handler is detached while it is moved to the thumbnail
                // page, so its own page-changed event cannot call back into this handler. The
                // finally block attaches it again.
                pdfViewerPrimary.CurrentPageChanged -= new EventHandler(pdfViewerPrimary_CurrentPageChanged); // stops Event from Loop
                pdfViewerPrimary.ScrollToPage(pdfViewerThumbnails.CurrentIndex);
                pdfViewerPrimary.CurrentIndex = pdfViewerThumbnails.CurrentIndex;
            }
            finally
            {
                pdfViewerPrimary.CurrentPageChanged += new EventHandler(pdfViewerPrimary_CurrentPageChanged); // revert
            }
        }

        private void pdfViewerPrimary_CurrentPageChanged(object sender, EventArgs e)
        {
            try
            {
                // The mirror image of the thumbnail handler: the thumbnail handler is detached
                // while the thumbnail viewer follows the primary one.
                pdfViewerThumbnails.CurrentPageChanged -= new EventHandler(pdfViewerThumbnails_CurrentPageChanged); // stops Event from Loop
                pdfViewerThumbnails.ScrollToPage(pdfViewerPrimary.CurrentIndex);
                pdfViewerThumbnails.CurrentIndex = pdfViewerPrimary.CurrentIndex;
            }
            finally
            {
                pdfViewerThumbnails.CurrentPageChanged += new EventHandler(pdfViewerThumbnails_CurrentPageChanged); // revert
            }
        }

        /// <summary>
        /// Only asks the host to scan. Any exception from sending is swallowed.
        /// </summary>
        private void btnScanNewDoc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LFAF.Messaging != null)
                {
                    LFAF.Messaging.SendMessage((int)Parameter.ScanButtonClicked);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acts only without a host. The menu item's CommandParameter becomes the single root
        /// directory of the reload.
        /// </summary>
        private void miChangeClient_Clicked(object sender, RoutedEventArgs e)
        {
            if (WinMessaging == null)
            {
                DigitaleAkteChanged = false;
                ReloadTreeView(new string[] { ((MenuItem)e.OriginalSource).CommandParameter.ToString() });
            }
        }

        private void miReload_Click(object sender, RoutedEventArgs e)
        {
            ReloadTreeView(null);
        }

        private void miExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void miSeparator_Click(object sender, RoutedEventArgs e)
        {
            CreateSeparationSheets createSeparationSheets = new CreateSeparationSheets(SeparationSheetArgs);
            createSeparationSheets.Show();
        }

        private void miExtractText_Click(object sender, RoutedEventArgs e)
        {
        }

        private void miExpand_Click(object sender, RoutedEventArgs e)
        {
            List<JalleroListItem> root = ArchiveListItems;
            // Toggles relative to the last state. Because SetChildrenExpanded sets the flag only
            // on descendants, the top-level roots keep their own state.
            bool expand = !ListIsExpanded;
            if (root != null)
            {
                for(int i = 0; i < root.Count; i++)
                {
                    SetChildrenExpanded(root[i], expand);
                }
            }

            // Setting the source to null and back forces the tree to rebuild its containers, so
            // the new ItemIsExpanded values take effect.
            ArchivTreeViewer.ItemsSource = null;
            ArchivTreeViewer.ItemsSource = ArchiveListItems;
            ListIsExpanded = expand;
        }

        /// <summary>
        /// Depth-first. Each child's subtree is handled before the child's own flag is set, and
        /// father itself is not changed.
        /// </summary>
        private JalleroListItem SetChildrenExpanded(JalleroListItem father, bool expand)
        {
            List<JalleroListItem> children = father.Children;

            if (children != null && children.Count > 0)
            {
                foreach (JalleroListItem child in children)
                {
                    SetChildrenExpanded(child, expand);
                    child.ItemIsExpanded = expand;
                }
            }

            return father;
        }

        private void miDeleteFile_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Collects the source path of every selected item, files and any folders alike, and gives
        /// them all to the mailer as attachments.
        /// </summary>
        private void miSendDocuments_Click(object sender, RoutedEventArgs e)
        {
            List<string> attachmentPaths = new List<string>();
            foreach(JalleroListItem item in SelectedListItems)
            {
                attachmentPaths.Add(item.ItemSourcePath);
            }
            JalleroMailer jalleroMailer = new JalleroMailer();
            jalleroMailer.SendMailWithAttachments(attachmentPaths);
        }

        private void miHelp_Click(object sender, RoutedEventArgs e)
        {
            var currentDir = System.IO.Directory.GetCurrentDirectory();
            // The help PDF is looked up in a "pdf" folder. If the working directory path contains
            // "brirador", that segment is replaced by "pdf". Otherwise a "pdf" subfolder is used.
            var newDir = (currentDir.Contains("brirador")) ? currentDir.Replace("brirador", "pdf") : Path.Combine(currentDir, "pdf");
            // The help file is opened through Process.Start with its path as the file name.
            var helpFilePath = Path.Combine(newDir, "DigitaleAkte.pdf");
            if (System.IO.File.Exists(helpFilePath))
            {
                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo.FileName = helpFilePath;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                }
            }
            else
            {
                MessageBox.Show("Die angegebene Datei kann nicht gefunden werden.");
            }
        }

        private void miDeleteDocuments_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is deleted unless the user answers Yes.
            MessageBoxResult result = MessageBox.Show("Wollen Sie die ausgewählte(n) Datei(en) wirklich löschen?", "Ausgewählte(n) Datei(en) wirklich löschen?", System.Windows.MessageBoxButton.YesNo);
            StringBuilder unauthorizedMessageText = new StringBuilder();
            if (result.Equals(MessageBoxResult.Yes))
            {                
                List<JalleroListItem> inboxGridItems = InboxGrid.ItemsSource as List<JalleroListItem>;
                // Each item is handled on its own. A refused or failing item is only listed, and
                // the loop goes on with the rest.
                foreach (JalleroListItem selectedItem in SelectedListItems)
                {
                    try
                    {
                        // A null ItemFather throws here; the catch then lists the item just like a
                        // refused one.
                        if (selectedItem.ItemFather.Equals("Privat", StringComparison.OrdinalIgnoreCase)
                           || selectedItem.ItemFather.Equals("Global", StringComparison.OrdinalIgnoreCase)
                           || selectedItem.ItemFather.Equals("Mandant", StringComparison.OrdinalIgnoreCase))
                        { 
                            // All viewers are closed before the delete, so none of them is still
                            // showing a file as it is removed.
                            if (pdfViewerPreview.Document != null)
                            {
                                pdfViewerPreview.CloseDocument();
                            }
                            if (pdfViewerPrimary.Document != null)
                            {
                                pdfViewerPrimary.CloseDocument();
                                pdfViewerThumbnails.CloseDocument();
                            }
                            // The item is taken out of the grid's list before the file is removed.
                            // If File.Delete then throws, the row is gone but the file remains.
                            inboxGridItems?.Remove(selectedItem);
                            File.Delete(selectedItem.ItemSourcePath);
                        }
                        else
                        {
                            unauthorizedMessageText.AppendLine($"- {selectedItem.ItemDisplayName};");
                        }
                            
                    }
                    catch(Exception) 
                    {
                        unauthorizedMessageText.AppendLine($"- {selectedItem.ItemDisplayName};");
                    }
                }
                // Rebinding to null and back makes the grid show the shortened list.
                InboxGrid.ItemsSource = null;
                InboxGrid.ItemsSource = inboxGridItems;
                ReloadTreeView(null);
                if (unauthorizedMessageText.Length != 0)
                {
                    MessageBox.Show($"Folgende Dateien dürfen aufgrund der Berechtigungen nicht gelöscht werden: \r\n\r\n{string.Format("{0} ", unauthorizedMessageText)}", "Dateie(ein) löschen", System.Windows.MessageBoxButton.OK);
                }
            }

        }

        /// <summary>
        /// Distributes every inbox row that has a destination shortcut chosen. The preview is
        /// closed first, since it may be showing one of those files.
        /// </summary>
        private void miDistributeInbox_Click(object sender, RoutedEventArgs e)
        {
            if (pdfViewerPreview.Document != null)
            {
                pdfViewerPreview.CloseDocument();
            }
            if (InboxGrid.ItemsSource != null)
            {
                foreach (JalleroListItem item in InboxGrid.ItemsSource)
                {
                    // Rows whose shortcut key is null or empty are skipped, including those
                    // cleared in ComboBox_SelectionChanged.
                    KeyValuePair<string, string> kvp = item.ItemSelectedShortcut;
                    if (!string.IsNullOrEmpty(kvp.Key))
                    {
                        // The shortcut's value is a template. Every "mand" in it becomes
                        // ClientRoot, so "mand\Belege" with the root "R\100" gives "R\100\Belege".
                        item.ItemDestinationPath = item.ItemDestinationShortcuts.Where(ids => ids.Key.Equals(kvp.Key, StringComparison.OrdinalIgnoreCase)).FirstOrDefault().Value.Replace("mand", ClientRoot);

                        // "****" stands for the year. The year typed in the row is used, or the
                        // current year if none was typed.
                        if (item.ItemDestinationPath.Contains("****"))
                        {
                            string year = string.IsNullOrEmpty(item.ItemDestinationYear) ? DateTime.Now.Year.ToString() : item.ItemDestinationYear;
                            item.ItemDestinationPath = item.ItemDestinationPath.Replace("****", year);
                        }

                        // Rows whose client number was not found, as marked by ClientNo_LostFocus,
                        // are not moved. An empty client name means the current client is kept.
                        if (item.ItemNewClientName != "Mandant nicht gefunden!")
                        {
                            if (!string.IsNullOrEmpty(item.ItemNewClientName))
                            {
                                // When another client was chosen, the client root inside the
                                // destination is swapped for the same root with that client's
                                // number in place of its last segment.
                                string newClient = Path.Combine(ClientRoot.Substring(0, ClientRoot.LastIndexOf(@"\")), item.ItemNewClientNo);
                                item.ItemDestinationPath = item.ItemDestinationPath.Replace(ClientRoot, newClient);
                            }
                            // distributeInbox is true, so the tree-target checks are skipped and
                            // the file is moved to ItemDestinationPath as already set.
                            HandleDroppedFiles(null, item, false, true);
                        }
                    }
                }
                // The tree is rebuilt once after all rows are processed, whether or not any move
                // succeeded.
                ReloadTreeView(null);
            }
        }

        private void miOpenJalleroArchive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (LFAF.Messaging != null)
                {
                    LFAF.Messaging.SendMessage((int)Parameter.OpenArchive);
                }
            }
            catch (Exception)
            {
            }
        }

        private void miSelectClient_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the client list so the picker always reads the file's current contents.
            LoadRamClients();
            SelectRamClient selectRamClient = new SelectRamClient(RamClients);
            selectRamClient.ShowDialog();
            JalleroListItem selectedItem;
            // A button in a row carries its item as DataContext. A call from InboxGrid_KeyDown
            // passes the grid itself, so its SelectedItem is used.
            if (sender is Button)
            {
                Button button = sender as Button;
                selectedItem = (JalleroListItem)button.DataContext;
            }
            else
            {
                DataGrid temp = sender as DataGrid;
                selectedItem = (JalleroListItem)temp.SelectedItem;
            }

            // If the dialog returns no client, the item keeps its previous values, but they are
            // still written back into the row below.
            Client client = selectRamClient.SelectedClient;
            if (client != null)
            {
                selectedItem.ItemNewClientNo = client.ClientNo;
                selectedItem.ItemNewClientName = client.ClientName;
                selectedItem.ItemNewClientNameForeground = new SolidColorBrush(Colors.Black);
            }            

            var originalSource = e.OriginalSource as UIElement;
            // Fields are written into the row's named controls directly, by looking them up in the
            // row's visual tree, and focus then moves on to the next field.
            var dataGridRow = (DataGridRow)InboxGrid.ItemContainerGenerator.ContainerFromItem(selectedItem);
            var clientTextBox = FindChild<TextBox>(dataGridRow, "ClientNo");
            clientTextBox.Text = selectedItem.ItemNewClientNo;
            clientTextBox.Foreground = selectedItem.ItemNewClientNameForeground;
            var nameTextBlock = FindChild<TextBlock>(dataGridRow, "ClientName");
            nameTextBlock.Text = selectedItem.ItemNewClientName;
            nameTextBlock.Foreground = selectedItem.ItemNewClientNameForeground;
            originalSource.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            e.Handled = true;
        }

        /// <summary>
        /// Moves or copies one file and returns true on success. With distributeInbox false, the
        /// target comes from the tree node treeViewItem. With it true, treeViewItem may be null and
        /// droppedItem.ItemDestinationPath must already be set.
        /// </summary>
        private bool HandleDroppedFiles(TreeViewItem treeViewItem, JalleroListItem droppedItem, bool copyFile, bool distributeInbox = false)
        {
            JalleroListItem alItem = null;
            string newFileName = string.Empty;
            try
            {                
                if (!distributeInbox)
                {
                    alItem = treeViewItem.Header as JalleroListItem;
                    // Rejects a missing target or item, a dropped folder, and any target whose
                    // type contains "File", so only folder-like nodes accept drops.
                    if (!(alItem != null && droppedItem != null && !droppedItem.ItemType.Contains("Folder")) || alItem.ItemType.Contains("File"))
                        return false;
                    string alItemFather = string.Empty;
                    if ((alItem.ItemType.Equals("File", StringComparison.OrdinalIgnoreCase))
                        && !string.IsNullOrEmpty(alItem.ItemFather))
                    {
                        alItemFather = alItem.ItemFather;
                    }
                    if (string.IsNullOrEmpty(alItemFather))
                    {
                        // The "Eingangskorb" node is not itself a folder on disk; files dropped on
                        // it go into the path of its first child. An empty child list throws and
                        // is reported below.
                        if (alItem.ItemSourcePath.Equals("Eingangskorb", StringComparison.OrdinalIgnoreCase))
                        {
                            droppedItem.ItemDestinationPath = alItem.Children.First().ItemSourcePath;
                        }
                        else
                        {
                            droppedItem.ItemDestinationPath = alItem.ItemSourcePath;
                        }
                    }
                    else
                    {
                        droppedItem.ItemDestinationPath = alItemFather;
                    }
                    // Dropping an item onto the folder it already lives in is treated as a no-op
                    // and reports no change.
                    if (Path.GetDirectoryName(droppedItem.ItemSourcePath).TrimEnd('\\').Equals(droppedItem.ItemDestinationPath.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    // Closing whichever viewer holds a document keeps it from still showing a file
                    // that is about to leave its folder.
                    if (pdfViewerPrimary.Document != null)
                    {
                        pdfViewerThumbnails.CloseDocument();
                        pdfViewerPrimary.CloseDocument();
                    }
                    else if (pdfViewerPreview.Document != null)
                    {
                        pdfViewerPreview.CloseDocument();
                    }
                }
                // The target folder is created if it is missing, so a distribution to a new year
                // folder works.
                if (!Directory.Exists(droppedItem.ItemDestinationPath))
                {
                    Directory.CreateDirectory(droppedItem.ItemDestinationPath);
                }
                
                // Dropping on "Belegeingang", or into a destination ending in "Erf", asks the user
                // for the receipt type. The answer picks the prefix of a generated name.
                if ((alItem != null && alItem.ItemName.Equals("Belegeingang", StringComparison.OrdinalIgnoreCase)) || droppedItem.ItemDestinationPath.EndsWith("Erf", StringComparison.OrdinalIgnoreCase))
                {
                    MessageBoxResult MsgBoxResult = MessageBox.Show($"Um welche Art von Beleg handelt es sich bei der Datei {droppedItem.ItemName}? \r\n\r\nHandelt es sich um einen Barbeleg? \r\n\r\nWenn ja, wird der Beleg als Barbeleg behandelt. \r\nWenn nein, wird der Beleg als Bankbeleg behandelt.", "Belegeingang", System.Windows.MessageBoxButton.YesNo);

                    if (MsgBoxResult == MessageBoxResult.Yes)
                    {
                        // The name is the prefix followed by 14 timestamp digits (ddMMyyHHmmssff),
                        // with no extension yet. The block below adds the extension of the source
                        // file.
                        newFileName += "58" + DateTime.Now.ToString("ddMMyyHHmmssff");
                    }
                    else
                    {
                        newFileName += "59" + DateTime.Now.ToString("ddMMyyHHmmssff");
                    }
                }
                else
                {
                    newFileName = !string.IsNullOrEmpty(droppedItem.ItemNewFileName) ? droppedItem.ItemNewFileName : "";
                }

                // Works out the extension of the new name. An extension found in FileExtensions is
                // kept. A missing one is taken from the source file's name, and any other is
                // replaced by it.
                if (!string.IsNullOrEmpty(newFileName))
                {
                    string newFileExt = string.Empty;
                    string fullFileName = string.Empty;
                    try
                    {
                        newFileExt = Path.GetExtension(newFileName);
                        // If FileExtensions is null, the Where call throws, the catch swallows it
                        // and fullFileName stays empty, so the source extension is used.
                        fullFileName = FileExtensions.Where(x => x.Equals(newFileExt, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    }
                    catch { }
                    
                    if (string.IsNullOrEmpty(fullFileName))
                    {
                        if (string.IsNullOrEmpty(newFileExt))
                        {
                            newFileName += Path.GetExtension(droppedItem.ItemName);
                        }
                        else
                        {
                            // For example, a typed name "Rechnung.txt" with ".txt" not listed and
                            // the source "a.pdf" becomes "Rechnung.pdf". Replace changes every
                            // occurrence of the extension text in the name.
                            newFileName = newFileName.Replace(newFileExt, Path.GetExtension(droppedItem.ItemName));
                        }
                    }
                }
                // With no new name, the file keeps its original name in the destination folder.
                string path = Path.Combine(droppedItem.ItemDestinationPath, string.IsNullOrEmpty(newFileName) ? droppedItem.ItemName : newFileName);
                int copyNo = 1;
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
                // Name clashes get "-1", "-2" and so on, always built from the first base name. If
                // "a.pdf" and "a-1.pdf" already exist, the file becomes "a-2.pdf".
                while (File.Exists(path))
                {
                    var fileName = $"{fileNameWithoutExtension}-{copyNo}{Path.GetExtension(path)}";
                    path = Path.Combine(droppedItem.ItemDestinationPath, fileName);
                    copyNo++;
                }
                // Copies are used for Explorer and Outlook drops, moves for tree items and inbox
                // distribution. A failed copy is reported and returns false at once.
                if (copyFile)
                {
                    try
                    {
                        File.Copy(droppedItem.ItemSourcePath, path);
                    }
                    catch (IOException ex)
                    {
                        MessageBox.Show(ex.Message);
                        return false;
                    }
                    
                }
                else
                {
                    try
                    {
                        File.Move(droppedItem.ItemSourcePath, path);
                    }
                    catch (IOException)
                    {
                        // When a move fails with an IOException, the host is notified with message
                        // 100, all messaging is dropped for the rest of the session, and after 500
                        // ms the move is retried once. A second failure, or a failure without
                        // messaging, propagates to the outer catch and is reported as a failed move.
                        if (WinMessaging != null)
                        {
                            WinMessaging.SendMessage((int)Parameter.WindowClosedWithChanges);
                            WinMessaging = null;
                            LFAF.Messaging = null;
                            System.Threading.Thread.Sleep(500);
                            File.Move(droppedItem.ItemSourcePath, path);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                // After success, the item points to its new location: the father becomes the
                // destination folder and the pending destination is cleared.
                droppedItem.ItemSourcePath = path;
                droppedItem.ItemFather = droppedItem.ItemDestinationPath;
                droppedItem.ItemDestinationPath = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Die Datei konnte nicht verschoben werden: " + Environment.NewLine + Environment.NewLine + ex.Message, newFileName);
                return false;
            }
        }

        /// <summary>
        /// Every panel is hidden and the send button greyed out first, then turned on again only
        /// for what the new selection needs.
        /// </summary>
        private void ArchivTreeViewer_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            GridPdf.Visibility = Visibility.Hidden;
            GridInbox.Visibility = Visibility.Hidden;
            PdfToolBarTray.Visibility = Visibility.Hidden;
            GridInboxBtns.Visibility = Visibility.Hidden;
            btnSendDocuments.IsEnabled = false;
            btnSendDocuments.Opacity = 0.4;
            CurrentSelectedItem = null;
            TreeView treeView = (TreeView)sender;
            // Ctrl keeps the earlier selection for multi-select. Without Ctrl, the old items lose
            // their highlight and the list starts fresh.
            if (SelectedListItems == null)
            {
                SelectedListItems = new List<JalleroListItem>();
            }
            else
            {
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ChangeBackgroundForegroundColor(false);
                    SelectedListItems = new List<JalleroListItem>();
                }
                else
                {
                    if(SelectedListItems.Count > 0)
                    {
                        btnSendDocuments.IsEnabled = true;
                        btnSendDocuments.Opacity = 1;
                    }
                }
            }

            // The placeholder text is what WPF's new-item placeholder row gives from ToString; it
            // is not a real item and is skipped.
            if (treeView != null && treeView.SelectedItem != null && treeView.SelectedItem.ToString() != "{NewItemPlaceholder}")
            {
                JalleroListItem tempItem = (JalleroListItem)treeView.SelectedItem;
                // The previous document is closed before anything else loads.
                if (pdfViewerPrimary.Document != null)
                {
                    pdfViewerPrimary.CloseDocument();
                    pdfViewerThumbnails.CloseDocument();
                }
                if (tempItem.ItemType.Equals("File", StringComparison.OrdinalIgnoreCase))
                {
                    btnSendDocuments.IsEnabled = true;
                    btnSendDocuments.Opacity = 1;
                    CurrentSelectedItem = tempItem;
                    tempItem.ItemIsSelected = true;
                    SelectedListItems.Add(tempItem);
                    ChangeBackgroundForegroundColor(true);
                    // Files ending in ".pdf" or ".pde" are loaded into both the thumbnail and the
                    // primary viewer; any other file leaves them empty.
                    if (tempItem.ItemName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
                        || tempItem.ItemName.EndsWith(".pde", StringComparison.OrdinalIgnoreCase))
                    {
                        GridPdf.Visibility = Visibility.Visible;
                        PdfToolBarTray.Visibility = Visibility.Visible;
                        pdfViewerThumbnails.LoadDocument(tempItem.ItemSourcePath);
                        pdfViewerPrimary.LoadDocument(tempItem.ItemSourcePath);
                    }
                    else
                    {
                        if (pdfViewerThumbnails.Document != null || pdfViewerPrimary.Document != null)
                        {
                            pdfViewerThumbnails.CloseDocument();
                            pdfViewerPrimary.CloseDocument();
                        }
                    }
                }
                else if (tempItem.ItemName.Equals("Eingangskorb", StringComparison.OrdinalIgnoreCase)
                    || (tempItem.ItemFather != null && tempItem.ItemFather.Equals("Inbox", StringComparison.OrdinalIgnoreCase)))
                {
                    GridInbox.Visibility = Visibility.Visible;
                    GridInboxBtns.Visibility = Visibility.Visible;
                    // Nothing is shown in the grid when the selected node has no father, even when
                    // it is named "Eingangskorb".
                    if (tempItem.ItemFather != null)
                    {
                        if (tempItem.ItemName.Equals("Eingangskorb", StringComparison.OrdinalIgnoreCase))
                        {
                            // The whole inbox shows the grandchildren of the node: every file
                            // under each of its roots, put into one list.
                            InboxGridItems = new List<JalleroListItem>();
                            foreach (JalleroListItem root in tempItem.Children)
                            {
                                foreach (JalleroListItem ali in root.Children)
                                {
                                    InboxGridItems.Add(ali);
                                }
                            }
                            InboxGrid.ItemsSource = new List<JalleroListItem>();
                            InboxGrid.ItemsSource = InboxGridItems;

                        }
                        else
                        {
                            // A single inbox folder shows its own children, and adding rows in the
                            // grid is switched off.
                            InboxGrid.CanUserAddRows = false;
                            InboxGrid.ItemsSource = new List<JalleroListItem>();
                            InboxGrid.ItemsSource = tempItem.Children;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grid selection feeds the same SelectedListItems and CurrentSelectedItem as the tree, so
        /// mail, delete and drag work on grid rows too.
        /// </summary>
        private void InboxGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (InboxGrid.SelectedItem != null && !InboxGrid.SelectedItem.ToString().Contains("{NewItemPlaceholder}"))
            {
                // Takes CurrentItem rather than SelectedItem, which is the row that has the
                // keyboard focus.
                JalleroListItem jalleroListItem = (JalleroListItem)InboxGrid.CurrentItem;
                CurrentSelectedItem = null;
                if (SelectedListItems == null)
                {
                    SelectedListItems = new List<JalleroListItem>();
                }
                else
                {
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        SelectedListItems = new List<JalleroListItem>();
                    }
                }

                if (jalleroListItem != null)
                {
                    SelectedListItems.Add(jalleroListItem);

                    CurrentSelectedItem = jalleroListItem;
                    // Only ".pdf" names are previewed here. ".pde" files, which the tree does
                    // show, close the preview.
                    if (jalleroListItem.ItemName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        pdfViewerPreview.LoadDocument(jalleroListItem.ItemSourcePath);
                    }
                    else
                    {
                        if (pdfViewerPreview.Document != null)
                        {
                            pdfViewerPreview.CloseDocument();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree from disk through LFAF and clears the selection state first, since the
        /// old items are replaced. rootDirs is passed through; null is passed for the default
        /// roots.
        /// </summary>
        private void ReloadTreeView(string[] rootDirs = null)
        {
            CurrentSelectedItem = null;
            SelectedListItems = new List<JalleroListItem>();
            ArchiveListItems = new List<JalleroListItem>();
            ArchivTreeViewer.ItemsSource = null;
            ArchiveListItems = LFAF.LoadArchiveFilesAndDirectories(rootDirs).OrderBy(i => i.ItemSortIndex).ToList();
            ArchivTreeViewer.ItemsSource = ArchiveListItems;
            ListIsExpanded = true;
            // As in Window_Loaded, the first root is selected if its container already exists,
            // which refreshes the right-hand panels.
            if (ArchivTreeViewer.Items.Count > 0)
            {
                TreeViewItem treeViewItem = ArchivTreeViewer.ItemContainerGenerator.ContainerFromItem(ArchivTreeViewer.Items[0]) as TreeViewItem;
                if (treeViewItem != null)
                {
                    treeViewItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Hit-tests at the mouse position and walks up logical parents, or templated parents,
        /// until it reaches a TreeViewItem. It stops at the tree or at any element that is not a
        /// FrameworkElement.
        /// </summary>
        private TreeViewItem? SelectCurrentItem(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem? treeViewItem = null;
            TreeView objTreeView = (TreeView)sender;
            IInputElement inputElement = objTreeView.InputHitTest(e.GetPosition(objTreeView));

            while (!(inputElement is TreeView) && (inputElement != null))
            {
                if (inputElement is TreeViewItem)
                {
                    break;
                }
                if (inputElement is FrameworkElement)
                {
                    FrameworkElement frameworkElement = (FrameworkElement)inputElement;
                    inputElement = (frameworkElement.Parent ?? frameworkElement.TemplatedParent) as IInputElement;
                    continue;
                }
                break;
            }
            if (inputElement is TreeViewItem)
            {
                // Giving the container focus makes WPF select it, so the tree's SelectedItem
                // matches the clicked item for the callers.
                inputElement.Focus();
                treeViewItem = (TreeViewItem)inputElement;
            }
            return treeViewItem;
        }
        /// <summary>
        /// Paints every item in SelectedListItems, highlighted when selected is true and plain
        /// otherwise. It is called with false to clear the old selection before the list is
        /// replaced.
        /// </summary>
        internal void ChangeBackgroundForegroundColor(bool selected)
        {
            // An item's ItemTreeViewItem is its tree node once ChangeSelectedState or DragEnter
            // has set it; until then the colours go to the detached node that it starts with.
            foreach (var item in SelectedListItems)
            {
                if (selected)
                {
                    item.ItemTreeViewItem.Background = SystemColors.HighlightBrush;
                    item.ItemTreeViewItem.Foreground = SystemColors.HighlightTextBrush;
                }
                else
                {
                    item.ItemTreeViewItem.Background = Brushes.Transparent;
                    item.ItemTreeViewItem.Foreground = Brushes.Black;
                }
            }
        }

        private void InboxGrid_KeyDown(object sender, KeyEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            string cell = dataGrid.CurrentColumn.Header.ToString();
            // Keys are read with Keyboard.IsKeyDown, so combinations held down at the time all
            // count. F6 in the "Mandant" column opens the client picker.
            if (cell.Equals("Mandant") && Keyboard.IsKeyDown(Key.F6))
            {
                miSelectClient_Click(sender, e);
            }
            if (Keyboard.IsKeyDown(Key.Delete))
            {
                if (dataGrid != null)
                {
                    var dataGridRow = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(dataGrid.SelectedIndex);
                    // Delete removes the selected documents only when the row is not being edited,
                    // so Delete inside a text cell still edits the text.
                    if (e.Key == Key.Delete && !dataGridRow.IsEditing)
                    {
                        miDeleteDocuments_Click(sender, e);
                    }
                }
            }
            // Shift with Tab or Return moves focus backwards, and Return alone moves it forwards.
            // Both mark the key as handled so the grid's own handling does not also act.
            if (Keyboard.IsKeyDown(Key.LeftShift) && (Keyboard.IsKeyDown(Key.Tab) || Keyboard.IsKeyDown(Key.Return)))
            {
                if (dataGrid != null)
                {
                    var originalSource = e.OriginalSource as UIElement;
                    originalSource.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    e.Handled = true;
                }
            }
            else if (Keyboard.IsKeyDown(Key.Return))
            {

                if (dataGrid != null)
                {
                    var originalSource = e.OriginalSource as UIElement;
                    originalSource.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    e.Handled = true;

                    
                }
            }
            // Ctrl+D runs inbox distribution from the keyboard.
            if (Keyboard.IsKeyDown(Key.D) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                miDistributeInbox_Click(sender, new RoutedEventArgs());
                e.Handled = true;
            }
        }
        private void DataGrid_CellGotFocus(object sender, RoutedEventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            // A focused cell starts editing at once, and its first Control child gets focus, so a
            // single click or Tab is enough to type.
            if (e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                grid.BeginEdit(e);
                System.Windows.Controls.Control control = this.GetFirstChildByType<System.Windows.Controls.Control>(e.OriginalSource as DataGridCell);
                if (control != null)
                {
                    control.Focus();
                }
            }
            else if (e.OriginalSource.GetType() == typeof(TextBox))
            {
                TextBox textBox = (TextBox)e.OriginalSource;
                textBox.Focus();
            }
        }

        /// <summary>
        /// Copies a finished text edit into the row's item. Columns are matched by their header
        /// text.
        /// </summary>
        private void InboxGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            JalleroListItem selectedItem = dataGrid.SelectedItem as JalleroListItem;
            var column = e.Column;
            if (selectedItem == null)
                return;
            if (e.EditingElement.ToString().Contains("TextBox"))
            {
                TextBox tb = (TextBox)e.EditingElement;
                string? text = tb.Text;
                if (column.Header.Equals("Neuer Dateiname"))
                {
                    selectedItem.ItemNewFileName = text;
                }
                else if (column.Header.Equals("Jahr"))
                {
                    // The year must be empty or exactly four digits that parse as an int. An
                    // invalid year only shows the message and leaves the item's stored year
                    // unchanged.
                    if (!string.IsNullOrEmpty(text) && (text.Length != 4 || !int.TryParse(text, out int year)))
                    {
                        MessageBox.Show("Bitte geben Sie eine gültige Jahreszahl an (z.B. 2021).");
                    }
                    else
                    { 
                        selectedItem.ItemDestinationYear = text;
                        if (!string.IsNullOrEmpty(selectedItem.ItemDestinationPath))
                        {
                            // If the path already holds a year, no "****" is left, so a later edit
                            // does not change the path again.
                            selectedItem.ItemDestinationPath = selectedItem.ItemDestinationPath.Replace("****", text);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Looks up the typed client number (case-insensitive) when the field loses focus, and
        /// fills in the name on the row.
        /// </summary>
        private void ClientNo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (InboxGrid.SelectedIndex == -1)
                return;

            TextBox tb = (TextBox)sender;
            string clientNo = tb.Text;
            JalleroListItem jalleroItem = (JalleroListItem)tb.DataContext;
            Client client = RamClients.Where(rc => rc.ClientNo.Equals(clientNo, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            string temp = string.Empty;
            // A number that is not found stores the marker text that distribution skips. An empty
            // field gives an empty name, so the current client is kept.
            if (!string.IsNullOrEmpty(clientNo))
            {
                temp = "Mandant nicht gefunden!";
            }
            jalleroItem.ItemNewClientNo = client?.ClientNo ?? clientNo;
            jalleroItem.ItemNewClientName = client?.ClientName ?? temp;
            // Red marks any number with no matching client, including an empty field; black marks
            // a found client.
            jalleroItem.ItemNewClientNameForeground = client == null ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.Black);

            // The name is written into the row's "ClientName" text block directly, found by name
            // in the focused row's visual tree.
            var dataGridRow = (DataGridRow)InboxGrid.ItemContainerGenerator.ContainerFromIndex(InboxGrid.SelectedIndex);
            var nameTextBlock = FindChild<TextBlock>(dataGridRow, "ClientName");
            nameTextBlock.Text = jalleroItem.ItemNewClientName;
            tb.Foreground = jalleroItem.ItemNewClientNameForeground;
            nameTextBlock.Foreground = jalleroItem.ItemNewClientNameForeground;
        }

        // find first child by type
        T? GetFirstChildByType<T>(DependencyObject prop) where T : DependencyObject
        {
            // Depth-first and pre-order: each child is tested, then its whole subtree, before the
            // next sibling. Null is returned when nothing matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(prop); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(prop, i);
                if (child == null)
                    continue;
                T correctlyTyped = child as T;
                if (correctlyTyped != null)
                    return correctlyTyped;

                correctlyTyped = GetFirstChildByType<T>(child);
                if (correctlyTyped != null)
                    return correctlyTyped;
            }
            return null;
        }

        /// <summary>
        /// Depth-first search below parent. With a name, the T whose Name matches is returned; with
        /// an empty name, the first T found. Null parent or no match gives null.
        /// </summary>
        public static T? FindChild<T>(DependencyObject parent, string childName)
            where T : DependencyObject
        {
            if (parent == null) return null;

            T? foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                T? childType = child as T;
                // Children of another type are not returned, but their subtrees are still
                // searched.
                if (childType == null)
                {
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null)
                        break;
                }
                else
                {
                    // With no name given, the first child of type T ends the search.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
        #region Data Templates Events
        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // F6 opens the destination drop-down from the keyboard.
            if (Keyboard.IsKeyDown(Key.F6))
            {
                ComboBox combo = sender as ComboBox;
                if (combo != null)
                {
                    combo.IsDropDownOpen = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Stores the chosen shortcut on the row's item, which miDistributeInbox_Click later reads.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            JalleroListItem selectedItem = combo.DataContext as JalleroListItem;
            if (combo.SelectedItem == null)
            {
                combo.Text = string.Empty;
                // A cleared selection stores a pair with a null key, so distribution skips that
                // row.
                combo.SelectedValue = new KeyValuePair<string, string>(null, null);
                selectedItem.ItemSelectedShortcut = new KeyValuePair<string, string>(null, null);
            }
            else
            {
                selectedItem.ItemSelectedShortcut = (KeyValuePair<string, string>)combo.SelectedValue;
            }
        }
        #endregion

        /// <summary>
        /// The button's name chooses which folder under ClientRoot goes to the transfer:
        /// "Dauerakte" or "Stammakte". Any other button leaves the path empty.
        /// </summary>
        private void miTransfer2Datev_Click(object sender, RoutedEventArgs e)
        {
            string transferPath = string.Empty;
            Button button = (Button)sender;
            if (button.Name.Equals("btnTransferDA2Datev"))
            {
                transferPath = Path.Combine(ClientRoot, "Dauerakte");
            }
            else if (button.Name.Equals("btnTransferSA2Datev"))
            {
                transferPath = Path.Combine(ClientRoot, "Stammakte");
            }
            // The first separation-sheet argument and the transfer path are joined with one space.
            var datevArgs = SeparationSheetArgs[0] + " " + transferPath;
        }
    }
}
