/*
 * Gives each test collection one running copy of the application. The constructor deletes any
 * App_Data database files, starts run.sh from the repository root on two free loopback ports,
 * polls Values/Get until it answers, and then signs in as admin using the code and key from
 * Login/Get_VerifyCode. The ticket it gets is added by Send to every later request, together with
 * the CurrentRoleID header. Get and Post assert success and unwrap the JSON; Upload and Raw return
 * the response as is. The static helpers Sql, Xlsx and Rows need no running instance, and Dispose
 * stops the script.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SPR.WebAPI.Tests
{
    /// <summary>
    /// Starts the program as the README says (run.sh: nginx, fastcgi-mono-server4 and the stand-ins)
    /// on free ports with a fresh database built from db/, and signs in as the first administrator.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Computed once when the type is first used; the constructor and Sql both build paths from
        /// it.
        /// </summary>
        public static readonly string Root = FindRoot();
        readonly Process process;
        public readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };
        /// <summary>
        /// Stays null until the login finishes, so Send omits the Authorization header on the
        /// verify-code and login calls.
        /// </summary>
        public string Ticket;

        public ServerFixture()
        {
            // If App_Data does not exist, no files are deleted.
            foreach (string db in Directory.Exists(Path.Combine(Root, "App_Data")) ? Directory.GetFiles(Path.Combine(Root, "App_Data"), "*.db") : new string[0])
                File.Delete(db);
            // TCP port for the HTTP front; a second free port goes to the FastCGI backend.
            int port = FreePort();
            var start = new ProcessStartInfo("bash", "run.sh") { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["PORT"] = port.ToString();
            start.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
            process = Process.Start(start);
            // The output is read and discarded; the redirected pipes must be drained, or the child
            // process could block once a pipe buffer fills.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Client.BaseAddress = new Uri("http://127.0.0.1:" + port + "/api/");
            // Up to 120 attempts, with a one-second pause after each connection error, so about
            // two minutes. The loop ends without an error if the server never answers, and the
            // login below then fails.
            for (int i = 0; i < 120; i++)
            {
                try { if (Client.GetStringAsync("Values/Get").Result.Contains("value1")) break; }
                catch (Exception) { Thread.Sleep(1000); }
            }
            JObject code = Get("Login/Get_VerifyCode");
            // The verify code and its key are sent back exactly as issued, with admin/admin as the
            // credentials.
            JObject login = Post("Login/Post_Authenticate", new { userName = "admin", password = "admin", verifyCode = (string)code["data"]["CheckCode"], backendKey = (string)code["data"]["CheckKey"] });
            Ticket = (string)login["data"]["ticket"];
        }

        /// <summary>
        /// Runs SQL on the server's database db (SPR or UltimusDB) through the SQL Server stand-in,
        /// with the values args as @p0, @p1, ...: only for rows that the workflow engine or an outside
        /// system writes, and for reading what the program queues for them.
        /// </summary>
        public static DataTable Sql(string db, string sql, params object[] args)
        {
            // Opens a new connection for each call; the using block closes it when the table has
            // been read.
            using (var c = SPR.Stubs.SqlServer.SqlServerStandInFactory.Instance.CreateConnection())
            {
                // The file name is the database name plus .db under App_Data, for example
                // App_Data/UltimusDB.db.
                c.ConnectionString = "Data Source=" + Path.Combine(Root, "App_Data", db + ".db");
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = sql;
                // Each argument becomes @p plus its position, so the first is @p0.
                for (int i = 0; i < args.Length; i++) { var p = cmd.CreateParameter(); p.ParameterName = "@p" + i; p.Value = args[i]; cmd.Parameters.Add(p); }
                var t = new DataTable();
                // Inserts and updates still run through ExecuteReader and return an empty table.
                using (var r = cmd.ExecuteReader()) t.Load(r);
                return t;
            }
        }

        /// <summary>An .xlsx whose first sheet holds the rows, cells separated by commas.</summary>
        public static byte[] Xlsx(params string[] rows)
        {
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
            {
                // Cells are split on commas, so no cell text can contain one.
                var cells = rows[r].Split(',');
                // Reuses the row created for the row's first cell instead of replacing it.
                for (int c = 0; c < cells.Length; c++) (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(cells[c]);
            }
            var ms = new MemoryStream();
            book.Write(ms);
            return ms.ToArray();
        }

        /// <summary>The first sheet's rows (.xlsx or .xls), each as its cells' text joined by commas.</summary>
        public static List<string> Rows(byte[] xlsx)
        {
            // WorkbookFactory detects .xlsx or .xls from the content.
            var sheet = NPOI.SS.UserModel.WorkbookFactory.Create(new MemoryStream(xlsx)).GetSheetAt(0);
            // Only cells that exist are joined, so blank cells add no empty field.
            return Enumerable.Range(0, sheet.LastRowNum + 1).Select(i => string.Join(",", sheet.GetRow(i).Cells.Select(c => c.ToString()))).ToList();
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "run.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        static int FreePort()
        {
            // Port 0 asks the operating system for any free port; stopping the listener releases
            // it for the server.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Every request claims role 1; the Authorization header is added only once Ticket is set.
        /// </summary>
        HttpResponseMessage Send(HttpMethod method, string url, HttpContent content)
        {
            var request = new HttpRequestMessage(method, url) { Content = content };
            if (Ticket != null) request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Ticket);
            request.Headers.Add("CurrentRoleID", "1");
            return Client.SendAsync(request).Result;
        }

        /// <summary>The action's answer: the JSON string it returns, parsed.</summary>
        static JObject Parse(HttpResponseMessage response)
        {
            // The body is read before the assert, so a failure message shows the status code and
            // the server's text.
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, (int)response.StatusCode + " " + body);
            JToken token = JToken.Parse(body);
            // Actions usually return their JSON as a string literal, which is parsed a second
            // time; a plain object is used as it is.
            return token.Type == JTokenType.String ? JObject.Parse((string)token) : (JObject)token;
        }

        public JObject Get(string url) { return Parse(Send(HttpMethod.Get, url, null)); }

        public JObject Post(string url, object body)
        {
            // A string body is sent verbatim, which lets tests post "{}" or "null"; anything else
            // is serialized with Json.NET.
            return Parse(Send(HttpMethod.Post, url, new StringContent(body is string s ? s : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")));
        }

        /// <summary>Posts files as multipart/form-data, as the front end uploads them.</summary>
        public HttpResponseMessage Upload(string url, string fileName, byte[] data, object fields = null)
        {
            // Each property of fields becomes a text part with the property's name; the file
            // always goes in the part named "file".
            var form = new MultipartFormDataContent();
            if (fields != null)
                foreach (var p in JObject.FromObject(fields).Properties()) form.Add(new StringContent((string)p.Value), p.Name);
            form.Add(new ByteArrayContent(data), "file", fileName);
            return Send(HttpMethod.Post, url, form);
        }

        public HttpResponseMessage Raw(HttpMethod method, string url) { return Send(method, url, null); }

        public void Dispose()
        {
            // Sends SIGTERM to the bash process started by run.sh and waits up to 20 seconds;
            // errors are swallowed so disposal never throws.
            try { Process.Start("kill", "-TERM " + process.Id).WaitForExit(); process.WaitForExit(20000); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Every class marked [Collection("Server")] shares this one fixture, and xUnit runs the tests
    /// of a collection one after another.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
