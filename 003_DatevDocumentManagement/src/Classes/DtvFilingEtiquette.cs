/*
 * Builds a fixed, case-insensitive lookup from short document tag keys to the target folder and
 * register in the document store. The constructor fills the table once. The static STRUCTURE
 * property keeps the dictionary of a single instance created at type initialization, so every
 * caller shares one table. PostNewDocument turns a looked-up DtvApiFolderRegister's ids and names
 * into the document's folder and register. The folder name also selects the folder text written
 * into the share fallback XML. Several keys point to the same folder and register.
 */
using System;
using System.Collections.Generic;


namespace DatevDocumentManagement.Classes
{
    public class DtvFilingEtiquette
    {
        /// <summary>
        /// Keys are tags and values are folder and register pairs. Values are returned by
        /// reference, so changing an entry's properties changes it for every later lookup.
        /// </summary>
        private Dictionary<string, DtvApiFolderRegister> structure;

        public DtvFilingEtiquette()
        {
            // With invariant-culture, case-insensitive keys, 'stammakte' or 'STAMMAKTE' finds the
            // StammAkte entry. Two keys that differ only in case would collide, and Add throws
            // ArgumentException on such a duplicate, which would make STRUCTURE's type
            // initialization fail.
            structure = new Dictionary<string, DtvApiFolderRegister>(StringComparer.InvariantCultureIgnoreCase);
            // Folder-only entry: RegisterId stays 0 and RegisterName null, so a document filed
            // under this key gets a register with id 0 and no name.
            structure.Add("StammAkte",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte"
                }
            );
            // All Stammakte entries use folder 3, and CreateDIMPXmlFile writes this folder name as
            // Stamm in the share XML.
            structure.Add("Perso",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 2,
                    RegisterName = "Kopie Personalausweis"
                }
            );
            structure.Add("Stbv",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 3,
                    RegisterName = "Mandatsverhältnis"
                }
            );
            structure.Add("Volm",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 6,
                    RegisterName = "Vollmacht"
                }
            );
            // Register ids under folder 3 do not follow key order: Perso 2, Stbv 3, Hraz 4, Bank
            // 5, Volm 6 and Gesa 7, then 347 to 351 for the later keys.
            structure.Add("Bank",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 5,
                    RegisterName = "Bankdatenübernahme"
                }
            );
            // Gesa and Burk both map to register 7.
            structure.Add("Gesa",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 7,
                    RegisterName = "Satzung"
                }
            );
            structure.Add("Hraz",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 4,
                    RegisterName = "Register-Auszug"
                }
            );
            // Pauf and Pwrt both map to register 347.
            structure.Add("Pauf",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 347,
                    RegisterName = "Ausweiskopie"
                }
            );
            // Same target as Gesa, held in a separate object, so editing one entry leaves the
            // other unchanged.
            structure.Add("Burk",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 7,
                    RegisterName = "Satzung"
                }
            );
            // Same target as Pauf, held in a separate object.
            structure.Add("Pwrt",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 347,
                    RegisterName = "Ausweiskopie"
                }
            );
            structure.Add("Dgwg",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 348,
                    RegisterName = "Dokumentation Sorgfaltspflicht"
                }
            );
            // Rgnw, Traz and Prüfungen take registers 349, 350 and 351, and each register is used
            // by only one key.
            structure.Add("Rgnw",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 349,
                    RegisterName = "Registrierungsnachweis"
                }
            );
            structure.Add("Traz",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 350,
                    RegisterName = "Transparenzregisterauszug"
                }
            );
            // The key contains an umlaut and must match it exactly, apart from case.
            structure.Add("Prüfungen",
                new DtvApiFolderRegister
                {
                    FolderId = 3,
                    FolderName = "Stammakte",
                    RegisterId = 351,
                    RegisterName = "Prüfungen"
                }
            );
            
            // Folder-only entry for folder 169; like StammAkte, it has register id 0 and a null
            // register name.
            structure.Add("DauerAkte",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte"
                }
            );
            // Dauerakte entries use folder 169 with registers 352 to 362, one register per key.
            // The share XML writes this folder name as DA.
            structure.Add("Wohnhaus",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 352,
                    RegisterName = "Selbstgenutzes Wohnhaus"
                }
            );
            structure.Add("Mietshaus",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 353,
                    RegisterName = "Mietshaus"
                }
            );
            structure.Add("Boden",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 354,
                    RegisterName = "Grundstücke"
                }
            );
            structure.Add("EB",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 355,
                    RegisterName = "Eröffnungsbilanz"
                }
            );
            structure.Add("Lkat",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 356,
                    RegisterName = "Liegenschaftskataster"
                }
            );
            structure.Add("BP",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 357,
                    RegisterName = "Betriebsprüfung"
                }
            );
            structure.Add("BtrAufg",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 358,
                    RegisterName = "Betriebsaufgabe"
                }
            );
            structure.Add("EinhWert",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 359,
                    RegisterName = "Einheitswertbescheide"
                }
            );
            structure.Add("Vertrag",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 360,
                    RegisterName = "Verträge"
                }
            );
            structure.Add("USt-jahresunabh",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 361,
                    RegisterName = "USt-jahresunabhängig"
                }
            );
            structure.Add("Sonstige",
                new DtvApiFolderRegister
                {
                    FolderId = 169,
                    FolderName = "Dauerakte",
                    RegisterId = 362,
                    RegisterName = "sonstige jahresunabhängige Belege"
                }
            );
            
            // Only Stammakte and Dauerakte are shortened in the share XML, so folder 4 entries
            // keep their full folder name there. Archiv, BIL, BWA, BVL, ASW and EUR all map to
            // register 15.
            structure.Add("Archiv",
                new DtvApiFolderRegister
                {
                    FolderId = 4,
                    FolderName = "Jahresabschluss /Bilanz",
                    RegisterId = 15,
                    RegisterName = "Auswertungen"
                }
            );
            // Each key holds its own object even where targets match, so a lookup of BIL and a
            // lookup of BWA return different instances.
            structure.Add("BIL",
                new DtvApiFolderRegister
                {
                    FolderId = 4,
                    FolderName = "Jahresabschluss /Bilanz",
                    RegisterId = 15,
                    RegisterName = "Auswertungen"
                }
            );
            structure.Add("BWA",
                new DtvApiFolderRegister
                {
                    FolderId = 4,
                    FolderName = "Jahresabschluss /Bilanz",
                    RegisterId = 15,
                    RegisterName = "Auswertungen"
                }
            );
            structure.Add("BVL",
                new DtvApiFolderRegister
                {
                    FolderId = 4,
                    FolderName = "Jahresabschluss /Bilanz",
                    RegisterId = 15,
                    RegisterName = "Auswertungen"
                }
            );
            structure.Add("ASW",
                new DtvApiFolderRegister
                {
                    FolderId = 4,
                    FolderName = "Jahresabschluss /Bilanz",
                    RegisterId = 15,
                    RegisterName = "Auswertungen"
                }
            );
            structure.Add("EUR",
                new DtvApiFolderRegister
                {
                    FolderId = 4,
                    FolderName = "Jahresabschluss /Bilanz",
                    RegisterId = 15,
                    RegisterName = "Auswertungen"
                }
            );
            // KOR and ABE both map to register 13 in folder 4.
            structure.Add("KOR",
                new DtvApiFolderRegister
                {
                    FolderId = 4,
                    FolderName = "Jahresabschluss /Bilanz",
                    RegisterId = 13,
                    RegisterName = "Korrespondenz"
                }
            );
            structure.Add("ABE",
                new DtvApiFolderRegister
                {
                    FolderId = 4,
                    FolderName = "Jahresabschluss /Bilanz",
                    RegisterId = 13,
                    RegisterName = "Korrespondenz"
                }
            );
            
            // K01 to K12 all map to register 48 in folder 8, so the number in the key does not
            // change where the document is filed.
            structure.Add("K01",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K02",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K03",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K04",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K05",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K06",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K07",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K08",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K09",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K10",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K11",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            structure.Add("K12",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 48,
                    RegisterName = "Arbeitspapiere"
                }
            );
            // The register name Auswertungen also appears under folder 4 with id 15. Here it is id
            // 51 in folder 8, so the name alone does not identify a register.
            structure.Add("UST",
                new DtvApiFolderRegister
                {
                    FolderId = 8,
                    FolderName = "Finanzbuchhaltung",
                    RegisterId = 51,
                    RegisterName = "Auswertungen"
                }
            );
            
            // Folder 5 holds only this entry and Arbeitspapiere, and its folder name goes into the
            // share XML as is.
            structure.Add("Steuersoft",
                new DtvApiFolderRegister
                {
                    FolderId = 5,
                    FolderName = "Steuern",
                    RegisterId = 26,
                    RegisterName = "Steuererklärungen"
                }
            );
            
            // Register 25 differs from register 48 under folder 8, even though both registers have
            // the same name.
            structure.Add("Arbeitspapiere",
                new DtvApiFolderRegister
                {
                    FolderId = 5,
                    FolderName = "Steuern",
                    RegisterId = 25,
                    RegisterName = "Arbeitspapiere"
                }
            );
            
        }

        /// <summary>
        /// Initialized once when the type is first used, from the table of a throwaway instance.
        /// private set blocks reassignment, but the dictionary itself stays mutable and shared. A
        /// missing key makes the indexer throw KeyNotFoundException, so TryGetValue suits tags that
        /// may be absent.
        /// </summary>
        public static Dictionary <string,DtvApiFolderRegister> STRUCTURE { get; private set; } = new DtvFilingEtiquette().structure;

    }
}
