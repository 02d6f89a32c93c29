/*
 * Holds one public holiday for a country and date, with optional names, type and two flags.
 */
using System;

namespace BusinessBaseCore.Models;

public class PublicHoliday
{
    public int AutoID { get; set; } = 0;
    /// <summary>
    /// Country is non-nullable in type but has no initialiser, so it starts null; AutoID starts at
    /// 0.
    /// </summary>
    public string Country { get; set; }
    public DateTime HolidaysDate { get; set; } 
    public string? Name { get; set; }
    public string? LocalName { get; set; }
    public bool? Fixed { get; set; }
    public bool? Global { get; set; }
    public string? Type { get; set; }
}
