/*
 * Declares a type with no members and no stored data.
 */
namespace MarketDataProviderCore2;

public class YtdReturn
{
}
