/*
 * Declares a type with no members, so an instance carries no data at all.
 */
namespace MarketDataProviderCore2;

public class PreMarketChange
{
}
