/*
 * Holds the program-wide settings record: company details, base currency, language and country,
 * defaults, lock dates and numbering counters. Languages supplies the language name strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;
using BusinessBaseCore.Models;
using CommonUtilsCore;

namespace BusinessBaseCore.Models
{
    public class GeneralSetupClass
    {

        /// <summary>
        /// Written with its full namespace because both System.ComponentModel.DataAnnotations and
        /// Dapper.Contrib.Extensions are imported, and each defines a Key attribute that would
        /// otherwise be ambiguous.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public long AutoID { get; set; }
        public string Company { get; set; }
        public string LogoFile { get; set; }
        /// <summary>
        /// Required is checked by DataAnnotations validation, which by default rejects both null
        /// and empty strings.
        /// </summary>
        [Required]
        public string BaseCurrency { get; set; }
        [Required]
        public string BaseLanguage { get; set; }
        public bool MultiUser { get; set; }
        public string DenyMessage { get; set; }
        public bool OnlyAccessibleInvestors { get; set; }
        public bool InsertNumber { get; set; }
        public bool InsertPortfolioNumber { get; set; }
        public DateTime? TWRLockDate { get; set; }
        public bool AverageInvestorGroup { get; set; }
        public bool EstimateNotCurrencyAdjustedTWR { get; set; }
        public bool EstimateTWRFromLastChange { get; set; }
        public DateTime? EditLockDate { get; set; }
        public string MemoPath { get; set; }
        public long? NextShortCode { get; set; }
        public long? NextPortfolioCode { get; set; }
        public bool CAExecuting { get; set; }
        public long LastTransnumber { get; set; }
        public string DefaultPortfolio { get; set; }
        public string DefaultBroker { get; set; }
        public string DefaultInvestor { get; set; }
        public string ClientMailAccount { get; set; }
        public DateTime RepairEXEDate { get; set; }
        public bool ReplicateToTotal { get; set; }
        public bool UseReplicatedData { get; set; }
        public int? RecordLimit { get; set; }
        /// <summary>
        /// Write(false) keeps this flag out of Dapper.Contrib inserts and updates, so it lives only
        /// in memory.
        /// </summary>
        [Write(false)]
        [AttributeDontSave]
        public bool LegacyVersionInUse { get; set; }
        /// <summary>
        /// A new instance starts with "Norway", and a value read from the database replaces it.
        /// </summary>
        [Required]
        public string BaseCountry { get; set; } = "Norway";
    }

    public static class Languages
    {
        public static string English = "English";
        public static string Norsk = "Norsk";
        public static string Svenska = "Svenska";
    }
}
