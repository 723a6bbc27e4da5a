/*
 * Resolves which API user to act as for a supervisor id. It searches the full user list for a
 * matching linked identity and falls back to a fixed default user resource.
 */
using System;
using System.Linq;
using DatevDocumentManagement.Classes;
using Newtonsoft.Json;

namespace DatevDocumentManagement.DtvApiManagement
{
    public class DtvUserManagement
    {
        private DtvHttp Http { get; set; }
        
        private string GetUsersUrl = "<DatevServer>/datev/api/iam/v1/Users";

        public DtvUserManagement(DtvHttp dtvHttp)
        {
            Http = dtvHttp;
            GetUsersUrl = GetUsersUrl.Replace("<DatevServer>", Http.Server);
        }

        public DtvUserResources GetDatevUserGuid(string jalleroSupervisorId)
        {
            var returnItem = new DtvUserResources();
            returnItem.Id = Http.Server.Equals("https://172.25.207.61:58452")
                ? "270a4754-eae8-4205-9ef2-bd094b8479b8"
                : "270a4754-eae8-4205-9ef2-bd094b8479b8";
            returnItem.UserSchema.linked_nuko_identity.value = "sa.datev";
            
            var dtvUser = new DtvUser(); 
            // A null or empty id skips the request and returns the default.
            if (!string.IsNullOrEmpty(jalleroSupervisorId))
            {
                // Left-pads with zeros to four characters, so 7 becomes 0007; longer ids are kept
                // as they are.
                while (jalleroSupervisorId.Length < 4)
                {
                    jalleroSupervisorId = "0" + jalleroSupervisorId;
                }

                var response = Http.HttpGet(GetUsersUrl ?? "");
                try
                {
                    // Renaming the schema URN key lets Json.NET map the extension object onto the
                    // UserSchema property.
                    var stringContent = response.Content.Replace("urn:ietf:params:scim:schemas:extension:datev:2.0:user", "UserSchema");
                    dtvUser =  JsonConvert.DeserializeObject<DtvUser>(stringContent);
                    if (dtvUser != null && dtvUser.Resources != null)
                    {
                        // The first resource whose linked identity ends with the padded id wins,
                        // ignoring case, so 0007 also matches a value ending in 10007.
                        var resItem = dtvUser.Resources.Where(res => 
                            res.UserSchema.linked_nuko_identity.value.EndsWith(jalleroSupervisorId, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                        // A match without an Id is ignored. Any exception above, such as null
                        // content or invalid JSON, keeps the default.
                        if (resItem != null && !string.IsNullOrEmpty(resItem.Id))
                        {
                            returnItem = resItem;
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
            return returnItem;
        }
    }
}
