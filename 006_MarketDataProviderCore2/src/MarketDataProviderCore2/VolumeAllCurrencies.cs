/*
 * Declares a type with no members, so it holds no values.
 */
namespace MarketDataProviderCore2;

public class VolumeAllCurrencies
{
}
