/*
 * Holds one client's transfer settings as strings, plus a list of Folder entries that each carry
 * only a name.
 */
using System.Collections.Generic;

namespace DatevDocumentManagement.Classes
{
    public class CurClient
    {
        public string TransferTyp { get; set; }
        public string DatevServer { get; set; }
        public string DatevUserToken { get; set; }
        public string Client { get; set; }
        public string ClientRoot { get; set; }
        public string FileName { get; set; }
        public string DatevEoNr { get; set; }
        public string DatevClientGuid { get; set; }
        public string DatevUserGuid { get; set; }
        public string DatevUserLoginName { get; set; }
        public string ClientSupervisor { get; set; }
        public string ClientSubject { get; set; }

        public List<Folder> SyncFolder { get; set; }
        /// <summary>
        /// Sets most strings to empty and creates an empty SyncFolder list, so callers can read
        /// them without null checks; DatevUserToken and ClientSubject are not set here and stay
        /// null until assigned.
        /// </summary>
        public CurClient()
        {
            TransferTyp = string.Empty;
            DatevServer = string.Empty;
            Client = string.Empty;
            ClientRoot = string.Empty;
            FileName = string.Empty;
            DatevEoNr = string.Empty;
            DatevClientGuid = string.Empty;
            DatevUserGuid = string.Empty;
            DatevUserLoginName = string.Empty;
            ClientSupervisor = string.Empty;
            SyncFolder = new List<Folder>();
        }
    }
    /// <summary>
    /// Name stays null until assigned, because the constructor sets nothing.
    /// </summary>
    public class Folder
    {
        public string Name { get; set; }
        public Folder()
        {
        }
    }
}
