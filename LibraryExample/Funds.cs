// The library example's fund jobs (F1-F4, N1-N3 of ../shared/JOBS.md): the caller's part only, each call's answer
// printed. For N3 the caller starts a fake SMTP server (netDumbster) where the mail account points.
using BusinessBaseCore.Models;
using netDumbster.smtp;

namespace LibraryExample
{
    public static partial class Program
    {
        private static void FundData(string fund, DateTime date)
        {
            // Lists, reads and probes fund data, mostly on one repository; the NONE lookups at the
            // end show what each call returns for that code.
            var funds = new FundsRepository();
            Show("GetFundList", funds.GetFundList("").Select(f => new { f.ShortCode, f.FundName, f.CurrencyCode, f.Rate }));
            Show("GetFundList Equity", funds.GetFundList("Equity").Select(f => f.ShortCode));
            // The pattern match turns a null result into a printed "(null)" instead of a member
            // read on null.
            Show("GetFund " + fund, funds.GetFund(fund) is Fund f ? new { f.ShortCode, f.CurrencyCode, f.Rate, f.Dealer, f.InvestmentAccount } : null);
            // The null-conditional prints null when no fund comes back.
            Show("UpdateStaticFieldsAndGetFund " + fund, funds.UpdateStaticFieldsAndGetFund(fund, date)?.Rate);
            Show("AccountBalance FUND-NOK", funds.AccountBalance("FUND-NOK", date));
            Show("GetShareClassList " + fund, funds.GetShareClassList(fund));
            var fundTransactions = new FundTransactionsRepository();
            Show("FundTransactions GetTransactions", fundTransactions.GetTransactions($"FundCode='{fund}'"));
            // Fixed transaction numbers here and below (800001, 700003, 700001) tie the job to
            // rows with those numbers.
            Show("FundTransactions GetTransaction 800001", fundTransactions.GetTransaction(800001));
            Show("GetDealerCharges DLR", new DealerRepository().GetDealerCharges("DLR"));
            Show("GetDealerCharges NONE", new DealerRepository().GetDealerCharges("NONE"));
            Show("GetFund NONE", new FundsRepository().GetFund("NONE"));
        }

        /// <summary>
        /// No null check: callers must pass a transaction, unlike the other projections.
        /// </summary>
        private static object Deal(ShareholderTransaction t) => new
        {
            t.Transnumber, t.Investor, t.TransType, t.DealDate, t.UnitNumber, t.Rate, t.Cost, t.TotalAmount, t.Rest, t.OpenedNumber, t.SoldNumber, t.AvailableNumber
        };

        private static void ShareholderDeals(string fund, string investor, DateTime date)
        {
            var deals = new ShareholderTransactionsRepository();
            // ?.Select lets a null list print as "(null)".
            Show("GetTransactions " + investor, deals.GetTransactions($"FundCode='{fund}' AND Investor='{investor}'")?.Select(Deal));
            // The sale must exist, because its CurrencyTrade is set on the next line without a
            // check; GetFund must likewise find the fund.
            var sale = deals.GetTransaction(700003);
            sale.CurrencyTrade = new FundsRepository().GetFund(fund).CurrencyCode;     // shown with the deal, from its fund
            Show("GetTransaction 700003 (the redemption)", Deal(sale));
            // The lots are read with both flags false, then passed with the sale to the link
            // update; the same read with the first flag true follows it.
            var lots = deals.GetCostTransactions(sale, false, false);
            Show("GetCostTransactions (lots matched by UpdateSoldOnTransactions)", lots.Select(Deal));
            Show("UpdateTransLinkAndCostFieldsToBase", deals.UpdateTransLinkAndCostFieldsToBase(lots, sale));
            Show("GetCostTransactions connected", deals.GetCostTransactions(sale, true, false).Select(Deal));
            // Rest of 1000 units against transaction 700001 on date, with a null last argument.
            Show("RestOnDateTransaction 700001", deals.RestOnDateTransaction(1000, 700001, date, null));
            Show("RestOnDateSymbol", deals.RestOnDateSymbol(investor, fund, date, ""));
            // The delete comes after the connected read and the count after it, so the two prints
            // give the state before and after.
            Show("DeleteTransLinkAndUpdateRestInBase", deals.DeleteTransLinkAndUpdateRestInBase(sale));
            Show("GetCostTransactions connected after the delete", deals.GetCostTransactions(sale, true, false).Count);
        }

        /// <summary>
        /// FeeType and FeeMethod both take the given method. Every model selects INV1 and INV2 and
        /// runs yearly from 2024-01-01 with a fixed fee of 100 and minimum 500; only the name and
        /// percent vary.
        /// </summary>
        private static FeeModel FeeModelOf(string name, string type, decimal percent) => new FeeModel
        {
            FeeModelName = name, FeeType = type, FeeMethod = type, SelectionCriteria = "ShortCode IN ('INV1','INV2')", PeriodType = PeriodTypes.Years, PeriodCount = 1,
            StartDate = new DateTime(2024, 1, 1), FeePercent = percent, FixedFee = 100, MinimumFee = 500, LastExecutionDate = new DateTime(2024, 1, 1)
        };

        private static void FeeModels(string name)
        {
            var fees = new FeeRepository();
            // The first and third saves share a name, with 1 % then 0.8 %, so the third shows the
            // answer for a name already saved. A null model comes after them.
            Show("SaveFeeModel " + name, fees.SaveFeeModel(FeeModelOf(name, FeeMethods.Management, 1)));
            Show("SaveFeeModel Performance", fees.SaveFeeModel(FeeModelOf("Performance", FeeMethods.Success, 20)));
            Show("SaveFeeModel " + name + " changed", fees.SaveFeeModel(FeeModelOf(name, FeeMethods.Management, 0.8m)));
            Show("SaveFeeModel without a model", fees.SaveFeeModel(null));
            Show("GetFeeModelNameList", fees.GetFeeModelNameList());
            Show("GetFeeModel " + name, fees.GetFeeModel(name));
        }

