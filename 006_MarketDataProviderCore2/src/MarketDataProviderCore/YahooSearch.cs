/*
 * Shapes a symbol search response: the query text and a nullable list of results.
 */
namespace MarketDataProviderCore
{
    public class YahooSearch
    {
        public YahooResultSet ResultSet { get; set; }
    }

    public class YahooResultSet
    {
        public string Query { get; set; }
        public List<YahooSearchResult>? Result { get; set; }
    }
}
