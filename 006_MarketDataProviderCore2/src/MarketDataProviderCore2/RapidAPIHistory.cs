namespace MarketDataProviderCore2;

/// <summary>
/// One upgrade or downgrade of an instrument by a firm.
/// </summary>
public class RapidAPIHistory
{
    public long epochGradeDate { get; set; }
    public string firm { get; set; }
    public string toGrade { get; set; }
    public string fromGrade { get; set; }
    public string action { get; set; }
}
