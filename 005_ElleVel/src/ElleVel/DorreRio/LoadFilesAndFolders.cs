/*
 * Reads a JSON settings string, either from mapped memory when a window ID is passed or from a
 * built-in default, and stores it in static fields. It then walks each root directory recursively
 * into a JalleroListItem tree and opens one of three windows chosen by the start program setting.
 * GetMemoryJsonValues must run before LoadArchiveFilesAndDirectories, because the traversal reads
 * StartWindow, RootDirectories, FileExtensions and the transfer flag. During the walk, Client,
 * ClientRoot and SkipDocuments are overwritten per root and per node and read back by GetNode and
 * GetFiles. In the D.H.D. mode, an inbox root node and fixed archive year folders are added to the
 * tree as well.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ElleVel.Common;
using DatevDocumentManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CommandLine;

namespace ElleVel.DorreRio
{
    internal class LoadFilesAndFolders
    {
        /// <summary>
        /// Command-line options read by the CommandLine parser: one optional positional value.
        /// </summary>
        public class Options
        {
            /// <summary>
            /// Kept as a string and converted to an int in SetValues.
            /// </summary>
            [Value(0, MetaName = "JalleroWinID", Required = false, HelpText = "Die Agrostar Fenster ID (Für MapMem/Messaging).")]
            public string JalleroWinID { get; set; }

            /// <summary>
            /// Supplies the example shown in the generated help text.
            /// </summary>
            [CommandLine.Text.Usage(ApplicationAlias = "DigitaleAkte")]
            public static IEnumerable<CommandLine.Text.Example> Examples
            {
                get
                {
                    return new List<CommandLine.Text.Example>() {
                        new CommandLine.Text.Example("Digitale Akte", new Options { JalleroWinID = "123456" }),
                    };
                }
            }
        }

        /// <summary>
        /// Base share of the sync archive. A folder named after the trimmed DebKred value under it
        /// adds extra roots.
        /// </summary>
        private const string SyncArchive = "\\\\172.16.1.18\\JalleroSyncRepo\\";

        /// <summary>
        /// Cleared when the constructor gets no arguments. It decides whether settings come from
        /// mapped memory or from the built-in default.
        /// </summary>
        private static bool JalleroWin = true;
        /// <summary>
        /// From dtvTransferKz, 0 when absent. The values 0, 2 and 32 set how shortcuts are
        /// filtered; any other value also drops Dauerakte and Stammakte nodes in GetNode.
        /// </summary>
        private static int DatevTransferKz;
        private static int JalleroWinID;
        private static string MainClient;
        /// <summary>
        /// Set for each root in LoadArchiveFilesAndDirectories. While true, GetNode drops
        /// "Dokumente" folders.
        /// </summary>
        private static bool SkipDocuments = false;
        /// <summary>
        /// Overwritten for every root during traversal, because GetNode builds the root display
        /// name from it.
        /// </summary>
        private static string Client;
        /// <summary>
        /// GetNode sets this to each root path it handles. After loading, it is reset to the first
        /// root.
        /// </summary>
        private static string ClientRoot;
        private static string DebKred;
        private static string StartWindow;
        private static string Supervisor;
        private static string SupervisorMail;

        private static string PrivateInbox;
        private static string LocalInbox;

        /// <summary>
        /// Semicolon-separated rootDir entries. The first entry is taken as the current client.
        /// </summary>
        internal static string[] RootDirectories;
        /// <summary>
        /// Extensions with their leading dot, compared case-insensitively with FileInfo.Extension.
        /// Null means GetFiles lists no files.
        /// </summary>
        internal static string[] FileExtensions;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every subdirectory path visited, including ones whose node was dropped.
        /// </summary>
        private List<string> ArchiveDirectories { get; set; }
        /// <summary>
        /// Top-level nodes, replaced on each load. This is what the windows receive.
        /// </summary>
        private static List<JalleroListItem> ArchiveListItems { get; set; }
        /// <summary>
        /// The three inbox nodes. The Eingangskorb node uses this same list object as its children.
        /// </summary>
        private List<JalleroListItem> InboxDirectories { get; set; }

        private Dictionary<string, string> RegKeyValues { get; set; }
        public MapMem MappedMem { get; set; }
        public WinMessaging Messaging { get; set; }
        public CurrentUserRegistryValues RegValues { get; set; }

        /// <summary>
        /// Filtered copy of ArchiveStructureShortcuts, passed to every JalleroListItem built here.
        /// </summary>
        private static ObservableCollection<KeyValuePair<string, string>> ItemDestinationShortcuts { get; set; }

        /// <summary>
        /// All setup runs inside one try. Any exception logs only the stack trace and leaves no
        /// window open.
        /// </summary>
        public LoadFilesAndFolders(string[] args = null)
        {
            try
            {
                Logging.InitializeLogging();
                Logging.JalleroLogTarget.FileName = "DorreRio.log";

                var mapMemContent = string.Empty;

                // With no arguments the program runs stand-alone, so the built-in default settings
                // are used.
                if (args == null || args.Length == 0)
                {
                    JalleroWin = false;
                }
                else
                    Parser.Default.ParseArguments<Options>(args)
                        .WithParsed((Options parameters) =>
                        {
                            SetValues(parameters);
                        });

                // Fills Client, RootDirectories, StartWindow and the other settings, which every
                // later step needs.
                mapMemContent = GetMemoryJsonValues(mapMemContent);

                // If RootDirectories is null, the root falls back to h:\fib\ plus Client.
                ClientRoot = (RootDirectories != null) ? RootDirectories[0] : @"h:\fib\" + Client;

                // Trailing backslashes are stripped so that LastIndexOf finds the client folder.
                // For example, "h:\fib\123\" becomes "h:\fib\123" and gives Client "123".
                while (ClientRoot.EndsWith(@"\"))
                {
                    ClientRoot = ClientRoot.Substring(0, ClientRoot.LastIndexOf(@"\"));
                }

                // A client from the settings wins; otherwise the last path segment is used.
                Client = !String.IsNullOrEmpty(Client) ? Client : ClientRoot.Substring(ClientRoot.LastIndexOf(@"\") + 1);

                ItemDestinationShortcuts = new ObservableCollection<KeyValuePair<string, string>>();

                // Any flag other than 0, 2 or 32 (e.g. 5) removes the Dauerakte and Stammakte
                // shortcuts. Flag 2 removes the Steuersoft ones, and 0 or 32 keep all of them.
                if (DatevTransferKz != 0 && DatevTransferKz != 2 && DatevTransferKz != 32)
                {
                    foreach (var s in ArchiveStructureShortcuts.SHORTCUTS)
                    {
                        if (!s.Value.Contains("Dauerakte") && !s.Value.Contains("Stammakte"))
                        {
                            ItemDestinationShortcuts.Add(s);
                        }
                    }
                }
                else if (DatevTransferKz == 2)
                {
                    foreach (var s in ArchiveStructureShortcuts.SHORTCUTS)
                    {
                        if (!s.Value.Contains("Steuersoft"))
                        {
                            ItemDestinationShortcuts.Add(s);
                        }
                    }
                }
                else
                {
                    ItemDestinationShortcuts = new ObservableCollection<KeyValuePair<string, string>>(ArchiveStructureShortcuts.SHORTCUTS);
                }

                // The return value is not used; the static ArchiveListItems holds the result.
                LoadArchiveFilesAndDirectories();

                // Only the three listed start values open a window; any other value shows nothing.
                if (StartWindow.Equals("D.H.D."))
                {
                    // The order here is client, supervisor, supervisor mail.
                    var betreuer = new string[] { Client, Supervisor, SupervisorMail };
                    var dhd = new DigitalFile(ArchiveListItems, Messaging, this, FileExtensions, betreuer, ClientRoot);
                    dhd.Show();
                }
                else if (StartWindow.Equals("D.E.R."))
                {
                    var der = new CustomerVendorArchive(ArchiveListItems, Messaging, this);
                    der.Show();
                }
                else if (StartWindow.Equals("A.G."))
                {
                    // Without D.H.D. no Eingangskorb node is added, so index 0 is the first root's
                    // node and only its children are passed on.
                    var ag = new ReceiptManager(ArchiveListItems[0].Children, Messaging, this);
                    ag.Show();
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the message.
                Logger.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// For every root except Eingangskorb, makes sure an Archiv node exists, plus year nodes
        /// for the current year and the three before it. Each year node holds a fixed set of
        /// three-letter category nodes. These are tree items only, and existing items are matched
        /// by ItemSourcePath, ignoring case, so nothing is added twice.
        /// </summary>
        private void AddMustHaveFolders()
        {
            // Starts at 9999 and is never reset across years or roots. Once a key with a numeric
            // tail is met it becomes 999, so earlier non-numeric keys sort at 9999 and later ones
            // at 999.
            var sortIndex = 9999;
            var thatYear = DateTime.Now.Year;

            // Root nodes carry their display name (e.g. "Mandant 123"), so the inbox root is
            // excluded by the name Eingangskorb.
            var roots = ArchiveListItems.Where(al => al.ItemType.Equals("Root Folder", StringComparison.OrdinalIgnoreCase) && !al.ItemName.Equals("Eingangskorb", StringComparison.OrdinalIgnoreCase)).ToList();

            foreach (var root in roots)
            {
                var archiveRoot = root.Children.Where(c => c.ItemType.Equals("Folder", StringComparison.OrdinalIgnoreCase) && c.ItemName.Equals("Archiv", StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();

                if (archiveRoot == null)
                {
                    var archiveRootDir = new JalleroListItem(ItemDestinationShortcuts)
                    {
                        ItemDisplayName = "Archiv",
                        ItemName = "Archiv",
                        ItemClientRoot = root.ItemClientRoot,
                        ItemSourcePath = Path.Combine(root.ItemClientRoot, "Archiv"),
                        ItemType = "Folder",
                        Children = new List<JalleroListItem>(),
                        ItemCreationTime = DateTime.Now,
                        ItemSize = 0,
                        ItemSortIndex = sortIndex,
                        ItemFather = root.ItemName,
                        ItemIsExpanded = false,
                    };
                    root.Children.Add(archiveRootDir);
                    archiveRoot = archiveRootDir;
                }

                // Four passes: with current year Y, they cover Y, Y-1, Y-2 and Y-3.
                for (var year = thatYear; year >= (thatYear - 3); year--)
                {
                    var sort = 0;

                    var mustHaveItems = new List<JalleroListItem>();
                    // Only structure keys exactly three characters long are candidates.
                    var archivDirs = ArchiveStructure.STRUCTURE.Where(s => s.Key.Length == 3);

                    foreach (var dir in archivDirs)
                    {
                        if (dir.Key.StartsWith("K", StringComparison.OrdinalIgnoreCase) && dir.Key.Length == 3
                            || (dir.Key.Equals("ABE") || dir.Key.Equals("UST") || dir.Key.Equals("BIL") || dir.Key.Equals("EUR") || dir.Key.Equals("BWA") || dir.Key.Equals("BVL") || dir.Key.Equals("ASW"))
                            || dir.Key.Equals("AUF"))
                        {
                            var sourcePath = Path.Combine(root.ItemClientRoot, "Archiv", year.ToString(), dir.Key);
                            
                            // A failed parse sets sort to 0. For example, a key like "K12" gives
                            // sort 12 and index 999 - 12 = 987.
                            if (Int32.TryParse(dir.Key.Substring(1), out sort))
                            {
                                sortIndex = 999;
                            }

                            mustHaveItems.Add(new JalleroListItem(ItemDestinationShortcuts)
                            {
                                ItemDisplayName = dir.Value,
                                ItemName = dir.Value,
                                ItemClientRoot = root.ItemClientRoot,
                                ItemSourcePath = sourcePath,
                                ItemType = "Folder",
                                Children = new List<JalleroListItem>(),
                                ItemCreationTime = DateTime.Now,
                                ItemSize = 0,
                                ItemSortIndex = sortIndex - sort,
                                ItemFather = "Archiv",
                                ItemIsExpanded = false,
                            });

                        }
                    }

                    // An existing year node is found by its full path, so an Archiv folder already
                    // loaded from disk is reused.
                    JalleroListItem yearDir = null;

                    if (archiveRoot.Children != null)
                    {
                        var newItemSourcePath = Path.Combine(root.ItemClientRoot, "Archiv", year.ToString());
                        yearDir = archiveRoot.Children.Where(a => a.ItemSourcePath.Equals(newItemSourcePath, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    }

                    if (yearDir == null)
                    {
                        // 9999 - year makes later years smaller, so the ascending sort at the end
                        // lists the newest year first.
                        yearDir = new JalleroListItem(ItemDestinationShortcuts)
                        {
                            ItemDisplayName = year.ToString(),
                            ItemName = year.ToString(),
                            ItemClientRoot = root.ItemClientRoot,
                            ItemSourcePath = Path.Combine(root.ItemClientRoot, "Archiv", year.ToString()),
                            ItemType = "Folder",
                            Children = new List<JalleroListItem>(),
                            ItemCreationTime = DateTime.Now,
                            ItemSize = 0,
                            ItemSortIndex = 9999 - year,
                            ItemFather = "Archiv",
                            ItemIsExpanded = false,
                        };

                        archiveRoot.Children.Add(yearDir);
                    }

                    // Only missing categories are added; existing nodes and their contents stay.
                    foreach (var mustHave in mustHaveItems)
                    {
                        var exists = yearDir.Children.Where(c => c.ItemSourcePath.Equals(mustHave.ItemSourcePath, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        if (exists == null)
                        {
                            yearDir.Children.Add(mustHave);
                        }
                    }

                    // Descending order, so nodes at 9999 come before 999-based ones, and among
                    // those smaller numbers come first (987 before 980).
                    yearDir.Children = yearDir.Children.OrderByDescending(c => c.ItemSortIndex).ToList();
                }

                // Ascending order, which for year nodes puts the newest first.
                archiveRoot.Children = archiveRoot.Children.OrderBy(i => i.ItemSortIndex).ToList();
            }
        }


        /// <summary>
        /// Rebuilds the whole tree. Passing rootDirs switches to new roots, using the first entry
        /// as the client. Any exception is logged and the nodes built so far are returned.
        /// </summary>
        internal List<JalleroListItem> LoadArchiveFilesAndDirectories(string[] rootDirs = null)
        {
            try
            {
                if (rootDirs != null)
                {
                    ClientRoot = rootDirs[0];
                    Client = ClientRoot.Substring(ClientRoot.LastIndexOf(@"\") + 1);
                    RootDirectories = rootDirs;
                }

                ArchiveListItems = new List<JalleroListItem>();
                ArchiveDirectories = new List<string>();
                InboxDirectories = new List<JalleroListItem>();

                if (!String.IsNullOrEmpty(StartWindow) && StartWindow.Contains("D.H.D."))
                {
                    try
                    {
                        // Registry read failures are ignored, leaving RegKeyValues as it was.
                        RegKeyValues = RegValues.GetRegistryValues("");
                    }
                    catch (Exception) { }

                    // Private inbox
                    var dir = String.IsNullOrEmpty(PrivateInbox) ? @"c:\scan" : PrivateInbox;

                    // ItemFather "Inbox" together with the names Privat, Global and Mandant
                    // selects the inbox icons in ImageConverter.
                    InboxDirectories.Add(new JalleroListItem(ItemDestinationShortcuts)
                    {
                        ItemName = "Privat",
                        ItemSourcePath = dir,
                        ItemType = "Folder",
                        ItemCreationTime = System.IO.Directory.GetCreationTimeUtc(dir),
                        ItemSize = 1,
                        ItemSortIndex = 0,
                        ItemFather = "Inbox",
                        ItemDisplayName = "Privat"
                    });

                    // Global inbox (A_Scan), beside the client root in the folder holding all clients
                    dir = Path.Combine(ClientRoot.Substring(0, ClientRoot.LastIndexOf(@"\")), "A_Scan");

                    // ClientRoot minus its last segment is the folder holding all clients. For
                    // example, "h:\fib\123" gives "h:\fib\A_Scan".
                    InboxDirectories.Add(new JalleroListItem(ItemDestinationShortcuts)
                    {
                        ItemName = "Global",
                        ItemSourcePath = dir,
                        ItemType = "Folder",
                        ItemCreationTime = System.IO.Directory.GetCreationTimeUtc(dir),
                        ItemSize = 1,
                        ItemSortIndex = 0,
                        ItemFather = "Inbox",
                        ItemDisplayName = "Mandantenübergreifend"
                    });

                    // Mandant inbox
                    dir = Path.Combine(ClientRoot, "Scan");

                    InboxDirectories.Add(new JalleroListItem(ItemDestinationShortcuts)
                    {
                        ItemName = "Mandant",
                        ItemSourcePath = dir,
                        ItemType = "Folder",
                        ItemCreationTime = System.IO.Directory.GetCreationTimeUtc(dir),
                        ItemSize = 1,
                        ItemSortIndex = 0,
                        ItemFather = "Inbox",
                        ItemDisplayName = "Mandant"
                    });

                    // Incoming Stack with all Subfolders and Inbox Items.
                    ArchiveListItems.Add(GetNode("Eingangskorb", "Root Folder", false));

                    // The Eingangskorb node above already holds InboxDirectories as its children,
                    // so the files added here show up under it.
                    foreach (var innerInbox in InboxDirectories)
                    {
                        var inboxDirectories = new List<string>() { innerInbox.ItemSourcePath };

                        // Case: Local Inbox is configured.
                        if (innerInbox.ItemName.Equals("Privat", StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(LocalInbox))
                        {
                            inboxDirectories.Add(LocalInbox);
                        }

                        foreach (var i_dir in inboxDirectories)
                        {
                            // Missing inbox folders are skipped rather than read.
                            if (Directory.Exists(i_dir))
                                GetInboxDirectoryFiles(i_dir, innerInbox);
                        }

                        // A non-empty inbox shows its file count, e.g. "Privat (3)".
                        innerInbox.ItemDisplayName += innerInbox.Children.Count > 0 ? string.Format(" ({0})", innerInbox.Children.Count) : "";
                    }
                }


                foreach (string rootDirPath in RootDirectories)
                {
                    string rootDir = rootDirPath;
                    // Trailing backslashes are removed so the last segment is the client folder
                    // name.
                    while (rootDir.EndsWith(@"\"))
                    {
                        rootDir = rootDir.Substring(0, rootDir.LastIndexOf(@"\"));
                    }

                    // GetNode reads Client and SkipDocuments, so both are set before each root is
                    // built.
                    Client = rootDir.Substring(rootDir.LastIndexOf(@"\") + 1);
                    ClientRoot = rootDir;

                    // For these listed client folders, the "Dokumente" subfolder is left out of
                    // the tree.
                    if (Client.Equals("22") || Client.Equals("32") || Client.Equals("33") || Client.Equals("44") || Client.Equals("103"))
                    {
                        SkipDocuments = true;
                    }
                    else
                    {
                        SkipDocuments = false;
                    }

                    ArchiveListItems.Add(GetNode(rootDir, "Root Folder", true));
                }

                // Afterwards the first root is the current client again, for the window and later
                // lookups.
                ClientRoot = RootDirectories[0].TrimEnd('\\');
                // TrimEnd strips trailing backslashes just like the loop above, so the same client
                // name results.
                Client = ClientRoot.Substring(ClientRoot.LastIndexOf(@"\") + 1);

                // Must run after all roots are loaded, because it adds to their existing Archiv
                // nodes.
                if (StartWindow.Equals("D.H.D."))
                {
                    AddMustHaveFolders();
                }

                return ArchiveListItems;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
                return ArchiveListItems;
            }
        }

        /// <summary>
        /// Always creates the registry reader. With a window ID it also opens messaging and the
        /// memory block named "Mem" plus the ID, and reads that block only if no content was passed
        /// in. Without one it uses a fixed default string.
        /// </summary>
        internal string GetMemoryJsonValues(string mapMemContent)
        {
            RegValues = new CurrentUserRegistryValues();

            if (JalleroWin)
            {
                Messaging = new WinMessaging(JalleroWinID);
                MappedMem = new MapMem("Mem" + JalleroWinID.ToString());

                if (String.IsNullOrEmpty(mapMemContent))
                {
                    mapMemContent = MappedMem.ReadMappedMemory();
                }
            }
            else
            {
                mapMemContent = @"{""client"":""0"", ""rootDir"":""h:\fib\0\\"", ""startPrg"":""D.H.D."", ""privateInbox"":""c:\scan"", ""fileExt"":"".pdf;.pdfa;.doc;.docx;.ppt;.pptx;.bmp;.jpg;.jpeg;.xls;.xlsx;.xml;.msg"", ""dtvTransferKz"":""32""}";
            }

            // Escaped quotes are unescaped first, then every backslash is doubled so raw Windows
            // paths become valid JSON. For example, "h:\fib\7" becomes "h:\\fib\\7" and parses
            // back to h:\fib\7.
            var mapMemContentFixed = mapMemContent.Replace("\\\"", "\"").Replace("\\", "\\\\");

            JToken val;
            JObject o = JObject.Parse(mapMemContentFixed);

            Client = o.TryGetValue("client", out val) ? val.ToString() : null;
            DebKred = o.TryGetValue("debkred", out val) ? val.ToString() : null;

            // Leading zeros are trimmed, so "00451" becomes "451". If a folder for it exists in
            // the sync archive, its StammAkte and DauerAkte folders are appended as extra roots.
            // GetNode then names those roots "Sync ...".
            if (DebKred != null)
            {
                DebKred = DebKred.TrimStart(new char[] { '0' });
                var rootDirs = o.TryGetValue("rootDir", out val) ? val.ToString() : null;

                if (Directory.Exists(SyncArchive + @"\" + DebKred + @"\"))
                {
                    rootDirs += ";" + SyncArchive + @"\" + DebKred + @"\StammAkte";
                    rootDirs += ";" + SyncArchive + @"\" + DebKred + @"\DauerAkte";
                }

                RootDirectories = rootDirs.Split(';');
            }
            else
            {
                // Without DebKred, the rootDir entries are used, or h:\fib\ plus Client when
                // rootDir is absent.
                RootDirectories = o.TryGetValue("rootDir", out val) ? val.ToString().Split(';') : new string[] { @"h:\fib\" + Client };
            }
            PrivateInbox = o.TryGetValue("privateInbox", out val) ? val.ToString() : @"c:\scan";
            // An explicit localInbox wins. Otherwise, a private inbox other than c:\scan makes
            // c:\scan the local inbox so it is still read; else there is none.
            LocalInbox = o.TryGetValue("localInbox", out val) ? val.ToString() : !(String.IsNullOrEmpty(PrivateInbox) || PrivateInbox.Contains(@"c:\scan")) ? @"c:\scan" : null;
            Supervisor = o.TryGetValue("betreuer", out val) ? val.ToString() : "";
            SupervisorMail = o.TryGetValue("betreuermail", out val) ? val.ToString() : "";
            StartWindow = o.TryGetValue("startPrg", out val) ? val.ToString() : null;
            FileExtensions = o.TryGetValue("fileExt", out val) ? val.ToString().Split(';') : null;
            // A non-numeric value makes Convert.ToInt32 throw, and the constructor's catch handles
            // it.
            DatevTransferKz = o.TryGetValue("dtvTransferKz", out val) ? Convert.ToInt32(val.ToString()) : 0;

            // Returns the content as read, not the backslash-doubled form.
            return mapMemContent;
        }

        internal List<JalleroListItem> GetLastClients()
        {
            // Passes the parent of ClientRoot, the folder holding all clients.
            return RegValues.GetLastClients(ClientRoot.Substring(0, ClientRoot.LastIndexOf(@"\")), null);
        }

        private void SetValues(Options parameters = null)
        {
            // A missing ID falls back to a fixed value. A non-numeric one makes Int32.Parse throw,
            // which the constructor catches.
            if (String.IsNullOrEmpty(parameters.JalleroWinID))
            {
                JalleroWinID = 1251220;
            }
            else 
            { 
                JalleroWinID = Int32.Parse(parameters.JalleroWinID); 
            }
        }


        /// <summary>
        /// Turns one path into a node, or into null when it should be hidden. The name comes from
        /// the last path segment; numeric names stay as they are, and other names are mapped
        /// through ArchiveStructure.STRUCTURE. Unmapped names give null, as do "Dokumente" while
        /// SkipDocuments is set and Dauerakte or Stammakte under the filtering flag. Callers skip
        /// null nodes.
        /// </summary>
        private JalleroListItem GetNode(string path, string type, bool getFiles)
        {
            long size = 0;
            int childs = 0;
            int intName = 0;
            int intDisplayName = 0;
            int sortIndex = 9999;

            var name = path.Substring(path.LastIndexOf(@"\") + 1);
            var father = name;

            if (type.Equals("Root Folder", StringComparison.OrdinalIgnoreCase))
            {
                var rootName = string.Empty;

                // The Dauer and Stamm check has to come first, since "Dauer..." also starts with D
                // and would otherwise become "Debitor".
                if (Client.StartsWith("Dauer", StringComparison.OrdinalIgnoreCase) || Client.StartsWith("Stamm", StringComparison.OrdinalIgnoreCase))
                {
                    rootName = "Sync " + Client;
                }
                else
                {
                    rootName = Client.StartsWith("D", StringComparison.OrdinalIgnoreCase) ? "Debitor " + Client :
                               Client.StartsWith("K", StringComparison.OrdinalIgnoreCase) ? "Kreditor " + Client :
                               "Mandant " + Client;
                }

                name = (path == "Eingangskorb") ? path : rootName;

                sortIndex = 0;
                father = string.Empty;
                size = 1;
                // Folder nodes and files built below take their ItemClientRoot from this.
                ClientRoot = path;
            }
            else if (Int32.TryParse(name, out intName))
            {
                // Mandant Dir
                sortIndex = 9999 - intName;
            }
            else if (Int32.TryParse(name.Substring(1), out intDisplayName))
            {
                // Archiv year appended to Subtree data Display
                name = ArchiveStructure.STRUCTURE.Where(s => s.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(fs => fs.Value).FirstOrDefault();
                // The number after the first letter sets the order. For example, "K12" maps to its
                // structure value and sorts at 987.
                sortIndex = 999 - intDisplayName;
            }
            else
            {
                // Archiv Abelage appended to Subtree data Display.
                name = ArchiveStructure.STRUCTURE.Where(s => s.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(fs => fs.Value).FirstOrDefault();
                // The index of the display value among the structure values, so folders keep the
                // structure's order.
                sortIndex = Array.IndexOf(ArchiveStructure.STRUCTURE.Values.ToArray(), name);
            }

            if (string.IsNullOrEmpty(name))
                return null;
            else
            {
                if (name.Equals("Dokumente", StringComparison.OrdinalIgnoreCase) && SkipDocuments)
                    return null;

                if ((name.Equals("Dauerakte") || name.Equals("Stammakte")) && DatevTransferKz != 0 && DatevTransferKz != 2 && DatevTransferKz != 32)
                    return null;
            }

            // size and childs grow by ref through the recursion. Without getFiles, the children
            // are the shared inbox list, which is only the case for Eingangskorb.
            var childTree = getFiles ? GetDirectoriesAndFiles(path, ref size, ref childs, getFiles).OrderBy(i => i.ItemSortIndex).ToList() : InboxDirectories;

            // childs counts only PDFs directly in this folder, while size also includes all
            // subfolders. Roots start at size 1, so they always open expanded.
            return new JalleroListItem(ItemDestinationShortcuts)
            {
                ItemDisplayName = name + ((childs > 0) ? string.Format(" ({0})", childs) : ""),
                ItemName = name,
                ItemClientRoot = ClientRoot,
                ItemSourcePath = path,
                ItemType = type,
                Children = childTree,
                ItemCreationTime = System.IO.Directory.GetCreationTimeUtc(path),
                ItemSize = size,
                ItemSortIndex = sortIndex,
                ItemFather = father,
                ItemIsExpanded = size > 0,
                ItemChildPdfs = childs,
            };
        }


        /// <summary>
        /// Builds subfolder nodes and then file nodes for one folder, adding their sizes into size.
        /// In D.H.D. mode, a folder whose last segment is neither a whole number nor a structure
        /// key gets no children at all.
        /// </summary>
        private List<JalleroListItem> GetDirectoriesAndFiles(string rootFolder, ref long size, ref int childPdfs, bool getFiles)
        {
            var result = new List<JalleroListItem>();
            var downPath = rootFolder.Substring(rootFolder.LastIndexOf(@"\") + 1);
            long folderInt = 0;

            if (Directory.Exists(rootFolder))
            {
                if (StartWindow.Equals("D.H.D.", StringComparison.OrdinalIgnoreCase)
                    && !Int64.TryParse(downPath, out folderInt)
                    && !ArchiveStructure.STRUCTURE.ContainsKey(downPath))

                    return result;

                // Nur Verzeichnisse im Archiv die mit 4 Zahlen benannt sind (Skip _HIDE).
                var subDirs = downPath.Equals("Archiv", StringComparison.OrdinalIgnoreCase) && StartWindow.Equals("D.H.D.", StringComparison.OrdinalIgnoreCase) ? Directory.GetDirectories(rootFolder, "????") : Directory.GetDirectories(rootFolder);

                foreach (var sub in subDirs)
                {
                    // Recursion goes through GetNode, which calls back here for each subfolder
                    // when getFiles is set.
                    var item = GetNode(sub, "Folder", getFiles);

                    if (item != null)
                    {
                        size += item.ItemSize;
                        result.Add(item);
                    }

                    ArchiveDirectories.Add(sub);
                }

                // size is passed by value here, so the total comes back as the return value.
                size = GetFiles(rootFolder, size, ref childPdfs, result);
            }

            return result;
        }

        /// <summary>
        /// Appends file nodes for one folder and returns the new size total. Files must have a
        /// listed extension, and names starting with "qr" or ending with "bmp" are skipped. Only
        /// .pdf and .pdfa files raise childPdfs.
        /// </summary>
        private static long GetFiles(string rootFolder, long size, ref int childPdfs, List<JalleroListItem> childrens)
        {
            var files = Directory.GetFiles(rootFolder);

            foreach (var file in files)
            {
                FileInfo fi = new FileInfo(file);
                if (FileExtensions != null && FileExtensions.Contains(fi.Extension, StringComparer.OrdinalIgnoreCase))
                {
                    var fileName = Path.GetFileName(file);
                    if (!fileName.StartsWith("qr", StringComparison.OrdinalIgnoreCase) && !fileName.EndsWith("bmp", StringComparison.OrdinalIgnoreCase))
                    {
                        if (file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".pdfa", StringComparison.OrdinalIgnoreCase))
                        {
                            childPdfs++;
                        }

                        // ItemSortIndex 9999 puts files after folders in the ascending sort made
                        // in GetNode.
                        childrens.Add(new JalleroListItem(ItemDestinationShortcuts)
                        {
                            ItemDisplayName = Path.GetFileName(file),
                            ItemName = Path.GetFileName(file),
                            ItemClientRoot = rootFolder.StartsWith(ClientRoot, StringComparison.OrdinalIgnoreCase) ? ClientRoot : rootFolder,
                            ItemType = "File",
                            ItemSourcePath = file,
                            ItemFather = rootFolder,
                            ItemCreationTime = File.GetCreationTimeUtc(file),
                            ItemSize = fi.Length,
                            ItemSortIndex = 9999
                        });

                        size += fi.Length;
                    }
                }
            }

            return size;
        }

        /// <summary>
        /// Adds every file with a listed extension to the given inbox node. Unlike GetFiles, there
        /// are no name rules, no PDF count and no size total here.
        /// </summary>
        private void GetInboxDirectoryFiles(string inboxDir, JalleroListItem id)
        {
            var files = Directory.GetFiles(inboxDir);

            foreach (var file in files)
            {
                FileInfo fi = new FileInfo(file);
                if (FileExtensions.Contains(fi.Extension, StringComparer.OrdinalIgnoreCase))
                {
                    id.Children.Add(new JalleroListItem(ItemDestinationShortcuts)
                    {
                        ItemDisplayName = Path.GetFileName(file),
                        ItemName = Path.GetFileName(file),
                        ItemFather = id.ItemName,
                        ItemType = "File",
                        ItemCreationTime = fi.CreationTime,
                        ItemSourcePath = file,
                        ItemSize = fi.Length
                    });
                }
            }
        }
    }
}
