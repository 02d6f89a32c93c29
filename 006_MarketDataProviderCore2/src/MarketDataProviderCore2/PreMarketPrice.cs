/*
 * A class with no members; instances hold no values.
 */
namespace MarketDataProviderCore2;

public class PreMarketPrice
{
}
