/*
 * Keeps a double raw ratio together with its fmt text.
 */
namespace MarketDataProviderCore2;

public class PriceToSalesTrailing12Months
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
