/*
 * Describes a tradable instrument as one row of the Instruments table, keyed by a caller-chosen
 * Symbol, with mostly nullable fields for identifiers, classification, interest terms, ratings and
 * ESG scores. Four read-only properties derive day-count settings from the InterestCalculate and
 * BuyInterestCalculate strings, and Write(false) keeps them out of Dapper.Contrib inserts and
 * updates. Alongside sit two static classes of fixed code strings, a small InstrumentType
 * descriptor, and an InterestRisk record that holds computed price and yield risk figures with a
 * cash-flow list.
 */
using CommonUtilsCore;
using Dapper.Contrib.Extensions;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Table names the database table that Dapper.Contrib uses, and Serializable lets the whole
    /// record pass through runtime serialization.
    /// </summary>
    [Serializable]
    [Table("Instruments")]
    public class Instruments
    {
        /// <summary>
        /// ExplicitKey means Dapper.Contrib does not expect the database to generate Symbol. It
        /// must be filled before Insert, and Get, Update and Delete match rows on it.
        /// </summary>
        [Browsable(true)]
        [ExplicitKeyAttribute]
        [Required]
        public string Symbol { get; set; }
        public string ISIN { get; set; }
        public string RICCode { get; set; }
        public string CurrencyCode { get; set; }
        public string InstrumentCode { get; set; }
        public string SymbolName { get; set; }
        public string Country { get; set; }
        public bool Noted { get; set; }
        public string Category { get; set; }
        public string Sedol { get; set; }
        public string Cusip { get; set; }
        /// <summary>
        /// Prices, sizes and scores use double?, while LastRate below uses decimal?, so arithmetic
        /// that mixes them needs an explicit conversion.
        /// </summary>
        public double? ClosePrice { get; set; }
        public string ExchangeCode { get; set; }
        public string UnderlyingSymbol { get; set; }
        public string CallPut { get; set; }
        public string Segment { get; set; }
        public string Module { get; set; }
        public long? InstrumentID { get; set; }
        public string VATNumber { get; set; }
        public double? LotSize { get; set; }
        public double? FaceValue { get; set; }
        public double? Volume { get; set; }
        public double? NominalAmount { get; set; }
        public string Category2 { get; set; }
        public string Category3 { get; set; }
        public string Category4 { get; set; }
        public string Issuer { get; set; }
        public DateTime? OpenDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string LinkType { get; set; }
        public string LinkString { get; set; }
        public double? NumberInContract { get; set; }
        public double? Strike { get; set; }
        public string AmEur { get; set; }
        public string Sector { get; set; }
        public string Industry { get; set; }
        public string DefaultPortfolio { get; set; }
        public string AssetClass { get; set; }
        public string InterestCode { get; set; }
        public long? DaysToSettlement { get; set; }
        public long? CalculationFactor { get; set; }
        public string LEI { get; set; }
        public string CIC { get; set; }
        public string IssuerSector { get; set; }
        public string ValuationMethodSII { get; set; }
        public string UnderlyingInstrument { get; set; }
        public string PerformanceModule { get; set; }
        public double? MarginPercent { get; set; }
        public string MarginAccount { get; set; }
        public string RateBand { get; set; }
        public double? Spread { get; set; }
        public bool? TransferMarginDaily { get; set; }
        public bool? Future { get; set; }
        public bool? PricePerContract { get; set; }
        public double? CommisionFeePerUnit { get; set; }
        public long? TermOfInterest { get; set; }
        public string InterestCalculate { get; set; }
        public string BuyInterestCalculate { get; set; }
        public string AnalysisInterestCalculate { get; set; }
        public double? OriginalInterest { get; set; }
        public DateTime? FirstInterest { get; set; }
        public DateTime? FirstInstalment { get; set; }
        public double? ConstantDuration { get; set; }
        public double? ConstantYield { get; set; }
        public string YieldDurationCalc { get; set; }
        public bool? DontCalculate { get; set; }
        public long? DaysInterestPay { get; set; }
        public long? DaysAmortization { get; set; }
        public string InterestDescription { get; set; }
        public string GeographicCode { get; set; }
        public string ExternalRating { get; set; }
        public string RatingAgency { get; set; }
        public DateTime? ChangeDate { get; set; }
        public DateTime? RecordDate { get; set; }
        public string Owner { get; set; }
        public string TypeAccount { get; set; }
        public long? TermOfBalance { get; set; }
        public bool? IMMBond { get; set; }
        public bool? PaymentOnWorkDays { get; set; }
        public bool? InterestChangeAll { get; set; }
        public string Ticker { get; set; }
        public string GICSCode { get; set; }
        public string Custodian { get; set; }
        public string WebSite { get; set; }
        public string CFICode { get; set; }
        public string BIC { get; set; }
        public string IBAN { get; set; }

        /// <summary>
        /// Yields the first three characters of InterestCalculate as text. Any string of three or
        /// more characters qualifies, and a null or shorter string gives the text "365"; for
        /// example, "030/360" gives "030".
        /// </summary>
        [Write(false)]
        [AttributeDontSave]
        public string InterestCalculateMonthDays
        {
            get
            {
                if (InterestCalculate != null && InterestCalculate.Length >= 3)
                {
                    return InterestCalculate.Substring(0, 3);
                }
                else return "365";
            }
            
        }

        /// <summary>
        /// Parses characters 4 to 6 of InterestCalculate as an integer, skipping the separator at
        /// index 3, and needs at least seven characters, otherwise it returns 365. For example,
        /// "030/360" gives 360, while "ACT/ACT" passes "ACT" to int.Parse, which throws
        /// FormatException, so digits must sit there.
        /// </summary>
        [Write(false)]
        [AttributeDontSave]
        public int InterestCalculateYearDays
        {
            get
            {
                if (InterestCalculate != null && InterestCalculate.Length >= 7)
                {
                    return int.Parse(InterestCalculate.Substring(4, 3));
                }
                else return 365;
            }
            
        }

        /// <summary>
        /// Applies the same three-character rule as InterestCalculateMonthDays to
        /// BuyInterestCalculate, returning the text "365" when the string is null or shorter than
        /// three.
        /// </summary>
        [Write(false)]
        [AttributeDontSave]
        public string BuyInterestCalculateMonthDays
        {
            get
            {
                if (BuyInterestCalculate != null && BuyInterestCalculate.Length >= 3)
                {
                    return BuyInterestCalculate.Substring(0, 3);
                }
                else return "365";
            }

        }

        /// <summary>
        /// Parses BuyInterestCalculate the same way as InterestCalculateYearDays. A string of seven
        /// or more characters must hold digits at indexes 4 to 6 or int.Parse throws, and a shorter
        /// or null string gives 365.
        /// </summary>
        [Write(false)]
        [AttributeDontSave]
        public int BuyInterestCalculateYearDays
        {
            get
            {
                if (BuyInterestCalculate != null && BuyInterestCalculate.Length >= 7)
                {
                    return int.Parse(BuyInterestCalculate.Substring(4, 3));
                }
                else return 365;
            }

        }

        public int? DecimalPart { get; set; }
        public int? DecimalRate { get; set; }
        public decimal? LastRate { get; set; }
        /// <summary>
        /// An instance created without setting RateDate holds DateTime.MinValue, since the property
        /// is not nullable.
        /// </summary>
        public DateTime RateDate { get; set; }
        public double? ESGScore { get; set; }
        public double? EnvironmentScore { get; set; }
        public double? SocialScore { get; set; }
        public double? GovernanceScore { get; set; }
        public double? ControversyLevel { get; set; }
    }
    /// <summary>
    /// Exposes loan and account type labels through getter-only properties, so unlike public static
    /// fields they cannot be reassigned, and each returns the same literal every time.
    /// </summary>
    public static class TypeAccounts {
        public static string BulletLoan { get { return "Bullet loan"; } }
        public static string FlexiblePaymentPlan  { get { return "Flexible payment plan"; } }
        public static string SerialLoan { get { return "Serial loan"; } }
        public static string AnnuityLoan { get { return "Annuity loan"; } }
        public static string DepositAccount { get { return "Deposit account"; } }
    }

    /// <summary>
    /// Three-letter codes returned by getter-only properties that match the plain-string
    /// YieldDurationCalc field; DoNotCalculate supplies "NOT".
    /// </summary>
    public static class YieldDurationCalculations
    {
        public static string ToMaturity { get { return "YTM"; } }
        public static string ToNextInterestChangePutCall { get { return "RPC"; } }
        public static string InvestorJoinFloater { get { return "FRN"; } }
        public static string DoNotCalculate { get { return "NOT"; } }
    }

    /// <summary>
    /// Groups an instrument name with its module, type and transaction type, all held as strings.
    /// </summary>
    public class InstrumentType
    {
        public string InstrumentName { get; set; }
        public string Module { get; set; }
        public string Type { get; set; }
        public string TransType { get; set; }

    }

    /// <summary>
    /// Holds interest-risk results for one investor and symbol, all as decimals except Maturity,
    /// which is nullable and so can be absent.
    /// </summary>
    public class InterestRisk
    {

        public string Investor { get; set; }
        public string Symbol { get; set; }
        public string Module { get; set; }
        public decimal Asset { get; set; }
        /// <summary>
        /// Typed as IList so any list implementation can be assigned, and it stays null until set.
        /// </summary>
        public System.Collections.Generic.IList<CashFlowItem> CashFlowList { get; set; }
        public decimal Price { get; set; }
        public decimal Yield { get; set; }
        public decimal PresentValue { get; set; }
        public DateTime? Maturity { get; set; }
        public string Rating { get; set; }
        public decimal Duration { get; set; }
        public decimal ModifiedDuration { get; set; }
        public decimal AverageTermsToMaturity { get; set; }
        public decimal TermsToMaturity { get; set; }
        public decimal PeriodicInterestRate { get; set; }
        public decimal CurrentYield { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal PriceRisk { get; set; }
        public decimal YieldRisk { get; set; }
        public decimal Volatility { get; set; }
        public decimal Convexity { get; set; }
        /// <summary>
        /// InterestCalculate holds the same day-count text as on Instruments, and Exception is
        /// plain text rather than an exception object.
        /// </summary>
        public string InterestCalculate { get; set; }
        public string Exception { get; set; }

    }
}
