/*
 * Carries one pending event row for an investor and symbol, with nullable dates, type, code,
 * currency and source; only AutoID is non-nullable and starts at 0.
 */
using System;

namespace BusinessBaseCore.Models;

public class PendingEvents
{
    public int AutoID { get; set; }
    public string? Investor {get;set;}
    public string? Symbol {get;set;}
    public DateTime? FromDate {get;set;}
    public string? EventType {get;set;}
    public string? ExecutionCode {get;set;}
    public DateTime? ChangeDate {get;set;}
    public DateTime? RecordDate {get;set;}
    public string? CurrencyCode {get;set;}
    public string? Source {get;set;}
}
