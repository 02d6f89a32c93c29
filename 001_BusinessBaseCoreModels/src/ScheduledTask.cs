/*
 * Holds one scheduled job's settings: timing, the report to run, output and mail options, import
 * and calculation options, and run status. Every property is nullable and uninitialised, so a new
 * instance has all members null.
 */
using System;

namespace BusinessBaseCore.Models;

public class ScheduledTask
{
    public string? Name { get; set; }
    /// <summary>
    /// Time is kept as a string, so any conversion to a time of day happens where it is read.
    /// </summary>
    public string? Time { get; set; }

    public DateTime? StartDate { get; set; }
    public DateTime? LastUpdate { get; set; }
    public int? Include { get; set; }
    public string? GarrofenModule { get; set; }
    public string? ReportName { get; set; }
    public bool? PrintReport { get; set; }
    public string? FilePath { get; set; }
    public string? MsgSubject { get; set; }
    public string? MsgBody { get; set; }
    public bool? WriteLog { get; set; }
    public bool? ConvertAssetNumber { get; set; }
    public string? ImportCode { get; set; }
    public int? MicrosoftClient { get; set; }
    public string? CalculationLevel { get; set; }
    public bool? IncludeMoney { get; set; }
    public string? TWRCriteria { get; set; }
    public string? DayWeekMonth { get; set; }
    public bool? IncludeWeekends { get; set; }
    public string? Properties { get; set; }
    public string? MailCriteria { get; set; }
    public DateTime? NextUpdate { get; set; }
    public int? HTMLSettings { get; set; }
    public string? DistinctName { get; set; }
    public string? Server { get; set; }
    public int? LastUpdateStatus { get; set; }
    /// <summary>
    /// Running is a nullable bool, leaving three states: null, true and false.
    /// </summary>
    public bool? Running { get; set; }
    public string? Username { get; set; }
    public string? FileAttachments { get; set; }
}
