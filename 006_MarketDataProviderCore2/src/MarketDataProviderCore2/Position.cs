/*
 * Carries a double raw plus two text forms, fmt and longFmt.
 */
namespace MarketDataProviderCore2;

public class Position
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
