// Stands in for the outside HTTP services that the program calls at the 127.0.0.1 URLs of its
// Web.config appSettings: the sign-in service (E2ESSO), the order service (ETEServiceUrl: token
// login, SOInquiry, SPRSecondarySubmission), the list-price service (LPServiceUrl) and the product
// tech-data service (MVCBTechDataUrl). It answers only from what it was given: a PUT of a JSON
// object to a service's path adds its entries, key -> answer:
//   PUT /E2ESSO {"<ticket>": "<login id>"}; GET /E2ESSO?action=UpdateTicket|GetUser&ticketid=<ticket>
//   PUT <path> {"<key>": <answer>}; POST <path> with the key in the body's OrderNumber, F_SPR_Number
//   or F_SPR_NO gets the answer, an unknown key 404.
// The order service's .../Login answers a new token in the Token header; its requests (F_TYPE)
// want one.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace SPR.Stubs.Services
{
    public static class Services
    {
        static readonly ConcurrentDictionary<string, JToken> data = new ConcurrentDictionary<string, JToken>();
        static readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();

        /// <summary>Serves every 127.0.0.1 port that the appSettings of webConfig name, until killed.</summary>
        public static void Run(string webConfig)
        {
            var listener = new HttpListener();
            foreach (string url in XDocument.Load(webConfig).Descendants("appSettings").Elements("add")
                .Select(e => (string)e.Attribute("value")).Where(v => v != null && v.StartsWith("http://127.0.0.1:")))
                listener.Prefixes.Add(new Uri(url).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try { Answer(context.Request, context.Response); }
                catch (Exception ex) { Console.Error.WriteLine(ex); context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            JToken body = request.HasEntityBody ? JToken.Parse(new StreamReader(request.InputStream).ReadToEnd()) : null;
            string answer = null;
            if (request.HttpMethod == "PUT")
            {
                foreach (var p in ((JObject)body).Properties()) data[path + "|" + p.Name] = p.Value;
                answer = "";
            }
            else if (request.QueryString["action"] != null)
            {
                data.TryGetValue(path + "|" + request.QueryString["ticketid"], out JToken login);
                answer = request.QueryString["action"] == "UpdateTicket" ? (login != null ? "true" : "false") : (string)login;
            }
            else if (path.EndsWith("/Login"))
            {
                if (string.IsNullOrEmpty((string)body["account"])) { response.StatusCode = 401; return; }
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = true;
                response.Headers.Add("Token", token);
                answer = "{}";
            }
            else if (body["F_TYPE"] != null && !tokens.ContainsKey(request.Headers["Token"] ?? ""))
            {
                response.StatusCode = 401;
                return;
            }
            else if (data.TryGetValue(path + "|" + (string)(body["OrderNumber"] ?? body["F_SPR_Number"] ?? body["F_SPR_NO"]), out JToken found))
                answer = found.ToString();
            if (answer == null) { response.StatusCode = 404; return; }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
