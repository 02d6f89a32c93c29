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
//   {!parent which="..."}(clauses) for the parents with a child that matches them; rows and start; wt=json or csv.
//   A core that is a subfolder of <folder> (esma_registers_firds_files) holds XML files, one document a file, named
//   as FIRDS names them (<file_type>_[<category>_]<yyyyMMdd>_<n>of<m>.xml): file_name (.zip), file_type,
//   publication_date and download_link computed from the name; .../<core>/<name>.zip answers that file zipped;
// - .../registersDetails/loadData (POST {"id","core","start","rows"}): the children of document id in <core>.json,
//   sorted by ac_serviceName;
// - any other GET: the file of the folder named by the path's last segment (ISO's MIC list, ISO10383_MIC.xml);
//   404 when there is none.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.VisualBasic.FileIO;

namespace RegistersStandIn
{
    public sealed class RegistersServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string folder;

        // A plain HTTP/1.1 server, one request a connection: the ESMA calls send their own Host header, which
        // HttpListener refuses.
        private RegistersServer(int port, string folder)
        {
            this.folder = folder;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public static RegistersServer Start(int port, string folder)
        {
            var server = new RegistersServer(port, folder);
            Task.Run(server.Serve);
            return server;
        }

        public void Dispose() => listener.Stop();

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(client));
            }
        }

        private void Handle(TcpClient client)
        {
            using var connection = client;
            using var stream = client.GetStream();
            var head = new List<byte>();
            while (head.Count < 4 || Encoding.ASCII.GetString(head.TakeLast(4).ToArray()) != "\r\n\r\n")
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return;
                head.Add((byte)b);
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
            int length = lines.Select(l => l.Split(':', 2)).Where(h => h.Length == 2 && h[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                .Select(h => int.Parse(h[1])).FirstOrDefault();
            var posted = new byte[length];
            for (int read = 0, n; read < length && (n = stream.Read(posted, read, length - read)) > 0; read += n) { }
            var local = (IPEndPoint)client.Client.LocalEndPoint!;
            var (status, type, body) = Answer(new Uri($"http://127.0.0.1:{local.Port}" + lines[0].Split(' ')[1]), Encoding.UTF8.GetString(posted));
            stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(status == 200 ? "OK" : "Not Found")}\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
            stream.Write(body);
        }

        private (int, string, byte[]) Answer(Uri url, string posted)
        {
            var query = HttpUtility.ParseQueryString(url.Query);
            string[] segments = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length > 1 && segments[^1] == "select")
                return Select(Documents(segments[^2], url.GetLeftPart(UriPartial.Authority)), query);
            string xml = segments.Length > 1 ? Path.Combine(folder, segments[^2], Path.ChangeExtension(segments[^1], ".xml")) : "";
            if (segments.Length > 1 && segments[^1].EndsWith(".zip") && File.Exists(xml))
            {
                var zipped = new MemoryStream();
                using (var zip = new System.IO.Compression.ZipArchive(zipped, System.IO.Compression.ZipArchiveMode.Create, true))
                using (var entry = zip.CreateEntry(Path.GetFileName(xml)).Open())
                    entry.Write(File.ReadAllBytes(xml));
                return (200, "application/zip", zipped.ToArray());
            }
            if (segments.Length > 0 && segments[^1] == "loadData")
                return LoadData(JsonNode.Parse(posted)!);
            string file = Path.Combine(folder, Path.GetFileName(url.AbsolutePath));
            if (!File.Exists(file))
                return (404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            if (Path.GetFileName(file) == "lei-records.csv")
                return (200, "text/csv", Encoding.UTF8.GetBytes(LeiRecords(file, query)));
            return (200, file.EndsWith(".xml") ? "application/xml" : "application/octet-stream", File.ReadAllBytes(file));
        }

        private JsonArray Documents(string core, string host = "")
        {
            string files = Path.Combine(folder, core);
            if (!Directory.Exists(files))
                return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, core + ".json")))!.AsArray();
            var documents = new JsonArray();
            foreach (string file in Directory.GetFiles(files, "*.xml").Order())
            {
                string name = Path.GetFileNameWithoutExtension(file);
                string date = name.Split('_').First(p => p.Length == 8 && p.All(char.IsDigit));
                string published = $"{date[..4]}-{date[4..6]}-{date[6..]}T00:00:00Z";
                documents.Add(new JsonObject
                {
                    ["id"] = name, ["_version_"] = "1", ["file_name"] = name + ".zip", ["file_type"] = name.Split('_')[0],
                    ["published_instrument_file_id"] = documents.Count + 1, ["publication_date"] = published, ["timestamp"] = published,
                    ["download_link"] = $"{host}/{core}/{name}.zip",
                });
            }
            return documents;
        }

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
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
