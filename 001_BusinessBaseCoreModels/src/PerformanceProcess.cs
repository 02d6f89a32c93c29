/*
 * Holds criteria text and four dates for a performance run; the DateTime fields start at
 * DateTime.MinValue and Criteria starts null.
 */
using System;

namespace BusinessBaseCore.Models;

public class PerformanceProcess
{
    public string Criteria { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public DateTime ReportDate { get; set; }
    public DateTime ChangeDate { get; set; }
}
