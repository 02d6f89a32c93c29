// Stand-in for the market-data web services the program calls (Yahoo's yfapi, the two RapidAPI Yahoo
// finance hosts and Millistream's mws.fcgi), which can't be reached here. One HTTP server on 127.0.0.1
// answers their requests, computing each answer from a price file given at start:
//
//   dotnet run --project stubs/MarketData -- --port 18080 --prices <file.csv>
//
// The price file has two kinds of rows (lines starting with # are comments):
//   instrument,<symbol>,<name>,<isin>,<currency>,<insref>,<quoteType>,<exchange>,<sector>,<industry>,<country>,<website>,<totalEsg>,<environment>,<social>,<governance>,<controversy>
//   price,<symbol>,<yyyy-MM-dd>,<close>,<volume>
// A symbol or insref not in the file is left out of the answer, as the providers do.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;
using System.Xml.Linq;

namespace MarketDataStandIn
{
    public class Instrument
    {
        public string Symbol, Name, Isin, Currency, QuoteType, Exchange, Sector, Industry, Country, WebSite;
        public int Insref;
        public double TotalEsg, Environment, Social, Governance, Controversy;
        public SortedList<DateTime, (decimal Close, long Volume)> Prices = new();
    }

    public sealed class MarketDataServer : IDisposable
    {
        private readonly HttpListener listener = new();
        private readonly Dictionary<string, Instrument> instruments;

        private MarketDataServer(int port, Dictionary<string, Instrument> instruments)
        {
            this.instruments = instruments;
            Port = port;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
        }

        public int Port { get; }

        public static MarketDataServer Start(int port, string priceFile)
        {
            var server = new MarketDataServer(port, ReadPrices(priceFile));
            Task.Run(server.Serve);
            return server;
        }

        public void Dispose() => listener.Close();

