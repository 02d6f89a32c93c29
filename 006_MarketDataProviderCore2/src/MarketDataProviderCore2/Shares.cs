/*
 * Keeps a double raw count beside its fmt and longFmt text.
 */
namespace MarketDataProviderCore2;

public class Shares
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
