// Stand-in for the public registers' web services that the library calls and that can't be reached here. One HTTP
// server on 127.0.0.1 answers from the files of a folder given at start:
//
//   dotnet run --project stubs/Registers -- --port 14380 --files <folder>
//
// - .../lei-records.csv (GLEIF's LEI export): the rows of <folder>/lei-records.csv that match the query's
//   filter[lei], filter[entity.legalName] and filter[entity.addresses.country] (legal or headquarters address),
//   with the header, every field quoted;
// - .../solr/<core>/select (ESMA's registers): the documents of <folder>/<core>.json (an array of objects; a
//   document's children stand under "_childDocuments_", as Solr nests them) that match every clause of fq
//   (field:"value", field:(*wildcard*), field:[from TO to], "*" open), and of q: "*" for all, or a block-join
//   {!parent which="..."}(clauses) for the parents with a child that matches them; rows and start; wt=json or csv;
// - .../registersDetails/loadData (POST {"id","core","start","rows"}): the children of document id in <core>.json,
//   sorted by ac_serviceName;
// - any other GET: the file of the folder named by the path's last segment (ISO's MIC list, ISO10383_MIC.xml);
//   404 when there is none.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.VisualBasic.FileIO;

namespace RegistersStandIn
{
    public sealed class RegistersServer : IDisposable
    {
        private readonly WebApplication app;
        private readonly string folder;

        private RegistersServer(int port, string folder)
        {
            this.folder = folder;
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            app = builder.Build();
            app.Run(Serve);
            app.StartAsync().Wait();
        }

        public static RegistersServer Start(int port, string folder) => new RegistersServer(port, folder);

        public void Dispose() => app.StopAsync().Wait();

        private async Task Serve(HttpContext context)
        {
            string posted = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var (status, type, body) = Answer(new Uri("http://127.0.0.1" + context.Request.Path.ToUriComponent() + context.Request.QueryString), posted);
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            await context.Response.Body.WriteAsync(body);
        }

        private (int, string, byte[]) Answer(Uri url, string posted)
        {
            var query = HttpUtility.ParseQueryString(url.Query);
            string[] segments = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length > 1 && segments[^1] == "select")
                return Select(Documents(segments[^2]), query);
            if (segments.Length > 0 && segments[^1] == "loadData")
                return LoadData(JsonNode.Parse(posted)!);
            string file = Path.Combine(folder, Path.GetFileName(url.AbsolutePath));
            if (!File.Exists(file))
                return (404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            if (Path.GetFileName(file) == "lei-records.csv")
                return (200, "text/csv", Encoding.UTF8.GetBytes(LeiRecords(file, query)));
            return (200, file.EndsWith(".xml") ? "application/xml" : "application/octet-stream", File.ReadAllBytes(file));
        }

        private JsonArray Documents(string core) => JsonNode.Parse(File.ReadAllText(Path.Combine(folder, core + ".json")))!.AsArray();

        private static (int, string, byte[]) Select(JsonArray documents, System.Collections.Specialized.NameValueCollection query)
        {
            string q = query["q"] ?? "*";
            var parent = Regex.Match(q, @"^\{!parent[^}]*\}(.*)$");
            var found = documents.Select(d => d!.AsObject())
                .Where(d => Matches(d, query["fq"] ?? "")
                    && (!parent.Success || (d["_childDocuments_"]?.AsArray() ?? new JsonArray()).Any(c => Matches(c!.AsObject(), parent.Groups[1].Value))))
                .ToList();
            var page = found.Skip(int.Parse(query["start"] ?? "0")).Take(int.Parse(query["rows"] ?? "10"))
                .Select(d => d.Where(f => f.Key != "_childDocuments_").ToDictionary(f => f.Key, f => f.Value?.ToString() ?? "")).ToList();
            if (query["wt"] == "csv")
            {
                var header = page.SelectMany(d => d.Keys).Distinct().ToArray();
                string csv = Quote(header) + string.Concat(page.Select(d => Quote(header.Select(h => d.GetValueOrDefault(h, "")).ToArray())));
                return (200, "text/csv", Encoding.UTF8.GetBytes(csv));
            }
            return Json(found.Count, page.Select(d => new JsonObject(d.Select(f => KeyValuePair.Create(f.Key, (JsonNode?)JsonValue.Create(f.Value))))));
        }

