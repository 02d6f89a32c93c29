/*
 * Double raw plus fmt string; fmt is null until it is assigned.
 */
namespace MarketDataProviderCore2;

public class PriceToBook
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
