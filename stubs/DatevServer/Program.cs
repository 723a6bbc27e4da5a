// Stand-in for the DATEV DMS and DUD services that 003 calls: master data from a JSON file, what is posted kept in a store folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DatevServer
{
    public static class Program
    {
        static JObject Data;
        static string Store;
        static bool DmsDown;
        static HashSet<string> Refused;

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: DatevServer <port> <masterdata.json> <store folder> [--dms-down|--busy-once]");
                return 2;
            }
            Data = JObject.Parse(File.ReadAllText(args[1]));
            Store = Directory.CreateDirectory(args[2]).FullName;
            DmsDown = args.Contains("--dms-down");
            Refused = args.Contains("--busy-once") ? new HashSet<string>() : null;
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://*:{args[0]}/");
            listener.Start();
            Console.WriteLine($"DatevServer listening on port {args[0]}, store {Store}" + (DmsDown ? ", DMS down" : "") + (Refused != null ? ", busy once per document" : ""));
            while (true)
            {
                var context = listener.GetContext();
                try { Handle(context.Request, context.Response); }
                catch (Exception ex) { Answer(context.Response, 500, new JObject { ["error"] = "server_error", ["error_description"] = ex.Message }); }
            }
        }

        static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            // A request sent to this server as a proxy carries an absolute URI: the path alone routes it.
            var path = request.Url.AbsolutePath.TrimEnd('/');
            Console.WriteLine($"{request.HttpMethod} {request.RawUrl}");
            if (path.StartsWith("/datev/") && !(request.Headers["Authorization"] ?? "").StartsWith("Basic "))
            {
                Answer(response, 401, new JObject { ["error"] = "unauthorized", ["error_description"] = "Basic authorization required" });
                return;
            }
            if (request.HttpMethod == "GET" && path == "/datev/api/master-data/v1/clients")
            {
                var number = Regex.Match(request.QueryString["filter"] ?? "", @"number\s+eq\s+(\S+)").Groups[1].Value;
                Answer(response, 200, new JArray(Data["clients"].Where(c => (string)c["number"] == number)));
            }
            else if (request.HttpMethod == "GET" && path == "/datev/api/iam/v1/Users")
            {
                var users = (JArray)Data["users"];
                Answer(response, 200, new JObject { ["total_results"] = users.Count, ["Resources"] = users });
            }
            else if (request.HttpMethod == "POST" && path == "/datev/api/dms/v2/document-files")
            {
                var bytes = ReadBody(request);
                if (bytes.Length == 0)
                {
                    Answer(response, 400, new JObject { ["error"] = "invalid_request", ["error_description"] = "the file is empty" });
                    return;
                }
                int id;
                lock (Data)
                {
                    id = Directory.GetFiles(Store, "*.bin").Length + 1;
                    File.WriteAllBytes(Path.Combine(Store, id + ".bin"), bytes);
                }
                Answer(response, 200, new JObject { ["id"] = id });
            }
            else if (request.HttpMethod == "POST" && path == "/datev/api/dms/v2/documents")
            {
                if (DmsDown)
                {
                    Answer(response, 503, new JObject { ["error"] = "service_unavailable", ["error_description"] = "the DMS is not available" });
                    return;
                }
                var document = JObject.Parse(Encoding.UTF8.GetString(ReadBody(request)));
                if (Refused != null && Refused.Add((string)document["description"]))
                {
                    Answer(response, 429, new JObject { ["error"] = "too_many_requests", ["error_description"] = "the DMS is busy, try again" });
                    return;
                }
                var error = CheckDocument(document);
                if (error != null)
                {
                    Answer(response, 400, new JObject { ["error"] = "invalid_request", ["error_description"] = error });
                    return;
                }
                var fileId = (int)document["structure_items"][0]["document_file_id"];
                document["id"] = Guid.NewGuid().ToString();
                File.WriteAllText(Path.Combine(Store, fileId + ".json"), document.ToString());
                Answer(response, 200, document);
            }
            else if (request.HttpMethod == "GET" && path == "/api/TransferToDatev")
            {
                var datevEoNr = request.QueryString["datevEoNr"];
                var jalleroNr = request.QueryString["jalleroNr"];
                var record = Data["dud"].FirstOrDefault(d => datevEoNr != null ? (string)d["DudDatevNr"] == datevEoNr : (string)d["DudJalleroNr"] == jalleroNr);
                if (record == null) { Answer(response, 404, null); }
                else { Answer(response, 200, record); }
            }
            else
            {
                Answer(response, 404, null);
            }
        }

        /// <summary>The reason a document is refused, or null when its client, files and user are known.</summary>
        static string CheckDocument(JObject document)
        {
            var client = (string)document["correspondence_partner_guid"];
            if (!Data["clients"].Any(c => (string)c["id"] == client))
                return $"client with guid {client} not found";
            var items = document["structure_items"] as JArray;
            if (items == null || items.Count == 0)
                return "the document has no structure items";
            foreach (var item in items)
            {
                var fileId = (int?)item["document_file_id"] ?? 0;
                if (!File.Exists(Path.Combine(Store, fileId + ".bin")))
                    return $"document file with id {fileId} not found";
            }
            var user = (string)document["user"]?["id"];
            if (!Data["users"].Any(u => (string)u["id"] == user))
                return $"user with id {user} not found";
            return null;
        }

        static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        static void Answer(HttpListenerResponse response, int status, JToken body)
        {
            response.StatusCode = status;
            var bytes = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            response.ContentType = "application/json;charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
