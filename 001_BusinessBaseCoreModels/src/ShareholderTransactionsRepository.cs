/*
 * Loads a sale's candidate cost lots from the fund database, prices them, and stores the links
 * between a sale and the buys it consumes. GetCostTransactions builds one grouped SQL query over
 * Transactions joined to the Sales link table. For each lot it gets the units already sold and
 * still available. It then runs UpdateAverageCostOnTransactions and UpdateSoldOnTransactions, in
 * that order, over the same list. Both methods write their results onto the list items and onto
 * the sale object passed in. UpdateTransLinkAndCostFieldsToBase writes the sale and its
 * SaleTransLink rows back, and DeleteTransLinkAndUpdateRestInBase removes a sale's links and adds
 * their units back to the sale row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DataAccessLibrary;

using BusinessBaseCore;
using CommonUtilsCore;
using DatabaseDefinitionCore;


namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Has no fields and keeps no state between calls; every method works through
    /// DatabaseHandler.Databases.FundBase or only on the objects it is given.
    /// </summary>
    public class ShareholderTransactionsRepository : IShareholderTransactionsRepository
    {
        public ShareholderTransactionsRepository()
        {
        }

        /// <summary>
        /// Returns the cost lots for a sale, or null when GetBuyCriteria gives no criteria. With
        /// showConnected false it lists every earlier transaction of the same fund, investor and
        /// portfolio that still has units left, then fills average-cost and allocation fields. With
        /// showConnected true it lists only the buys already linked to this sale and computes
        /// nothing further.
        /// </summary>
        public IList<ShareholderTransaction> GetCostTransactions(ShareholderTransaction saleTransaction, bool showConnected, bool showAverage)
        {
            string buyCriteria = "";
            string availableNumberHaving = "";
            string sellSoldNumberFactor = "";

            // The sale's date is filled in on the caller's object here, because GetBuyCriteria
            // needs it to cut off later transactions.
            if (saleTransaction.DealDate == DateTime.MinValue)
            {
                saleTransaction.DealDate = DateTime.Now;
            }

            // For a sale that already exists, its own link rows are multiplied by 0 in every Sum.
            // Units this sale already took from a buy then count as available again, so the sale
            // can be recalculated without counting itself.
            if (showConnected == false && saleTransaction.Transnumber != null)
            {
                sellSoldNumberFactor = "*(CASE WHEN STL.TransnumberSale=" + saleTransaction.Transnumber + " THEN 0 ELSE 1 END)";
            }

            if (showConnected == false)
            {
                buyCriteria = GetBuyCriteria(saleTransaction);
                if (buyCriteria == "")
                {
                    return null;
                }

                // Removing the BUY filter lets negative-unit transactions into the list too, which
                // the running position in UpdateAverageCostOnTransactions needs.
                buyCriteria = buyCriteria.Replace(" AND BT.TransType='BUY'", "");
                // Excluding zero-unit rows keeps the later division by BT.UnitNumber and by
                // buyTransaction.UnitNumber away from zero.
                buyCriteria = buyCriteria + " AND BT.UnitNumber<>0";
                // Drops lots whose units are fully linked to other sales; for example, 100 units
                // with 100 linked elsewhere give AvailableNumber 0 and the row is filtered out.
                availableNumberHaving = " HAVING BT.UnitNumber - Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + ")<>0";
            }
            else
            {
                // Here the criteria only join to the link rows of this sale, so with no
                // Transnumber the query has no sale to match.
                buyCriteria = " WHERE STL.TransnumberBuy=BT.Transnumber AND STL.TransnumberSale=" + saleTransaction.Transnumber;
            }


            // With bruttoFactor left empty, the RateFactor column comes out as the constant 1 and
            // rates enter the formulas unscaled.
            string bruttoFactor = "";
            string soldCostPriceTrans = "";
            string soldCostPriceLocal = "";
            string soldResultTrans = "";
            string soldResultLocal = "";

            if (saleTransaction.Rate != null)
            {
                // The 0.000001 terms keep the expense share near sold/units while keeping the
                // divisor non-zero. For example, Cost 10 on 100 units with 40 sold gives 10 *
                // 40.000001 / 100.000001, about 4.
                soldCostPriceTrans = "(Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + ") * BT.Rate" + bruttoFactor + " + BT.Cost * Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + " + 0.000001) / (BT.UnitNumber + 0.000001))";
                soldCostPriceLocal = soldCostPriceTrans + " * BT.CurrencyRate / dbo.fn_CurrencyDivide(BT.CurrencyTrade)";
                // The sale's rate, cost, units and currency rate are inlined as SQL literals, so
                // every lot row is priced against the same sale figures.
                soldResultTrans = "(Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + ") * " + Parse.ParseToDatabaseDecimal(saleTransaction.Rate.ToString()) + bruttoFactor + " - " + Parse.ParseToDatabaseDecimal(saleTransaction.Cost.ToString()) + " * Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + " + 0.000001) / (" + Parse.ParseToDatabaseDecimal(saleTransaction.UnitNumber.ToString()) + "+ 0.000001))";
                soldResultLocal = soldResultTrans + " * " + Parse.ParseToDatabaseDecimal(saleTransaction.CurrencyRate.ToString()) + " / dbo.fn_CurrencyDivide('" + EscapeSqlText(saleTransaction.CurrencyTrade.ToString()) + "')";
            }

            IList<ShareholderTransaction> transactionList = new List<ShareholderTransaction>();

            string sqlCommand = "";

            // Each output column name is the ShareholderTransaction property that
            // CreateListFromDatabaseTable fills, so renaming an alias changes which property
            // receives the value.
            sqlCommand = "SELECT BT.Transnumber,BT.DealDate,BT.UnitNumber,BT.Rate Rate," + (bruttoFactor != "" ? "100" : "1") + " RateFactor,BT.CurrencyRate,Funds.CurrencyCode CurrencyTrade,BT.Cost,Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + ") SoldNumber,BT.UnitNumber - Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + ") AvailableNumber,";
            sqlCommand = sqlCommand + soldCostPriceTrans + " SoldCostPriceTrans," + soldCostPriceLocal + " SoldCostPriceLocal,";
            sqlCommand = sqlCommand + "(BT.UnitNumber - Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + ")) * BT.Rate" + bruttoFactor + " + BT.Cost * (BT.UnitNumber - Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + " + 0.000001)) / (BT.UnitNumber + 0.000001) AvailableCostPriceTrans,(BT.UnitNumber - Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + ")) * BT.Rate" + bruttoFactor + " + BT.Cost * (BT.UnitNumber - Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + " + 0.000001)) / (BT.UnitNumber + 0.000001) * BT.CurrencyRate / dbo.fn_CurrencyDivide(BT.CurrencyTrade) AvailableCostPriceLocal,";
            sqlCommand = sqlCommand + soldResultTrans + "-" + soldCostPriceTrans + " SoldResultTrans," + soldResultLocal + "-" + soldCostPriceLocal + " SoldResultLocal,";
            sqlCommand = sqlCommand + "BT.Cost* Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + " + 0.000001)/ (BT.UnitNumber + 0.000001) SoldCostExpensesTrans,BT.Cost* Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + " + 0.000001)/ (BT.UnitNumber + 0.000001) * BT.CurrencyRate / dbo.fn_CurrencyDivide(BT.CurrencyTrade) SoldCostExpensesLocal,";
            sqlCommand = sqlCommand + "BT.Cost * (BT.UnitNumber - Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + " + 0.000001)) / (BT.UnitNumber + 0.000001) AvailableCostExpensesTrans,BT.Cost * (BT.UnitNumber - Sum(COALESCE(STL.UnitNumber,0)" + sellSoldNumberFactor + " + 0.000001)) / (BT.UnitNumber + 0.000001) * BT.CurrencyRate / dbo.fn_CurrencyDivide(BT.CurrencyTrade) AvailableCostExpensesLocal";
            // LEFT JOIN keeps buys with no link rows; COALESCE turns their missing unit numbers
            // into 0, so such a buy shows SoldNumber 0 and AvailableNumber equal to its
            // UnitNumber.
            sqlCommand = sqlCommand + $" FROM Transactions BT LEFT JOIN Sales STL ON BT.Transnumber = STL.TransnumberBuy LEFT JOIN Funds ON BT.FundCode=Funds.ShortCode";
            sqlCommand = sqlCommand + buyCriteria;

            // Grouping on every non-aggregated BT column gives one row per transaction, with the
            // link units summed across all sales.
            sqlCommand = sqlCommand + $" GROUP BY Funds.CurrencyCode,BT.Transnumber,BT.DealDate,BT.DealTime,BT.UnitNumber,BT.Rate,BT.CurrencyRate,BT.CurrencyTrade,BT.Cost";
            sqlCommand = sqlCommand + availableNumberHaving;
            // This date, time and transaction-number order is the order that the running average
            // and the first-in allocation below walk through.
            sqlCommand = sqlCommand + " ORDER BY BT.DealDate,BT.DealTime,BT.Transnumber";
            transactionList = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<ShareholderTransaction>(sqlCommand);

            if (showConnected == false)
            {
                // The total available across all lots becomes the sale's AvailableNumber, which
                // UpdateSoldOnTransactions uses as the pro-rata base.
                saleTransaction.AvailableNumber = transactionList.Sum(item => item.AvailableNumber);

                UpdateAverageCostOnTransactions(transactionList, saleTransaction);

                // A SELL with no unit count set takes the whole available position; this has to
                // run after AvailableNumber is summed and before the allocation.
                if (saleTransaction.TransType == "SELL" && (saleTransaction.UnitNumber == null || saleTransaction.UnitNumber == 0.0M))
                {
                    saleTransaction.UnitNumber = saleTransaction.AvailableNumber;
                }

                UpdateSoldOnTransactions(transactionList, saleTransaction, showAverage);
            }

            return transactionList;
        }

        /// <summary>
        /// Loads a single row by transaction number and returns null when nothing matches.
        /// </summary>
        public ShareholderTransaction GetTransaction(long transnumber)
        {
            IList<ShareholderTransaction> transactionList = new List<ShareholderTransaction>();
            string criteria = "Transnumber=" + transnumber;
            transactionList = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<ShareholderTransaction>("Transactions", "*", criteria, "", "", "Transactions");

            if (transactionList != null && transactionList.Count > 0)
            {
                return transactionList[0];
            }

            return null;
        }

        /// <summary>
        /// The criteria text goes into the query as given; an empty result comes back as null, not
        /// as an empty list.
        /// </summary>
        public IList<ShareholderTransaction> GetTransactions(string criteria)
        {
            IList<ShareholderTransaction> transactionList = new List<ShareholderTransaction>();
            transactionList = DatabaseHandler.Databases.FundBase.CreateListFromDatabaseTable<ShareholderTransaction>("Transactions", "*", criteria, "", "", "Transactions");

            if (transactionList != null && transactionList.Count > 0)
            {
                return transactionList;
            }

            return null;
        }

        /// <summary>
        /// Walks the transactions in the given order and keeps a signed running position
        /// (aggregatedNumber) with its running cost and expenses. It splits each transaction into a
        /// part that closes opposite units (ClosedNumber) and a part that opens or extends the
        /// position (OpenedNumber). Closed units are costed at the running average and opened units
        /// at their own rate. Each transaction gets the running figures after it, and the sale is
        /// left with those of the last transaction.
        /// </summary>
        public void UpdateAverageCostOnTransactions(IEnumerable<ShareholderTransaction> costTransactions, ShareholderTransaction saleTransaction)
        {
            decimal? openNumber = 0;
            decimal? totalClosedNumber = 0;

            decimal? averageRate = 0;
            decimal? averageCurrencyRate = 0;
            decimal? averageExpenses = 0;

            decimal? aggregatedNumber = 0;
            decimal? aggregatedCostLocal = 0;
            decimal? aggregatedCostTrans = 0;
            decimal? aggregatedExpensesLocal = 0;
            decimal? aggregatedExpensesTrans = 0;

            foreach (ShareholderTransaction costTransaction in costTransactions)
            {
                // ClosedNumber always has the sign of UnitNumber and is never larger than it in
                // size. A buy of 30 against a short position of -50 closes 30, and a buy of 80
                // against -50 closes 50.
                totalClosedNumber = 0;
                if (costTransaction.UnitNumber >= 0)
                {
                    if (aggregatedNumber >= 0)
                    {
                        totalClosedNumber = 0;
                    }
                    else
                    {
                        if (-aggregatedNumber >= costTransaction.UnitNumber)
                        {
                            totalClosedNumber = costTransaction.UnitNumber;
                        }
                        else
                        {
                            totalClosedNumber = -aggregatedNumber;
                        }
                    }
                }
                else
                {
                    // For a negative transaction: if the long position covers it, all of it
                    // closes. If the position is flat or short, nothing closes. Otherwise only the
                    // long units close; for example, -150 against +100 closes -100 and opens -50.
                    if (aggregatedNumber >= -costTransaction.UnitNumber)
                    {
                        totalClosedNumber = costTransaction.UnitNumber;
                    }
                    else if (aggregatedNumber <= 0)
                    {
                        totalClosedNumber = 0;
                    }
                    else
                    {
                        totalClosedNumber = -aggregatedNumber;
                    }
                }
                costTransaction.ClosedNumber = totalClosedNumber;
                openNumber = costTransaction.UnitNumber - totalClosedNumber;
                costTransaction.OpenedNumber = openNumber;

                // This overwrites the TransType loaded from the database on the list item: any
                // transaction that closes units is marked SELL from here on.
                if (totalClosedNumber != 0)
                {
                    costTransaction.TransType = "SELL";
                }
                else
                {
                    costTransaction.TransType = "BUY";
                }

                decimal? buyBrokerage = 0;

                // Buy fields still at 0 take the transaction's own rate, currency rate and cost; a
                // null value does not equal 0, so it is left as is.
                if (costTransaction.BuyRate == 0)
                {
                    costTransaction.BuyRate = costTransaction.Rate;
                }
                if (costTransaction.BuyCurrencyRate == 0)
                {
                    costTransaction.BuyCurrencyRate = costTransaction.CurrencyRate;
                }
                if (costTransaction.BuyBrokerage == 0)
                {
                    costTransaction.BuyBrokerage = costTransaction.Cost;
                }

                // When the position is flat, a new opening transaction restarts the averages from
                // its own rate, currency rate (1 when null) and cost per unit.
                if (costTransaction.TransType == "BUY")
                {
                    if (aggregatedNumber == 0)
                    {
                        averageRate = costTransaction.BuyRate.GetValueOrDefault();
                        averageCurrencyRate = costTransaction.CurrencyRate ?? 1;
                        averageExpenses = costTransaction.Cost / costTransaction.UnitNumber;
                    }
                }

                // Opened units are costed at the transaction's own rate and closed units at the
                // running average. With decimal? arithmetic, a null Rate or CurrencyRate makes
                // these sums null, and GetValueOrDefault later stores that as 0.
                decimal? openCostLocal = openNumber * costTransaction.Rate * costTransaction.CurrencyRate;
                decimal? costLocal = openCostLocal + totalClosedNumber * averageRate * averageCurrencyRate;
                decimal? openCostTrans = openNumber * costTransaction.Rate;
                decimal? costTrans = openCostTrans + totalClosedNumber * averageRate;

                if (totalClosedNumber == 0)
                {
                    costTransaction.BuyRate = costTransaction.Rate;
                }
                if (openNumber == 0)
                {
                    costTransaction.BuyRate = averageRate;
                }
                // When a transaction both closes and opens, the buy rate is the blend of both
                // parts. For example, +100 held at average 10 and a sale of -150 at 12 give
                // costTrans = -50*12 + -100*10 = -1600, so BuyRate = -1600 / -150, about 10.67.
                if ((totalClosedNumber < 0 && openNumber < 0) || (totalClosedNumber > 0 && openNumber > 0))
                {
                    costTransaction.BuyRate = costTrans / costTransaction.UnitNumber;
                }

                if (totalClosedNumber == 0)
                {
                    costTransaction.BuyCurrencyRate = costTransaction.CurrencyRate;
                }
                if (openNumber == 0)
                {
                    costTransaction.BuyCurrencyRate = averageCurrencyRate;
                }
                if ((totalClosedNumber < 0 && openNumber < 0) || (totalClosedNumber > 0 && openNumber > 0))
                {
                    costTransaction.BuyCurrencyRate = costLocal / costTrans;
                }

                if (totalClosedNumber == 0)
                {
                    costTransaction.BuyBrokerage = costTransaction.Cost;
                }
                // A fully closing transaction carries the average expense per unit times the
                // closed units; closed units and Math.Sign share a sign, so the product is not
                // negative.
                if (openNumber == 0)
                {
                    costTransaction.BuyBrokerage = averageExpenses * totalClosedNumber * Math.Sign(costTransaction.UnitNumber.GetValueOrDefault());
                }

                if (totalClosedNumber != 0)
                {
                    // On a reversal, the expense totals restart from the opened share of this
                    // transaction's cost. The non-zero buyBrokerage then stops that cost being
                    // added a second time below.
                    if (openNumber != 0)
                    {
                        buyBrokerage = aggregatedExpensesTrans + openNumber / costTransaction.UnitNumber * costTransaction.Cost;
                        costTransaction.BuyBrokerage = buyBrokerage;
                        aggregatedExpensesTrans = openNumber / costTransaction.UnitNumber * costTransaction.Cost;
                        aggregatedExpensesLocal = openNumber / costTransaction.UnitNumber * costTransaction.Cost * costTransaction.CurrencyRate;
                    }
                }

                aggregatedNumber = aggregatedNumber + costTransaction.UnitNumber;
                aggregatedCostLocal = aggregatedCostLocal + costLocal;
                aggregatedCostTrans = aggregatedCostTrans + costTrans;

                // Expenses of closing transactions are subtracted from the running total and those
                // of opening ones are added, each converted with the transaction's buy currency
                // rate for the local total.
                if (buyBrokerage == 0)
                {
                    aggregatedExpensesLocal = aggregatedExpensesLocal + costTransaction.BuyBrokerage * costTransaction.BuyCurrencyRate * (costTransaction.TransType == "SELL" ? -1 : 1);
                    aggregatedExpensesTrans = aggregatedExpensesTrans + costTransaction.BuyBrokerage * (costTransaction.TransType == "SELL" ? -1 : 1);
                }

                if (aggregatedNumber == 0)
                {
                    aggregatedCostTrans = 0;
                    aggregatedCostLocal = 0;
                    aggregatedExpensesLocal = 0;
                    aggregatedExpensesTrans = 0;
                    averageRate = 0;
                }
                else
                {
                    averageRate = aggregatedCostTrans / aggregatedNumber;

                    if (aggregatedCostTrans != 0)
                    {
                        // The average currency rate includes expenses: local cost plus expenses
                        // divided by transaction-currency cost plus expenses; it falls to 0 when
                        // there is no running cost.
                        averageCurrencyRate = (aggregatedCostLocal + aggregatedExpensesLocal) / (aggregatedCostTrans + aggregatedExpensesTrans);
                    }
                    else
                    {
                        averageCurrencyRate = 0;
                    }

                    averageExpenses = Math.Abs(((aggregatedExpensesTrans ?? 0) / aggregatedNumber).GetValueOrDefault());
                }

                costTransaction.AggrNumber = aggregatedNumber.GetValueOrDefault();
                costTransaction.AggrCostLocal = aggregatedCostLocal.GetValueOrDefault();
                costTransaction.AggrCostTrans = aggregatedCostTrans.GetValueOrDefault();
                costTransaction.AverageCostLocal = costLocal.GetValueOrDefault();
                costTransaction.AverageCostTrans = costTrans.GetValueOrDefault();
                costTransaction.AggrExpensesTrans = aggregatedExpensesTrans.GetValueOrDefault();
                costTransaction.AggrExpensesLocal = aggregatedExpensesLocal.GetValueOrDefault();

                // The sale is overwritten on every pass, so after the loop it holds the running
                // figures up to the last listed transaction; an empty list leaves it unchanged.
                saleTransaction.AggrCostLocal = aggregatedCostLocal.GetValueOrDefault();
                saleTransaction.AggrCostTrans = aggregatedCostTrans.GetValueOrDefault();
                saleTransaction.AverageCostLocal = costLocal.GetValueOrDefault();
                saleTransaction.AverageCostTrans = costTrans.GetValueOrDefault();
                saleTransaction.AggrExpensesTrans = aggregatedExpensesTrans.GetValueOrDefault();
                saleTransaction.AggrExpensesLocal = aggregatedExpensesLocal.GetValueOrDefault();
                saleTransaction.AvailableCostPriceLocal = costLocal.GetValueOrDefault();
                saleTransaction.AvailableCostPriceTrans = costTrans.GetValueOrDefault();
                saleTransaction.AvailableCostExpensesLocal = aggregatedExpensesLocal.GetValueOrDefault();
                saleTransaction.AvailableCostExpensesTrans = aggregatedExpensesTrans.GetValueOrDefault();
                saleTransaction.BuyRate = averageRate;
                saleTransaction.BuyCurrencyRate = averageCurrencyRate;
                saleTransaction.BuyBrokerage = averageExpenses;
            }
        }

        /// <summary>
        /// Spreads the sale's units over the lots that have AvailableNumber left and builds one
        /// ShareholderTransLink per lot used. With sellAverage each lot gives its share of the
        /// total available; otherwise lots are used first-in in list order. It also totals cost,
        /// expenses, result and agio, and stores them on the sale.
        /// </summary>
        public void UpdateSoldOnTransactions(IEnumerable<ShareholderTransaction> costTransactions, ShareholderTransaction saleTransaction, bool sellAverage)
        {
            decimal saleNumber = saleTransaction.UnitNumber.GetValueOrDefault();
            decimal saleBrutto = saleTransaction.Rate.GetValueOrDefault();
            decimal saleCost = saleTransaction.Cost.GetValueOrDefault();
            // The sale's currency rate is divided by CurrencyRepository.CurrencyDivide for its
            // trade currency before it is used on the local-currency results.
            decimal saleCurrency = saleTransaction.CurrencyRate.GetValueOrDefault() / CurrencyRepository.CurrencyDivide(saleTransaction.CurrencyTrade);
            decimal availableNumber = saleTransaction.AvailableNumber;

            decimal accSoldNumber = 0;
            decimal accCostPriceTrans = 0;
            decimal accCostPriceLocal = 0;
            decimal accCostExpensesTrans = 0;
            decimal accCostExpensesLocal = 0;
            decimal accResultTrans = 0;
            decimal accResultLocal = 0;
            decimal accAgio = 0;

            DateTime saleTradeDate = saleTransaction.DealDate.GetValueOrDefault();

            // With nothing to sell or nothing available, the sale's existing SaleTransLink list is
            // left untouched.
            if (saleNumber == 0)
            {
                return;
            }
            if (availableNumber == 0)
            {
                return;
            }

            // A fresh link list replaces any links the sale already held, so the result reflects
            // only this allocation.
            saleTransaction.SaleTransLink = new List<ShareholderTransLink>();

            foreach (ShareholderTransaction buyTransaction in costTransactions)
            {
                if (buyTransaction.AvailableNumber == 0)
                {
                    continue;
                }

                ShareholderTransLink shareholderTransLink = new ShareholderTransLink();
                if (sellAverage == true)
                {
                    // Pro-rata split: lots with 60 and 40 available and a sale of 50 give
                    // 60/100*50 = 30 and 40/100*50 = 20.
                    buyTransaction.SoldNumber = buyTransaction.AvailableNumber / availableNumber * saleNumber;
                }
                else
                {
                    // First-in fill: each lot is used whole while it fits, and the next takes the
                    // rest. Once the sale is covered, later lots get SoldNumber 0 but still get a
                    // link row.
                    if (accSoldNumber + buyTransaction.AvailableNumber <= saleNumber)
                    {
                        buyTransaction.SoldNumber = buyTransaction.AvailableNumber;
                    }
                    else
                    {
                        buyTransaction.SoldNumber = saleNumber - accSoldNumber;
                    }
                }
                shareholderTransLink.TransnumberSale = saleTransaction.Transnumber.GetValueOrDefault();
                shareholderTransLink.TransnumberBuy = buyTransaction.Transnumber.GetValueOrDefault();
                shareholderTransLink.DealDate = buyTransaction.DealDate.GetValueOrDefault();
                shareholderTransLink.UnitNumber = buyTransaction.SoldNumber;
                saleTransaction.SaleTransLink.Add(shareholderTransLink);

                // Expenses follow the sold share of the lot; for example, Cost 10 on 100 units
                // with 30 sold gives 3.
                buyTransaction.SoldCostExpensesTrans = (buyTransaction.Cost.GetValueOrDefault() * buyTransaction.SoldNumber) / buyTransaction.UnitNumber.GetValueOrDefault();
                buyTransaction.SoldCostExpensesLocal = (((buyTransaction.Cost.GetValueOrDefault() * buyTransaction.SoldNumber) / buyTransaction.UnitNumber.GetValueOrDefault()) * buyTransaction.CurrencyRate.GetValueOrDefault()) / CurrencyRepository.CurrencyDivide(buyTransaction.CurrencyTrade);

                // The sold cost price is the sold units times the buy rate, scaled by RateFactor,
                // plus the sold expenses.
                buyTransaction.SoldCostPriceTrans = buyTransaction.SoldNumber * buyTransaction.Rate.GetValueOrDefault() / buyTransaction.RateFactor + buyTransaction.SoldCostExpensesTrans;
                buyTransaction.SoldCostPriceLocal = (buyTransaction.SoldNumber * buyTransaction.Rate.GetValueOrDefault() / buyTransaction.RateFactor + buyTransaction.SoldCostExpensesLocal) * buyTransaction.CurrencyRate.GetValueOrDefault() / CurrencyRepository.CurrencyDivide(buyTransaction.CurrencyTrade);

                // The result is the sale proceeds for these units, minus the sale cost in
                // proportion (saleCost * SoldNumber / saleNumber), minus the lot's sold cost
                // price. For example, 30 of 50 units sold at 12 with sale cost 10 give 360 - 6 -
                // cost price.
                buyTransaction.SoldResultTrans = buyTransaction.SoldNumber * saleBrutto / buyTransaction.RateFactor;
                if (buyTransaction.UnitNumber != decimal.Zero)
                {
                    buyTransaction.SoldResultTrans = buyTransaction.SoldResultTrans - (saleCost * buyTransaction.SoldNumber / saleNumber);
                }
                buyTransaction.SoldResultTrans = buyTransaction.SoldResultTrans - buyTransaction.SoldCostPriceTrans;
                buyTransaction.SoldResultLocal = buyTransaction.SoldNumber * saleBrutto / buyTransaction.RateFactor * saleCurrency;
                if (buyTransaction.UnitNumber != decimal.Zero)
                {
                    buyTransaction.SoldResultLocal = buyTransaction.SoldResultLocal - (saleCost * buyTransaction.SoldNumber / saleNumber * saleCurrency);
                }
                buyTransaction.SoldResultLocal = buyTransaction.SoldResultLocal - buyTransaction.SoldCostPriceLocal;
                // Agio prices the sold units at the buy rate times the gap between the lot's
                // CurrencyRate and BuyCurrencyRate. That gap is divided by the sale's currency
                // divisor.
                buyTransaction.SoldAgio = ((buyTransaction.SoldNumber * buyTransaction.Rate.GetValueOrDefault() / buyTransaction.RateFactor) * (buyTransaction.CurrencyRate.GetValueOrDefault() - buyTransaction.BuyCurrencyRate.GetValueOrDefault())) / CurrencyRepository.CurrencyDivide(saleTransaction.CurrencyTrade);

                // Rest is the lot's full UnitNumber minus the units sold in this allocation only.
                buyTransaction.Rest = (buyTransaction.UnitNumber ?? 0) - buyTransaction.SoldNumber;

                accSoldNumber = accSoldNumber + buyTransaction.SoldNumber;
                accCostPriceTrans = accCostPriceTrans + buyTransaction.SoldCostPriceTrans;
                accCostPriceLocal = accCostPriceLocal + buyTransaction.SoldCostPriceLocal;
                accCostExpensesTrans = accCostExpensesTrans + buyTransaction.SoldCostExpensesTrans;
                accCostExpensesLocal = accCostExpensesLocal + buyTransaction.SoldCostExpensesLocal;
                accResultTrans = accResultTrans + buyTransaction.SoldResultTrans;
                accResultLocal = accResultLocal + buyTransaction.SoldResultLocal;
                accAgio = accAgio + buyTransaction.SoldAgio;
            }

            // The sale stores its closed units as negative, matching the sign used for closing
            // units in UpdateAverageCostOnTransactions.
            saleTransaction.ClosedNumber = -accSoldNumber;
            // Expenses are taken out of the summed cost prices, so BuyRate and BuyCurrencyRate are
            // the plain price per unit and the local-to-trade ratio, with the expenses kept apart
            // in BuyBrokerage.
            saleTransaction.BuyRate = (accCostPriceTrans - accCostExpensesTrans) / accSoldNumber;
            saleTransaction.BuyCurrencyRate = (accCostPriceLocal - accCostExpensesLocal) / (accCostPriceTrans - accCostExpensesTrans);
            saleTransaction.BuyBrokerage = accCostExpensesTrans;

            saleTransaction.SoldResultLocal = accResultLocal;
            saleTransaction.SoldResultTrans = accResultTrans;
            saleTransaction.SoldAgio = accAgio;
        }

        /// <summary>
        /// Builds the WHERE clause that selects the buy transactions a sale may use, or returns an
        /// empty string when the fund code or investor is empty. The {BT} placeholder is replaced
        /// by the given alias at the end, so the clause can target another alias or no alias.
        /// </summary>
        private string GetBuyCriteria(ShareholderTransaction saleTransaction, string buyTransactionTableAlias = "BT.")
        {
            string criteria = "";

            if (saleTransaction.FundCode == "")
            {
                return "";
            }
            if (saleTransaction.Investor == "")
            {
                return "";
            }

            // Each text value is passed through EscapeSqlText before it is placed inside quotes.
            criteria = criteria + " WHERE {BT}FundCode='" + EscapeSqlText(saleTransaction.FundCode) + "'";
            criteria = criteria + " AND {BT}Investor='" + EscapeSqlText(saleTransaction.Investor) + "'";
            criteria = criteria + " AND {BT}Portfolio='" + EscapeSqlText(saleTransaction.Portfolio) + "'";
            // DealTime, 0.0 when null, is turned into a datetime whose hh:mm:ss (style 8) is
            // joined to the yyyy-mm-dd date (style 121). The Replace turns '.' time separators,
            // which the culture can put in place of ':' in HH:mm:ss, into colons for SQL.
            string dealTimeCriteria = " OR Convert(datetime, Convert(varchar(10),{BT}DealDate,121)+' '+Convert(varchar(8),Convert(datetime,IsNull({BT}DealTime,0.0)),8))<=Convert(datetime,'" + string.Format("{0:yyyy-MM-dd}", saleTransaction.DealDate ?? DateTime.Today) + " " + string.Format("{0:HH:mm:ss}", saleTransaction.DealTime ?? DateTime.Now).Replace(".", ":") + "')";
            // A transaction qualifies if it falls on an earlier day, or on the same day with no
            // DealTime or at or before the sale's time, so later same-day trades are left out.
            criteria = criteria + " AND ({BT}DealDate<" + Parse.ParseToDatabaseDate(saleTransaction.DealDate ?? DateTime.Today) + " OR {BT}DealDate=" + Parse.ParseToDatabaseDate(saleTransaction.DealDate ?? DateTime.Today) + " AND ({BT}DealTime IS NULL " + dealTimeCriteria + "))";

            // GetCostTransactions removes this exact text after the alias is applied, so its
            // spacing and the BT. alias must match what that method looks for.
            criteria = criteria + " AND {BT}TransType='BUY'";

            // Leaves the sale itself out, so a stored sale is never listed as one of its own cost
            // lots.
            if (saleTransaction.Transnumber != null)
            {
                criteria = criteria + " AND {BT}Transnumber<>" + saleTransaction.Transnumber;
            }

            criteria = criteria.Replace("{BT}", buyTransactionTableAlias);

            return criteria;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal; null stays null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the given unit count minus the units linked to this buy in Sales up to
        /// tradeDate. The optional excluded sale lets a sale being recalculated leave out its own
        /// links.
        /// </summary>
        public decimal RestOnDateTransaction(decimal number, long? transnumber, DateTime tradeDate, long? excludeSaleTransnumber)
        {
            string criteria = $"TransnumberBuy={transnumber} AND DealDate<={Parse.ParseToDatabaseDate(tradeDate)}";

            if (excludeSaleTransnumber != null)
            {
                criteria = criteria + " AND TransnumberSale<>" + excludeSaleTransnumber;
            }

            decimal totSold = Parse.ParseDecimal(DatabaseHandler.Databases.FundBase.GetFieldValue("Sales", "Sum(UnitNumber) As TotSold", criteria, "", "", ""));

            return number - totSold;
        }

        /// <summary>
        /// Returns the summed UnitNumber of the investor's transactions in the fund up to
        /// tradeDate. This is a net total, not a remainder, and one transaction number in quotes
        /// can be left out.
        /// </summary>
        public decimal RestOnDateSymbol(string investor, string symbol, DateTime tradeDate, string excludeSaleTransnumber)
        {
            string criteria = $"Investor='{EscapeSqlText(investor)}' AND FundCode='{EscapeSqlText(symbol)}' AND DealDate<={Parse.ParseToDatabaseDate(tradeDate)}";

            if (excludeSaleTransnumber != "")
            {
                criteria = criteria + " AND Transnumber<>'" + EscapeSqlText(excludeSaleTransnumber) + "'";
            }

            decimal totSold = Parse.ParseDecimal(DatabaseHandler.Databases.FundBase.GetFieldValue("Transactions", "Sum(UnitNumber) As TotSold", criteria, "", "", ""));

            return totSold;
        }


        /// <summary>
        /// Writes a sale and its links back only when ClosedNumber is non-zero; otherwise it writes
        /// nothing and returns true. It returns false only when the update of the Transactions row
        /// reports zero rows.
        /// </summary>
        public bool UpdateTransLinkAndCostFieldsToBase(IList<ShareholderTransaction> buyTransactions, ShareholderTransaction saleTransaction)
        {
            // saleTranslink is the same object as the caller's sale, so the dates and voucher
            // changes below are seen by the caller.
            ShareholderTransaction saleTranslink = saleTransaction;
            if (saleTranslink.ClosedNumber.GetValueOrDefault() != 0)
            {
                var columnsToUpdate = new List<string>() { "Transnumber" };

                saleTranslink.ChangeDate = DateTime.Now;
                if (saleTranslink.RecordDate == null)
                {
                    saleTranslink.RecordDate = DateTime.Now;
                }

                // A '-' is added to each voucher only if it is not already there, so saving the
                // same sale twice does not give '--'.
                if (saleTranslink.GeneralLedgerVoucher != null && Parse.Left(saleTranslink.GeneralLedgerVoucher, 1) != "-")
                {
                    saleTranslink.GeneralLedgerVoucher = "-" + saleTranslink.GeneralLedgerVoucher;
                }
                if (saleTranslink.GeneralLedgerVoucher2 != null && Parse.Left(saleTranslink.GeneralLedgerVoucher2, 1) != "-")
                {
                    saleTranslink.GeneralLedgerVoucher2 = "-" + saleTranslink.GeneralLedgerVoucher2;
                }

                if (DatabaseHandler.Databases.FundBase.UpdateClassObjectToDatabase(saleTranslink, columnsToUpdate, "Transactions") == 0)
                {
                    return false;
                }

                // The link rows go to Sales with TransnumberSale and TransnumberBuy as the column
                // list. The return value of UpdateListToDatabase does not change the result.
                if (saleTranslink.SaleTransLink != null)
                {
                    columnsToUpdate = new List<string>();
                    columnsToUpdate.Add("TransnumberSale");
                    columnsToUpdate.Add("TransnumberBuy");
                    DatabaseHandler.Databases.FundBase.UpdateListToDatabase(saleTranslink.SaleTransLink, columnsToUpdate, "Sales");
                }
            }
            return true;
        }

        /// <summary>
        /// Undoes a sale's links: the sale's own row gets the linked units added to Rest and
        /// subtracted from OpenedNumber, then its Sales rows are deleted. It returns true even when
        /// the sale has no number and nothing is done.
        /// </summary>
        public bool DeleteTransLinkAndUpdateRestInBase(ShareholderTransaction saleTrans)
        {
            if (saleTrans.Transnumber != null)
            {
                // This update must run before the DELETE, because both subqueries read the sale's
                // rows in Sales to find how many units to restore.
                DatabaseHandler.Databases.FundBase.Execute($"UPDATE Transactions SET Rest=Rest+COALESCE((SELECT Sum(UnitNumber) FROM Sales STL WHERE STL.TransnumberSale={saleTrans.Transnumber}),0),OpenedNumber=OpenedNumber-COALESCE((SELECT Sum(UnitNumber) FROM Sales STL WHERE STL.TransnumberSale={saleTrans.Transnumber}),0) WHERE Transnumber={saleTrans.Transnumber}");
                DatabaseHandler.Databases.FundBase.Execute($"DELETE FROM Sales WHERE TransnumberSale={saleTrans.Transnumber}");
            }

            return true;
        }
    }
}
