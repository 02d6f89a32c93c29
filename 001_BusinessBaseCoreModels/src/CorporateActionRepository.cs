/*
 * Stores, previews, executes and deletes corporate actions. The action rows live in the
 * HistoryBase CorporateActions table, and the transactions they produce live in TotalBase. One
 * action is one or two rows sharing a CAID, read in CAOrdinal order, and the first two rows become
 * CA1 and CA2. The CATypes rule list decides whether one or two old or new symbols take part, and
 * whether positions are auto-sold, rates are replaced and cash is posted. ExecuteCorporateAction
 * first clears earlier results through DeleteCorporateAction, unlinks later sales and clears later
 * dependent actions. It then runs GetCorporateActionPreview in execute mode, which closes each
 * open position on the action date with a sale and opens adjusted buys in the new symbols. Finally
 * it relinks the later sales and saves the parts as executed, while preview mode computes the same
 * rows but skips numbering and the direct ProTransactions saves.
 */
using BusinessBaseCore.Models;
using CommonUtilsCore;
using static CommonUtilsCore.GlobalLog;
using static CommonUtilsCore.Logger;
using DatabaseDefinitionCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using DataAccessLibrary;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;

namespace BusinessBaseCore.Models
{
    /// Repository for corporate actions.
    /// @defgroup BusinessDBCore Business Database Module.
    /// @ingroup BusinessDBCore
    public class CorporateActionRepository : BaseRepository, ICorporateActionRepository
    {

