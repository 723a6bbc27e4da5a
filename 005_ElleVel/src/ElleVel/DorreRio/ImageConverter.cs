/*
 * Picks the image path shown beside a tree item from its type, name prefix, parent name and size.
 * It is a one-way WPF binding converter.
 */
using System;
using System.Linq;
using System.Windows;
using ElleVel.Common;

namespace ElleVel.DorreRio
{
    public class ImageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that isn't a JalleroListItem, null included, yields null.
            if (o is JalleroListItem)
            {
                var item = (JalleroListItem)o;
                // Contains rather than Equals, so "Root Folder" items also take the folder branch.
                // There, nodes whose parent is "Inbox" get an icon by name prefix, and other
                // folders get the full or empty icon by size. Files get the FILEEXTENSIONS value
                // whose key exactly and case-sensitively equals the extension with its dot, or
                // null if none does. Other types get doc.png, or UnsetValue for the new-item
                // placeholder.
                if (item.ItemType.Contains("Folder"))
                    if (item.ItemName.StartsWith("Eingangskorb"))
                        return "/Images/inbox.png";
                    else if (item.ItemFather != null && item.ItemFather.Equals("Inbox"))
                        if (item.ItemName.StartsWith("Privat"))
                            return "/Images/inboxPrivat.png";
                        else if (item.ItemName.StartsWith("Global"))
                            return "/Images/inboxGlobal.png";
                        else if (item.ItemName.StartsWith("Mandant"))
                            return "/Images/inboxMandant.png";
                        else return "";
                    else if (item.ItemSize > 0)
                        return "/Images/folderFull.png";
                    else
                        return "/Images/folderEmpty.png";
                else
                if (item.ItemType.Equals("File"))
                    return ArchiveFileExtensions.FILEEXTENSIONS
                        .Where(ex => ex.Key.Equals(System.IO.Path.GetExtension(item.ItemSourcePath))).Select(fe => fe.Value).FirstOrDefault();
                else
                if (o != null && o.ToString() == "{NewItemPlaceholder}")
                    return DependencyProperty.UnsetValue;
                else
                    return "/Images/doc.png";
            }
            else
                return null;
        }

        /// <summary>
        /// Only one-way binding is supported, so converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

    }
}
