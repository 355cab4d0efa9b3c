/*
 * Starts the service once for a test collection and talks to it over HTTP. The constructor
 * prepares a fresh temp folder holding the sample Users.xml, picks a free port, runs start.sh with
 * these in its environment, and polls Login until a token comes back. Call and Login both go
 * through Send, which parses whatever body comes back, so error answers are read as JSON just like
 * successful ones. Answers rewrites the ERP data folder between tests, and Dispose stops the
 * process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace VendorSystemService.Tests
{
    /// <summary>Starts the service with start.sh on a free port, with an ERP data folder of its own.</summary>
    public sealed class ServiceFixture : IDisposable
    {
        private readonly Process _host;
        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
        /// <summary>
        /// A new GUID for each fixture keeps the data and work folders of separate runs apart.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "vendorsystem-" + Guid.NewGuid().ToString("N"));
        public string DataDir => Path.Combine(_root, "erp");
        public string BaseUrl { get; }
        /// <summary>
        /// This is the sample user's token from the first successful login. Call uses it by
        /// default.
        /// </summary>
        public string Token { get; }

        public ServiceFixture()
        {
            // Walks up from the test output folder until it reaches the folder that holds
            // start.sh. The sample Users.xml is copied from under that folder.
            string repo = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "start.sh"))) repo = Path.GetDirectoryName(repo);
            Directory.CreateDirectory(DataDir);
            File.Copy(Path.Combine(repo, "stubs", "sample", "Users.xml"), Path.Combine(DataDir, "Users.xml"));

            // Port 0 lets the OS choose a free port. Stopping the listener frees that port for the
            // service to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/VendorSystem.asmx/";

            var start = new ProcessStartInfo("bash", Path.Combine(repo, "start.sh")) { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["PORT"] = port.ToString();
            start.Environment["ERP_DATA"] = DataDir;
            start.Environment["WORK_DIR"] = Path.Combine(_root, "work");
            start.Environment["NO_BUILD"] = "1";
            _host = Process.Start(start);
            // The handlers run on other threads, so the log is locked. It collects both output
            // streams so they can be shown if the service fails to start.
            var log = new StringBuilder();
            _host.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            _host.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            _host.BeginOutputReadLine();
            _host.BeginErrorReadLine();

            // Polls every 500 ms. A Login that fails to connect throws, and a reply without
            // access_token casts to null, so in both cases the loop goes on.
            for (var until = DateTime.Now.AddMinutes(2); Token == null; Thread.Sleep(500))
            {
                // Gives up after two minutes or as soon as the process exits. Dispose is called
                // first because a constructor that throws leaves nothing for xUnit to dispose.
                if (DateTime.Now > until || _host.HasExited)
                {
                    Dispose();
                    throw new Exception("the service did not start:\n" + log);
                }
                try { Token = (string)Login("demo", "demo123")["access_token"]; } catch (Exception) { }
            }
        }

        public static string Basic(string user, string password) =>
            "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));

        public JsonNode Login(string user, string password) => Send(HttpMethod.Post, "Login", "{}", Basic(user, password));

        /// <summary>A call as the client makes it: JSON content, bearer token of the sample user unless another is given.</summary>
        public JsonNode Call(string method, string body = "{}", string query = "", HttpMethod verb = null, string auth = "")
            => Send(verb ?? HttpMethod.Get, method + query, body, auth == "" ? "Bearer " + Token : auth);

        /// <summary>
        /// The body is always sent as JSON content, even with GET. A null auth sends no
        /// Authorization header. The status code is not checked.
        /// </summary>
        private JsonNode Send(HttpMethod verb, string path, string body, string auth)
        {
            var request = new HttpRequestMessage(verb, BaseUrl + path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            if (auth != null) request.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);
            HttpResponseMessage response = _http.Send(request);
            return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Sets what the ERP stand-in answers: name.xml files in the data folder, replacing the others.</summary>
        public void Answers(params (string Name, string Xml)[] answers)
        {
            // Users.xml is kept so that logins keep working. Every other answer file is deleted,
            // so a test sees only the answers it gives.
            foreach (string file in Directory.GetFiles(DataDir, "*.xml").Where(f => Path.GetFileName(f) != "Users.xml"))
                File.Delete(file);
            foreach (var (name, xml) in answers)
                File.WriteAllText(Path.Combine(DataDir, name + ".xml"), xml);
        }

        public void Dispose()
        {
            // Sends SIGTERM, waits up to 20 seconds for the service to exit, and then deletes the
            // whole temp folder.
            Process.Start("kill", "-TERM " + _host.Id).WaitForExit();
            _host.WaitForExit(20000);
            Directory.Delete(_root, true);
        }
    }

    /// <summary>
    /// xUnit creates one ServiceFixture for all tests marked [Collection("service")] and disposes
    /// it after the last of them.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }
}
