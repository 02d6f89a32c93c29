/*
 * A type with no members; an instance carries no data.
 */
namespace MarketDataProviderCore2;

public class StrikePrice
{
}
