/*
 * Files a local file in the document store over HTTP. PostNewDocument reads the file, uploads its
 * bytes to get a file id, then posts a metadata document that references that id, all through the
 * shared DtvHttp instance. On a 500 or 503 reply it writes an XML description to a network share
 * and moves the file there, and it reports a successful fallback with status Continue.
 * GetDocumentsByClientId is a separate read of one correspondence partner's documents.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml;
using DatevDocumentManagement.Classes;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using Directory = System.IO.Directory;
using File = System.IO.File;
namespace DatevDocumentManagement.DtvApiManagement
{
    public class DtvDocumentManagement
    { 
        private DtvHttp Http { get; set; }

        private static readonly Logger DebugLogger = LogManager.GetLogger("TransferToDatevDebug");

        /// <summary>
        /// Templates whose placeholder the constructor replaces with DtvHttp.Server, so the server
        /// string sits directly in front of the path.
        /// </summary>
        private string GetDocumentsUrl = "<DatevServer>/datev/api/dms/v2/documents?";
        private string PostDocumentsUrl = "<DatevServer>/datev/api/dms/v2/documents/";
        private string DocumentsFileUrl = "<DatevServer>/datev/api/dms/v2/document-files/";

        public DtvDocumentManagement(DtvHttp dtvHttp)
        {
            Http = dtvHttp;
            GetDocumentsUrl = GetDocumentsUrl.Replace("<DatevServer>", Http.Server);
            PostDocumentsUrl = PostDocumentsUrl.Replace("<DatevServer>", Http.Server);
            DocumentsFileUrl = DocumentsFileUrl.Replace("<DatevServer>", Http.Server);
        }

        public string GetDocumentsByClientId(string companyGuid)
        {
            // Returns the raw response body unparsed, whatever the status code.
            var res = Http.HttpGet(GetDocumentsUrl + "filter=correspondence_partner_guid eq " + companyGuid);
            return res.Content;
        }

        public IRestResponse PostNewDocument(CurClient currentClient, FileInfo fi, string datevUserGuid, DtvApiFolderRegister fr, string year = null)
        {
            var creaDt = fi.CreationTime.ToLocalTime().AddMinutes(-33).ToString("o");
            var lstWriteDt = fi.LastWriteTime.ToLocalTime().AddMinutes(-33).ToString("o");
            // The whole file is read into memory once, and the same bytes are uploaded below.
            var bytes = File.ReadAllBytes(fi.FullName);
            var MD5 = System.Security.Cryptography.MD5.Create();
            var hasheddata = MD5.ComputeHash(bytes);
            MD5.Dispose();

            var dman_class = new DtvApiClass();
            var dman_domain = new DtvApiDomain();
            var dman_user = new DtvApiUser(datevUserGuid);
            var dman_folder = new DtvApiFolder(fr.FolderId, fr.FolderName);
            var dman_register = new DtvApiRegister(fr.RegisterId, fr.RegisterName);
            // A non-null year other than "0" is used as given; otherwise the file's creation year
            // is used. So year "0" on a file created in year Y gives Y.
            var dman_document = new DtvApiDocument(
                dman_folder, dman_register, currentClient.DatevClientGuid, fi.Name, dman_class, dman_domain,
                dman_user, year != null && year != "0" ? year : fi.CreationTime.Year.ToString()
            );
            var dman_structItem = new DtvApiStructureItem(fi.Name);
            dman_document.structure_items.Add(dman_structItem);

            // The upload must come before the post, because the single structure item refers to
            // the returned file id. UploadSingleFile returns 0 when the upload fails, and that 0
            // is what the item then carries.
            var fileid = UploadSingleFile(bytes);
            dman_document.structure_items[0].document_file_id = fileid;
             
            var sendUrl = PostDocumentsUrl ?? "";
            var jsonReq = JsonConvert.SerializeObject(dman_document);
            
            IRestResponse resp = Http.HttpPost(sendUrl, jsonReq);
            
            // Only 500 and 503 trigger the share fallback; any other status is returned to the
            // caller as received.
            if (resp.StatusCode.Equals(HttpStatusCode.InternalServerError) ||
                resp.StatusCode.Equals(HttpStatusCode.ServiceUnavailable))
            {
                if (CopyFileToDIMP(dman_document, fi, currentClient))
                {
                    // A fresh response with status Continue (100) tells the caller the file went
                    // to the share. If the fallback fails, the original error response is
                    // returned.
                    resp = new RestResponse();
                    resp.StatusCode = HttpStatusCode.Continue;
                }
           }

            return resp;
        }

        /// <summary>
        /// Returns the id parsed from the upload response. It returns 0 when the status is 500,
        /// 404, 403 or 400, or when sending or parsing throws; any other status is parsed as a
        /// success.
        /// </summary>
        private int UploadSingleFile(byte[] fileBytes)
        {
            var returnId = 0;

            try
            {
                var resp = Http.UploadFile(DocumentsFileUrl, fileBytes);
                if (resp.StatusCode.Equals(HttpStatusCode.InternalServerError) ||
                    resp.StatusCode.Equals(HttpStatusCode.NotFound) ||
                    resp.StatusCode.Equals(HttpStatusCode.Forbidden) ||
                    resp.StatusCode.Equals(HttpStatusCode.BadRequest))
                {
                    return returnId;
                }

                var fileRes = JsonConvert.DeserializeObject<DtvApiDocumentFile>(resp.Content);
                returnId = fileRes.id;
                return returnId;
            }
            catch (Exception)
            {
                return returnId;
            }
        }

        /// <summary>
        /// Picks one of two share paths and credential pairs by checking the server string, copies
        /// through CopyFileToUswc and disposes the share object. Any exception from either branch
        /// turns into false.
        /// </summary>
        private bool CopyFileToDIMP(DtvApiDocument djsn, FileInfo fi, CurClient currentClient)
        {
            try
            {
                DebugLogger.Debug("Transfer File (" + fi.FullName + ") to DIMP");
                UncShareWithCredentials shareOS;
                if (Http.Server.Contains("217.61"))
                {
                    var DIMPFolder = @"\\172.25.217.61\DIMP";
                    var user = "svc_dimp_test@intranet.example";
                    var pwd = "<DIMP_TEST_PASSWORD>";
                    shareOS = CopyFileToUswc(djsn, fi, currentClient, DIMPFolder, user, pwd);
                }
                else
                {
                    var DIMPFolder = @"\\172.25.207.61\DIMP";
                    var user = "svc_dimp_prod@intranet.example";
                    var pwd = "<DIMP_PROD_PASSWORD>";
                    shareOS = CopyFileToUswc(djsn, fi, currentClient, DIMPFolder, user, pwd);
                }
                shareOS.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static UncShareWithCredentials CopyFileToUswc(DtvApiDocument djsn, FileInfo fi, CurClient currentClient,
            string DIMPFolder, string user, string pwd)
        {
            // On success, ownership of the share object passes to the caller. On failure it is
            // disposed here before the exception is rethrown.
            var shareOS = new UncShareWithCredentials(DIMPFolder, user, pwd);
            try
            {
                XmlDocument doc = CreateDIMPXmlFile(djsn, fi, currentClient);
                // The XML is written before the move, so a failed move leaves the XML on the
                // share. For Invoice.pdf and number 12345, the share receives
                // DIMP_Invoice_12345.xml and Invoice.pdf, and the source path no longer exists.
                doc.Save(Path.Combine(DIMPFolder,
                    "DIMP_" + Path.GetFileNameWithoutExtension(fi.FullName) + "_" + currentClient.DatevEoNr + ".xml"));
                File.Move(fi.FullName, Path.Combine(DIMPFolder, fi.Name));
            }
            catch (Exception)
            {
                shareOS.Dispose();
                throw;
            }
            return shareOS;
        }

        private static XmlDocument CreateDIMPXmlFile(DtvApiDocument djsn, FileInfo fi, CurClient currentClient)
        {
            // Stammakte becomes Stamm and Dauerakte becomes DA, compared in lowercase; any other
            // folder name is written unchanged.
            string folder = djsn.folder.name.ToLower().Equals("stammakte")
                ? "Stamm"
                : djsn.folder.name.ToLower().Equals("dauerakte")
                    ? "DA"
                    : djsn.folder.name;
            // Built as single-quoted JSON, which Json.NET accepts; JsonConvert.ToString with a
            // quote character quotes and escapes each value. In the conversion, the ?xml key
            // becomes the declaration and @ keys become attributes of DimpDocument. The one-item
            // DateiListe array yields one DateiListe element that holds Datei.
            var xmlstr =
                @"{'?xml': { '@version': '1.0', '@encoding': 'utf-8' },"
                + "'DimpDocument': { '@format': 'Dimp', '@version': '1', " +
                @"'AblageBereich': 'Mandanten','AblageNummer': " + JsonConvert.ToString(currentClient.DatevEoNr, '\'') + @"," +
                @"'AblageOrdner': " + JsonConvert.ToString(folder, '\'') + @"," +
                @"'AblageRegister': " + JsonConvert.ToString(djsn.register.name, '\'') + @"," +
                @"'Beschreibung': " + JsonConvert.ToString(fi.Name, '\'') + @"," +
                @"'Bearbeiter': " + JsonConvert.ToString(currentClient.DatevUserLoginName, '\'') + @"," +
                @"'Dokumentklasse': 'Dokument'," +
                @"'Status': 'erledigt'," +
                @"'DateiListe': [{" +
                @" 'Datei': " + JsonConvert.ToString(fi.Name, '\'') +
                @"}]," +
                @"'Jahr': " + JsonConvert.ToString(djsn.year, '\'') + @"," +
                @"'Guid': '" + Guid.NewGuid() + "'" +
                @"}}";
            // A new Guid is generated on every call, so two fallbacks of the same file carry
            // different Guid values.
            var doc = JsonConvert.DeserializeXmlNode(xmlstr);
            return doc;
        }
    }
}
