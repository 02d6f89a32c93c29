/*
 * Declares a type with no members and no stored values.
 */
namespace MarketDataProviderCore2;

public class TotalAssets
{
}
