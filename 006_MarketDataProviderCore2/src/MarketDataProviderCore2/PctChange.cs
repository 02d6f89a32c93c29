/*
 * Pairs one figure as a double raw with its text form fmt.
 */
namespace MarketDataProviderCore2;

public class PctChange
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
