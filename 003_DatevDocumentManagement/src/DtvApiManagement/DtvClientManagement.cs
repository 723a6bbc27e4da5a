/*
 * Looks up one master-data client by its number through the shared DtvHttp; the constructor
 * inserts the server address into the URL once.
 */
using Newtonsoft.Json;

namespace DatevDocumentManagement.DtvApiManagement
{
    public class DtvClientManagement
    {
        private string GetClientsUrl = "<DatevServer>/datev/api/master-data/v1/clients?";
        private DtvHttp Http { get; set; }

        public DtvClientManagement(DtvHttp dtvHttp)
        {
            Http = dtvHttp;
            GetClientsUrl = GetClientsUrl.Replace("<DatevServer>", Http.Server);
        }

        public Classes.DtvClient GetDatevClientByClientNumber(string clientNumber)
        {
            var dtvClient = new Classes.DtvClient();
            var clientResponse = Http.HttpGet(GetClientsUrl + "filter=number eq " + clientNumber);
            // The body is a JSON array; stripping its brackets lets a one-element result parse as
            // a single object, and a parse failure returns the empty DtvClient created above.
            try
            { dtvClient = JsonConvert.DeserializeObject<Classes.DtvClient>(clientResponse.Content.Replace("[", "").Replace("]", "")); }
            catch (System.Exception)
            { }
            return dtvClient;
        }
    }
}
