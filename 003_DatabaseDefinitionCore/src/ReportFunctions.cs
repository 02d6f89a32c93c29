/*
 * Holds function-call templates as string constants, with argument placeholders in «» marks, and
 * returns them as a list built by reflection. GetFunctionList passes this class's type to
 * GetAllPublicConstantValues, which collects every public constant of the requested type. As a
 * result, a new public const string added here appears in the list with no further change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DatabaseDefinitionCore
{
    /// <summary>
    /// Must stay static for GetAllPublicConstantValues to be an extension method.
    /// </summary>
    public static class ReportFunctions
    {
        /// <summary>
        /// Each template is a function name followed by its argument list. Arguments in «» are
        /// placeholders; unmarked arguments such as Account or Address.Language are part of the
        /// text as written.
        /// </summary>
        public const string HistoricStockPrice = "HistoricStockPrice(«ReportEndDate»)";
        public const string HistoricBondPrice = "HistoricBondPrice(«ReportEndDate»)";
        public const string HistoricCurrencyRate = "HistoricCurrencyRate(«ReportEndDate»)";
        public const string HistoricRate = "HistoricRate(«ReportEndDate»,«RateField»)";
        public const string CashBalanceOnDate = "CashBalanceOnDate(«ReportEndDate»)";
        public const string RestStockOnDate = "RestStockOnDate(«ReportEndDate»)";
        public const string RestStockOnSettlement = "RestStockOnSettlement(«ReportEndDate»)";
        public const string RestBondsOnDate = "RestBondsOnDate(«ReportEndDate»)";

        public const string IndexCodeInvestor = "IndexCodeInvestor(«InvestorField»)";

        public const string TranslatedText = "TranslatedText(«DatabaseField»,«FieldKey»,Address.Language,«DefaultText»)";
        public const string IndexPerformance = "IndexPerformance(«RateField»,«ReportStartDate»,«ReportEndDate»)";

        public const string HistoricStockRateDate = "HistoricStockRateDate(«ReportEndDate»)";
        public const string HistoricBondPriceDate = "HistoricBondPriceDate(«ReportEndDate»)";
        public const string HistoricCurrencyRateDate = "HistoricCurrencyRateDate(«ReportEndDate»)";
        public const string HistoricRateDate = "HistoricRateDate(«ReportEndDate»,«RateField»)";

        public const string LookupValue = "LookupValue(«field»,«lookuptable»,«referencetable»,«lookupfield»,«referencefield»,«criteria»)";

        /// <summary>
        /// In these three templates, each placeholder gives its allowed choices after a colon,
        /// separated by slashes.
        /// </summary>
        public const string GetTWR = "GetTWR(«Level:Investor/Portfolio/CashPortfolio/TotalPortfolio/Module/ModulePortfolio/Symbol/Currency/StockType/StockCategory/PortfolioStockCategory/SymbolPortfolio»,«Module:Stocks/Bonds/Total/Derivat/Forex/Money»,«Main Report Table:StockBuy/StockTrade/BondBuy/Transactions etc»,«Start Date»,«End Date»,«WithMoney:True/False»,«Criteria:eg Investor='INV1'»,«Opposite selection:selection with opposite principle in WithMoney eg 'BANK';'CASH'»)";
        public const string GetCalculatedTWR = "GetCalculatedTWR(«Level:Investor/Portfolio/CashPortfolio/TotalPortfolio/Module/ModulePortfolio/Symbol/Currency/StockType/StockCategory/PortfolioStockCategory/SymbolPortfolio»,«Start Date»,«End Date»,«Criteria:eg Investor='INV1'»)";
        public const string GetCalculatedNCATWR = "GetCalculatedNCATWR(«Level:Investor/Portfolio/CashPortfolio/TotalPortfolio/Module/ModulePortfolio/Symbol/Currency/StockType/StockCategory/PortfolioStockCategory/SymbolPortfolio»,«Start Date»,«End Date»,«Criteria:eg Investor='INV1'»)";

        public const string AccruedInterestInLocalOnDate = "AccruedInterestInLocalOnDate(«ReportEndDate»,Account)";
        /// <summary>
        /// The NextPayment variants call the same function as their OnDate partner. They nest the
        /// NextAccountPayment template where the OnDate form has «ReportEndDate».
        /// </summary>
        public const string AccruedInterestInLocalNextPayment = "AccruedInterestInLocalOnDate(NextAccountPayment(«Interest»),Account)";
        public const string AccruedInterestInAccountOnDate = "AccruedInterestInAccountOnDate(«ReportEndDate»,Account)";
        public const string AccruedInterestInAccountNextPayment = "AccruedInterestInAccountOnDate(NextAccountPayment(«Interest»),Account)";

        public const string AccruedPaymentInLocalOnDate = "AccruedPaymentInLocalOnDate(«ReportEndDate»,Account)";
        public const string AccruedPaymentInLocalNextPayment = "AccruedPaymentInLocalOnDate(NextAccountPayment(«Interest»),Account)";
        public const string AccruedPaymentInAccountOnDate = "AccruedPaymentInAccountOnDate(«ReportEndDate»,Account)";
        public const string AccruedPaymentInAccountNextPayment = "AccruedPaymentInAccountOnDate(NextAccountPayment(«Interest»),Account)";

        /// <summary>
        /// The AccruedAmount templates have only the nested NextAccountPayment(«Payment») form,
        /// even though their names end in OnDate.
        /// </summary>
        public const string AccruedAmountInLocalOnDate = "AccruedAmountInLocalOnDate(NextAccountPayment(«Payment»),Account)";
        public const string AccruedAmountInAccountOnDate = "AccruedAmountInAccountOnDate(NextAccountPayment(«Payment»),Account)";

        public const string BalanceInAccountOnDate = "BalanceInAccountOnDate(«ReportEndDate»,Account)";
        public const string InterestRateOnDate = "InterestRateOnDate(«ReportEndDate»)";

        /// <summary>
        /// These three templates are the same text that is nested in the accrued templates above,
        /// and they differ only in the «» token.
        /// </summary>
        public const string NextAccountInterestPayment = "NextAccountPayment(«Interest»)";
        public const string NextAccountBalancePayment = "NextAccountPayment(«Balance»)";
        public const string NextAccountPayment = "NextAccountPayment(«Payment»)";

        public const string PaidInterestInAccountOnDate = "PaidInterestInAccountOnDate(«ReportEndDate»,Account)";

        /// <summary>
        /// Returns all 35 string templates declared in this class. Reflection does not guarantee
        /// field order, so callers that need a stable order must sort the result.
        /// </summary>
        public static List<string> GetFunctionList()
        {
            return GetAllPublicConstantValues<string>(typeof(ReportFunctions));
        }

        /// <summary>
        /// An extension method on Type. A field is kept when it is a compile-time constant and its
        /// declared type is exactly T; readonly fields fail the IsInitOnly check. FlattenHierarchy
        /// also pulls in public static constants declared on base types. A type with no matching
        /// constants yields an empty list. For example, calling it with T = int on either class
        /// here returns nothing.
        /// </summary>
        public static List<T> GetAllPublicConstantValues<T>(this Type type)
        {
            return type
                .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.FieldType == typeof(T))
                .Select(x => (T)x.GetRawConstantValue())
                .ToList();
        }
    }
}
