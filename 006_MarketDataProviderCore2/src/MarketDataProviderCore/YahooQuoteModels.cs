namespace MarketDataProviderCore
{
    /// <summary>
    /// Company profile module of a quote summary (assetProfile in Yahoo's, summaryProfile in RapidAPI's).
    /// </summary>
    public class AssetProfile
    {
        public string sector { get; set; }
        public string industry { get; set; }
        public string country { get; set; }
        public string website { get; set; }
    }

    public class Price
    {
        public string symbol { get; set; }
        public string longName { get; set; }
        public string currency { get; set; }
    }

    public class QuoteType
    {
        public string symbol { get; set; }
        public string longName { get; set; }
        public string quoteType { get; set; }
        public string exchange { get; set; }
    }

    /// <summary>
    /// ESG module of a quote summary; a score that is absent stays null.
    /// </summary>
    public class EsgScores
    {
        public TotalEsg totalEsg { get; set; }
        public EnvironmentScore environmentScore { get; set; }
        public SocialScore socialScore { get; set; }
        public GovernanceScore governanceScore { get; set; }
        public double? highestControversy { get; set; }
    }

    public class MarketCap
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    /// <summary>
    /// One match of the autocomplete search.
    /// </summary>
    public class YahooSearchResult
    {
        public string symbol { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// RapidAPI get-summary reply: the modules the instrument refresh reads.
    /// </summary>
    public class RapidAPISummary
    {
        public AssetProfile summaryProfile { get; set; }
        public Price price { get; set; }
        public EsgScores esgScores { get; set; }
        public QuoteType quoteType { get; set; }
    }

    /// <summary>
    /// RapidAPI get-historical-data reply.
    /// </summary>
    public class RapidAPIChart
    {
        public List<RapidAPIPrice> prices { get; set; }
    }

    /// <summary>
    /// One daily price: date as Unix seconds, close as a plain decimal (0 when the reply has none).
    /// </summary>
    public class RapidAPIPrice
    {
        public long date { get; set; }
        public decimal close { get; set; }
    }
}