        private static async Task FeeRun(DateTime date)
        {
            var fees = new FeeRepository();
            // The three models are saved before the previews name them, and the answers are not
            // printed.
            fees.SaveFeeModel(FeeModelOf("Management", FeeMethods.Management, 1));
            fees.SaveFeeModel(FeeModelOf("Performance", FeeMethods.Success, 20));
            fees.SaveFeeModel(FeeModelOf("Fixed", FeeMethods.Fixed, 0));
            // Every preview passes null for its last three arguments.
            foreach (string model in new[] { "Management", "Performance", "Fixed" })
                Show("GetFeePreview " + model, (await fees.GetFeePreview(model, date, null, null, null))
                    .Select(f => new { f.Investor, f.FeeDate, f.MarketValue, f.PreviousMarketValue, f.Contribution, f.Profit, f.FeeAmount, f.InvestmentAccount }));
            // The loop's previews were only printed, so Management is previewed again to have a
            // list to execute.
            var preview = await fees.GetFeePreview("Management", date, null, null, null);
            // ExecuteFees takes the model re-read by name together with that preview.
            Show("ExecuteFees Management", fees.ExecuteFees(fees.GetFeeModel("Management"), preview));
            // Transactions are then filtered on TransType 'Management' alone, with no investor
            // criteria.
            Show("Fee money legs", (await new TransactionsRepository().GetTransactionsList(null, "Transactions.TransType='Management'")).Select(Brief));
        }

        /// <summary>
        /// Null-passing projection of the NAV figures, so a missing NAV prints "(null)".
        /// </summary>
        private static object NavFigures(NAVClass n) => n == null ? null : new
        {
            n.FundCode, n.NAVDate, n.PortfolioValue, n.Cash, n.AccruedMoneyFromLastNAV, n.ReceivableShareholder, n.LiabilitiesShareholder, n.AdministrationFeeFromLastNAV,
            n.CustodyFeeFromLastNAV, n.DeferredTaxFromLastNAV, n.TotalFundValue, n.NumberOfUnits, n.ValuePerUnit, n.SubscriptionRate, n.RedemptionRate
        };

        /// <summary>
        /// Calculates, prints the figures and ErrorMsg, and hands back the same repository, so
        /// callers save, export or mail the NAV they just saw.
        /// </summary>
        private static async Task<NAVRepository> Nav(string fund, DateTime date)
        {
            var nav = new NAVRepository();
            await nav.CalculateNAVAsync(fund, date);
            Show("CalculateNAVAsync " + fund + " " + date.ToString("yyyy-MM-dd"), NavFigures(nav.NAV));
            Show("ErrorMsg", nav.ErrorMsg);
            return nav;
        }

        private static async Task ComputeNav(string fund, DateTime date)
        {
            var nav = await Nav(fund, date);
            Show("CalculatePortfolio", nav.CalculatePortfolio(fund, date).Select(p => new { p.Symbol, p.Asset, p.MarketValueBase, p.CostValueBase }));
            Show("CalculateDeferredTax", nav.CalculateDeferredTax(fund, date));
            Show("GetLastNAVDate", nav.GetLastNAVDate(fund, date));
            // Needs NAV set even for an empty fund code, since TotalFundValue is read off it
            // unchecked.
            Show("CalculateNAVAsync of no fund", (await Nav("", date)).NAV.TotalFundValue);
        }

        private static async Task SaveNav(string fund, DateTime date)
        {
            // Saves the day before date, then date. With date 2024-03-15 that stores 03-14 and
            // 03-15, and GetPreviousNAV is then asked at 03-15 and 03-16.
            var nav = await Nav(fund, date.AddDays(-1));
            Show("SaveNAV", nav.SaveNAV());
            nav = await Nav(fund, date);
            Show("SaveNAV", nav.SaveNAV());
            Show("GetPreviousNAV " + date.ToString("yyyy-MM-dd"), NavFigures(new NAVRepository().GetPreviousNAV(fund, date)));
            Show("GetPreviousNAV " + date.AddDays(1).ToString("yyyy-MM-dd"), NavFigures(new NAVRepository().GetPreviousNAV(fund, date.AddDays(1))));
        }

        private static async Task PublishNav(string fund, DateTime date)
        {
            var settings = new MailRepository().GetMailSettings("");
            // The SMTP server listens on the mail settings' port, or 25 when none is set, and is
            // disposed when the method ends, after the received mails are printed.
            using var smtp = SimpleSmtpServer.Start(settings.Port ?? 25);
            var nav = await Nav(fund, date);
            Show("SaveNAV", nav.SaveNAV());
            Show("ExportNAV", nav.ExportNAV().Select(r => new { r.ExportName, r.ExportOK, r.ExportedLines, r.RejectedLines, r.ExportMessage }));
            // Files matching nav-*.txt in the working directory are printed line by line after the
            // export, whichever run wrote them.
            foreach (string file in Directory.GetFiles(".", "nav-*.txt"))
                Show("Export file " + Path.GetFileName(file), File.ReadAllLines(file));
            Show("MailNAV", nav.MailNAV());
            // Each mail prints its first To address, Subject header and first part's body; a field
            // that comes out null is left out of the line.
            foreach (var mail in smtp.ReceivedEmail)
                Show("Mail received", new { To = mail.ToAddresses.FirstOrDefault()?.Address, Subject = mail.Headers["Subject"], Body = mail.MessageParts.FirstOrDefault()?.BodyData });
        }
    }
}
