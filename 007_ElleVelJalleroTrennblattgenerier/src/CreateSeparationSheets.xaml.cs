using ElleVel.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ElleVel.JalleroTrennblattgenerierung
{
    /// <summary>
    /// Interaktionslogik für CreateSeparationSheets.xaml: Trennblätter für Unterordner eines
    /// Hauptordners des Mandanten erstellen und als PDF anzeigen.
    /// </summary>
    public partial class CreateSeparationSheets : Window
    {
        private readonly string client;
        private readonly string supervisor;

        /// <param name="args">Mandanten-Nr, Betreuer und dessen E-Mail-Adresse</param>
        public CreateSeparationSheets(string[] args)
        {
            client = args[0];
            supervisor = args[1];
            InitializeComponent();

            txtMail.Text = args[2];
            txtYear.Text = DateTime.Now.Year.ToString();
            cbFolder.ItemsSource = new[] { "Archiv", "Dauerakte", "Stammakte" };
            cbFolder.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists the sub folders of the chosen main folder as the inbox targets name them
        /// (mand\Archiv\****\key, mand\Dauerakte\key, mand\Stammakte\key), with their display
        /// names. Dauerakte adds the keys that SeperationSheet maps itself. Only Archiv has years.
        /// </summary>
        private void cbFolder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string folder = (string)cbFolder.SelectedItem;
            string prefix = folder.Equals("Archiv") ? @"mand\Archiv\****\" : @"mand\" + folder + @"\";
            var subfolders = ArchiveStructureShortcuts.SHORTCUTS.Values
                .Where(p => p.StartsWith(prefix))
                .Select(p => p.Substring(prefix.Length))
                .Select(k => new KeyValuePair<string, string>(k, ArchiveStructure.STRUCTURE[k]))
                .ToList();
            if (folder.Equals("Dauerakte"))
            {
                subfolders.Add(new KeyValuePair<string, string>("Darlehen", "Darlehen"));
                subfolders.Add(new KeyValuePair<string, string>("Aktennotiz", "Aktennotiz"));
            }
            lbSubfolders.ItemsSource = subfolders;
            txtYear.IsEnabled = folder.Equals("Archiv");
        }

        /// <summary>
        /// One sheet per chosen sub folder, in list order, saved to a temporary PDF that the
        /// shell opens.
        /// </summary>
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            string folder = (string)cbFolder.SelectedItem;
            string year = folder.Equals("Archiv") ? txtYear.Text.Trim() : String.Empty;
            var chosen = lbSubfolders.Items.Cast<KeyValuePair<string, string>>().Where(i => lbSubfolders.SelectedItems.Contains(i)).ToList();
            if (chosen.Count == 0)
            {
                return;
            }

            var sheet = new SeperationSheet(client, supervisor, txtMail.Text.Trim(), (chkAutoprocessing.IsChecked == true).ToString());
            foreach (var subfolder in chosen)
            {
                sheet.addSeperationSheet(folder, subfolder.Key, year);
            }

            string path = Path.Combine(Path.GetTempPath(), "Trennblatt_" + client + "_" + Guid.NewGuid().ToString("N") + ".pdf");
            sheet.Save(path);

            using (Process externalProcess = new Process())
            {
                externalProcess.StartInfo.FileName = path;
                externalProcess.Start();
            }
        }
    }
}
