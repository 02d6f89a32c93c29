// The library example's corporate-action jobs (CA1-CA3 of ../shared/JOBS.md): the caller's part only, each call's
// answer printed.
using BusinessBaseCore.Models;

namespace LibraryExample
{
    public static partial class Program
    {
        /// <summary>
        /// Null-passing projection, so a lookup that returns null prints "(null)" rather than
        /// failing on the member reads.
        /// </summary>
        private static object Action(CorporateAction c) => c == null ? null : new
        {
            c.CAID, c.CAOrdinal, c.CAType, c.CADate, c.FromSymbol, c.ToSymbol, c.UserFactor1, c.UserFactor2, c.NewRate, c.Executed, c.Deactivated
        };

        /// <summary>A split (Adjusting) of one symbol and a cash dividend on another, registered with the next CA ids.</summary>
        private static (CorporateAction Split, CorporateAction Dividend) RegisterActions(CorporateActionRepository actions, string splitSymbol, string dividendSymbol, DateTime date)
        {
            // A 1:2 adjustment of one symbol into itself: UserFactor1 1 against UserFactor2 2,
            // with FromSymbol equal to ToSymbol and actual rounding.
            var split = new CorporateAction
            {
                CAID = actions.GetNextCAID(), CAOrdinal = 1, CAType = CorporateActionType.Adjusting, Module = Modules.Stocks, CADate = date, FromSymbol = splitSymbol,
                ToSymbol = splitSymbol, UserFactor1 = 1, UserFactor2 = 2, RoundingRule = CorporateActionRoundingRules.Actual
            };
            Show("AddCorporateAction split 1:2 of " + splitSymbol, actions.AddCorporateAction(split));
            // The dividend's CAID is asked for only after the split is added, so the two
            // GetNextCAID calls straddle the first registration. Pay date is ten days after
            // CADate, with rate 4.5 in NOK at currency rate 1.
            var dividend = new CorporateAction
            {
                CAID = actions.GetNextCAID(), CAOrdinal = 1, CAType = CorporateActionType.Dividend, Module = Modules.Stocks, CADate = date, PayDate = date.AddDays(10),
                FromSymbol = dividendSymbol, ToSymbol = dividendSymbol, NewRate = 4.5m, ToCurrency = "NOK", NewCurrencyRate = 1
            };
            Show("AddCorporateAction dividend of " + dividendSymbol, actions.AddCorporateAction(dividend));
            // Both records are returned so callers can address them by the CAIDs they were given.
            return (split, dividend);
        }

        private static void RegisterCorporateActions(string splitSymbol, string dividendSymbol, DateTime date)
        {
            var actions = new CorporateActionRepository();
            // Each type is flattened to one text holding its name, its instrument counts before
            // and after, and its module.
            Show("GetCATypeList", actions.GetCATypeList().Select(t => $"{t.CAType} {t.InstrumentsBefore}->{t.InstrumentsAfter} {t.Module}"));
            var (split, dividend) = RegisterActions(actions, splitSymbol, dividendSymbol, date);
            // Read-backs come by symbol, by CAID, and by CAID with ordinal 1, the ordinal both
            // actions were given. GetNextCAID comes last, once both are added.
            Show("GetCorporateActionListBySymbol " + splitSymbol, actions.GetCorporateActionListBySymbol(splitSymbol).Select(Action));
            Show("GetCorporateActionListByCAID " + dividend.CAID, actions.GetCorporateActionListByCAID(dividend.CAID).Select(Action));
            Show("GetCorporateAction " + split.CAID + " 1", Action(actions.GetCorporateAction(split.CAID, 1)));
            Show("GetCorporateAction 0 1", Action(actions.GetCorporateAction(0, 1)));
            Show("GetNextCAID", actions.GetNextCAID());
        }

        private static async Task ExecuteCorporateActions(string splitSymbol, string dividendSymbol, DateTime date, bool undo)
        {
            var actions = new CorporateActionRepository();
            // Each run registers its own split and dividend before anything is listed, previewed
            // or executed.
            var (split, dividend) = RegisterActions(actions, splitSymbol, dividendSymbol, date);
            // The criteria are WHERE-style text with the symbols quoted inline.
            Show("GetCorporateActionInvestorList", actions.GetCorporateActionInvestorList($"Symbol IN ('{splitSymbol}','{dividendSymbol}')"));
            Show("GetCorporateActionInvestors", actions.GetCorporateActionInvestors($"Symbol='{splitSymbol}'"));
            // Split first, then dividend; each is previewed and then executed by its CAID alone.
            foreach (var action in new[] { split, dividend })
            {
                var preview = await actions.GetCorporateActionPreview(false, action, null);
                Show("GetCorporateActionPreview " + action.CAType, preview.caPreviewList.Select(p => new { p.Investor, p.FromSymbol, p.OldAsset, p.OldRate, p.ToSymbol, p.NewAsset, p.NewRate, p.CashPayment, p.InvestmentAccount }));
                var result = (await actions.ExecuteCorporateAction(action.CAID)).caResult;
                Show("ExecuteCorporateAction " + action.CAType, new { result.ExecutedOK, result.NewBuyTransactions, result.AutoSoldTransactions, result.ErrorMessage });
            }
            Show("Holdings after", Holdings(date, splitSymbol, dividendSymbol));
            Show("GetCorporateActionListByCAID " + split.CAID, actions.GetCorporateActionListByCAID(split.CAID).Select(Action));
            // CA2 stops here with the actions in force; CA3 goes on to undo them.
            if (!undo)
                return;
            // The two deletes differ only in the last flag: true for the split, false for the
            // dividend, which the label calls kept as deactivated.
            var deleted = actions.DeleteCorporateAction(split.CAID, true, true);
            Show("DeleteCorporateAction split", new { deleted.ExecutedOK, deleted.DeletedExecutedTransactions, deleted.AutoSoldTransactions, deleted.DeletedCARecords, deleted.ErrorMessage });
            deleted = actions.DeleteCorporateAction(dividend.CAID, true, false);
            Show("DeleteCorporateAction dividend (kept as deactivated)", new { deleted.ExecutedOK, deleted.DeletedExecutedTransactions, deleted.DeletedCARecords });
            // CAID 0 is deleted only to show the ErrorMessage it returns.
            Show("DeleteCorporateAction 0", actions.DeleteCorporateAction(0, true, true).ErrorMessage);
            // Read after both deletes, so the list reflects what the false flag left in place.
            Show("GetCorporateActionListBySymbol " + dividendSymbol, actions.GetCorporateActionListBySymbol(dividendSymbol).Select(Action));
            Show("Holdings after the undo", Holdings(date, splitSymbol, dividendSymbol));
        }

        /// <summary>
        /// The symbols join into one quoted IN list; for example, AAA and BBB give
        /// Transactions.Symbol IN ('AAA','BBB'). Rows are ordered by Transactions.Symbol and
        /// trimmed to investor, symbol, asset and cost value.
        /// </summary>
        private static IEnumerable<object> Holdings(DateTime date, params string[] symbols) =>
            new PositionsRepository().GetPositionsList(new Position { ReportEndDate = date }, $"Transactions.Symbol IN ('{string.Join("','", symbols)}')", "Transactions.Symbol", true, true)
                .Select(p => new { p.Investor, p.Symbol, p.Asset, p.CostValueInstrument });
    }
}
