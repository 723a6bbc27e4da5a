using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ElleVel.Common
{
    /// <summary>Reads the host's settings under HKCU\Software\Quataza.</summary>
    public class CurrentUserRegistryValues
    {
        private const string RootKey = @"Software\Quataza";

        /// <summary>
        /// Name -> value of every value under HKCU\Software\Quataza\subKey ("" for the key
        /// itself); empty when the key is missing.
        /// </summary>
        public Dictionary<string, string> GetRegistryValues(string subKey)
        {
            var values = new Dictionary<string, string>();
            using (var key = Registry.CurrentUser.OpenSubKey(string.IsNullOrEmpty(subKey) ? RootKey : RootKey + @"\" + subKey))
            {
                if (key != null)
                {
                    foreach (var name in key.GetValueNames())
                    {
                        values[name] = key.GetValue(name)?.ToString();
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// The client folders under clientsRoot that the host's registry values name (the clients
        /// it used last), in the registry's order, one folder item each.
        /// </summary>
        public List<JalleroListItem> GetLastClients(string clientsRoot, ObservableCollection<KeyValuePair<string, string>> shortcuts)
        {
            var folders = Directory.Exists(clientsRoot) ? Directory.GetDirectories(clientsRoot) : new string[0];
            return GetRegistryValues("").Values
                .Select(client => folders.FirstOrDefault(f => string.Equals(Path.GetFileName(f), client, StringComparison.OrdinalIgnoreCase)))
                .Where(folder => folder != null)
                .Distinct()
                .Select(folder => new JalleroListItem(shortcuts)
                {
                    ItemDisplayName = Path.GetFileName(folder),
                    ItemName = Path.GetFileName(folder),
                    ItemClientRoot = folder,
                    ItemSourcePath = folder,
                    ItemType = "Folder",
                    ItemFather = clientsRoot,
                })
                .ToList();
        }
    }
}