        private IConfiguration _configuration;
        /// <summary>
        /// Created in the constructor and used only in GetCorporateActionPreview, to find a default
        /// investment account and to post cash legs through UpdateToMoney.
        /// </summary>
        private ICashRepository cashRepository;
        /// <summary>
        /// Created in the constructor; used to unlink later sales, fetch cost transactions and
        /// write sale links and cost fields.
        /// </summary>
        private ITransactionsRepository transRep;
        /// Data access for databases
        /// @ingroup DataAccess
        private readonly ISqlDataAccess _db;
        /// <summary>
        /// Corporate action types
        /// </summary>
        public IList<CorporateActionRule> CATypes = new List<CorporateActionRule>();
        /// <summary>
        /// Corporate action repository
        /// </summary>
        public CorporateActionRepository()
        {
            // Both helper repositories are created here, and CATypes is filled before any method
            // runs, because DeleteCorporateAction and GetCorporateActionPreview look rules up in
            // it straight away.
            cashRepository = new CashRepository();
            transRep = new TransactionsRepository();
            GetCATypeList();
        }
        /// <summary>
        /// Returns a list of corporate action types
        /// </summary>
        /// <returns></returns>
        public IList<CorporateActionRule> GetCATypeList()
        {
            // Each call replaces CATypes with a fresh list of thirteen rules, one per action type
            // added below. Callers find a rule with First on CAType, which throws
            // InvalidOperationException when a type has no rule here.
            CATypes = new List<CorporateActionRule>();
            // InstrumentsBefore and InstrumentsAfter set the one-or-two-part loops elsewhere;
            // Adjusting maps one symbol to one, so each position gets one sale and one buy.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.Adjusting, InstrumentsBefore = 1, InstrumentsAfter = 1, AllowNewInstrument = false, FirstNewInstrumentIsTheOld = true, HasNumberAdjusting = true, HasRateAdjustingAbsolute = false, HasRateAdjustingRelative = false, HasCostPriceAdjusting = false, GeneratePayment = false, AutoSaleTransactions = true, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });
            // Merging has two parts before and one after, so FromSymbols becomes 2 and each old
            // symbol is handled with its own part.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.Merging, InstrumentsBefore = 2, InstrumentsAfter = 1, AllowNewInstrument = true, FirstNewInstrumentIsTheOld = false, HasNumberAdjusting = true, HasRateAdjustingAbsolute = false, HasRateAdjustingRelative = false, HasCostPriceAdjusting = false, GeneratePayment = false, AutoSaleTransactions = true, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });
            // Demerging has one symbol before and two after, so each position yields two buys
            // whose cost is split by UserFactor3 and UserFactor4.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.Demerging, InstrumentsBefore = 1, InstrumentsAfter = 2, AllowNewInstrument = true, FirstNewInstrumentIsTheOld = false, HasNumberAdjusting = true, HasRateAdjustingAbsolute = false, HasRateAdjustingRelative = false, HasCostPriceAdjusting = true, GeneratePayment = false, AutoSaleTransactions = true, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });
            // SubscriptionRight does not auto-sell: the sale is recorded at NewRate, and the buy
            // also takes NewRate because HasRateAdjustingAbsolute is set.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.SubscriptionRight, InstrumentsBefore = 1, InstrumentsAfter = 1, AllowNewInstrument = true, FirstNewInstrumentIsTheOld = false, HasNumberAdjusting = true, HasRateAdjustingAbsolute = true, HasRateAdjustingRelative = false, HasCostPriceAdjusting = false, GeneratePayment = false, AutoSaleTransactions = false, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.BonusIssue, InstrumentsBefore = 1, InstrumentsAfter = 2, AllowNewInstrument = true, FirstNewInstrumentIsTheOld = true, HasNumberAdjusting = true, HasRateAdjustingAbsolute = false, HasRateAdjustingRelative = false, HasCostPriceAdjusting = false, GeneratePayment = false, AutoSaleTransactions = true, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });
            // UpDownWriting sets both rate flags; the absolute one is tested first in the buy
            // step, so NewRate wins. GeneratePayment with auto sale posts the cost difference as
            // cash.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.UpDownWriting, InstrumentsBefore = 1, InstrumentsAfter = 1, AllowNewInstrument = false, FirstNewInstrumentIsTheOld = true, HasNumberAdjusting = false, HasRateAdjustingAbsolute = true, HasRateAdjustingRelative = true, HasCostPriceAdjusting = false, GeneratePayment = true, AutoSaleTransactions = true, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = true, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });
            // SymbolChanging neither auto-sells nor adjusts the rate, so the buy rate is the moved
            // cost divided by the new count.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.SymbolChanging, InstrumentsBefore = 1, InstrumentsAfter = 1, AllowNewInstrument = true, FirstNewInstrumentIsTheOld = false, HasNumberAdjusting = false, HasRateAdjustingAbsolute = false, HasRateAdjustingRelative = false, HasCostPriceAdjusting = false, GeneratePayment = false, AutoSaleTransactions = false, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.All });
            // CurrencyChanging moves the buy to ToCurrency and takes RateFactor as its currency
            // rate.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.CurrencyChanging, InstrumentsBefore = 1, InstrumentsAfter = 1, AllowNewInstrument = true, FirstNewInstrumentIsTheOld = false, HasNumberAdjusting = false, HasRateAdjustingAbsolute = true, HasRateAdjustingRelative = false, HasCostPriceAdjusting = false, GeneratePayment = false, AutoSaleTransactions = true, ChangeInvestor = false, ChangeCurrency = true, SetNewCurrencyRate = true, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.All });
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.Redemption, InstrumentsBefore = 1, InstrumentsAfter = 1, AllowNewInstrument = false, FirstNewInstrumentIsTheOld = true, HasNumberAdjusting = false, HasRateAdjustingAbsolute = true, HasRateAdjustingRelative = false, HasCostPriceAdjusting = false, GeneratePayment = true, AutoSaleTransactions = true, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });
            // Dividend and Interest are the only rules with GeneratePayment and no auto sale,
            // which sends them down the cash branch of the non-auto sale.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.Dividend, InstrumentsBefore = 1, InstrumentsAfter = 1, AllowNewInstrument = false, FirstNewInstrumentIsTheOld = true, HasNumberAdjusting = false, HasRateAdjustingAbsolute = true, HasRateAdjustingRelative = false, HasCostPriceAdjusting = false, GeneratePayment = true, AutoSaleTransactions = false, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });
            // Interest is the only rule tied to Modules.Bonds; its rate is treated as a percentage
            // when cash is computed.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.Interest, InstrumentsBefore = 1, InstrumentsAfter = 1, AllowNewInstrument = false, FirstNewInstrumentIsTheOld = true, HasNumberAdjusting = false, HasRateAdjustingAbsolute = true, HasRateAdjustingRelative = false, HasCostPriceAdjusting = false, GeneratePayment = true, AutoSaleTransactions = false, ChangeInvestor = false, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Bonds });
            // InvestorMerging and InvestorDemerging use the same two-part loops as Merging and
            // Demerging.
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.InvestorMerging, InstrumentsBefore = 2, InstrumentsAfter = 1, AllowNewInstrument = false, FirstNewInstrumentIsTheOld = true, HasNumberAdjusting = false, HasRateAdjustingAbsolute = false, HasRateAdjustingRelative = false, HasCostPriceAdjusting = true, GeneratePayment = false, AutoSaleTransactions = true, ChangeInvestor = true, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });
            CATypes.Add(new CorporateActionRule() { CAType = CorporateActionType.InvestorDemerging, InstrumentsBefore = 1, InstrumentsAfter = 2, AllowNewInstrument = false, FirstNewInstrumentIsTheOld = true, HasNumberAdjusting = false, HasRateAdjustingAbsolute = false, HasRateAdjustingRelative = false, HasCostPriceAdjusting = true, GeneratePayment = false, AutoSaleTransactions = true, ChangeInvestor = true, ChangeCurrency = false, SetNewCurrencyRate = false, DefaultRoundingRule = CorporateActionRoundingRules.Actual, Module = Modules.Stocks });

            // Returns the list now held in CATypes.
            return CATypes;
        }

        /// <summary>
        /// Returns a list of corporate actions
        /// </summary>
        /// <param name="CorporateActionText">Text to filter by in FromSymbol and ToSymbol</param>
        /// <param name="retFields">Returned fields of the SQL query</param>
        /// <returns></returns>
        public IEnumerable<CorporateAction> GetCorporateActionListBySymbol(string CorporateActionText, string retFields = "*")
        {
            // A null text returns null rather than an empty list; callers must check for it.
            if (CorporateActionText == null)
            {
                return null;
            }
            List<CorporateAction> myTrans = new List<CorporateAction>();
            // Quotes are doubled so the text can sit inside the SQL literals. The LIKE patterns
            // wrap it in %, so any symbol containing it matches: ABC finds XABCY on either side.
            string safeText = EscapeSqlValue(CorporateActionText);
            string myFilter = "(FromSymbol='" + safeText + "' OR FromSymbol Like '%" + safeText + "%'";
            myFilter = myFilter + " OR ToSymbol='" + safeText + "' OR ToSymbol Like '%" + safeText + "%')";
            // Rows come from HistoryBase ordered by CAID and then CAOrdinal, so the parts of one
            // action sit next to each other in ordinal order.
            IEnumerable<CorporateAction> cas = DatabaseHandler.Databases.HistoryBase.CreateListFromDatabaseTable<CorporateAction>("CorporateActions", retFields, myFilter, "", "CAID,CAOrdinal", "CorporateActions");
            return cas;
        }
        /// <summary>
        /// Get the corporate actions from the database by the specified CAID.
        /// </summary>
        /// <param name="CAID">Corporate Action ID</param>
        /// <param name="retFields">The return fields</param>
        /// <returns></returns>
        public IList<CorporateAction> GetCorporateActionListByCAID(long CAID, string retFields = "*")
        {
            // Zero counts as no ID and returns null without a query.
            if (CAID == 0)
            {
                return null;
            }
            List<CorporateAction> myTrans = new List<CorporateAction>();
            string myFilter = "CAID=" + CAID.ToString();
            // Ordering by CAOrdinal makes index 0 the first part and index 1 the second. The
            // DeleteCorporateAction and ExecuteCorporateAction overloads that take an ID rely on
            // this when they pick CA1 and CA2.
            IList<CorporateAction> cas = DatabaseHandler.Databases.HistoryBase.CreateListFromDatabaseTable<CorporateAction>("CorporateActions", "*", myFilter, "", "CAID,CAOrdinal", "CorporateActions");
            return cas;
        }

        /// <summary>
        /// Get the first corporate action from the database by the specified CAID.
        /// </summary>
        /// <param name="CAID">Corporate Action ID</param>
        /// <param name="CAOrdinal">Corporate Action ordinal</param>
        /// <param name="retFields">The return fields</param>
        /// <returns></returns>
        public CorporateAction GetCorporateAction(long CAID, int CAOrdinal, string retFields = "*")
        {
            // A zero CAID or CAOrdinal returns null without querying.
            if (CAID == 0 || CAOrdinal == 0)
            {
                return null;
            }
            IList<CorporateAction> cas = new List<CorporateAction>();
            string myFilter = "CAID=" + CAID.ToString() + " AND CAOrdinal=" + CAOrdinal.ToString();
            cas = DatabaseHandler.Databases.HistoryBase.CreateListFromDatabaseTable<CorporateAction>("CorporateActions", retFields, myFilter, "", "CAID,CAOrdinal", "CorporateActions");
            // Only the first matching row is returned; null means nothing matched.
            if (cas != null && cas.Count > 0)
            {
                return cas[0];
            }
            return null;
        }
        /// <summary>
        /// Inserts a new record of a corporate action.
        /// </summary>
        /// <param name="newCorporateAction">The instance with table id's</param>
        /// <returns></returns>
        public bool AddCorporateAction(CorporateAction newCorporateAction)
        {
            // A null action returns false and nothing is written.
            if (newCorporateAction == null)
            {
                return false;
            }
            List<string> myKeys = new List<string> { "CAID", "CAOrdinal" };
            // Writes keyed on CAID and CAOrdinal, the same call ExecuteCorporateAction uses to
            // store the Executed flag. True means the write reported more than zero rows.
            return DatabaseHandler.Databases.HistoryBase.UpdateClassObjectToDatabase<CorporateAction>(newCorporateAction, myKeys, "CorporateActions") > 0;
        }
        /// <summary>
        /// Deletes all transactions connected to the corporate actions CA1 and CA2
        /// </summary>
        /// <param name="CA1">First Corporate Action</param>
        /// <param name="CA2">Second Corporate Action</param>
        /// <param name="deleteCATransactions">Delete the actual CA and resulting transactions?</param>
        /// <param name="deleteCAInfo">Delete information about the ca instead of setting Deactivate=1?</param>
        /// <returns></returns>
        public CorporateActionResult DeleteCorporateAction(CorporateAction CA1, CorporateAction CA2, bool deleteCATransactions, bool deleteCAInfo)
        {
            // Runs two passes over the parts. The first works on the from side: it gives linked
            // buys their Rest back, removes links and handles the CA rows matched by FromSymbol.
            // The second deletes the action's transactions and handles the CA rows matched by
            // ToSymbol. Failures inside the try come back in the result instead of being thrown.
            CorporateAction currCA;
            string cmd = "";
            CorporateActionResult ret = new CorporateActionResult();
            // Both counts start at 1 and are raised only from CA2's rule, so with no CA2, or a CA2
            // without CAType, each pass looks at CA1 alone.
            int toSymbols = 1;
            int fromSymbols = 1;
            if (CA2 != null && CA2.CAType != null)
            {
                // A Merging CA2 (two before, one after) gives fromSymbols 2 and toSymbols 1; a
                // Demerging CA2 gives 1 and 2. These lookups come before the try block, so First
                // throwing for an unknown type reaches the caller.
                if (CATypes.First(ca => ca.CAType == CA2.CAType).InstrumentsAfter > 1)
                {
                    toSymbols = 2;
                }
                if (CATypes.First(ca => ca.CAType == CA2.CAType).InstrumentsBefore > 1)
                {
                    fromSymbols = 2;
                }
            }
            try
            {
                //Delete only the transactions created by the corporate action.
                for (int i = 1; i <= fromSymbols; i++)
                {
                    // Index 1 is CA1; index 2, reached only when fromSymbols is 2, is CA2.
                    if (i == 1)
                    {
                        currCA = CA1;
                    }
                    else
                    {
                        currCA = CA2;
                    }
                    if (currCA != null)
                    {
                        // Parts dated before 1970 or lacking CAType are skipped, which passes over
                        // a DateTime left at its default.
                        if (currCA.CADate.Year >= 1970 && currCA.CAType != null)
                        {
                            if (deleteCATransactions)
                            {
                                // Before any link is removed, each buy linked to one of this
                                // action's transactions gets Rest increased by the Number summed
                                // over all ProTransLink rows that name it as TransnumberBuy. Those
                                // transactions have TransType equal to CAType, TradeDate on CADate
                                // and Symbol equal to FromSymbol. For example, Rest 0 with linked
                                // numbers 60 and 40 becomes 100. Run after the delete below, the
                                // sums would find nothing.
                                cmd = string.Format("UPDATE ProTransactions SET Rest=Rest+COALESCE((SELECT Sum(Number) FROM ProTransLink PTL WHERE PTL.TransnumberBuy=ProTransactions.Transnumber),0) WHERE Transnumber IN (SELECT TransnumberBuy FROM ProTransLink PTL WHERE PTL.Transnumber IN (SELECT Transnumber FROM ProTransactions WHERE TransType='{0}' AND TradeDate={1} AND Symbol='{2}'))", EscapeSqlValue(currCA.CAType), CommonUtilsCore.Parse.ParseToDatabaseDate(currCA.CADate), EscapeSqlValue(currCA.FromSymbol));
                                DatabaseHandler.Databases.TotalBase.Execute(cmd);
                                // Then the link rows whose Transnumber belongs to those
                                // transactions are deleted, and their count is added to
                                // AutoSoldTransactions.
                                cmd = string.Format("Transnumber IN (SELECT Transnumber FROM ProTransactions WHERE TransType='{0}' AND TradeDate={1} AND Symbol='{2}')", EscapeSqlValue(currCA.CAType), CommonUtilsCore.Parse.ParseToDatabaseDate(currCA.CADate), EscapeSqlValue(currCA.FromSymbol));
                                ret.AutoSoldTransactions += DatabaseHandler.Databases.TotalBase.DeleteTable("ProTransLink", cmd);
                            }
                            //Also delete the CA record unless they are used in more than one part of the CA (ie. demerging, merging, ...)
                            cmd = string.Format("CAType='{0}' AND CADate={1} AND FromSymbol='{2}'", EscapeSqlValue(currCA.CAType), CommonUtilsCore.Parse.ParseToDatabaseDate(currCA.CADate), EscapeSqlValue(currCA.FromSymbol));
                            // With deleteCAInfo, the CA rows matching CAType, CADate and
                            // FromSymbol are removed. Otherwise they stay, flagged Executed=0 and
                            // Deactivated=1, so the action can be executed again from the same
                            // rows.
                            if (deleteCAInfo)
                            {
                                int rowsChanged = DatabaseHandler.Databases.HistoryBase.DeleteTable("CorporateActions", cmd);
                                // Pass two adds its own deleted rows to this count.
                                ret.DeletedCARecords = rowsChanged;
                            }
                            else
                            {
                                DatabaseHandler.Databases.HistoryBase.UpdateTable("CorporateActions", "Executed=0,Deactivated=1", cmd);
                            }
                        }
                    }
                }
                //Then delete the executed Sale/Buy transactions
                int j;
                // Pass two covers two parts whenever either side has two symbols. A Demerging
                // action therefore visits CA2 here even though pass one saw only CA1.
                int target = (toSymbols > 1 || fromSymbols > 1) ? 2 : 1;
                for (j = 1; j <= target; j++)
                {
                    if (j == 1)
                    {
                        currCA = CA1;
                    }
                    else
                    {
                        currCA = CA2;
                    }
                    if (currCA != null)
                    {
                        if (currCA.CADate.Year >= 1970 && currCA.CAType != null)
                        {
                            if (deleteCATransactions)
                            {
                                // Deletes the action's own transactions: TransType equal to CAType
                                // on the CA date, with Symbol being either the FromSymbol or the
                                // ToSymbol. This removes both the closing sales and the new buys.
                                cmd = string.Format("TransType='{0}' AND TradeDate={1} AND (Symbol IN ('{2}','{3}'))", EscapeSqlValue(currCA.CAType), CommonUtilsCore.Parse.ParseToDatabaseDate(currCA.CADate), EscapeSqlValue(currCA.FromSymbol), EscapeSqlValue(currCA.ToSymbol));
                                ret.DeletedExecutedTransactions += DatabaseHandler.Databases.TotalBase.DeleteTable("ProTransactions", cmd);
                            }
                            // Here the CA rows are matched on ToSymbol instead of FromSymbol, so a
                            // part that pass one did not match by its from side is still removed
                            // or deactivated.
                            cmd = string.Format("CAType='{0}' AND CADate={1} AND ToSymbol='{2}'", EscapeSqlValue(currCA.CAType), CommonUtilsCore.Parse.ParseToDatabaseDate(currCA.CADate), EscapeSqlValue(currCA.ToSymbol));
                            //Also delete the CA record unless they are used in more than one part of the CA (ie. demerging, merging, ...)
                            if (deleteCAInfo)
                            {
                                int rowsChanged = DatabaseHandler.Databases.HistoryBase.DeleteTable("CorporateActions", cmd);
                                ret.DeletedCARecords += rowsChanged;
                            }
                            else
                            {
                                DatabaseHandler.Databases.HistoryBase.UpdateTable("CorporateActions", "Executed=0,Deactivated=1", cmd);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The last SQL text built before the failure is appended to the message and
                // logged, which points to the step that threw.
                ret.ErrorMessage = ex.Message;
                if (cmd != "")
                {
                    ret.ErrorMessage = ret.ErrorMessage + Environment.NewLine + cmd;
                }
                ret.ExecutedOK = false;
                StaticLog.Log(ex.StackTrace, ret.ErrorMessage, LogLevel.Error, "DeleteCorporateAction");
                return ret;
            }
            // Reached only when every step ran without throwing.
            ret.ExecutedOK = true;
            return ret;
        }
        /// <summary>
        /// Deletes all transactions connected to the corporate action with CAID=deleteCorporateActionID
        /// </summary>
        /// <param name="deleteCorporateActionID">The CAID of the Corporate Action</param>
        /// <param name="deleteCATransactions">Delete the actual CA and resulting transactions?</param>
        /// <param name="deleteCAInfo">Delete information about the ca instead of setting Deactivate=1?</param>
        /// <returns></returns>
        public CorporateActionResult DeleteCorporateAction(long deleteCorporateActionID, bool deleteCATransactions, bool deleteCAInfo)
        {
            CorporateActionResult ret = new CorporateActionResult();

            // Zero is rejected with a message instead of being looked up.
            if (deleteCorporateActionID == 0)
            {
                ret.ErrorMessage = "No CA ID specified!";
                ret.ExecutedOK = false;
                return ret;
            }
            IList<CorporateAction> corporateActions = new List<CorporateAction>();
            // Loads every row with this CAID in CAOrdinal order; only the first two become CA1 and
            // CA2, and any further rows are ignored.
            corporateActions = GetCorporateActionListByCAID(deleteCorporateActionID, "*");
            CorporateAction CA1 = null;
            CorporateAction CA2 = null;
            if (corporateActions != null)
            {
                if (corporateActions.Count > 0)
                {
                    CA1 = corporateActions[0];
                }
                if (corporateActions.Count > 1)
                {
                    CA2 = corporateActions[1];
                }
            }
            // No rows for the ID leaves CA1 null, and the call fails with a message.
            if (CA1 == null)
            {
                ret.ErrorMessage = "No corporate action specified!";
                ret.ExecutedOK = false;
                return ret;
            }
            ret = DeleteCorporateAction(CA1, CA2, deleteCATransactions, deleteCAInfo);
            return ret;
        }
        /// <summary>
        /// Gets the next CAID for a new corporate action.
        /// </summary>
        /// <returns></returns>
        public long GetNextCAID()
        {
            string fieldValue = "";
            fieldValue = DatabaseHandler.Databases.HistoryBase.GetFieldValue("CorporateActions", "Max(CAID)", "", "", "", "");
            // A null from GetFieldValue starts numbering at 1; otherwise the highest CAID plus one
            // is returned, so 41 gives 42.
            if (fieldValue == null)
            {
                fieldValue = "1";
            }
            else
            {
                fieldValue = (CommonUtilsCore.Parse.ParseInt(fieldValue) + 1).ToString();
            }
            long nextCAID = long.Parse(fieldValue);
            return nextCAID;
        }
        /// <summary>
        /// Executes a saved corporate action.
        /// </summary>
        /// <param name="executeCorporateActionID">The corporate action ID</param>
        /// <param name="overwriteExecuted">Should previously executed corporate actions be re-executed?</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<CorporateActionSummary> ExecuteCorporateAction(long executeCorporateActionID, bool overwriteExecuted = true)
        {
            CorporateActionSummary cas = new CorporateActionSummary();
            cas.caResult = new CorporateActionResult();
            var result = cas.caResult;
            // Zero is rejected the same way as in DeleteCorporateAction.
            if (executeCorporateActionID == 0)
            {
                result.ErrorMessage = "No CA ID specified!";
                result.ExecutedOK = false;
                return cas;
            }
            IList<CorporateAction> corporateActions = new List<CorporateAction>();
            // The first two rows in CAOrdinal order become CA1 and CA2.
            corporateActions = GetCorporateActionListByCAID(executeCorporateActionID, "*");
            CorporateAction CA1 = null;
            CorporateAction CA2 = null;
            if (corporateActions != null)
            {
                if (corporateActions.Count > 0)
                {
                    CA1 = corporateActions[0];
                }
                if (corporateActions.Count > 1)
                {
                    CA2 = corporateActions[1];
                }
            }
            if (CA1 == null)
            {
                result.ErrorMessage = "No corporate action specified!";
                result.ExecutedOK = false;
                return cas;
            }
            // Delegates with no transactionsCriteria, so the positions of every investor and
            // portfolio are included.
            cas = await ExecuteCorporateAction(CA1, CA2, overwriteExecuted);
            return cas;
        }
        /// <summary>
        /// Execute a corporate action
        /// </summary>
        /// <param name="CA1">First corporate action</param>
        /// <param name="CA2">Second corporate action (possibly null)</param>
        /// <param name="overwriteExecuted">Should previously executed corporate actions be re-executed?</param>
        /// <param name="transactionsCriteria">Transactions criteria - useful when executing corporate actions for a specific portfolio and investor.</param>
        /// <returns></returns>
        public async Task<CorporateActionSummary> ExecuteCorporateAction(CorporateAction CA1, CorporateAction CA2, bool overwriteExecuted = true, string transactionsCriteria = "")
        {
            // The steps run in a fixed order: detect or clear earlier results, unlink later sales,
            // clear later dependent actions, write the new transactions through the preview,
            // relink the later sales, and save the parts as executed.
            CorporateActionSummary cas = new CorporateActionSummary();
            cas.caResult = new CorporateActionResult();
            var result = cas.caResult;
            // ExecutedOK stays false on every early return; only a run that reaches the end sets
            // it.
            result.NewBuyTransactions = 0;
            result.AutoSoldTransactions = 0;
            result.ExecutedOK = false;
            if (CA1 == null)
            {
                result.ErrorMessage = "No Corporate Action specified!";
                return cas;
            }
            List<Transactions> mySales = new List<Transactions>();
            IList<Transactions> myBuys = new List<Transactions>();
            IList<Transactions> sales = new List<Transactions>();
            // An action of one row is its own second part.
            CA2 ??= CA1;
            // A second part without FromSymbol borrows CA1's, so the symbol filters below always
            // hold two values, possibly the same one twice.
            if (CA2.FromSymbol == null || CA2.FromSymbol == "")
            {
                CA2.FromSymbol = CA1.FromSymbol;
            }
            // An empty Module becomes Modules.Stocks on either part. CA1's module picks the
            // settings entry for average values and grouping used later.
            if (CA1.Module == null || CA1.Module == "")
            {
                CA1.Module = Modules.Stocks;
            }
            if (CA2.Module == null || CA2.Module == "")
            {
                CA2.Module = Modules.Stocks;
            }
            try
            {
                //Check if there are already buy transactions from a previous execution of this CA
                string myFilter = "(Symbol='" + EscapeSqlValue(CA1.FromSymbol) + "' OR Symbol='" + EscapeSqlValue(CA2.FromSymbol) + "')";
                // Earlier results are transactions on either FromSymbol whose TransType is the CA
                // type and whose TradeDate is the CA date, narrowed by transactionsCriteria when
                // one is given.
                myFilter = myFilter + " AND TransType='" + EscapeSqlValue(CA1.CAType) + "'";
                myFilter = myFilter + " AND TradeDate=" + CommonUtilsCore.Parse.ParseToDatabaseDate(CA1.CADate);
                if (transactionsCriteria != "")
                {
                    myFilter = myFilter + " AND " + transactionsCriteria;
                }
                myBuys = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Transactions>("ProTransactions", "Investor,Symbol,CurrencyTrade,Transnumber", myFilter, "Investor,Symbol,CurrencyTrade,Transnumber", "Investor,Symbol,CurrencyTrade,Transnumber", "Transactions");

                if (myBuys != null)
                {
                    if (myBuys.Count > 0)
                    {
                        // Without overwriteExecuted the call stops here with IsAlreadyExecuted set
                        // and the count in the message; three found rows gives "There exists 3 buy
                        // transaction(s)".
                        if (!overwriteExecuted)
                        {
                            result.ErrorMessage = string.Format("There exists {0} buy transaction(s) from previous execution of this corporate action. Please delete the corporate action before executing!", myBuys.Count);
                            result.IsAlreadyExecuted = true;
                            return cas;
                        }
                        else
                        {
                            CorporateActionResult D = new CorporateActionResult();
                            // With overwrite, the earlier results are cleared by CAID: buys get
                            // Rest back, links and transactions are deleted, and the CA rows are
                            // only deactivated, because they are saved again as executed at the
                            // end.
                            D = DeleteCorporateAction(CA1.CAID, true, false);
                            result.DeletedExecutedTransactions = D.DeletedExecutedTransactions;
                        }
                    }
                }
                //Check if there are sale transactions that should be deleted before executing this CA
                myFilter = "(Symbol='" + EscapeSqlValue(CA1.FromSymbol) + "' OR Symbol='" + EscapeSqlValue(CA2.FromSymbol) + "')";
                // Sales of either FromSymbol dated after the action were linked to positions this
                // action replaces. Each one is handed to DeleteTransLinkAndUpdateRestInBase before
                // the new positions are written. This query is not narrowed by
                // transactionsCriteria.
                myFilter = myFilter + " AND TradeDate>" + CommonUtilsCore.Parse.ParseToDatabaseDate(CA1.CADate);
                myFilter = myFilter + " AND TransType='Sale'";
                sales = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Transactions>("ProTransactions", "Investor,Symbol,Portfolio,Broker,TradeDate,TradeTime,Transnumber,Number,Rate,Expenses,CurrencyTrade,CurrencyRate,Borrow,Type,TransType", myFilter, "", "Investor,Symbol,TradeDate,Transnumber", "Sales");
                if (sales != null)
                {
                    foreach (Transactions s in sales)
                    {
                        transRep.DeleteTransLinkAndUpdateRestInBase(s);
                    }
                }
                //Check if there are executed corporate actions after CA1.CADate. Those should be deleted before executing this one.
                myFilter = "(FromSymbol='" + EscapeSqlValue(CA1.ToSymbol) + "' OR FromSymbol='" + EscapeSqlValue(CA2.ToSymbol) + "')";
                // Later actions whose FromSymbol is one of this action's ToSymbols act on
                // positions created here. Each is cleared by its CAID, with transactions deleted
                // and rows deactivated, and its deleted count is added.
                myFilter = myFilter + " AND CADate>" + CommonUtilsCore.Parse.ParseToDatabaseDate(CA1.CADate);

                IList<CorporateAction> CAs = DatabaseHandler.Databases.HistoryBase.CreateListFromDatabaseTable<CorporateAction>("CorporateActions", "CADate,CAID,CAType,FromSymbol,ToSymbol", myFilter, "", "CADate,CAID", "CorporateActions");
                if (CAs != null)
                {
                    foreach (CorporateAction CA in CAs)
                    {
                        CorporateActionResult d2 = DeleteCorporateAction(CA.CAID, true, false);
                        result.DeletedExecutedTransactions += d2.DeletedExecutedTransactions;
                    }
                }
                //Handle all the transactions involved in the corporate action
                cas = await GetCorporateActionPreview(true, CA1, CA2, transactionsCriteria);
                // The deletions counted before the preview are carried into the summary that
                // replaced cas.
                cas.caResult.DeletedExecutedTransactions += result.DeletedExecutedTransactions;
                // When the preview reports a message other than empty, its summary is returned
                // before any relinking and before the parts are saved as executed.
                if (cas.caResult.ErrorMessage != "")
                {
                    return cas;
                }
                // allTrans starts with the later sales in load order (Investor, Symbol, TradeDate,
                // Transnumber); one placeholder per later action is then appended after them.
                List<Transactions> allTrans = new List<Transactions>();
                if (sales != null)
                {
                    allTrans = new List<Transactions>(sales);
                }
                if (CAs != null)
                {
                    foreach (var ca in CAs)
                    {
                        // Each placeholder carries a later action's CAID, date, FromSymbol and CA
                        // type as TransType, so it fails the TransTypes.Sale test below and is
                        // re-executed instead.
                        var newT = new Transactions();
                        newT.CAID = ca.CAID;
                        newT.TradeDate = ca.CADate;
                        newT.Symbol = ca.FromSymbol;
                        newT.TransType = ca.CAType;
                        newT.Type = "Sale";
                        allTrans.Add(newT);
                    }
                }
                // AverageValues from CA1's module setup is passed as the last argument of
                // GetCostTransactions for every sale relinked below.
                bool saveAverage = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(CA1.Module)].AverageValues;
                foreach (Transactions t in allTrans)
                {
                    // A later sale gets its cost transactions fetched again for CA1's module, and
                    // its links and cost fields are written again, now that this action's buys
                    // exist.
                    if (t.TransType == TransTypes.Sale)
                    {
                        var costTransactions = await transRep.GetCostTransactions(t, CA1.Module, false, saveAverage);
                        await transRep.UpdateTransLinkAndCostFieldsToBase(costTransactions, t);
                    }
                    else
                    {
                        // A placeholder re-executes that later action by CAID and returns its
                        // summary at once; any remaining entries and the saving below are not
                        // reached in this call.
                        cas = await ExecuteCorporateAction(t.CAID ?? 0);
                        return cas;
                    }
                }
                // With two symbols on either side, both parts are saved with Executed set and
                // Deactivated cleared; otherwise only CA1 is saved. When CA2 was defaulted to CA1,
                // the same row can be saved twice.
                for (int ca = 1; ca <= 2; ca++)
                {
                    CorporateAction currCA = CA1;
                    if (ca == 1)
                    {
                        currCA = CA1;
                    }
                    else
                    {
                        currCA = CA2;
                    }
                    if (cas.FromSymbols > 1 || cas.ToSymbols > 1)
                    {
                        if (ca == 2 || ca == 1)
                        {
                            currCA.Executed = true;
                            currCA.Deactivated = false;
                            AddCorporateAction(currCA);
                        }
                    }
                    else if (ca == 1)
                    {
                        currCA.Executed = true;
                        currCA.Deactivated = false;
                        AddCorporateAction(currCA);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the run with its message in the summary; ExecutedOK is left
                // unset here.
                cas.caResult.ErrorMessage = ex.Message;
                return cas;
            }
            cas.caResult.ExecutedOK = true;
            return cas;
        }
        /// <summary>
        /// Generates a list of how to handle the new transactions from a corporate action.
        ///  If executeCorporateAction=true: automatically generates all the transactions involved and links them appropriately.
        ///  If executeCorporateAction=false: only gives a preview of the corporate action without executing it.
        /// </summary>
        /// <param name="executeCorporateAction">Actually execute the corporate action?</param>
        /// <param name="CA1">The corporate action to handle</param>
        /// <param name="CA2">The second corporate action to handle (possibly null)</param>
        /// <param name="transactionsCriteria">Transactions criteria - useful when executing corporate actions for a specific portfolio and investor.</param>
        /// <returns></returns>
        public async Task<CorporateActionSummary> GetCorporateActionPreview(bool executeCorporateAction, CorporateAction CA1, CorporateAction CA2, string transactionsCriteria = "")
        {
            // For each open position before the CA date, builds a closing sale (revertPos) and one
            // or two buys in the new symbols, with one preview row per buy. When
            // executeCorporateAction is true, these rows are numbered and saved, and cash legs are
            // posted.
            CorporateAction currCA;
            string sqlCommand;
            CorporateActionSummary cas = new CorporateActionSummary();
            cas.caResult = new CorporateActionResult();
            cas.caPreviewList = new List<CorporateActionPreview>();
            List<Transactions> pts = new List<Transactions>();
            string myFilter;
            int i;
            CorporateActionPreview caPreview;
            int CASoldTransactions = 0;

            // Both counts default to 1, so an action without a rule-driven second symbol produces
            // one sale and one buy per position.
            cas.ToSymbols = 1;
            cas.FromSymbols = 1;
            int CANewBuys = 0;
            // An action of one row is its own second part.
            CA2 ??= CA1;
            try
            {
                // Counts come from CA2's rule after CA2 has defaulted to CA1, so a single
                // Demerging row still gets ToSymbols 2 from its own rule.
                if (CA2 != null && CA2.CAType != null)
                {
                    if (CATypes.First(ca => ca.CAType == CA2.CAType).InstrumentsAfter > 1)
                    {
                        cas.ToSymbols = 2;
                    }
                    if (CATypes.First(ca => ca.CAType == CA2.CAType).InstrumentsBefore > 1)
                    {
                        cas.FromSymbols = 2;
                    }
                }
                // AverageValues of CA1's module is passed to GetCostTransactions for every
                // position.
                bool saveAverage = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(CA1.Module)].AverageValues;
                //TradeDate<CA1.CADate
                myFilter = "(Symbol='" + EscapeSqlValue(CA1.FromSymbol) + "'";
                // CA2's FromSymbol joins the filter only when it is not empty; when CA2 is CA1,
                // the repeated symbol matches the same rows.
                if ((CA2.FromSymbol ?? "") != "")
                {
                    myFilter = myFilter + " OR Symbol='" + EscapeSqlValue(CA2.FromSymbol) + "'";
                }
                myFilter += ")";
                myFilter += " AND TransType<>'Dividend' AND TransType<>'Interest' AND NOT Type IS NULL"; //Do not execute Corporate Actions before Transaction Deleting/Updating

                // Only transactions dated strictly before CADate count, so the positions are those
                // held going into the action date.
                myFilter = myFilter + " AND TradeDate<" + CommonUtilsCore.Parse.ParseToDatabaseDate(CA1.CADate);
                if (transactionsCriteria != "")
                {
                    myFilter = myFilter + " AND " + transactionsCriteria;
                }
                string groupByClause = "";
                // SellPerBroker and SellPerPortfolio add Broker and Portfolio to the grouping,
                // which splits positions further. With both set, the select begins "SELECT
                // Investor,Broker,Portfolio,Symbol,CurrencyTrade".
                if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(CA1.Module)].SellPerBroker)
                {
                    groupByClause += "Broker,"; ;
                }
                if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(CA1.Module)].SellPerPortfolio)
                {
                    groupByClause += "Portfolio,"; ;
                }
                // HAVING Sum(Number)<>0 keeps only open positions. Each row is one position with
                // its summed Number: buys of 100 and 50 and a sale of -30 give 120.
                sqlCommand = "SELECT Investor," + groupByClause + "Symbol,CurrencyTrade,Sum(Number) Number FROM Transactions WHERE " + myFilter + " GROUP BY Investor," + groupByClause + "Symbol,CurrencyTrade HAVING Sum(Number)<>0 ORDER BY Investor," + groupByClause + "Symbol,CurrencyTrade";
                cas.oldPositions = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Transactions>(sqlCommand);
                if (cas.oldPositions != null)
                {
                    if (cas.oldPositions.Count > 0)
                    {
                        foreach (Transactions pos in cas.oldPositions)
                        {
                            // AvailableNumber takes the summed Number (0 when null) and the date
                            // becomes CADate; the sale and each buy later read AvailableNumber.
                            var salePos = pos;
                            salePos.AvailableNumber = pos.Number ?? 0;
                            salePos.TradeDate = CA1.CADate;
                            caPreview = new CorporateActionPreview();
                            int whichSymbol = 1;
                            // Pick the right sale transactions for each of the 2 new symbols perhaps generated by the row above if merge 2-1
                            currCA = CA1;
                            // With two from-symbols (Merging, InvestorMerging), a position in
                            // CA2's FromSymbol is handled with CA2 and any other position with
                            // CA1. With one from-symbol, CA1 is used.
                            if (cas.FromSymbols > 1)
                            {
                                if (pos.Symbol == CA2.FromSymbol)
                                {
                                    whichSymbol = 2;
                                }
                                if (whichSymbol == 1)
                                {
                                    currCA = CA1;
                                }
                                else
                                {
                                    currCA = CA2;
                                }
                            }
                            // This rule decides the sale branch, the rate method and the expense
                            // handling for every buy made from this position.
                            var caRule = CATypes.First(ca => ca.CAType == currCA.CAType);
                            IList<Transactions> costTransactions = null;
                            // Cost transactions are fetched for the position before revertPos is
                            // cloned from it, and the auto-sale branch writes them together with
                            // the sale.
                            costTransactions = await transRep.GetCostTransactions(pos, currCA.Module, false, saveAverage);

                            //First reverse the current sales position
                            Transactions revertPos = (Transactions)pos.Clone();
                            // revertPos becomes the position's closing sale: dated CADate, settled
                            // on PayDate when one is set, otherwise on the trade date.
                            revertPos.TradeDate = (DateTime)(currCA.CADate);
                            revertPos.SettlementDate = currCA.PayDate ?? revertPos.TradeDate;
                            revertPos.Rate = 0.000001M;
                            revertPos.Number = (decimal)0;
                            revertPos.Rate = revertPos.RateBuy;
                            revertPos.Rest = 0.0M;
                            // A missing Broker or Portfolio becomes AUTOBROKER or AUTOPORTFOLIO,
                            // and the buys cloned from the sale inherit these values.
                            if (revertPos.Broker == null)
                            {
                                revertPos.Broker = "AUTOBROKER";
                            }
                            if (revertPos.Portfolio == null)
                            {
                                revertPos.Portfolio = "AUTOPORTFOLIO";
                            }
                            revertPos.Clearing = 0.0M;
                            revertPos.Include = false;
                            revertPos.InterestPay = 0.0M;
                            revertPos.CAID = currCA.CAID;
                            revertPos.TransType = currCA.CAType;
                            revertPos.Instrument = "Corporate Action";
                            revertPos.Type = "Sale";
                            if (executeCorporateAction == true)
                            {
                                // Transaction numbers are drawn only when executing. Existing
                                // SaleTransLink entries are renumbered to the new sale, with 0 for
                                // a null Transnumber.
                                revertPos.Transnumber = CommonRepository.GetNextTransnumber(CommonRepository.TransnumberType.ProTransactions);
                                revertPos.SaleTransLink?.ForEach(link => link.Transnumber = revertPos.Transnumber ?? 0);
                            }
                            revertPos.Number = revertPos.AvailableNumber;
                            revertPos.Rate = revertPos.RateBuy;
                            // costExpenses keeps the position's buy-side expenses, 0 when null,
                            // for the sale and for each buy's share.
                            decimal costExpenses = revertPos.ExpensesBuy ?? 0M;

                            // The currency rate is the local cost divided by the trade-currency
                            // cost, so 10500 over 1000 gives 10.5; a zero trade cost gives 1.
                            if (revertPos.AvailableCostPriceTrans != 0.00M)
                            {
                                revertPos.CurrencyRate = revertPos.AvailableCostPriceLocal / revertPos.AvailableCostPriceTrans;
                            }
                            else
                            {
                                revertPos.CurrencyRate = 1;
                            }
                            // Auto-sale rules close the position at its buy rate with its buy
                            // expenses. The sale's SaleTransLink entries are added to
                            // AutoSoldTransactions in preview mode too.
                            if (caRule.AutoSaleTransactions)
                            {
                                revertPos.Type = "Sale";
                                if (revertPos.SaleTransLink != null)
                                {
                                    CASoldTransactions += revertPos.SaleTransLink.Count;
                                }
                                {
                                    // Number goes negative for the sale while ClosedNumber holds
                                    // the positive amount: 120 open gives Number -120 and
                                    // ClosedNumber 120.
                                    revertPos.Number = -revertPos.AvailableNumber;
                                    revertPos.ClosedNumber = (decimal)revertPos.AvailableNumber;
                                    revertPos.CurrencyRateBuy = revertPos.CurrencyRate;
                                    revertPos.ExpensesBuy = costExpenses;
                                    revertPos.Expenses = -costExpenses;
                                    revertPos.Include = true;
                                    revertPos.InterestPay = 0.0M;
                                    revertPos.InterestPayBuy = 0.0M;
                                }
                                revertPos.OriginalBuyDate = revertPos.BuyDate;
                                revertPos.TradeDate = (DateTime)(currCA.CADate);
                                revertPos.ChangeDate = DateTime.Now;
                                revertPos.RecordDate = DateTime.Now;
                                revertPos.TextField = "Auto sale from corporate action";
                                revertPos.Description = "Corporate Action";
                                revertPos.CAID = currCA.CAID;
                                // When executing, the sale, its links and its cost fields are
                                // written through transRep using the cost transactions fetched
                                // above.
                                if (executeCorporateAction == true)
                                {
                                    await transRep.UpdateTransLinkAndCostFieldsToBase(costTransactions, revertPos);
                                }
                            }
                            else if (!caRule.AutoSaleTransactions)
                            {
                                // Rules without auto sale (SubscriptionRight, SymbolChanging,
                                // Dividend, Interest) record the sale at the action's NewRate with
                                // zero closed number and expenses, TransnumberBuy -999 and the
                                // action's withholding tax.
                                revertPos.Type = "Sale";
                                revertPos.Number = -revertPos.AvailableNumber;
                                revertPos.ClosedNumber = 0M;
                                revertPos.Rate = currCA.NewRate;
                                // Broker becomes the CA type in upper case, and the buys cloned
                                // from this sale carry that broker.
                                revertPos.Broker = revertPos.TransType.ToUpper();
                                // A zero NewCurrencyRate keeps the rate computed from the
                                // position's cost.
                                revertPos.CurrencyRate = (currCA.NewCurrencyRate == 0) ? revertPos.CurrencyRate : currCA.NewCurrencyRate;
                                revertPos.CurrencyRateBuy = revertPos.CurrencyRate;
                                revertPos.ExpensesBuy = costExpenses;
                                revertPos.Expenses = 0M;
                                revertPos.Include = true;
                                revertPos.InterestPay = 0M;
                                revertPos.InterestPayBuy = 0M;
                                revertPos.OriginalBuyDate = revertPos.BuyDate;
                                revertPos.TradeDate = (DateTime)(currCA.CADate);
                                revertPos.ChangeDate = DateTime.Now;
                                revertPos.RecordDate = DateTime.Now;
                                revertPos.TextField = revertPos.TransType;
                                revertPos.TransnumberBuy = -999;
                                revertPos.Description = "Corporate Action";
                                revertPos.CAID = currCA.CAID;
                                revertPos.WithHoldingTax = currCA.WithholdingTax;
                                // Saved before its money leg, which takes the next Transnumber after it.
                                if (executeCorporateAction == true)
                                {
                                    DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<Transactions>(revertPos, new List<string> { "Transnumber" }, "ProTransactions");
                                }
                                // In CATypes, only Dividend and Interest reach this branch, so the
                                // cash for those two types is posted here.
                                if (caRule.GeneratePayment && !caRule.AutoSaleTransactions)
                                {
                                    //we have sold this position and now we must enter income or payment on the investment account
                                    Instruments invAccount = cashRepository.GetDefaultInvestmentAccount(revertPos.Investor, revertPos.CurrencyTrade, revertPos.Portfolio);
                                    // The account comes from GetDefaultInvestmentAccount for the
                                    // sale's investor, trade currency and portfolio.
                                    caPreview.InvestmentAccount = invAccount.Symbol;
                                    if (caPreview.InvestmentAccount != "")
                                    {
                                        string transInfo = "";
                                        decimal cash = 0M;
                                        if (currCA.CAType == CorporateActionType.Dividend)
                                        {
                                            transInfo = string.Format("Dividend {0} {1} to {2}-{3}", revertPos.Number, revertPos.Symbol, revertPos.Rate, revertPos.Expenses);
                                            // ?? binds more loosely than arithmetic, so this reads
                                            // as ((-Number * (((Rate ?? 0) - WithHoldingTax) ??
                                            // 0)) - Expenses) ?? 0. A holding of 100 gives Number
                                            // -100, and Rate 2.50 with WithHoldingTax 0.375 then
                                            // gives 100 * 2.125 - 0 = 212.5.
                                            cash = -revertPos.Number * ((revertPos.Rate ?? 0) - revertPos.WithHoldingTax ?? 0) - revertPos.Expenses ?? 0;
                                        }
                                        else if (currCA.CAType == CorporateActionType.Interest)
                                        {
                                            transInfo = string.Format("Interestpay {0} {1} to {2}%", revertPos.Number, revertPos.Symbol, revertPos.Rate);
                                            // The rate counts as a percentage: a holding of 1000
                                            // with Rate 5 and WithHoldingTax 0.01 gives 1000 *
                                            // (0.05 - 0.01) = 40.
                                            cash = -revertPos.Number * ((revertPos.Rate ?? 0) / 100 - revertPos.WithHoldingTax ?? 0) - revertPos.Expenses ?? 0;
                                        }
                                        // Any other action type reaching here leaves cash at 0.
                                        caPreview.CashPayment = cash;
                                        var fromAccount = DatabaseHandler.Databases.TotalBase.GetFieldValue("SELECT TOP 1 SymbolName FROM Instruments WHERE Symbol='" + EscapeSqlValue(revertPos.InvestmentAccount) + "'", "SymbolName");
                                        // A preview writes no money leg.
                                        var cashResult = !executeCorporateAction ? "" : cashRepository.UpdateToMoney(caPreview.InvestmentAccount, revertPos.Investor, revertPos.Broker, cash, currCA.ToCurrency, currCA.NewCurrencyRate, (DateTime)(currCA.CADate), currCA.PayDate ?? currCA.CADate, currCA.PayDate, Modules.Total, currCA.CAType, "ProTransactions", revertPos.Transnumber.GetValueOrDefault(), transInfo, fromAccount);
                                        // A non-empty string from UpdateToMoney is logged as an
                                        // error, and the position is still processed.
                                        if (cashResult != "")
                                        {
                                            StaticLog.Log(cashResult, LogLevel.Error, "Executing Corporate Action");
                                        }
                                    }
                                    else
                                    {
                                        StaticLog.Log("No legal Investment Account found for Investor " + revertPos.Investor + ". Register new Money account under Cash Accounts.", LogLevel.Warning, "Executing Corporate Action");
                                    }
                                }
                            }
                            // On the old side, OldRate is the sale's rate (the buy rate with auto
                            // sale, NewRate without) and OldCostValue is the position's local
                            // cost.
                            caPreview.FromSymbol = revertPos.Symbol;
                            caPreview.Investor = revertPos.Investor;
                            caPreview.OldAsset = revertPos.AvailableNumber;
                            caPreview.OldRate = revertPos.Rate ?? 0;
                            caPreview.OldExpenses = revertPos.ExpensesBuy ?? 0;
                            caPreview.OldCurrency = revertPos.CurrencyTrade;
                            caPreview.OldCurrencyRate = revertPos.CurrencyRate ?? 0;
                            caPreview.OldCostValue = pos.AvailableCostPriceLocal;

                            //Then move the sale to the new instrument
                            Transactions saleBuy = (Transactions)revertPos.Clone();
                            // One buy per new symbol: ToSymbols 2 (Demerging, BonusIssue,
                            // InvestorDemerging) makes two buys and two preview rows from each
                            // position.
                            for (i = 1; i <= cas.ToSymbols; i++)
                            {
                                Transactions buy = new Transactions();
                                if (i == 1)
                                {
                                    // The first new symbol works on saleBuy itself; the second
                                    // works on a clone of it.
                                    buy = saleBuy;
                                }
                                if (i == 2)
                                {
                                    CorporateActionPreview cp = new CorporateActionPreview();
                                    cp = (CorporateActionPreview)caPreview.Clone();
                                    // The second row gets a clone of the preview row, and it is
                                    // filled in and added to the list separately from the first.
                                    caPreview = (CorporateActionPreview)cp.Clone();
                                    buy = (Transactions)saleBuy.Clone();
                                }
                                if (i == 1)
                                {
                                    currCA = CA1;
                                }
                                else
                                {
                                    currCA = CA2;
                                }
                                // A position in CA2's distinct FromSymbol is always bought with
                                // CA2, so in a merge each old symbol uses its own part's ToSymbol
                                // and factors.
                                if (revertPos.Symbol == CA2.FromSymbol && CA2.FromSymbol != CA1.FromSymbol)
                                {
                                    currCA = CA2;
                                }
                                try
                                {
                                    //Create a new transactions record by buying (type='Sale','Payment' -> 'Buy','Income')
                                    if (executeCorporateAction == true)
                                    {
                                        // Numbered only when executing; a preview keeps whatever
                                        // number the clone carried.
                                        buy.Transnumber = CommonRepository.GetNextTransnumber(CommonRepository.TransnumberType.ProTransactions);
                                    }
                                    buy.Type = "Buy";
                                    buy.Symbol = currCA.ToSymbol;
                                    buy.TextField = "Auto buy from corporate action";
                                    //Calculate the correct adjusting amounts, rate etc
                                    buy.Number = buy.AvailableNumber;
                                    buy.ClosedNumber = 0.0M;
                                    buy.OpenedNumber = buy.Number;
                                    //Identify the costValue of the old position
                                    decimal costValue = buy.AvailableCostPriceTrans - buy.AvailableCostExpensesTrans;

                                    // UserFactor3 3 and UserFactor4 1 give this part 3/4 of the
                                    // cost, 7500 of 10000; UserFactor3 0 keeps the whole cost.
                                    if (currCA.UserFactor3 != 0.0M)
                                    {
                                        //If both ToSymbols exist, the cost value is partitioned with userFactor3:userfactor4
                                        costValue = costValue * currCA.UserFactor3 / (currCA.UserFactor3 + currCA.UserFactor4);
                                    }

                                    // Adjusting, Merging and SubscriptionRight scale by
                                    // UserFactor2 / UserFactor1, so 100 with factors 1 and 4
                                    // becomes 400. Other types use UserFactor1 / UserFactor2, so
                                    // 100 with 3 and 1 becomes 300. A zero divisor leaves Number
                                    // unchanged.
                                    if (currCA.CAType == CorporateActionType.Adjusting || currCA.CAType == CorporateActionType.Merging || currCA.CAType == CorporateActionType.SubscriptionRight)
                                    {
                                        if (currCA.UserFactor1 != 0.0M)
                                        {
                                            buy.Number = buy.Number * currCA.UserFactor2 / currCA.UserFactor1;
                                        }
                                    }
                                    else
                                    {
                                        if (currCA.UserFactor2 != 0.0M)
                                        {
                                            buy.Number = buy.Number * currCA.UserFactor1 / currCA.UserFactor2;
                                        }
                                    }
                                    // OpenedNumber and Rest follow the adjusted count, so the
                                    // whole new buy is open.
                                    buy.OpenedNumber = buy.Number;
                                    buy.Rest = buy.Number;
                                    // caRule is the rule picked for the position above. The
                                    // absolute flag is tested before the relative one. With
                                    // neither, costValue is spread over the new count, so 10000
                                    // over 400 gives 25; a zero count keeps the copied rate.
                                    if (caRule.HasRateAdjustingAbsolute)
                                    {
                                        buy.Rate = currCA.NewRate;
                                    }
                                    else if (caRule.HasRateAdjustingRelative)
                                    {
                                        buy.Rate = buy.Rate + currCA.RateChange;
                                    }
                                    else
                                    {
                                        if ((buy.Number ?? 0) != 0)
                                        {
                                            buy.Rate = (costValue / Math.Abs(buy.Number ?? 1));
                                        }
                                    }
                                    // Auto-sale rules carry expenses over in proportion to this
                                    // part's cost. costExpenses 200 with costValue 7500 out of a
                                    // 10000 base gives Expenses 150 and ExpensesBuy -150; without
                                    // a split the whole 200 moves. Other rules give the buy no
                                    // expenses.
                                    if (caRule.AutoSaleTransactions)
                                    {
                                        buy.Expenses = -costExpenses;
                                        if (buy.AvailableCostPriceTrans != 0.00M)
                                        {
                                            buy.Expenses = (-costValue) / (buy.AvailableCostPriceTrans - buy.AvailableCostExpensesTrans) * buy.Expenses;
                                        }
                                        buy.ExpensesBuy = -(buy.Expenses);
                                    }
                                    else
                                    {
                                        buy.Expenses = 0.0M;
                                        buy.ExpensesBuy = 0.0M;
                                    }
                                    // A non-empty ToCurrency moves the buy to that currency;
                                    // CurrencyChanging also takes RateFactor as the buy's currency
                                    // rate.
                                    if (currCA.ToCurrency != null)
                                    {
                                        if (currCA.ToCurrency != "")
                                        {
                                            buy.CurrencyTrade = currCA.ToCurrency;
                                        }
                                    }
                                    if (currCA.CAType == CorporateActionType.CurrencyChanging)
                                    {
                                        buy.CurrencyRate = currCA.RateFactor;
                                    }
                                    List<string> myKeys = new List<string> { "Transnumber" };
                                    if (executeCorporateAction == true)
                                    {
                                        // Saved keyed on Transnumber, and only when executing.
                                        DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase<Transactions>(buy, myKeys, "ProTransactions");
                                    }
                                    caPreview.ToSymbol = currCA.ToSymbol;
                                    caPreview.NewAsset = buy.Number ?? 0;
                                    caPreview.NewRate = buy.Rate ?? 0;
                                    caPreview.NewExpenses = buy.Expenses ?? 0;
                                    caPreview.NewCurrency = buy.CurrencyTrade;
                                    caPreview.NewCurrencyRate = buy.CurrencyRate ?? 0;
                                    // NewCostValue is NewAsset * NewRate + NewExpenses: 400 * 25 +
                                    // 200 gives 10200.
                                    caPreview.NewCostValue = (caPreview.NewAsset * caPreview.NewRate + caPreview.NewExpenses);
                                    // For auto-sale payment rules (UpDownWriting, Redemption), the
                                    // cash is the new cost value minus the old one, so 10200
                                    // against 9800 gives 400. It is booked for ToInvestor and
                                    // linked to the sale's Transnumber.
                                    if (caRule.GeneratePayment && caRule.AutoSaleTransactions)
                                    {
                                        if (caPreview.InvestmentAccount != "")
                                        {
                                            caPreview.CashPayment = caPreview.NewCostValue - caPreview.OldCostValue;
                                            string transInfo = string.Format("{0} {1} {2} from rate {3}-{4}", currCA.CAType, revertPos.Number, revertPos.Symbol, buy.Rate, revertPos.Rate);
                                            string fromAccount = DatabaseHandler.Databases.TotalBase.GetFieldValue("SELECT TOP 1 SymbolName FROM Instruments WHERE Symbol='" + EscapeSqlValue(revertPos.InvestmentAccount) + "'", "SymbolName");
                                            var cashResult = cashRepository.UpdateToMoney(caPreview.InvestmentAccount, currCA.ToInvestor, revertPos.Broker, caPreview.CashPayment, currCA.ToCurrency, currCA.NewCurrencyRate, (DateTime)(currCA.CADate), currCA.PayDate ?? currCA.CADate, currCA.PayDate, Modules.Total, currCA.CAType, "ProTransactions", revertPos.Transnumber.GetValueOrDefault(), transInfo, fromAccount);
                                            if (cashResult != "")
                                            {
                                                StaticLog.Log(cashResult, LogLevel.Error, "Executing Corporate Action");
                                            }
                                        }
                                        else
                                        {
                                            StaticLog.Log("No legal Investment Account found for Investor " + buy.Investor + ". Register new Money account under Cash Accounts.", LogLevel.Warning, "Executing Corporate Action");
                                        }
                                    }
                                    // Each finished buy adds one preview row and counts once
                                    // toward NewBuyTransactions.
                                    cas.caPreviewList.Add(caPreview);
                                    CANewBuys = CANewBuys + 1;
                                }
                                catch (Exception ex)
                                {
                                    // A failure in any buy stops the whole preview and returns the
                                    // message; rows added before it stay in caPreviewList.
                                    StaticLog.Log(ex, ex.StackTrace, ex.Message, LogLevel.Error, "GetCorporateActionPreview");
                                    cas.caResult.ErrorMessage = ex.Message;
                                    return cas;
                                }
                            }
                        }
                    }
                }
                // Counts are set only on a run that reached the end; error returns carry whatever
                // the counters held.
                cas.caResult.NewBuyTransactions = CANewBuys;
                cas.caResult.AutoSoldTransactions = CASoldTransactions;
                return cas;
            }
            catch (Exception ex)
            {
                // Failures outside the buy loop, such as a missing rule or module setup, end up
                // here with their message.
                StaticLog.Log(ex, ex.StackTrace, ex.Message, LogLevel.Error, "GetCorporateActionPreview");
                cas.caResult.ErrorMessage = ex.Message;
                return cas;
            }
        }
        /// <summary>
        /// Returns a list of investors for corporate action executions
        /// </summary>
        /// <param name="CACriteria">SQL filtering criteria (all transactions are used if empty)</param>
        /// <returns></returns>
        public List<string> GetCorporateActionInvestorList(string CACriteria)
        {
            // Null or empty criteria becomes Symbol<>'', which in SQL also leaves out rows whose
            // Symbol is NULL.
            if ((CACriteria ?? "") == "")
            {
                CACriteria = "Symbol<>''";
            }
            // CACriteria is placed into the WHERE clause as given; the result is each distinct
            // investor in ascending order.
            string sqlCommand = "SELECT DISTINCT Investor FROM ProTransactions WHERE " + CACriteria + " ORDER BY Investor";
            var inv = DatabaseHandler.Databases.TotalBase.GetListFromField(sqlCommand, "Investor");
            return inv;
        }
        /// <summary>
        /// Returns a datatable of investors for corporate action execution.
        /// </summary>
        /// <param name="CACriteria">SQL filtering criteria (all transactions
        /// are used if empty)</param>
        /// <returns></returns>
        public DataTable GetCorporateActionInvestors(string CACriteria)
        {
            string myFilter = " WHERE ";
            myFilter += "TransType<>'Dividend' AND TransType<>'Interest' AND NOT Type IS NULL"; //Do not execute Corporate Actions on Transactions before the Transaction Deleting/Updating
            // Criteria are appended with AND unless they equal the empty string.
            if (CACriteria != "")
            {
                myFilter = myFilter + " AND " + CACriteria;
            }
            // Groups open holdings per investor and portfolio: Symbol1 and Symbol2 are the lowest
            // and highest symbol in the group, Asset is the summed Number, and Include is a
            // constant bit 1 column.
            string sqlCommand = "SELECT Investor,Portfolio,Min(Symbol) Symbol1,Max(Symbol) Symbol2,Sum(Number) Asset,CONVERT(BIT,1) Include FROM ProTransactions " + myFilter + " GROUP BY Investor,Portfolio HAVING Sum(Number)<>0 ORDER BY Investor,Portfolio";
            var inv = DatabaseHandler.Databases.TotalBase.FillDataTable(sqlCommand);
            return inv;
        }
        /// <summary>
        /// Doubles single quotes so a value can be placed inside a quoted SQL string literal.
        /// </summary>
        /// <param name="value">The value to escape</param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // A null value stays null, and a value such as AB'C becomes AB''C; no other character
            // is changed.
            return value?.Replace("'", "''");
        }
    }
}
