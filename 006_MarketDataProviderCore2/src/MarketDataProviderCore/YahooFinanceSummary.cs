/*
 * Holds plain data shapes for market quote and summary payloads: a flat Quote record, response
 * Headers, and a nested YahooQuoteSummary tree. In that tree a QuoteSummary holds a result list
 * and an error slot, and each YahooQuoteResult groups sections such as SummaryDetail and ownership
 * lists. The classes have no behaviour of their own. A serializer fills their properties by name,
 * and callers then read them. Most summary figures sit in small wrapper classes that pair a double
 * raw with string forms, and several classes have no members, so nothing can be read from them.
 */
using Newtonsoft.Json;
using RestSharp;
using System.Xml.Serialization;

namespace MarketDataProviderCore
{
    /// <summary>
    /// Quote keeps every value directly on the class rather than in raw/fmt wrappers. The XmlRoot
    /// attribute only affects XmlSerializer, which names the root element quoteResponse instead of
    /// Quote. Property names match the payload's camelCase keys, so renaming one stops it from
    /// binding by name.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("quoteResponse")]
    public class Quote
    {
        public string language { get; set; }
        public string quoteType { get; set; }
        public string quoteSourceName { get; set; }
        public string currency { get; set; }
        /// <summary>
        /// Price-derived figures are nullable doubles, so a key that is absent or null leaves them
        /// null rather than 0; check HasValue before doing arithmetic with them.
        /// </summary>
        public double? fiftyDayAverage { get; set; }
        public double? fiftyDayAverageChange { get; set; }
        public double? fiftyDayAverageChangePercent { get; set; }
        public double? twoHundredDayAverage { get; set; }
        public double? twoHundredDayAverageChange { get; set; }
        public double? twoHundredDayAverageChangePercent { get; set; }

        /// <summary>
        /// sourceInterval is nullable, unlike the plain int fields further down.
        /// </summary>
        public int? sourceInterval { get; set; }
        public string exchangeTimezoneName { get; set; }
        public string exchangeTimezoneShortName { get; set; }


        /// <summary>
        /// gmtOffSetMilliseconds and exchangeDataDelayedBy are plain ints, so a missing key reads
        /// as 0. That cannot be told apart from a real zero offset or zero delay.
        /// </summary>
        public int gmtOffSetMilliseconds { get; set; }
        public string exchange { get; set; }
        public int exchangeDataDelayedBy { get; set; }
        public string shortName { get; set; }
        public double? postMarketPrice { get; set; }
        /// <summary>
        /// postMarketTime is a YahooTime object whose parts are all strings, not a number or
        /// DateTime, so comparing times requires parsing its date and timezone first.
        /// </summary>
        public YahooTime postMarketTime { get; set; }
        public double? postMarketChange { get; set; }
        public double? postMarketChangePercent { get; set; }
        public double? regularMarketPrice { get; set; }
        public YahooTime regularMarketTime { get; set; }
        public double? regularMarketChange { get; set; }
        public double? regularMarketOpen { get; set; }
        public double? regularMarketDayHigh { get; set; }
        public double? regularMarketDayLow { get; set; }
        /// <summary>
        /// regularMarketVolume is a double? while the average volumes below are long?, so code that
        /// combines them needs an explicit conversion.
        /// </summary>
        public double? regularMarketVolume { get; set; }
        public string market { get; set; }
        public double? regularMarketChangePercent { get; set; }
        /// <summary>
        /// The day range is kept as one string. Its numeric bounds are the separate
        /// regularMarketDayLow and regularMarketDayHigh values, and the same split applies to
        /// fiftyTwoWeekRange.
        /// </summary>
        public string regularMarketDayRange { get; set; }
        public double? regularMarketPreviousClose { get; set; }
        public double? bid { get; set; }
        public double? ask { get; set; }
        /// <summary>
        /// bidSize and askSize are int?, so they hold at most 2,147,483,647.
        /// </summary>
        public int? bidSize { get; set; }
        public int? askSize { get; set; }
        public string fullExchangeName { get; set; }
        public long? averageDailyVolume3Month { get; set; }
        public long? averageDailyVolume10Day { get; set; }
        public string marketState { get; set; }
        /// <summary>
        /// esgPopulated and tradeable are plain bools, so an absent key reads as false.
        /// </summary>
        public bool esgPopulated { get; set; }
        public bool tradeable { get; set; }
        public double? fiftyTwoWeekLowChange { get; set; }
        public double? fiftyTwoWeekLowChangePercent { get; set; }
        public string fiftyTwoWeekRange { get; set; }
        public double? fiftyTwoWeekHighChange { get; set; }
        public double? fiftyTwoWeekHighChangePercent { get; set; }
        public double? fiftyTwoWeekLow { get; set; }
        public double? fiftyTwoWeekHigh { get; set; }
        /// <summary>
        /// priceHint is an int? here, while SummaryDetail carries it as a PriceHint wrapper with a
        /// double raw. The two shapes are not interchangeable.
        /// </summary>
        public int? priceHint { get; set; }
        public string symbol { get; set; }
        /// <summary>
        /// sharesOutstanding uses long? so counts beyond the int range fit.
        /// </summary>
        public long? sharesOutstanding { get; set; }
    }

