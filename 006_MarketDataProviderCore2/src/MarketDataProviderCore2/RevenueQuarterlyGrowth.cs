/*
 * A class with no members, so its instances hold no values.
 */
namespace MarketDataProviderCore2;

public class RevenueQuarterlyGrowth
{
}
