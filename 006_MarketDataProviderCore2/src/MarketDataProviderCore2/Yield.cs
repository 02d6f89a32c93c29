/*
 * A class with no members, so its instances hold nothing.
 */
namespace MarketDataProviderCore2;

public class Yield
{
}