    /// <summary>
    /// Every header value is kept as a string, including content-length and the rate-limit
    /// counters, so a caller must parse x_ratelimit_request_remaining (for example "5" to 5) before
    /// comparing it.
    /// </summary>
    public class Headers
    {
        /// <summary>
        /// XmlAttribute maps these underscore names to hyphenated header names only when
        /// XmlSerializer reads or writes the class. A JSON serializer matches on the property name
        /// itself.
        /// </summary>
        [XmlAttribute("alt-svc")]
        public string alt_svc { get; set; }
        [XmlAttribute("content-type")]
        public string content_type { get; set; }
        /// <summary>
        /// date, server and connection carry no XmlAttribute, so XmlSerializer writes them as child
        /// elements rather than attributes.
        /// </summary>
        public string date { get; set; }
        public string server { get; set; }
        [XmlAttribute("x-rapidapi-region")]
        public string x_rapidapi_region { get; set; }
        [XmlAttribute("x-rapidapi-version")]
        public string x_rapidapi_version { get; set; }
        [XmlAttribute("x-ratelimit-request-limit")]
        public string x_ratelimit_request_limit { get; set; }
        [XmlAttribute("x-ratelimit-request-remaining")]
        public string x_ratelimit_request_remaining { get; set; }
        [XmlAttribute("x-ratelimit-request-reset")]
        public string x_ratelimit_request_reset { get; set; }
        [XmlAttribute("content-length")]
        public string content_length { get; set; }
        public string connection { get; set; }
    }

    /// <summary>
    /// Both the date and its timezone details arrive as strings, and nothing here converts them.
    /// </summary>
    public class YahooTime
    {
        public string date { get; set; }
        public string timezone_type { get; set; }
        public string timezone { get; set; }
    }


    /// <summary>
    /// Root of the nested summary tree. A value is reached as
    /// quoteSummary.result[0].summaryDetail.previousClose.raw, and each step can be null when its
    /// part of the payload is absent.
    /// </summary>
    public class YahooQuoteSummary
    {
        public QuoteSummary quoteSummary { get; set; }
    }
    /// <summary>
    /// Wrappers like this pair a numeric raw with a string fmt. raw is a non-nullable double, so a
    /// wrapper object that arrives without raw still reports 0.
    /// </summary>
    public class Ask
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// Adds a third form, longFmt, beside raw and fmt. The same three-field shape repeats in the
    /// volume and size wrappers.
    /// </summary>
    public class AskSize
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    public class AverageDailyVolume10Day
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    public class AverageDailyVolume3Month
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    public class AverageVolume
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    public class AverageVolume10days
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    public class Beta
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class Bid
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class BidSize
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    /// <summary>
    /// This class has no members, so whatever arrives for circulatingSupply yields only an empty
    /// instance, or null when the key is missing. The same holds for each other member-less class
    /// in this file.
    /// </summary>
    public class CirculatingSupply
    {
    }




    public class DayHigh
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class DayLow
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class DividendRate
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class DividendYield
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class EnvironmentScore
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// raw is an int here, unlike most wrappers, so a value with a fraction or above 2,147,483,647
    /// does not fit it.
    /// </summary>
    public class ExDividendDate
    {
        public int raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// Has no members, so nothing can be read from expireDate.
    /// </summary>
    public class ExpireDate
    {
    }

    public class FiftyDayAverage
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class FiftyTwoWeekHigh
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class FiftyTwoWeekLow
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// Has no members, so fiveYearAvgDividendYield carries no readable value.
    /// </summary>
    public class FiveYearAvgDividendYield
    {
    }

    public class ForwardPE
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// ownershipList stays null when the key is absent, so check it before iterating.
    /// InstitutionOwnership below has the identical shape.
    /// </summary>
    public class FundOwnership
    {
        public int maxAge { get; set; }
        public List<OwnershipList> ownershipList { get; set; }
    }

    public class GovernanceScore
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class InstitutionOwnership
    {
        public int maxAge { get; set; }
        public List<OwnershipList> ownershipList { get; set; }
    }

