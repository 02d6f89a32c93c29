/*
 * Maps one row of the Address table for Dapper.Contrib and carries DataAnnotations metadata for
 * validation and display. AutoID is the key Dapper.Contrib treats as database-generated, and
 * ShortCode is a key the caller supplies and that must be present. Inserts therefore need
 * ShortCode set, while AutoID is left out of them. The length, range and required checks only take
 * effect where DataAnnotations validation runs, because Dapper.Contrib does not read them.
 */
using CommonUtilsCore;
using Dapper.Contrib.Extensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace BusinessBaseCore.Models;

[Table("Address")]
public class Address
{
    /// <summary>
    /// Fully qualified because System.ComponentModel.DataAnnotations, also imported, declares its
    /// own Key attribute. This one makes Dapper.Contrib treat AutoID as generated by the database
    /// and leave it out of inserts.
    /// </summary>
    [Dapper.Contrib.Extensions.Key]
    public long AutoID { get; set; }
    /// <summary>
    /// Required fails validation for a null, empty or whitespace ShortCode, and MaxLength caps it
    /// at 15 characters. ExplicitKey makes Dapper.Contrib write the caller's value instead of
    /// expecting a generated one.
    /// </summary>
    [MaxLength(15)]
    [DisplayName("Short Code")]
    [Required]
    [ExplicitKey]
    public string ShortCode { get; set; }
    [MaxLength(255)]
    public string Name { get; set; }
    [MaxLength(80)] public string AddressRoad { get; set; }
    [MaxLength(80)] public string POBox { get; set; }
    [MaxLength(50)] public string AddressCity { get; set; }
    [MaxLength(50)] public string AttensionPerson { get; set; }
    [MaxLength(50)] public string Country { get; set; }
    [MaxLength(25)] public string Telephone { get; set; }
    [MaxLength(25)] public string Telefax { get; set; }
    public string BankAccount { get; set; }
    public string InvestmentAccount { get; set; }
    public bool InternalCompany { get; set; }
    public string OwnBy1 { get; set; }
    public string OwnBy2 { get; set; }
    public string OwnBy3 { get; set; }
    /// <summary>
    /// Only Percent1 carries a range check: a value such as 120 fails validation with this message,
    /// while Percent2 and Percent3 accept any decimal.
    /// </summary>
    [Range(0, 100, ErrorMessage = "Enter a value from 0 to 100")]
    public decimal Percent1 { get; set; }
    public decimal Percent2 { get; set; }
    public decimal Percent3 { get; set; }
    public string Category { get; set; }
    [ClientField(Lookup = "AddressTypes")]
    public string AddressType { get; set; }
    public decimal FeePercent { get; set; }
    public decimal MinimumFee { get; set; }
    public int TermOfAdminFee { get; set; }
    public decimal FixedFee { get; set; }
    public string Hotline { get; set; }
    public string ID { get; set; }
    public string Advisers { get; set; }
    public string VPSAccount { get; set; }
    public string AttensionPersons { get; set; }
    public string MarketModel { get; set; }
    public decimal BrokeragePercent { get; set; }
    public decimal MinimumBrokerage { get; set; }
    public decimal FixedBrokerage { get; set; }
    /// <summary>
    /// Nullable, so null rather than DateTime.MinValue marks a missing date; the other DateTime?
    /// members here follow the same rule.
    /// </summary>
    public DateTime? FeeDate { get; set; }
    public string Locality { get; set; }
    public DateTime? OpenDate { get; set; }
    public DateTime? CloseDate { get; set; }
    public string EMail { get; set; }
    public string CountyNumber { get; set; }
    public string CountryCode { get; set; }
    public bool FundCustomer { get; set; }
    public bool AverageBooking { get; set; }
    public bool NotReinvest { get; set; }
    public string ReportLanguage { get; set; }
    public decimal PercentReinvest { get; set; }
    public string Groups { get; set; }
    public string ImportCode { get; set; }
    public string InvestorGroup { get; set; }
    public string SaleEstimationMethod { get; set; }
    public string AttentionOwner { get; set; }
    public DateTime? TWRLockDate { get; set; }
    public bool KeepTWRLockDate { get; set; }
    public DateTime? RecordDate { get; set; }
    public DateTime? ChangeDate { get; set; }
    public DateTime? FirstTWRDate { get; set; }
    public string LastAttentionOwner { get; set; }
    public long RecoveryStatus { get; set; }
    public string Role { get; set; }
    public bool AutoShortCode { get; set; }
    public string AccountType { get; set; }
    public bool CopyOfReportPrints { get; set; }
    public bool IsDeposit { get; set; }
    public string LastName { get; set; }
    public string FirstName { get; set; }
    public string ZipCode { get; set; }
    public string City { get; set; }
    public string BirthCountryCode { get; set; }
    public string PlaceOfBirth { get; set; }
    public string AddressRoad2 { get; set; }
    public string AddressRoad3 { get; set; }
    public string TIN { get; set; }
    public string GIIN { get; set; }
    public string AttachedAddress { get; set; }
    public DateTime? BirthDate { get; set; }
    public bool JuristicPerson { get; set; }
    public string LegalEntity { get; set; }
    public string InternationalReportType { get; set; }
    public string BIC { get; set; }
    public string LEI { get; set; }
    [ClientField(Lookup = "Portfolios")]
    public string DefaultPortfolio { get; set; }

    public DateTime? DeleteMeDate { get; set; }

    [ClientField(Lookup = "Users.[User]", Extra = "Currency2.Name", ExtraLabel = "CurrencyName")]
    public string Adviser { get; set; }


    /// <summary>
    /// Non-nullable int, so a new Address starts with 0 here, not null.
    /// </summary>
    public int ModelPortfolioId { get; set; }

    public string ClientCurrency { get; set; }

    public string InternationalIdIssuerCountryCode { get; set; }

    public string ExternalID  { get; set; } 

    public long? ImportFileId { get; set; }

    /// <summary>
    /// Three-state: null is distinct from false, so checks on this value have to handle the unset
    /// case.
    /// </summary>
    public bool? IsDistributor { get; set; }
    
}
