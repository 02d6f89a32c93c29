/*
 * Plain data classes, nested in YahooHistory, give deserializers the shapes of several Yahoo
 * price-history payloads. The shapes are a response envelope holding a body and HTTP headers, a
 * body with metadata and a list of prices, a variant with prices keyed by string, a chart form
 * whose quote values sit in parallel lists, and a single-instrument root. Apart from an empty
 * constructor there is no logic, so property names, or the mapping attributes on them, must match
 * the incoming keys.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace MarketDataProviderCore
{
    public class YahooHistory
    {
        public YahooHistory() { }

        public class Body
        {

            /// <summary>
            /// XmlElement renames elements only for XmlSerializer; Json.NET does not read these
            /// attributes and matches by property name alone.
            /// </summary>
            [System.Xml.Serialization.XmlElementAttribute("meta")]
            public Meta meta { get; set; }

            [System.Xml.Serialization.XmlElementAttribute("items")]
            public IList<YahooPrice> prices { get; set; }

            public object error { get; set; }
        }

        public class YahooPrice
        {
            /// <summary>
            /// The date stays a string, so no date parsing happens here; only close is nullable, so
            /// an absent open, high, low or adjClose deserializes as 0 while an absent close stays
            /// null.
            /// </summary>
            public string date { get; set; }
            public decimal open { get; set; }
            public decimal high { get; set; }
            public decimal low { get; set; }
            public decimal? close { get; set; }
            public decimal adjClose { get; set; }
        }

        public class Meta
        {
            public string currency { get; set; }
            public string symbol { get; set; }
            public string exchangeName { get; set; }
            public string instrumentType { get; set; }
            /// <summary>
            /// Every value field is nullable, so keys missing from the payload stay null instead of
            /// turning into zero.
            /// </summary>
            public long? firstTradeDate { get; set; }
            public long? regularMarketTime { get; set; }
            public int? gmtoffset { get; set; }
            public string timezone { get; set; }
            public string exchangeTimezoneName { get; set; }
            public decimal? regularMarketPrice { get; set; }
            public decimal? chartPreviousClose { get; set; }
            public decimal? previousClose { get; set; }
            public int? scale { get; set; }
            public int? priceHint { get; set; }
            public string dataGranularity { get; set; }
            public string range { get; set; }
        }

        public class Headers
        {
            /// <summary>
            /// Header names contain hyphens, which identifiers cannot, so XmlAttribute restores
            /// them for XmlSerializer; date, server and connection carry no attribute and match by
            /// property name.
            /// </summary>
            [System.Xml.Serialization.XmlAttributeAttribute("alt-svc")]
            public string alt_svc { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute("content-type")]
            public string content_type { get; set; }
            public string date { get; set; }
            public string server { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute("x-rapidapi-region")]
            public string x_rapidapi_region { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute("x-rapidapi-version")]
            public string x_rapidapi_version { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute("x-ratelimit-request-limit")]
            public string x_ratelimit_request_limit { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute("x-ratelimit-request-remaining")]
            public string x_ratelimit_request_remaining { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute("x-ratelimit-request-reset")]
            public string x_ratelimit_request_reset { get; set; }

            [System.Xml.Serialization.XmlAttributeAttribute("transfer-encoding")]
            public string transfer_encoding { get; set; }
            public string connection { get; set; }
        }

        public class HistoryResponse
        {

            [System.Xml.Serialization.XmlElementAttribute("body")]
            public Body body { get; set; }

            [System.Xml.Serialization.XmlElementAttribute("headers")]
            public Headers headers { get; set; }

            /// <summary>
            /// The status code is held as text, so callers compare or parse it themselves.
            /// </summary>
            public string statusCode { get; set; }
            public object error { get; set; }
        }

        public class RapidAPIHistoryResponse
        {
            [System.Xml.Serialization.XmlElementAttribute("meta")]
            public Meta meta { get; set; }

            /// <summary>
            /// Prices here are keyed by string rather than listed, and Dictionary enumeration order
            /// is not a defined sort, so order by key or date when sequence matters.
            /// </summary>
            [System.Xml.Serialization.XmlElementAttribute("items")]
            public Dictionary<string, YahooPrice> items { get; set; }

            public object error { get; set; }
        }

        public class ChartQuote
        {
            /// <summary>
            /// Entries are nullable, so a gap in the data deserializes as a null entry without
            /// shortening the list.
            /// </summary>
            public List<decimal?>? volume { get; set; }
            public List<decimal?>? close { get; set; }
            public List<decimal?>? open { get; set; }
            public List<decimal?>? high { get; set; }
            public List<decimal?>? low { get; set; }
        }
        public class Indicators
        {

            [XmlElement("quote")]
            public List<ChartQuote>? quote { get; set; }
        }

        public class Result
        {
            public Meta meta { get; set; }
            /// <summary>
            /// Timestamps are kept as strings, so any conversion to a time value is left to the
            /// caller.
            /// </summary>
            public List<string>? timestamp { get; set; }

            [XmlElement("indicators")]
            public Indicators? indicators { get; set; }
        }

        public class Chart
        {

            [XmlElement("result")]
            public List<Result> result { get; set; }
        }

        public class RapidAPIChartResponse
        {

            [XmlElement("chart")]
            public YahooHistory.Chart chart { get; set; }

            public object error { get; set; }
        }

        public class Items
        {
            public Dictionary<string, YahooPrice> item { get; set; }
        }

        public class YahooInstrument
        {
            public string symbol { get; set; }

            /// <summary>
            /// The timestamps here are ints, unlike the string list in Result; previousClose, end
            /// and start are typed object, so they accept whatever JSON value appears.
            /// </summary>
            public List<int> timestamp { get; set; }

            public int dataGranularity { get; set; }

            public object previousClose { get; set; }

            public decimal? chartPreviousClose { get; set; }

            public object end { get; set; }

            public object start { get; set; }

            public List<decimal?> close { get; set; }
        }

        public class InstrumentRoot
        {
            /// <summary>
            /// JsonProperty binds the JSON key YahooSymbol to this property, the one place where
            /// the Json.NET name is set explicitly.
            /// </summary>
            [JsonProperty("YahooSymbol")]
            public YahooInstrument yahooInstrument { get; set; }
        }
    }
}
