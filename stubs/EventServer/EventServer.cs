// Stand-in for the organiser's server, which can't be had here: the form-post methods the app
// calls, on http://127.0.0.1:PORT/. Login always refuses: the key is a licence key, and this
// stand-in makes none. Event data comes from a JSON file; options, visits and answers it stores
// stay in memory, where a test that starts it in-process reads them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace EventServer
{
    public class EventServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly JsonNode data;
        readonly HashSet<string> transIds = new HashSet<string>();

        public Dictionary<string, string> Qualifiers { get; } = new Dictionary<string, string>();
        public List<NameValueCollection> Visits { get; } = new List<NameValueCollection>();
        public List<NameValueCollection> Answers { get; } = new List<NameValueCollection>();

        public EventServer(int port, string eventFile)
        {
            data = JsonNode.Parse(File.ReadAllText(eventFile));
            foreach (JsonNode qualifier in data["qualifiers"].AsArray())
            {
                Qualifiers[(string)qualifier["code"]] = (string)qualifier["description"];
            }
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                string form = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                object reply;
                lock (this)
                {
                    reply = Answer(HttpUtility.ParseQueryString(form));
                }
                context.Response.StatusCode = reply == null ? 400 : 200;
                await context.Response.OutputStream.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(reply));
                context.Response.Close();
            }
        }

        // The reply to one form, or null for a bad request.
        object Answer(NameValueCollection form)
        {
            switch (form["method"])
            {
                case "login":
                    return "AppNotEnabled";
                case "isAuthenticated":
                    return false;
                case "getEvent":
                    return data["event"];
                case "getProgram":
                    return data["program"];
                case "getQualifiers":
                    return Qualifiers.Select(q => new { code = q.Key, description = q.Value }).ToList();
                case "createQualifier" when Has(form, "qualifierCode", "description"):
                    Qualifiers[form["qualifierCode"]] = form["description"];
                    Console.WriteLine($"option {form["qualifierCode"]}: {form["description"]}");
                    return true;
                case "getTransId":
                    string transId = Guid.NewGuid().ToString("N");
                    transIds.Add(transId);
                    return transId;
                case "saveVisit" when Has(form, "transId", "appKey", "badgeCode", "scanned", "note") && transIds.Contains(form["transId"]):
                    Visits.Add(form);
                    Console.WriteLine($"visit {form["transId"]}: {form["appKey"]} {form["badgeCode"]} {form["scanned"]} \"{form["note"]}\"");
                    return true;
                case "saveQualifier" when Has(form, "transId", "appKey", "badgeCode", "qualifierCode", "scanned")
                        && Visits.Any(v => v["transId"] == form["transId"] && v["badgeCode"] == form["badgeCode"])
                        && Qualifiers.ContainsKey(form["qualifierCode"]):
                    Answers.Add(form);
                    Console.WriteLine($"answer {form["transId"]}: {form["badgeCode"]} {form["qualifierCode"]} {form["scanned"]}");
                    return true;
            }
            return null;
        }

        static bool Has(NameValueCollection form, params string[] fields) => fields.All(field => form[field] != null);

        public void Dispose() => listener.Close();

        static void Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 5080;
            new EventServer(port, args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "lead.json"));
            Console.WriteLine($"Serving on http://127.0.0.1:{port}/ until Ctrl+C");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
