/*
 * A class with no members; its instances carry no data.
 */
namespace MarketDataProviderCore2;

public class Volume24Hr
{
}