    /// <summary>
    /// Has no members, so nothing can be read from maxSupply.
    /// </summary>
    public class MaxSupply
    {
    }

    /// <summary>
    /// Has no members, so nothing can be read from navPrice.
    /// </summary>
    public class NavPrice
    {
    }

    public class Open
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class OpenInterest
    {
    }

    /// <summary>
    /// One ownership entry: the organization name plus wrapped report date, share held, position,
    /// value and change. Any of the wrapped values may be null on its own.
    /// </summary>
    public class OwnershipList
    {
        public int maxAge { get; set; }
        public ReportDate reportDate { get; set; }
        public string organization { get; set; }
        public PctHeld pctHeld { get; set; }
        public Position position { get; set; }
        public Value value { get; set; }
        public PctChange pctChange { get; set; }
    }

    public class PayoutRatio
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class PctChange
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class PctHeld
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// min, avg and max are non-nullable, so a payload giving only avg of 2.5 leaves min and max at
    /// 0. A real zero cannot be distinguished from a missing value.
    /// </summary>
    public class PeerEnvironmentPerformance
    {
        public double min { get; set; }
        public double avg { get; set; }
        public double max { get; set; }
    }

    public class PeerEsgScorePerformance
    {
        public double min { get; set; }
        public double avg { get; set; }
        public double max { get; set; }
    }

    public class PeerGovernancePerformance
    {
        public double min { get; set; }
        public double avg { get; set; }
        public double max { get; set; }
    }

    public class PeerHighestControversyPerformance
    {
        public double min { get; set; }
        public double avg { get; set; }
        public double max { get; set; }
    }

    public class PeerSocialPerformance
    {
        public double min { get; set; }
        public double avg { get; set; }
        public double max { get; set; }
    }


    /// <summary>
    /// Same raw/fmt pair as the score wrappers.
    /// </summary>
    public class Percentile
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class Position
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    /// <summary>
    /// The empty post- and pre-market classes carry no values. Post-market figures are readable
    /// only through the nullable doubles on Quote.
    /// </summary>
    public class PostMarketChange
    {
    }

    public class PostMarketPrice
    {
    }

    public class PreMarketChange
    {
    }

    public class PreMarketPrice
    {
    }
    /// <summary>
    /// previousClose and regularMarketPreviousClose are separate wrappers in SummaryDetail, so
    /// either can be null while the other is set.
    /// </summary>
    public class PreviousClose
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// Unlike the int? priceHint on Quote, this wrapper stores raw as a double with two string
    /// forms.
    /// </summary>
    public class PriceHint
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    public class PriceToSalesTrailing12Months
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// result may be null or empty, so reading result[0] without a check throws. error is typed
    /// object so any null, string or object token can sit there without a fixed shape.
    /// </summary>
    public class QuoteSummary
    {
        public List<YahooQuoteResult> result { get; set; }
        public object error { get; set; }
    }

    public class RegularMarketChange
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class RegularMarketChangePercent
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class RegularMarketDayHigh
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class RegularMarketDayLow
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class RegularMarketOpen
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class RegularMarketPreviousClose
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class RegularMarketPrice
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class RegularMarketVolume
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    /// <summary>
    /// raw is an int, so it shares the range limit of ExDividendDate.
    /// </summary>
    public class ReportDate
    {
        public int raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// Each section stays null when its key is absent, so null-check a section such as
    /// summaryDetail or price before reading inside it.
    /// </summary>
    public class YahooQuoteResult
    {
        public AssetProfile assetProfile { get; set; }
        public SummaryDetail summaryDetail { get; set; }
        public InstitutionOwnership institutionOwnership { get; set; }
        public Price price { get; set; }
        public EsgScores esgScores { get; set; }
        public QuoteType quoteType { get; set; }
        public FundOwnership fundOwnership { get; set; }
    }

    public class SocialScore
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class StartDate
    {
    }

    public class StrikePrice
    {
    }