        public static Dictionary<string, Instrument> ReadPrices(string file)
        {
            var result = new Dictionary<string, Instrument>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0 || line.StartsWith('#'))
                    continue;
                string[] f = line.Split(',').Select(s => s.Trim()).ToArray();
                if (f[0] == "instrument")
                {
                    result[f[1]] = new Instrument
                    {
                        Symbol = f[1], Name = f[2], Isin = f[3], Currency = f[4], Insref = int.Parse(f[5]), QuoteType = f[6],
                        Exchange = f[7], Sector = f[8], Industry = f[9], Country = f[10], WebSite = f[11],
                        TotalEsg = Number(f[12]), Environment = Number(f[13]), Social = Number(f[14]), Governance = Number(f[15]),
                        Controversy = Number(f[16])
                    };
                }
                else if (f[0] == "price")
                {
                    result[f[1]].Prices[DateTime.ParseExact(f[2], "yyyy-MM-dd", CultureInfo.InvariantCulture)] =
                        (decimal.Parse(f[3], CultureInfo.InvariantCulture), long.Parse(f[4]));
                }
            }
            return result;
        }

        private static double Number(string s) => s == "" ? 0 : double.Parse(s, CultureInfo.InvariantCulture);

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    var (status, type, body) = Answer(context.Request);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = type;
                    context.Response.ContentLength64 = bytes.Length;
                    await context.Response.OutputStream.WriteAsync(bytes);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    Console.Error.WriteLine("Market-data stand-in: " + ex.Message);
                }
                context.Response.Close();
            }
        }

        private (int, string, string) Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            if (path == "/mws.fcgi")
                return (200, "text/xml", Millistream(query));
            // Yahoo's service wants x-api-key, RapidAPI's hosts x-rapidapi-key.
            if (request.Headers[path.StartsWith("/v") ? "x-api-key" : "x-rapidapi-key"] == null)
                return (403, "application/json", Json(new { message = "Missing API key" }));

            // Only the presence of the key header is checked, never its value, whereas the real
            // Yahoo and RapidAPI services reject a key they do not recognise.
            if (path == "/v6/finance/quote")
                return Ok(new { quoteResponse = new { result = Find(query["symbols"]).Select(Quote), error = (object)null } });
            if (path.StartsWith("/api/yahoo/qu/quote/"))
                return Ok(Find(Uri.UnescapeDataString(Last(path))).Select(Quote));
            if (path == "/v8/finance/spark")
                return Spark(query["symbols"], query["range"]);
            if (path.StartsWith("/v11/finance/quoteSummary/"))
            {
                var found = Find(Uri.UnescapeDataString(Last(path))).Select(Summary).ToList();
                return Ok(new { quoteSummary = new { result = found, error = (object)null } });
            }
            if (path == "/v6/finance/autocomplete")
            {
                string text = query["query"] ?? "";
                var matches = instruments.Values.Where(i => i.Symbol.Contains(text, StringComparison.OrdinalIgnoreCase) ||
                                                            i.Name.Contains(text, StringComparison.OrdinalIgnoreCase));
                return Ok(new { ResultSet = new { Query = text, Result = matches.Select(i => new { symbol = i.Symbol, name = i.Name }) } });
            }
            if (path == "/stock/v2/get-summary")
                return instruments.TryGetValue(query["symbol"] ?? "", out var summary) ? Ok(Summary(summary)) : Ok(new { });
            if (path == "/stock/v3/get-historical-data")
            {
                instruments.TryGetValue(query["symbol"] ?? "", out var history);
                return Ok(new
                {
                    prices = (history?.Prices ?? new()).Reverse().Select(p => new { date = UnixNoon(p.Key), close = p.Value.Close, volume = p.Value.Volume })
                });
            }
            return (404, "application/json", Json(new { message = "Not served by the market-data stand-in: " + path }));
        }

        private static (int, string, string) Ok(object value) => (200, "application/json", Json(value));

        private static string Json(object value) => JsonSerializer.Serialize(value);

        private static string Last(string path) => path.Substring(path.LastIndexOf('/') + 1);

        private static long UnixNoon(DateTime date) => new DateTimeOffset(date.Date.AddHours(12), TimeSpan.Zero).ToUnixTimeSeconds();

        private IEnumerable<Instrument> Find(string symbols) =>
            (symbols ?? "").Split(',').Select(s => instruments.GetValueOrDefault(s.Trim())).Where(i => i != null);

        private static object Quote(Instrument i)
        {
            // The quote's price and volume are the last close and volume in the price file, not a
            // live market quote. gmtOffSetMilliseconds and exchangeDataDelayedBy are fixed at 0
            // for every symbol, where the real service reports each exchange's own offset and
            // delay.
            var last = i.Prices.Count > 0 ? i.Prices.Values[^1] : (0m, 0L);
            return new
            {
                symbol = i.Symbol, shortName = i.Name, currency = i.Currency, quoteType = i.QuoteType, exchange = i.Exchange,
                regularMarketPrice = last.Item1, regularMarketVolume = last.Item2,
                gmtOffSetMilliseconds = 0, exchangeDataDelayedBy = 0, esgPopulated = i.TotalEsg != 0, tradeable = true
            };
        }

        private static object Summary(Instrument i) => new
        {
            quoteType = new { symbol = i.Symbol, longName = i.Name, quoteType = i.QuoteType, exchange = i.Exchange },
            price = new { symbol = i.Symbol, longName = i.Name, currency = i.Currency },
            assetProfile = new { sector = i.Sector, industry = i.Industry, country = i.Country, website = i.WebSite },
            summaryProfile = new { sector = i.Sector, industry = i.Industry, country = i.Country, website = i.WebSite },
            esgScores = new
            {
                totalEsg = new { raw = i.TotalEsg }, environmentScore = new { raw = i.Environment },
                socialScore = new { raw = i.Social }, governanceScore = new { raw = i.Governance }, highestControversy = i.Controversy
            }
        };

        /// <summary>Daily closes inside the range, counted back from the newest date in the file.</summary>
        private (int, string, string) Spark(string symbols, string range)
        {
            // Any whole number of days, weeks, months or years is accepted, as is max. The ytd
            // range, which Yahoo's spark endpoint accepts, gets the 400 answer here.
            var match = System.Text.RegularExpressions.Regex.Match(range ?? "", @"^(\d+)(d|wk|mo|y)$|^max$");
            if (!match.Success)
                return (400, "application/json", Json(new { spark = new { result = (object)null, error = new { code = "Bad Request", description = "Invalid input - range " + range } } }));

            var answer = new Dictionary<string, object>();
            foreach (var i in Find(symbols))
            {
                if (i.Prices.Count == 0)
                    continue;
                DateTime newest = i.Prices.Keys[^1];
                DateTime from = range == "max" ? DateTime.MinValue : match.Groups[2].Value switch
                {
                    "d" => newest.AddDays(-int.Parse(match.Groups[1].Value)),
                    "wk" => newest.AddDays(-7 * int.Parse(match.Groups[1].Value)),
                    "mo" => newest.AddMonths(-int.Parse(match.Groups[1].Value)),
                    _ => newest.AddYears(-int.Parse(match.Groups[1].Value))
                };
                var inRange = i.Prices.Where(p => p.Key > from).ToList();
                answer[i.Symbol] = new
                {
                    symbol = i.Symbol,
                    timestamp = inRange.Select(p => UnixNoon(p.Key)),
                    close = inRange.Select(p => p.Value.Close),
                    chartPreviousClose = i.Prices.Where(p => p.Key <= from).Select(p => (decimal?)p.Value.Close).LastOrDefault()
                };
            }
            return Ok(answer);
        }

        private string Millistream(System.Collections.Specialized.NameValueCollection query)
        {
            var root = new XElement("milliresult");
            var fields = (query["fields"] ?? "").Split(',');
            IEnumerable<Instrument> found = Enumerable.Empty<Instrument>();
            if (query["insref"] != null)
                found = query["insref"].Split(',').SelectMany(r => instruments.Values.Where(i => i.Insref.ToString() == r));
            else if (query["isin"] != null)
                found = query["isin"].Split(',').SelectMany(r => instruments.Values.Where(i => i.Insref > 0 && i.Isin == r));
            else if (query["symbol"] != null)
                found = query["symbol"].Split(',').SelectMany(r => instruments.Values.Where(i => i.Insref > 0 && i.Symbol.Equals(r, StringComparison.OrdinalIgnoreCase)));

            foreach (var i in found.Where(i => i.Insref > 0))
            {
                var element = new XElement("instrument");
                var last = i.Prices.Count > 0 ? i.Prices.Values[^1] : (0m, 0L);
                var values = new Dictionary<string, object>
                {
                    ["insref"] = i.Insref, ["symbol"] = i.Symbol, ["name"] = i.Name, ["isin"] = i.Isin,
                    ["tradecurrency"] = i.Currency, ["issuecurrency"] = i.Currency,
                    ["lastprice"] = last.Item1, ["quantity"] = last.Item2,
                    ["time"] = i.Prices.Count > 0 ? i.Prices.Keys[^1].ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null
                };
                foreach (string field in fields.Where(values.ContainsKey))
                {
                    if (values[field] != null)
                        element.Add(new XElement(field, Convert.ToString(values[field], CultureInfo.InvariantCulture)));
                }
                if (query["cmd"] == "history")
                {
                    DateTime from = DateTime.ParseExact(query["startdate"], "yyyyMMdd", CultureInfo.InvariantCulture);
                    DateTime to = DateTime.ParseExact(query["enddate"], "yyyyMMdd", CultureInfo.InvariantCulture);
                    foreach (var p in i.Prices.Where(p => p.Key >= from && p.Key <= to))
                        element.Add(new XElement("history", new XAttribute("date", p.Key.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                            new XElement("closeprice", p.Value.Close.ToString(CultureInfo.InvariantCulture))));
                }
                root.Add(element);
            }
            return new XDocument(new XDeclaration("1.0", "UTF-8", null), root).ToString();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 18080;
            string prices = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--prices") prices = args[++i];
            }
            if (prices == null)
            {
                Console.Error.WriteLine("usage: MarketData --port <port> --prices <file.csv>");
                return 2;
            }
            using var server = MarketDataServer.Start(port, prices);
            Console.WriteLine($"Market-data stand-in listening on http://127.0.0.1:{port}/ (prices from {prices})");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
