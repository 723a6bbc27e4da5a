using System;
using System.Collections.Generic;

namespace ElleVel.Common
{
    /// <summary>
    /// Folder name (key) -> name shown in the tree and on separation sheets. A folder below a
    /// client root is shown only when its name is a year or a key here. Archiv year folders hold
    /// the three-letter keys; Dauerakte and Stammakte hold the keys listed after them. Display
    /// names are the DATEV register names (003's DtvFilingEtiquette) where one names the folder.
    /// </summary>
    public static class ArchiveStructure
    {
        public static Dictionary<string, string> STRUCTURE { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Archiv", "Archiv" },
            { "Dokumente", "Dokumente" },

            { "BIL", "Bilanz" },
            { "BWA", "BWA" },
            { "BVL", "BVL" },
            { "ASW", "Auswertungen" },
            { "EUR", "EÜR" },
            { "KOR", "Korrespondenz" },
            { "ABE", "ABE" },
            { "K01", "Finanzbuchhaltung 01" },
            { "K02", "Finanzbuchhaltung 02" },
            { "K03", "Finanzbuchhaltung 03" },
            { "K04", "Finanzbuchhaltung 04" },
            { "K05", "Finanzbuchhaltung 05" },
            { "K06", "Finanzbuchhaltung 06" },
            { "K07", "Finanzbuchhaltung 07" },
            { "K08", "Finanzbuchhaltung 08" },
            { "K09", "Finanzbuchhaltung 09" },
            { "K10", "Finanzbuchhaltung 10" },
            { "K11", "Finanzbuchhaltung 11" },
            { "K12", "Finanzbuchhaltung 12" },
            { "UST", "Umsatzsteuer" },
            { "AUF", "AUF" },
            { "Erf", "Belegeingang" },

            { "Stammakte", "Stammakte" },
            { "Perso", "Kopie Personalausweis" },
            { "Stbv", "Mandatsverhältnis" },
            { "Volm", "Vollmacht" },
            { "Bank", "Bankdatenübernahme" },
            { "Gesa", "Satzung" },
            { "Hraz", "Register-Auszug" },
            { "Pauf", "Ausweiskopie" },
            { "Burk", "Satzung" },
            { "Pwrt", "Ausweiskopie" },
            { "Dgwg", "Dokumentation Sorgfaltspflicht" },
            { "Rgnw", "Registrierungsnachweis" },
            { "Traz", "Transparenzregisterauszug" },
            { "Prüfungen", "Prüfungen" },

            { "Dauerakte", "Dauerakte" },
            { "Wohnhaus", "Selbstgenutzes Wohnhaus" },
            { "Mietshaus", "Mietshaus" },
            { "Boden", "Grundstücke" },
            { "EB", "Eröffnungsbilanz" },
            { "Lkat", "Liegenschaftskataster" },
            { "BP", "Betriebsprüfung" },
            { "BtrAufg", "Betriebsaufgabe" },
            { "EinhWert", "Einheitswertbescheide" },
            { "Vertrag", "Verträge" },
            { "USt-jahresunabh", "USt-jahresunabhängig" },
            { "Sonstige", "sonstige jahresunabhängige Belege" },

            { "Steuersoft", "Steuererklärungen" },
            { "Arbeitspapiere", "Arbeitspapiere" },
        };
    }