    /// <summary>
    /// Mixes raw/fmt wrappers, member-less classes, a plain currency string, object-typed slots and
    /// a bool. The regular-market figures duplicate previousClose, open, dayLow and dayHigh as
    /// independent, separately nullable properties.
    /// </summary>
    public class SummaryDetail
    {
        public int maxAge { get; set; }
        public PriceHint priceHint { get; set; }
        public PreviousClose previousClose { get; set; }
        public Open open { get; set; }
        public DayLow dayLow { get; set; }
        public DayHigh dayHigh { get; set; }
        public RegularMarketPreviousClose regularMarketPreviousClose { get; set; }
        public RegularMarketOpen regularMarketOpen { get; set; }
        public RegularMarketDayLow regularMarketDayLow { get; set; }
        public RegularMarketDayHigh regularMarketDayHigh { get; set; }
        public DividendRate dividendRate { get; set; }
        public DividendYield dividendYield { get; set; }
        /// <summary>
        /// exDividendDate uses the int-based wrapper.
        /// </summary>
        public ExDividendDate exDividendDate { get; set; }
        public PayoutRatio payoutRatio { get; set; }
        public FiveYearAvgDividendYield fiveYearAvgDividendYield { get; set; }
        public Beta beta { get; set; }
        public TrailingPE trailingPE { get; set; }
        public ForwardPE forwardPE { get; set; }
        public Volume volume { get; set; }
        public RegularMarketVolume regularMarketVolume { get; set; }
        public AverageVolume averageVolume { get; set; }
        public AverageVolume10days averageVolume10days { get; set; }
        public AverageDailyVolume10Day averageDailyVolume10Day { get; set; }
        public Bid bid { get; set; }
        public Ask ask { get; set; }
        public BidSize bidSize { get; set; }
        public AskSize askSize { get; set; }
        public MarketCap marketCap { get; set; }
        /// <summary>
        /// yield, ytdReturn, totalAssets, expireDate, strikePrice and openInterest use member-less
        /// classes, so they only show whether the key arrived.
        /// </summary>
        public Yield yield { get; set; }
        public YtdReturn ytdReturn { get; set; }
        public TotalAssets totalAssets { get; set; }
        public ExpireDate expireDate { get; set; }
        public StrikePrice strikePrice { get; set; }
        public OpenInterest openInterest { get; set; }
        public FiftyTwoWeekLow fiftyTwoWeekLow { get; set; }
        public FiftyTwoWeekHigh fiftyTwoWeekHigh { get; set; }
        public PriceToSalesTrailing12Months priceToSalesTrailing12Months { get; set; }
        public FiftyDayAverage fiftyDayAverage { get; set; }
        public TwoHundredDayAverage twoHundredDayAverage { get; set; }
        public TrailingAnnualDividendRate trailingAnnualDividendRate { get; set; }
        public TrailingAnnualDividendYield trailingAnnualDividendYield { get; set; }
        public NavPrice navPrice { get; set; }
        /// <summary>
        /// currency is a plain string, not a wrapper.
        /// </summary>
        public string currency { get; set; }
        /// <summary>
        /// These object-typed fields keep whatever token arrives untyped, so callers must inspect
        /// the runtime type before using them.
        /// </summary>
        public object fromCurrency { get; set; }
        public object toCurrency { get; set; }
        public object lastMarket { get; set; }
        public object coinMarketCapLink { get; set; }
        public Volume24Hr volume24Hr { get; set; }
        public VolumeAllCurrencies volumeAllCurrencies { get; set; }
        public CirculatingSupply circulatingSupply { get; set; }
        public object algorithm { get; set; }
        public MaxSupply maxSupply { get; set; }
        public StartDate startDate { get; set; }
        /// <summary>
        /// tradeable is a plain bool, so a missing key reads as false.
        /// </summary>
        public bool tradeable { get; set; }
    }

    public class TotalAssets
    {
    }

    /// <summary>
    /// Total score wrapper with the usual raw/fmt pair.
    /// </summary>
    public class TotalEsg
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// Carries longFmt in addition to raw and fmt.
    /// </summary>
    public class TotalPay
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    public class TrailingAnnualDividendRate
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class TrailingAnnualDividendYield
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class TrailingPE
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    public class TwoHundredDayAverage
    {
        public double raw { get; set; }
        public string fmt { get; set; }
    }

    /// <summary>
    /// fmt is typed object rather than string, so it accepts null or a non-string token. Check it
    /// before treating it as text.
    /// </summary>
    public class UnexercisedValue
    {
        public double raw { get; set; }
        public object fmt { get; set; }
        public string longFmt { get; set; }
    }

    /// <summary>
    /// Holds the value of an ownership entry in three forms.
    /// </summary>
    public class Value
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    /// <summary>
    /// Used by SummaryDetail.volume. Its raw is a double, so very large counts lose integer
    /// precision above 2^53.
    /// </summary>
    public class Volume
    {
        public double raw { get; set; }
        public string fmt { get; set; }
        public string longFmt { get; set; }
    }

    public class Volume24Hr
    {
    }

    /// <summary>
    /// Has no members, so volumeAllCurrencies carries no readable value.
    /// </summary>
    public class VolumeAllCurrencies
    {
    }

    public class Yield
    {
    }

    /// <summary>
    /// Has no members, so ytdReturn reveals only whether the key was present.
    /// </summary>
    public class YtdReturn
    {
    }
}
