/*
 * Wraps the three HTTP calls the API classes make: GET, JSON POST and binary upload. Each call
 * builds a new RestSharp client and request and adds Basic authorization from the stored token.
 * The management classes read Server to build their URLs.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using RestSharp;

namespace DatevDocumentManagement.DtvApiManagement
{
    public class DtvHttp
    {
       internal string Server { get; set; }
       private string UserToken { get; set; }

       public DtvHttp(string server, string userToken)
       {
           // Adds to the process-wide validation callback, so it affects every HTTPS connection in
           // the process, and each new instance adds another handler. A certificate is accepted
           // only when there are no policy errors.
           ServicePointManager.ServerCertificateValidationCallback +=
               (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
           Server = server;
           UserToken = userToken;
       }

       internal IRestResponse HttpGet(string getRequestUrl)
       {
           var client = new RestClient(getRequestUrl);
           var request = new RestRequest(Method.GET);
           
           // UserToken is prepended unchanged, so it must already be the encoded credential text.
           request.AddHeader("Authorization", "Basic " + UserToken);
           request.AddHeader("accept", "application/json;charset=utf-8");

           // Execute reports transport failures in the response instead of throwing, so callers
           // see them through the status.
           var response = client.Execute(request);
           return response;
       }

       internal IRestResponse HttpPost(string postRequestUrl, string postJsonRequest)
       {
           var client = new RestClient(postRequestUrl);
           var request = new RestRequest(Method.POST);
           
           request.AddHeader("Authorization", "Basic " + UserToken);
           request.AddHeader("content-type", "application/json;charset=utf-8");
           request.AddHeader("accept", "application/json;charset=utf-8");
           request.AddParameter("application/json; charset=utf-8", postJsonRequest ?? "", ParameterType.RequestBody);
           var response = client.Execute(request);
           return response;
       }

       internal IRestResponse UploadFile(string postRequestUrl, byte[] fileBytes)
       {
           var client = new RestClient(postRequestUrl);
           var request = new RestRequest(Method.POST);

           request.AddHeader("Authorization", "Basic " + UserToken);
           request.AddHeader("content-type", "application/octet-stream");
           request.AddHeader("accept", "application/json;charset=utf-8");
           // The byte array is sent unchanged as the request body.
           request.AddParameter("application/json; charset=utf-8", fileBytes, ParameterType.RequestBody);
           var response = client.Execute(request);
           return response;
       }
    }
}
