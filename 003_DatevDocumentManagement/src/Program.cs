/*
 * Runs one transfer of a client's documents to the document server and reports the outcome through
 * the process exit code. Main reads the client settings as JSON from shared memory, or uses
 * built-in settings for the default window id, and looks the client up through GetClientFromDud
 * and the server. It then uploads either one file or every eligible file under the configured sync
 * folders. The walk shares static state: CurrentYear comes from numeric folder names and is
 * restored after each subfolder, FileExtensions is switched per folder, and failed uploads gather
 * in PostFileError for a retry pass.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DatevDocumentManagement.Classes;
using DatevDocumentManagement.DtvApiManagement;

using RestSharp;
using NLog;
using Newtonsoft.Json;

namespace DatevDocumentManagement
{
    public class Program
    {
        #region Private Variables

        /// <summary>
        /// Logger names only label messages; the rules in Logging match every name, so the file a
        /// message reaches depends on its level, e.g. Debug from Logger goes to the debug file.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("TransferToDatev");
        private static readonly Logger DebugLogger = LogManager.GetLogger("TransferToDatevDebug");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("TransferToDatevError");
        /// <summary>
        /// ProcessFile checks this list case-insensitively; it is empty until Main assigns the
        /// complete list, and the folder walk swaps in the archive list for Archiv.
        /// </summary>
        internal static List<string> FileExtensions = new List<string>();
        /// <summary>
        /// The archive list is the complete list without the spreadsheet, .xml and .msg types.
        /// </summary>
        internal static List<string> FileExtensionsArchive = new List<string>() { ".pdf", ".pdfa", ".doc", ".docx", ".ppt", ".pptx", ".bmp", ".jpg", ".jpeg", ".png", ".rtf" };
        internal static List<string> FileExtensionsComplete = new List<string>() { ".pdf", ".pdfa", ".doc", ".docx", ".ppt", ".pptx", ".bmp", ".jpg", ".jpeg", ".png", ".xls", ".xlsx", ".xlsm", ".xlsxm", ".xml", ".msg", ".rtf" };

        /// <summary>
        /// Set only when a file fails its third attempt.
        /// </summary>
        internal static bool Posterror = false;
        /// <summary>
        /// Retry queue: TryPostFile adds a file on its first failure and removes it on success or
        /// final failure.
        /// </summary>
        internal static List<PostFile> PostFileError;
        internal static DtvUserManagement DatevUsrManagement;
        internal static DtvClientManagement DatevCliManagement;
        internal static DtvDocumentManagement DatevDocManagement;
        internal static DateTime Start;
        internal static int DocCntr;
        internal static CurClient CurrentClient;
        /// <summary>
        /// Partner window handle for WinMessaging and suffix of the shared memory name; taken from
        /// the first argument, which must parse as an int.
        /// </summary>
        internal static int JalleroWinID;
        public static MapMem MappedMem { get; set; }
        public static WinMessaging Messaging { get; set; }

        internal static string UnescapedJsonString;
        /// <summary>
        /// Year sent with each upload; "0" until a numeric folder name is met.
        /// </summary>
        internal static string CurrentYear;
        #endregion

        #region Main method
        static void Main(string[] args)
        {
            PostFileError = new List<PostFile>();
            Start = DateTime.Now;
            DocCntr = 0;
            Logging.InitializeLogging();

            if (args.Length == 0)
            {
                // Without an argument this id makes GetMemoryJsonValues use its built-in settings
                // instead of shared memory.
                JalleroWinID = 1251220;
            }
            else
            {
                JalleroWinID = int.Parse(args[0]);
            }

            try
            {
                GetMemoryJsonValues();
                // Uses only the last folder of the client root; a root ending in a folder named
                // "0" is refused below, and missing settings leave dirName empty.
                var dirName = CurrentClient != null ? new DirectoryInfo(CurrentClient.ClientRoot).Name : string.Empty;
                if (CurrentClient != null && !dirName.Equals("0"))
                {
                    var dudClient = new DudClient();
                    try
                    {
                        // The flag selects the production host when the settings name one
                        // particular server. If the call throws, the new DudClient above is kept
                        // and the check below passes; only a null result from deserialization
                        // takes the error branch.
                        dudClient = GetClientFromDud(CurrentClient.Client, CurrentClient.DatevEoNr, CurrentClient.DatevServer.Equals("https://172.25.207.61:58452"));
                    }
                    catch (Exception)
                    {
                    }
                    if (dudClient != null)
                    {
                        if (!string.IsNullOrEmpty(CurrentClient.Client) && !string.IsNullOrEmpty(CurrentClient.ClientRoot))
                        {
                            // Removes the client number from the root and adds A_Log, e.g.
                            // C:\data\1234 becomes C:\data\A_Log. If the first sync folder is
                            // Steuersoft the prefix is dropped, so DDMLog and DDMError end up
                            // relative to the working directory.
                            string dirRoot = Path.Combine(CurrentClient.ClientRoot.Replace(CurrentClient.Client, ""), "A_Log");
                            if (CurrentClient.SyncFolder.Count > 0 &&
                                CurrentClient.SyncFolder.FirstOrDefault().Name.Equals("Steuersoft"))
                            {
                                dirRoot = string.Empty;
                            }
                            // Info and error logs get one file per day named yyyyMMdd.log; the
                            // debug log keeps the name set in Logging.
                            string filename = DateTime.Today.ToString("yyyyMMdd") + ".log";
                            Logging.TransferToDatev.FileName = Path.Combine(dirRoot, "DDMLog", filename);
                            Logging.TransferToDatevError.FileName = Path.Combine(dirRoot, "DDMError", filename);
                        }

                        var dtvHttp = new DtvHttp(CurrentClient.DatevServer, CurrentClient.DatevUserToken);
                        DatevDocManagement = new DtvDocumentManagement(dtvHttp);
                        DatevUsrManagement = new DtvUserManagement(dtvHttp);
                        DatevCliManagement = new DtvClientManagement(dtvHttp);

                        // Values from the settings JSON win; the record from GetClientFromDud only
                        // fills in a missing supervisor or DatevEoNr.
                        if (string.IsNullOrEmpty(CurrentClient.ClientSupervisor)) {
                            CurrentClient.ClientSupervisor = dudClient.DudMandV.HasValue ? dudClient.DudMandV.ToString() : string.Empty;
                        }
                        CurrentClient.DatevEoNr = !string.IsNullOrEmpty(CurrentClient.DatevEoNr) ? CurrentClient.DatevEoNr : dudClient.DudDatevNr.ToString();

                        var dtvClient = DatevCliManagement.GetDatevClientByClientNumber(CurrentClient.DatevEoNr);
                        var supervisor = DatevUsrManagement.GetDatevUserGuid(CurrentClient.ClientSupervisor);
                        // DatevUserGuid is the user id that TryPostFile sends with every upload.
                        CurrentClient.DatevUserGuid = supervisor.Id;
                        CurrentClient.DatevUserLoginName = supervisor.UserSchema.linked_nuko_identity.value;

                        if (dtvClient != null && !string.IsNullOrEmpty(dtvClient.Id))
                        {
                            FileExtensions = FileExtensionsComplete;

                            CurrentClient.DatevClientGuid = dtvClient.Id;
                            // A root given without the client folder gets it appended, e.g.
                            // C:\data with client 1234 becomes C:\data\1234.
                            if (!CurrentClient.ClientRoot.Contains(CurrentClient.Client))
                            { CurrentClient.ClientRoot = Path.Combine(CurrentClient.ClientRoot, CurrentClient.Client); }
                            if (CurrentClient.TransferTyp.Equals("File"))
                            {
                                var directoryName = Path.GetDirectoryName(CurrentClient.FileName);
                                // The folder name selects the register: the first sync folder if
                                // any, otherwise the folder holding the file, e.g.
                                // C:\data\1234\Dokumente\a.pdf gives Dokumente.
                                var currentFolder = CurrentClient.SyncFolder.Count > 0 ? CurrentClient.SyncFolder.First().Name : directoryName.Substring(directoryName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                var folderRegister = GetDtvFolderRegister(currentFolder);

                                // A first failure returns false here and sets PostError; the retry
                                // loop below can still turn it into success for a File transfer.
                                if (ProcessFile(currentFolder, folderRegister, CurrentClient.FileName))
                                { SetExitCode(ProgramExitCodes.TransferSuccessfull); }
                                else
                                { SetExitCode(ProgramExitCodes.PostError); }
                            }
                            else if (CurrentClient.TransferTyp.Equals("Folder") ||
                                       CurrentClient.SyncFolder.Count > 0)
                            {
                                // Reached for type Folder, and for any type other than File once
                                // sync folders exist. CurrentYear is reset per folder so a year
                                // from one folder does not leak into the next.
                                foreach (var folder in CurrentClient.SyncFolder)
                                {
                                    CurrentYear = "0";
                                    //Additional handling for Steuersoft folder
                                    if (folder.Name.Equals("Steuersoft"))
                                    {
                                        // This walk does not switch FileExtensions, so it keeps
                                        // the list left by the previous sync folder, or else the
                                        // complete list.
                                        GetStSDirectoriesAndFiles(CurrentClient.ClientRoot);
                                    }
                                    else
                                    {
                                        FileExtensions = folder.Name.Equals("Archiv") ? FileExtensionsArchive : FileExtensionsComplete;
                                        GetDirectoriesAndFiles(Path.Combine(CurrentClient.ClientRoot, folder.Name));
                                    }
                                }
                                // Set even if single uploads failed; those surface through the
                                // retry pass and Posterror after the loop.
                                SetExitCode(ProgramExitCodes.TransferSuccessfull);
                            }
                            else
                            {
                                Logger.Error("Transfertyp wurde wohl falsch gesetzt.");
                                SetExitCode(ProgramExitCodes.OtherError);
                            }
                            bool success = true;
                            // Files that failed on their first attempt are retried here with their
                            // folder's year; TryPostFile removes each entry once it succeeds, reaches
                            // its third attempt or gets the "user with id" error, so the loop ends.
                            // A single file that succeeds on a retry ends the run with success.
                            while (PostFileError.Count > 0)
                            {
                                TryPostFile(PostFileError[0], out success, PostFileError[0].Year);
                                if (success && CurrentClient.TransferTyp.Equals("File")) { SetExitCode(ProgramExitCodes.TransferSuccessfull); }
                            }
                        }
                        else
                        {
                            Logger.Error(CurrentClient.Client + ": 77 Der Datev EO Mandant konnte nicht ermittelt werden!");
                            SetExitCode(ProgramExitCodes.ClientCouldNotBeDetermined);
                        }
                    }
                    else
                    {
                        Logger.Error(CurrentClient.Client + ": 77 Der Dud Mandant konnte nicht ermittelt werden!");
                        SetExitCode(ProgramExitCodes.ClientCouldNotBeDetermined);
                    }
                }
                else
                {
                    if (dirName.Equals("0")) { Logger.Error("88 0er Mandant darf nicht übertragen werden!"); }
                    else { Logger.Error("88 Die Mandanteninformationen konnten nicht gelesen werden."); }
                    SetExitCode(ProgramExitCodes.DataCouldNotBeRead);
                }
            }
            catch (Exception ex)
            {
                // Details go to the Debug level, so they land in the debug log rather than the
                // error log.
                Logger.Debug("Message: " + ex.Message);
                Logger.Debug($"Data: {ex.Data}");
                Logger.Debug("Stack: " + ex.StackTrace);
                SetExitCode(ProgramExitCodes.OtherError);
            }

            // Checked after everything else, so a file that failed all its attempts turns any
            // earlier exit code into PostError.
            if (Posterror)
            {
                SetExitCode(ProgramExitCodes.PostError);
            }

            var stop = DateTime.Now;
            var duration = stop - Start;
            // Prints TimeSpan components, e.g. a run of 3725 seconds shows 0 Tage 1h 2m 5s.
            DebugLogger.Debug(string.Format("Anzahl Dokumente: {0}; Laufzeit: {1} Tage {2}h {3}m {4}s; ExitCode: {5}", DocCntr, duration.Days, duration.Hours, duration.Minutes, duration.Seconds, Environment.ExitCode));
        }
        #endregion

        internal static void SetExitCode(ProgramExitCodes exitCode)
        {
            Environment.ExitCode = (int)exitCode;
        }

        #region Processing methods
        internal static void GetMemoryJsonValues()
        {
            string jsonValues = string.Empty;
            UnescapedJsonString = string.Empty;
            if (JalleroWinID == 1251220)
            {
                jsonValues = "{\"DatevServer\":\"https://172.25.207.61:58452\",\"DatevUserToken\":\"<DATEV_USER_TOKEN>\",\"Client\":\"5102235\",\"DatevEoNr\":\"155703\",\"ClientSupervisor\":\"5008\",\"ClientRoot\":\"c:\\fib\\0\\\",\"SyncFolder\": [{ \"Name\":\"Archiv\" },{ \"Name\":\"Dokumente\" }]}";
            }
            else
            {
                Messaging = new WinMessaging(JalleroWinID);
                // The memory name is Mem plus the window id, e.g. Mem4711.
                MappedMem = new MapMem($"Mem{JalleroWinID}");
                jsonValues = MappedMem.ReadMappedMemory();
                // Writing an empty message sets the stored byte count to 0, so a second read of
                // the same memory returns an empty string.
                MappedMem.WriteMappedMemory("");
            }
            // First turns each escaped quote \" into a plain quote, then doubles every remaining
            // backslash so Windows paths stay valid JSON, e.g. c:\data becomes c:\\data and parses
            // back to c:\data.
            UnescapedJsonString = jsonValues.Replace("\\\"", "\"").Replace("\\", "\\\\");
            // The user token is masked before the settings reach the debug log.
            DebugLogger.Debug(Regex.Replace(UnescapedJsonString, "(\"DatevUserToken\"\\s*:\\s*\")[^\"]*", "$1***"));
            CurrentClient = JsonConvert.DeserializeObject<CurClient>(UnescapedJsonString);
        }

        private static void GetDirectoriesAndFiles(string rootFolder)
        {
            if (Directory.Exists(rootFolder))
            {
                long folderYear = 0;
                var currentFolder = rootFolder.Substring(rootFolder.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                // Only folders named as a number or as a key of DtvFilingEtiquette.STRUCTURE are
                // entered; any other folder and everything below it are skipped.
                if (!long.TryParse(currentFolder, out folderYear) && !DtvFilingEtiquette.STRUCTURE.ContainsKey(currentFolder)) { return; }
                // A numeric name becomes the year for this folder's files and subfolders, e.g.
                // Dokumente\2021 sets 2021.
                if (long.TryParse(currentFolder, out folderYear)) { CurrentYear = folderYear.ToString(); }
                // Saved before recursing and restored after each subfolder, so a year found deeper
                // reaches neither its siblings nor this folder's own files.
                var year = CurrentYear;

                string[] subfolders = (currentFolder.Equals("Archiv", StringComparison.OrdinalIgnoreCase)) ?
                                        Directory.GetDirectories(rootFolder, "????") : Directory.GetDirectories(rootFolder);
                foreach (string folder in subfolders)
                {
                    GetDirectoriesAndFiles(folder);
                    CurrentYear = year;
                }
                // Files are processed after all subfolders, under this folder's own name as
                // register key.
                GetFiles(rootFolder, currentFolder);
            }
        }

        /// <summary>
        /// Unlike GetDirectoriesAndFiles, it enters every subfolder whatever its name and files
        /// everything under the Steuersoft register; numeric folder names still set the year, saved
        /// and restored the same way.
        /// </summary>
        private static void GetStSDirectoriesAndFiles(string rootFolder)
        {
            long folderYear = 0;
            var currentFolder = "Steuersoft";
            var foldercheck = rootFolder.Substring(rootFolder.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            if (Directory.Exists(rootFolder))
            {
                if (long.TryParse(foldercheck, out folderYear)) { CurrentYear = folderYear.ToString(); }
                var year = CurrentYear;

                string[] subfolders = Directory.GetDirectories(rootFolder);
                foreach (string folder in subfolders)
                {
                    GetStSDirectoriesAndFiles(folder);
                    CurrentYear = year;
                }
                GetFiles(rootFolder, currentFolder);
            }
        }

        private static void GetFiles(string rootFolder, string currentFolder)
        {
            // Only a folder whose own name is Archiv forces year 0; its year subfolders pass their
            // own name and keep their year.
            if (currentFolder.Equals("Archiv")) { CurrentYear = "0"; }
            string[] files = Directory.GetFiles(rootFolder);
            // Looked up once per folder by the name passed in; with no matching key the register
            // is null and ProcessFile skips every file.
            var folderRegister = GetDtvFolderRegister(currentFolder);
            foreach (string file in files)
            {
                ProcessFile(currentFolder, folderRegister, file);
            }
        }

        /// <summary>
        /// Case-insensitive scan of all keys; with no match FirstOrDefault yields a default pair
        /// whose Value is null.
        /// </summary>
        private static DtvApiFolderRegister GetDtvFolderRegister(string currentFolder)
        { return DtvFilingEtiquette.STRUCTURE.FirstOrDefault(dfe => dfe.Key.Equals(currentFolder, StringComparison.OrdinalIgnoreCase)).Value; }

        private static bool ProcessFile(string currentFolder, DtvApiFolderRegister folderRegister, string file)
        {
            var success = true;
            var oldFileInfo = string.Empty;
            var fileInfo = new FileInfo(file);
            // Files with an unlisted extension, names starting with qr or ending in bmp, and
            // folders whose register has no name are skipped but still return true.
            if (FileExtensions != null && FileExtensions.Contains(fileInfo.Extension, StringComparer.OrdinalIgnoreCase))
            {
                var fileName = Path.GetFileName(file);
                if (!fileName.StartsWith("qr", StringComparison.OrdinalIgnoreCase) &&
                    !fileName.EndsWith("bmp", StringComparison.OrdinalIgnoreCase) &&
                    folderRegister != null &&
                    !string.IsNullOrEmpty(folderRegister.RegisterName))
                {
                    // For registers with FolderId 4 the file is first renamed on disk and the new
                    // path uploaded; if no rule applied or renaming failed, the original path is
                    // used.
                    if (folderRegister != null && folderRegister.FolderId.Equals(4))
                    {
                        oldFileInfo = DetermineNewFileName(file);
                        fileInfo = new FileInfo(!string.IsNullOrEmpty(oldFileInfo) ? oldFileInfo : file);
                    }
                    // success reflects only this attempt; a later successful retry from the queue
                    // does not change what this method returns.
                    TryPostFile(new PostFile() { FullName = fileInfo.FullName, Folder = currentFolder, FolderReg = folderRegister, Info = fileInfo, Year = CurrentYear }, out success, CurrentYear);
                    // Counts upload attempts, not successful uploads.
                    DocCntr++;
                }
            }
            return success;
        }

        /// <summary>
        /// Maps a PDF name to a fixed document name by the first matching rule, moves the file to
        /// that name in the same folder and returns the new full path; returns empty when nothing
        /// matches or anything throws.
        /// </summary>
        private static string DetermineNewFileName(string file)
        {
            var fileInfo = new FileInfo(file);
            string newFileName = string.Empty;
            var filename = Path.GetFileNameWithoutExtension(file);
            var dirname = Path.GetDirectoryName(file);

            try
            {
                if (string.IsNullOrEmpty(filename) || !fileInfo.Extension.Equals(".pdf")) { return string.Empty; }
                // Rules run in order and the first match wins, so eurkto must come before eur,
                // which also matches it. Rules cutting at the first dash keep the part before it,
                // e.g. ebilanz2021-x gives E-Bilanz-2021; a name with no dash throws inside
                // Substring and the method returns empty. Rules that append CurrentYear use the
                // value set by the folder walk.
                if (filename.ToLower().StartsWith("ebilanz")) { newFileName = filename.Substring(0, filename.IndexOf('-')).ToLower().Replace("ebilanz", "E-Bilanz-"); }
                else if (filename.ToLower().StartsWith("e-bilanz")) { newFileName = filename.ToLower().Replace("e-bilanz", ""); newFileName = newFileName.Substring(newFileName.IndexOf('-') + 1); newFileName = "E-Bilanz-" + newFileName.Substring(0, newFileName.IndexOf('-')) + "-Übertragungsprotokoll"; }
                else if (filename.ToLower().StartsWith("ebilkto")) { newFileName = filename.Substring(0, filename.IndexOf('-')).ToLower().Replace("ebilkto", "Kontenschreibung-"); }
                else if (filename.ToLower().Contains("-bmel-abschluss-")) { newFileName = "BMEL-Abschluss-" + CurrentYear; }
                else if (filename.ToLower().Contains("-bmel-abschlussmplausi")) { newFileName = "BMEL-AbschlussMPlausi-" + CurrentYear; }
                else if (filename.ToLower().Contains("-bmel-abschlussanalyse")) { newFileName = "BMEL-AbschlussAnalyse-" + CurrentYear; }
                else if (filename.ToLower().StartsWith("hgb-")) { newFileName = "Handelsrechtlicher Jahresabschluss-" + filename.Substring(filename.LastIndexOf('-') + 1); }
                else if (filename.ToLower().Contains("-jahresabschluss")) { newFileName = "Jahresabschluss-" + CurrentYear; }
                else if (filename.ToLower().Contains("-bwa")) { newFileName = "BWA-" + CurrentYear; }
                else if (filename.ToLower().Contains("-offenepostenliste")) { newFileName = "OffenePostenliste-" + CurrentYear; }
                else if (filename.ToLower().Contains("-saldenliste")) { newFileName = "Saldenliste-" + CurrentYear; }
                else if (filename.ToLower().StartsWith("eurkto")) { newFileName = filename.Substring(0, filename.IndexOf('-')).ToLower().Replace("eurkto", "Kontenschreibung-"); }
                else if (filename.ToLower().StartsWith("eur")) { newFileName = filename.Substring(0, filename.IndexOf('-')).ToLower().Replace("eur", "EÜR-"); }
                else if (filename.ToLower().StartsWith("euer")) { newFileName = "EÜR-" + CurrentYear + "-Übertragungsprotokoll"; }
                else if (filename.ToLower().Contains("-vollstaendigkeitserkl")) { newFileName = "Vollstaendigkeitserkl-" + CurrentYear; }
                else if (filename.ToLower().StartsWith("ek-")) { newFileName = "USt-Erklärung-" + CurrentYear; }
                else if (filename.ToLower().StartsWith("usterkl")) { newFileName = "USt-Erklärung-" + CurrentYear + "-Freizeichnungsdokument"; }
                else if (filename.ToLower().StartsWith("ustva")) { newFileName = filename.Substring(0, filename.IndexOf('-')).ToLower().Replace("ustva", "USt-VA-Übertragungsprotokoll-"); var suffix = newFileName.Substring(0, newFileName.Length - 2); var yearqu = newFileName.Substring(newFileName.Length - 2); if (yearqu.StartsWith("4")) { yearqu = "Q" + yearqu.Substring(1); } newFileName = suffix + "-" + yearqu; }

                if (!string.IsNullOrEmpty(newFileName))
                {
                    var counter = 1;
                    string newFile = newFileName;
                    // An existing target gets a counter suffix starting at 2, e.g. BWA-2021.pdf
                    // taken leads to BWA-2021_2.pdf, then _3.
                    while (File.Exists(Path.Combine(dirname, (newFileName + fileInfo.Extension))))
                    { newFileName = string.Format("{0}_{1}", newFile, ++counter); }
                    newFileName = Path.Combine(dirname, newFileName + fileInfo.Extension);
                    // After the move the old path no longer exists, so the caller must upload the
                    // returned path.
                    fileInfo.MoveTo(newFileName);
                }
                return newFileName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Posts a file once. An "user with id" error jumps the counter to 4, so that file is
        /// neither queued nor counted as failed, and a queued one leaves the queue. A first failure
        /// queues the file for a retry; the third attempt marks the run as failed.
        /// </summary>
        private static void TryPostFile(PostFile file, out bool success, string year = null)
        {
            success = true;
            IRestResponse response = DatevDocManagement.PostNewDocument(CurrentClient, file.Info, CurrentClient.DatevUserGuid, file.FolderReg, year);

            if (response.Content.ToLower().Contains("error_description") && response.Content.ToLower().Contains("user with id"))
            {
                DebugLogger.Debug(response.Content);
                file.TryPostCntr = 3;
                // Remove does nothing for a file not yet queued, such as on its first attempt.
                PostFileError.Remove(file);
                success = false;
            }

            file.TryPostCntr++;

            // OK and Continue both count as success; only OK allows deleting the local file.
            if (response.StatusCode.Equals(System.Net.HttpStatusCode.OK) || response.StatusCode.Equals(System.Net.HttpStatusCode.Continue))
            {
                if (response.StatusCode.Equals(System.Net.HttpStatusCode.OK)) { Logger.Info("Die Datei \"" + file.FullName + "\" wurde erfolgreich in das Datev DMS übertragen."); }
                else { Logger.Info("Die Datei \"" + file.FullName + "\" wurde in den Datev DIMP Ordner übertragen und wird um 22:00 Uhr ins Datev DMS importiert."); }

                PostFileError.Remove(file);
                try
                {
                    // Files from a Steuersoft sync folder are kept unless their path contains
                    // DatevFormulare; every other file is deleted after upload.
                    if ((!file.Folder.Equals("Steuersoft") || file.FullName.Contains("DatevFormulare")) && response.StatusCode.Equals(System.Net.HttpStatusCode.OK)) { File.Delete(file.FullName); }
                }
                catch (Exception ex)
                {
                    DebugLogger.Debug("Die Datei \"" + file.FullName + "\" konnte nicht gelöscht werden:");
                    DebugLogger.Debug(ex.Message ?? "");
                }
                success = true;
            }
            else if (file.TryPostCntr == 1)
            {
                // First failure: the file is queued. A failing retry raises the counter to 2,
                // which no branch handles, so the file stays at the head of the queue and Main
                // calls again.
                PostFileError.Add(file);
                success = false;
            }
            else if (file.TryPostCntr == 3)
            {
                // Third failed attempt: the run is marked failed and the file leaves the queue, so
                // the retry loop in Main can end.
                Posterror = true;
                DebugLogger.Debug("Die Datei \"" + file.FullName + "\" konnte nicht in das Datev DMS übertragen werden: ");
                DebugLogger.Debug(response.Content ?? "");
                PostFileError.Remove(file);
                success = false;
            }
        }

        private static DudClient GetClientFromDud(string clientNr, string datevEoNr, bool prod)
        {
            // The test host is used unless Main sees the production server address; datevEoNr
            // takes priority over the jallero number.
            string url = "http://dud-test.example:8080/api/TransferToDatev?" + (!string.IsNullOrEmpty(datevEoNr) ? "datevEoNr=" + datevEoNr : "jalleroNr=" + clientNr);
            if (prod) { url = "http://dud.example:8080/api/TransferToDatev?" + (!string.IsNullOrEmpty(datevEoNr) ? "datevEoNr=" + datevEoNr : "jalleroNr=" + clientNr); }

            var dudClient = new RestClient(url);
            var dudRequest = new RestRequest(Method.GET);
            // The body is deserialized whatever the status code; a null result makes Main report
            // the client as not found.
            var dudResponse = dudClient.Execute(dudRequest).Content;
            var dudCli = JsonConvert.DeserializeObject<DudClient>(dudResponse);

            return dudCli;
        }

        private static AudClient GetAudDMSSyncFlag(string clientNr, bool prod)
        {
            // Same host choice as GetClientFromDud, but the client number goes into the path
            // instead of a query parameter.
            string url = "http://dud-test.example:8080/api/TransferToDatev/" + clientNr;
            if (prod) { url = "http://dud.example:8080/api/TransferToDatev/" + clientNr; }
            var audClient = new RestClient(url);
            var audRequest = new RestRequest(Method.GET);
            var audResponse = audClient.Execute(audRequest).Content;
            var audCli = JsonConvert.DeserializeObject<AudClient>(audResponse);

            return audCli;
        }
        #endregion

    }
}
