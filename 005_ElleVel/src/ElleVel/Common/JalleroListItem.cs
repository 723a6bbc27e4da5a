using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElleVel.Common
{
    /// <summary>
    /// One node of the archive tree or one row of the inbox grid: a root, a folder or a file.
    /// Plain properties; the windows refresh their views themselves.
    /// </summary>
    public class JalleroListItem
    {
        /// <param name="itemDestinationShortcuts">The inbox targets offered for this item (null for items that are only moved).</param>
        public JalleroListItem(ObservableCollection<KeyValuePair<string, string>> itemDestinationShortcuts)
        {
            ItemDestinationShortcuts = itemDestinationShortcuts;
            Children = new List<JalleroListItem>();
        }

        public string ItemDisplayName { get; set; }
        public string ItemName { get; set; }
        public string ItemClientRoot { get; set; }
        public string ItemSourcePath { get; set; }
        /// <summary>"Root Folder", "Folder" or "File".</summary>
        public string ItemType { get; set; }
        public List<JalleroListItem> Children { get; set; }
        public DateTime ItemCreationTime { get; set; }
        public long ItemSize { get; set; }
        public int ItemSortIndex { get; set; }
        public string ItemFather { get; set; }
        public bool ItemIsExpanded { get; set; }
        public int ItemChildPdfs { get; set; }
        public bool ItemIsSelected { get; set; }
        public TreeViewItem ItemTreeViewItem { get; set; } = new TreeViewItem();

        public string ItemNewFileName { get; set; }
        public string ItemDestinationPath { get; set; }
        public ObservableCollection<KeyValuePair<string, string>> ItemDestinationShortcuts { get; set; }
        public KeyValuePair<string, string> ItemSelectedShortcut { get; set; }
        public string ItemDestinationYear { get; set; }
        public string ItemNewClientNo { get; set; }
        public string ItemNewClientName { get; set; }
        public Brush ItemNewClientNameForeground { get; set; }
    }
}