        private (int, string, byte[]) LoadData(JsonNode request)
        {
            var document = Documents((string)request["core"]!).FirstOrDefault(d => (string?)d!["id"] == (string?)request["id"]);
            var children = (document?["_childDocuments_"]?.AsArray() ?? new JsonArray()).Select(c => c!.AsObject())
                .OrderBy(c => (string?)c["ac_serviceName"], StringComparer.Ordinal).ToList();
            return Json(children.Count, children.Skip((int?)request["start"] ?? 0).Take((int?)request["rows"] ?? 10).Select(c => c.DeepClone()));
        }

        private static (int, string, byte[]) Json(int numFound, IEnumerable<JsonNode> docs) =>
            (200, "application/json", Encoding.UTF8.GetBytes(new JsonObject
            {
                ["responseHeader"] = new JsonObject { ["status"] = 0 },
                ["response"] = new JsonObject { ["numFound"] = numFound, ["start"] = 0, ["docs"] = new JsonArray(docs.ToArray()) },
            }.ToJsonString()));

        /// <summary>Whether a document meets every field:"value", field:(*wildcard*) and field:[from TO to] clause.</summary>
        private static bool Matches(JsonObject document, string clauses) =>
            Regex.Matches(clauses, @"(\w+):(?:""([^""]*)""|\(([^)]*)\)|\[(\S+) TO (\S+)\])").All(clause =>
            {
                string value = document[clause.Groups[1].Value]?.ToString();
                if (value == null)
                    return false;
                if (clause.Groups[2].Success)
                    return string.Equals(value, clause.Groups[2].Value, StringComparison.OrdinalIgnoreCase);
                if (clause.Groups[3].Success)
                    return Regex.IsMatch(value, "^" + Regex.Escape(clause.Groups[3].Value).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
                return (clause.Groups[4].Value == "*" || string.CompareOrdinal(value, clause.Groups[4].Value) >= 0)
                    && (clause.Groups[5].Value == "*" || string.CompareOrdinal(value, clause.Groups[5].Value) <= 0);
            });

        /// <summary>The header and the rows that match every filter of the query.</summary>
        private static string LeiRecords(string file, System.Collections.Specialized.NameValueCollection query)
        {
            using var parser = new TextFieldParser(file) { Delimiters = new[] { "," }, HasFieldsEnclosedInQuotes = true };
            string[] header = parser.ReadFields()!;
            var filters = new Dictionary<string, string[]>
            {
                ["filter[lei]"] = new[] { "LEI" },
                ["filter[entity.legalName]"] = new[] { "Entity.LegalName" },
                ["filter[entity.addresses.country]"] = new[] { "Entity.LegalAddress.Country", "Entity.HeadquartersAddress.Country" },
            };
            var csv = new StringBuilder(Quote(header));
            while (!parser.EndOfData)
            {
                string[] row = parser.ReadFields()!;
                bool match = filters.All(f => string.IsNullOrEmpty(query[f.Key])
                    || f.Value.Any(column => string.Equals(row[Array.IndexOf(header, column)], query[f.Key], StringComparison.OrdinalIgnoreCase)));
                if (match)
                    csv.Append(Quote(row));
            }
            return csv.ToString();
        }

        private static string Quote(string[] fields) => string.Join(",", fields.Select(f => "\"" + f.Replace("\"", "\"\"") + "\"")) + "\r\n";

        public static void Main(string[] args)
        {
            int port = int.Parse(args[Array.IndexOf(args, "--port") + 1]);
            string files = args[Array.IndexOf(args, "--files") + 1];
            using var server = Start(port, files);
            Console.WriteLine($"listening on 127.0.0.1:{port}");
            server.app.WaitForShutdown();
        }
    }
}
