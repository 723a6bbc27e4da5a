using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>The stand-in DATEV and DUD server on a free port of this machine, with the sample master data.</summary>
    public sealed class DatevServerFixture : IDisposable
    {
        readonly Process process;
        public Scratch Scratch { get; } = new Scratch();
        public int Port { get; }
        public string Store => Scratch["store"];

        public DatevServerFixture() : this(null) { }

        internal DatevServerFixture(string option)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var args = $"\"{Run.Exe("DatevServer.exe")}\" {Port} \"{Run.Exe("masterdata.json")}\" \"{Store}\"" + (option != null ? " " + option : "");
            process = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardOutput = true });
            var listening = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) => { if (e.Data?.Contains("listening") == true) listening.Set(); };
            process.BeginOutputReadLine();
            Assert.True(listening.Wait(30000), "DatevServer did not start");
        }

        /// <summary>The documents the DMS holds, by description.</summary>
        public Dictionary<string, JObject> Documents()
            => Directory.GetFiles(Store, "*.json").Select(f => JObject.Parse(File.ReadAllText(f))).ToDictionary(d => (string)d["description"]);

        /// <summary>Starts the program as the README does: through JalleroHost, with the request in the work folder.</summary>
        public (int Code, string Out, string Err) Transfer(string workDir, object request)
        {
            File.WriteAllText(Path.Combine(workDir, "request.json"), JObject.FromObject(request).ToString());
            var env = new Dictionary<string, string>
            {
                ["LD_LIBRARY_PATH"] = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/winapi/bin")),
                ["http_proxy"] = "http://127.0.0.1:" + Port,
            };
            return Run.Mono("JalleroHost.exe", workDir, env, Run.Exe("DatevDocumentManagement.exe"), "request.json");
        }

        public object Request(string type, string root, string client = "5102235", string eoNr = "155703", string file = null, string folder = null)
            => new
            {
                TransferTyp = type, DatevServer = "http://127.0.0.1:" + Port, DatevUserToken = "c2EuZGF0ZXY6c2VjcmV0", Client = client,
                DatevEoNr = eoNr, ClientSupervisor = eoNr == null ? null : "5008", ClientRoot = root, FileName = file,
                SyncFolder = folder == null ? new object[0] : new[] { new { Name = folder } },
            };

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
            Scratch.Dispose();
        }
    }

    public class DatevDocumentManagementTests : IClassFixture<DatevServerFixture>
    {
        readonly DatevServerFixture server;
        public DatevDocumentManagementTests(DatevServerFixture server) => this.server = server;

        static string Put(string path, string text = "data")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SingleFileIsStoredUnderItsFolderRegisterAndDeleted()
        {
            using (var scratch = new Scratch())
            {
                var root = scratch["clients/5102235"];
                var file = Put(Path.Combine(root, "Perso", "ausweis-single.pdf"));
                var result = server.Transfer(scratch.Dir, server.Request("File", root, file: file));

                Assert.Equal(11, result.Code);
                Assert.Contains("Mem4711 after the run: 0 bytes", result.Out);
                Assert.False(File.Exists(file));
                var document = server.Documents()["ausweis-single.pdf"];
                Assert.Equal("Kopie Personalausweis", (string)document["register"]["name"]);
                Assert.Equal("7d3c2e5a-1f0b-4c8e-9a61-2b5d8f0e4c11", (string)document["correspondence_partner_guid"]);
                Assert.Equal("5b1e9c47-2d8a-4f3e-b6c0-7a4d1e2f3c58", (string)document["user"]["id"]);
                Assert.Contains("ausweis-single.pdf", File.ReadAllText(Directory.GetFiles(scratch["clients/A_Log/DDMLog"]).Single()));
            }
        }

        [Fact]
        public void ArchivSyncFilesByYearAndKeyRenamesTaxPdfsAndSkipsOtherFolders()
        {
            using (var scratch = new Scratch())
            {
                var root = scratch["clients/5102235"];
                var bilanz = Put(Path.Combine(root, "Archiv", "2023", "BIL", "ebilanz2023-x.pdf"));
                var letter = Put(Path.Combine(root, "Archiv", "2022", "KOR", "brief-archiv.docx"));
                var skipped = Put(Path.Combine(root, "Archiv", "2023", "Privat", "privat-archiv.pdf"));
                var result = server.Transfer(scratch.Dir, server.Request("Folder", root, folder: "Archiv"));

                Assert.Equal(11, result.Code);
                var documents = server.Documents();
                Assert.Equal(("Auswertungen", "2023"), ((string)documents["E-Bilanz-2023.pdf"]["register"]["name"], (string)documents["E-Bilanz-2023.pdf"]["year"]));
                Assert.Equal(("Korrespondenz", "2022"), ((string)documents["brief-archiv.docx"]["register"]["name"], (string)documents["brief-archiv.docx"]["year"]));
                Assert.False(documents.ContainsKey("privat-archiv.pdf"));
                Assert.False(File.Exists(bilanz) || File.Exists(letter) || Directory.GetFiles(Path.GetDirectoryName(bilanz)).Any());
                Assert.True(File.Exists(skipped));
            }
        }

        [Fact]
        public void SteuersoftSyncFilesEverythingUnderSteuersoftAndKeepsOriginalsOutsideDatevFormulare()
        {
            using (var scratch = new Scratch())
            {
                var root = scratch["sts/5102236"];
                var kept = Put(Path.Combine(root, "2023", "est-sts.pdf"));
                var form = Put(Path.Combine(root, "DatevFormulare", "form-sts.xml"));
                var result = server.Transfer(scratch.Dir, server.Request("Folder", root, "5102236", "155704", folder: "Steuersoft"));

                Assert.Equal(11, result.Code);
                var documents = server.Documents();
                Assert.All(new[] { "est-sts.pdf", "form-sts.xml" }, name => Assert.Equal("Steuererklärungen", (string)documents[name]["register"]["name"]));
                Assert.True(File.Exists(kept));
                Assert.False(File.Exists(form));
            }
        }

        [Fact]
        public void DmsDownMovesTheFileIntoTheDimpShareBesideItsXml()
        {
            using (var down = new DatevServerFixture("--dms-down"))
            using (var scratch = new Scratch())
            {
                var file = Put(scratch["clients/5102235/Perso/pass-dimp.pdf"]);
                Assert.Equal(99, down.Transfer(scratch.Dir, down.Request("File", scratch["clients/5102235"], file: file)).Code);
                Assert.True(File.Exists(file));

                // The DIMP share \\172.25.207.61\DIMP is, on this machine, a folder of that literal name in the working folder.
                var dimp = Directory.CreateDirectory(scratch.Dir + "/" + @"\\172.25.207.61\DIMP").FullName;
                var result = down.Transfer(scratch.Dir, down.Request("File", scratch["clients/5102235"], file: file));

                Assert.Equal(11, result.Code);
                Assert.False(File.Exists(file));
                Assert.True(File.Exists(Path.Combine(dimp, "pass-dimp.pdf")));
                Assert.Contains("<AblageNummer>155703</AblageNummer>", File.ReadAllText(Path.Combine(dimp, "DIMP_pass-dimp_155703.xml")));
                Assert.Empty(down.Documents());
            }
        }

        [Fact]
        public void RefusedPostsAreRetriedWithTheirFolderYearAndARetriedSingleFileEndsWithSuccess()
        {
            using (var busy = new DatevServerFixture("--busy-once"))
            using (var scratch = new Scratch())
            {
                var root = scratch["clients/5102235"];
                Put(Path.Combine(root, "KOR", "2021", "KOR", "alt-busy.docx"));
                Put(Path.Combine(root, "KOR", "brief-busy.docx"));
                Assert.Equal(11, busy.Transfer(scratch.Dir, busy.Request("Folder", root, folder: "KOR")).Code);
                var documents = busy.Documents();
                Assert.Equal("2021", (string)documents["alt-busy.docx"]["year"]);
                Assert.Equal(DateTime.Now.Year.ToString(), (string)documents["brief-busy.docx"]["year"]);

                var file = Put(Path.Combine(root, "Perso", "ausweis-busy.pdf"));
                Assert.Equal(11, busy.Transfer(scratch.Dir, busy.Request("File", root, file: file)).Code);
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void RequestWithoutDatevNumberAndSupervisorTakesThemFromDud()
        {
            using (var scratch = new Scratch())
            {
                var root = scratch["clients/5102236"];
                var file = Put(Path.Combine(root, "Vertrag", "vertrag-dud.pdf"));
                var result = server.Transfer(scratch.Dir, server.Request("File", root, "5102236", null, file: file));

                Assert.Equal(11, result.Code);
                var document = server.Documents()["vertrag-dud.pdf"];
                Assert.Equal("c0a8f1d2-6e4b-4b7a-8d2c-93e15f7a0b22", (string)document["correspondence_partner_guid"]);
                Assert.Equal("5b1e9c47-2d8a-4f3e-b6c0-7a4d1e2f3c58", (string)document["user"]["id"]);
            }
        }

        [Fact]
        public void FailuresEndWithTheirExitCodes()
        {
            using (var scratch = new Scratch())
            {
                var root = scratch["clients/5102299"];
                Assert.Equal(88, server.Transfer(scratch.Dir, server.Request("File", scratch["clients/0"], "0", file: Put(scratch["clients/0/Perso/x.pdf"]))).Code);
                Assert.Equal(77, server.Transfer(scratch.Dir, server.Request("File", root, "5102299", "155799", file: Put(Path.Combine(root, "Perso", "x.pdf")))).Code);
                Assert.Contains("77", File.ReadAllText(Directory.GetFiles(scratch["clients/A_Log/DDMError"]).Single()));

                var empty = Put(scratch["clients/5102235/Perso/empty-fail.pdf"], "");
                Assert.Equal(99, server.Transfer(scratch.Dir, server.Request("File", scratch["clients/5102235"], file: empty)).Code);
                Assert.True(File.Exists(empty));
                Assert.Equal(0, server.Transfer(scratch.Dir, server.Request("Mail", scratch["clients/5102235"], file: empty)).Code);
            }
        }
    }
}