    /// <summary>
    /// Inbox targets: label -> path template, "mand" standing for the client root and "****" for
    /// the year. Each leads to a folder of ArchiveStructure.
    /// </summary>
    public static class ArchiveStructureShortcuts
    {
        public static Dictionary<string, string> SHORTCUTS { get; } = new Dictionary<string, string>
        {
            { "Belegeingang", @"mand\Archiv\****\Erf" },
            { "Bilanz", @"mand\Archiv\****\BIL" },
            { "BWA", @"mand\Archiv\****\BWA" },
            { "BVL", @"mand\Archiv\****\BVL" },
            { "Auswertungen", @"mand\Archiv\****\ASW" },
            { "EÜR", @"mand\Archiv\****\EUR" },
            { "Korrespondenz", @"mand\Archiv\****\KOR" },
            { "ABE", @"mand\Archiv\****\ABE" },
            { "Finanzbuchhaltung 01", @"mand\Archiv\****\K01" },
            { "Finanzbuchhaltung 02", @"mand\Archiv\****\K02" },
            { "Finanzbuchhaltung 03", @"mand\Archiv\****\K03" },
            { "Finanzbuchhaltung 04", @"mand\Archiv\****\K04" },
            { "Finanzbuchhaltung 05", @"mand\Archiv\****\K05" },
            { "Finanzbuchhaltung 06", @"mand\Archiv\****\K06" },
            { "Finanzbuchhaltung 07", @"mand\Archiv\****\K07" },
            { "Finanzbuchhaltung 08", @"mand\Archiv\****\K08" },
            { "Finanzbuchhaltung 09", @"mand\Archiv\****\K09" },
            { "Finanzbuchhaltung 10", @"mand\Archiv\****\K10" },
            { "Finanzbuchhaltung 11", @"mand\Archiv\****\K11" },
            { "Finanzbuchhaltung 12", @"mand\Archiv\****\K12" },
            { "Umsatzsteuer", @"mand\Archiv\****\UST" },
            { "AUF", @"mand\Archiv\****\AUF" },
            { "Dokumente", @"mand\Dokumente" },

            { "Kopie Personalausweis", @"mand\Stammakte\Perso" },
            { "Mandatsverhältnis", @"mand\Stammakte\Stbv" },
            { "Vollmacht", @"mand\Stammakte\Volm" },
            { "Bankdatenübernahme", @"mand\Stammakte\Bank" },
            { "Satzung", @"mand\Stammakte\Gesa" },
            { "Register-Auszug", @"mand\Stammakte\Hraz" },
            { "Ausweiskopie", @"mand\Stammakte\Pauf" },
            { "Dokumentation Sorgfaltspflicht", @"mand\Stammakte\Dgwg" },
            { "Registrierungsnachweis", @"mand\Stammakte\Rgnw" },
            { "Transparenzregisterauszug", @"mand\Stammakte\Traz" },
            { "Prüfungen", @"mand\Stammakte\Prüfungen" },

            { "Selbstgenutzes Wohnhaus", @"mand\Dauerakte\Wohnhaus" },
            { "Mietshaus", @"mand\Dauerakte\Mietshaus" },
            { "Grundstücke", @"mand\Dauerakte\Boden" },
            { "Eröffnungsbilanz", @"mand\Dauerakte\EB" },
            { "Liegenschaftskataster", @"mand\Dauerakte\Lkat" },
            { "Betriebsprüfung", @"mand\Dauerakte\BP" },
            { "Betriebsaufgabe", @"mand\Dauerakte\BtrAufg" },
            { "Einheitswertbescheide", @"mand\Dauerakte\EinhWert" },
            { "Verträge", @"mand\Dauerakte\Vertrag" },
            { "USt-jahresunabhängig", @"mand\Dauerakte\USt-jahresunabh" },
            { "sonstige jahresunabhängige Belege", @"mand\Dauerakte\Sonstige" },

            { "Steuererklärungen", @"mand\Steuersoft\****" },
        };
    }

    /// <summary>
    /// File extension (as Path.GetExtension gives it) -> icon shown beside the file in the tree;
    /// every listed type takes the document icon, an unlisted one gets none.
    /// </summary>
    public static class ArchiveFileExtensions
    {
        public static Dictionary<string, string> FILEEXTENSIONS { get; } = new Dictionary<string, string>
        {
            { ".pdf", "/Images/doc.png" },
            { ".pdfa", "/Images/doc.png" },
            { ".doc", "/Images/doc.png" },
            { ".docx", "/Images/doc.png" },
            { ".ppt", "/Images/doc.png" },
            { ".pptx", "/Images/doc.png" },
            { ".bmp", "/Images/doc.png" },
            { ".jpg", "/Images/doc.png" },
            { ".jpeg", "/Images/doc.png" },
            { ".xls", "/Images/doc.png" },
            { ".xlsx", "/Images/doc.png" },
            { ".xml", "/Images/doc.png" },
            { ".msg", "/Images/doc.png" },
        };
    }
}
