/*
 * Defines the data shapes exchanged with the document and user APIs, plus local client records.
 * DtvApiDocument and its nested folder, register, class, domain, state, user and structure-item
 * objects are serialized by Json.NET into the body of a document post, so property names double as
 * JSON keys. DtvApiDocumentFile is read back from a file upload. The types in the DUD region
 * receive the deserialized user list that is searched for a linked identity value. Constructors
 * fill strings and nested objects with empty values, so callers can read them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;

namespace DatevDocumentManagement.Classes
{
    /// <summary>
    /// Client record whose four strings start empty rather than null, so reading one before it is
    /// assigned yields an empty string.
    /// </summary>
    public class AudClient
    {
        public string AudDatevNr { get; set; }
        public string AudDMS { get; set; }
        public string AudSts { get; set; }
        public string AudBetreuer1 { get; set; }

        public AudClient()
        {
            AudDatevNr = string.Empty;
            AudDMS = string.Empty;
            AudSts = string.Empty;
            AudBetreuer1 = string.Empty;
        }
    }

    /// <summary>
    /// Receives the upload response; UploadSingleFile keeps only id, which becomes the structure
    /// item's document_file_id.
    /// </summary>
    public class DtvApiDocumentFile
    {
        public int id { get; set; }
    }

    public class DtvApiState
    {
        public string name { get; set; }
        public int id { get; set; }
    }

    public class DtvClient
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Differing_Name { get; set; }
        public string Number { get; set; }
        public string Establishment_Id { get; set; }
        public string Establishment_Short_Name { get; set; }
        public string Functional_Area_Id { get; set; }
        public string Functional_Area_Short_Name { get; set; }
        public string Organization_Id { get; set; }
        public string Organization_Name { get; set; }
        public string Legal_Person_Id { get; set; }
        public string Natural_Person_Id { get; set; }
    }

    /// <summary>
    /// Metadata for one document post. Property names are serialized as written, so the lowercase
    /// snake-case keys and the capitalised Class key reach the JSON unchanged.
    /// </summary>
    public class DtvApiDocument
    {
        public string application { get; set; }
        public DtvApiFolder folder { get; set; }
        public DtvApiRegister register { get; set; }
        public DtvApiClass Class { get; set; }
        public string correspondence_partner_guid { get; set; }
        public string description { get; set; }
        public DtvApiDomain domain { get; set; }
        public string keywords { get; set; }
        public DtvApiState state { get; set; }
        public DtvApiUser user { get; set; }
        public List<DtvApiStructureItem> structure_items { get; set; }
        public string year { get; set; }

        public DtvApiDocument(DtvApiFolder dtvApiFold, DtvApiRegister dtvApiReg, string corrPartnerGuid, string desc,
            DtvApiClass dtvApiclass, DtvApiDomain dtvApiDom,
            DtvApiUser dtvApiUsr, string docYear)
        {
            // Every document is sent with the same application name, empty keywords and state id
            // 6, which matches the 'erledigt' status written by the share fallback XML.
            application = "DMSConnect";
            folder = dtvApiFold;
            register = dtvApiReg;
            Class = dtvApiclass;
            correspondence_partner_guid = corrPartnerGuid;
            description = desc;
            domain = dtvApiDom;
            keywords = String.Empty;
            state = new DtvApiState {id = 6, name = "erledigt"};
            user = dtvApiUsr;
            // Starts empty; PostNewDocument adds exactly one item and then sets its file id
            // through index 0.
            structure_items = new List<DtvApiStructureItem>();
            year = docYear;
        }
    }

    public class DtvApiFolder
    {
        public int id { get; set; }
        public string name { get; set; }

        public DtvApiFolder(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    public class DtvApiRegister
    {
        public int id { get; set; }
        public string name { get; set; }

        public DtvApiRegister(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    public class DtvApiClass
    {
        public int id { get; set; }
        public string name { get; set; }

        /// <summary>
        /// Default class used by PostNewDocument; it matches the fixed Dokumentklasse value in the
        /// share XML.
        /// </summary>
        public DtvApiClass()
        {
            id = 1;
            name = "Dokument";
        }

        public DtvApiClass(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    public class DtvApiDomain
    {
        public int id { get; set; }
        public string name { get; set; }

        /// <summary>
        /// Default domain used by PostNewDocument; it matches the fixed AblageBereich value in the
        /// share XML.
        /// </summary>
        public DtvApiDomain()
        {
            id = 1;
            name = "Mandanten";
        }

        public DtvApiDomain(int id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    public class DtvApiUser
    {
        public string id { get; set; }

        /// <summary>
        /// id holds the user GUID string passed in by the caller, unlike the numeric id fields of
        /// the sibling types.
        /// </summary>
        public DtvApiUser(string id)
        {
            this.id = id;
        }
    }

    public class DtvApiStructureItem
    {
        public string name { get; set; }
        public int counter { get; set; }
        public string creation_date { get; set; }
        public string last_modification_date { get; set; }
        public int type { get; set; }
        public int document_file_id { get; set; }

        public DtvApiStructureItem(string name)
        {
            // DateTime.Today is local midnight with Local kind, so ToLocalTime leaves it
            // unchanged. The round-trip format then gives the date with a zero time followed by
            // the local offset, as in yyyy-MM-ddT00:00:00.0000000+01:00.
            var timeNow = DateTime.Today.ToLocalTime().ToString("o");

            this.name = name;
            // Creation and modification share one timestamp, and counter and type are fixed at 1.
            // document_file_id stays 0 until PostNewDocument assigns the uploaded file's id.
            counter = 1;
            creation_date = timeNow;
            last_modification_date = timeNow;
            type = 1;
        }
    }
    /// <summary>
    /// One entry of the filing table in DtvFilingEtiquette. Entries that set only a folder leave
    /// RegisterId at 0 and RegisterName null, and PostNewDocument passes those values on unchanged.
    /// </summary>
    public class DtvApiFolderRegister
    {
        public int FolderId { get; set; }
        public string FolderName { get; set; }
        public int RegisterId { get; set; }
        public string RegisterName { get; set; }
        public string OldNaming { get; set; }
        public string NewNaming { get; set; }

        public DtvApiFolderRegister()
        {
        }
    }

    #region DUD

    public class DtvUser
    {
        public string total_results { get; set; }
        public List<DtvUserResources> Resources { get; set; }

        public DtvUser()
        {
            total_results = string.Empty;
            Resources = new List<DtvUserResources>();
        }
    }

    public class DtvUserResources
    {
        public string Id { get; set; }
        public string display_name { get; set; }
        /// <summary>
        /// The property is named UserSchema because GetDatevUserGuid renames the schema extension
        /// key in the raw JSON to UserSchema before deserializing.
        /// </summary>
        public LinkedUserVals UserSchema { get; set; }
        public User Name { get; set; }

        /// <summary>
        /// Nested objects start non-null, so the identity lookup in GetDatevUserGuid can read
        /// through them when the JSON lacks those members.
        /// </summary>
        public DtvUserResources()
        {
            Id = string.Empty;
            display_name = string.Empty;
            UserSchema = new LinkedUserVals();
            Name = new User();
        }
    }

    public class User
    {
        public string given_Name { get; set; }
        public string family_name { get; set; }

        public User()
        {
            given_Name = string.Empty;
            family_name = string.Empty;
        }
    }

    public class LinkedUserVals
    {
     public  nuko_identity linked_nuko_identity { get; set; }
     public  windows_identity linked_windows_identity { get; set; }   
     
        public LinkedUserVals()
        {
            linked_nuko_identity = new nuko_identity();
            linked_windows_identity = new windows_identity();
        }
    }

    public class nuko_identity
    {
        public string value { get; set; }
        public nuko_identity()
        {
            value = string.Empty;
        }
    }

    public class windows_identity
    {
        public string value { get; set; }
        public windows_identity()
        {
            value = string.Empty;
        }
    }

    public class DudClient
    {
        public int DudDatevNr { get; set; }
        public long? DudJalleroNr { get; set; }
        public int? DudMandV { get; set; }
    }

    #endregion
}
