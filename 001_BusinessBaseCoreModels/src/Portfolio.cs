/*
 * Maps one row of the Portfolio table for Dapper.Contrib, keyed by Code.
 */
using Dapper.Contrib.Extensions;
using System.Data.SqlClient;
using CommonUtilsCore;
using Microsoft.Data.SqlClient;
using Dapper;

namespace BusinessBaseCore.Models;

[Table("Portfolio")]
public class Portfolio
{
    /// <summary>
    /// ExplicitKey means the caller supplies Code, and Dapper.Contrib includes it on insert instead
    /// of expecting a database-generated value.
    /// </summary>
    [ExplicitKey]
    public string Code { get; set; }
    public string? Name { get; set; }
    public string? Owner { get; set; }
    public int? EstimatePA { get; set; }
    public string? PortfolioGroup { get; set; }
    public string? Custodian { get; set; }
    public string? PortfolioType { get; set; }
    public bool AutoCode { get; set; }
}
