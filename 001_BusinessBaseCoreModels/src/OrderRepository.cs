/*
 * Works out an order's quantity, amounts and expenses, splits an order over investors' positions,
 * and saves orders with their allocations. CalculateOrder fills the order from whichever field the
 * user changed, using broker factors and expenses from the transaction repository and lot rounding
 * from the instrument repository. GetPositionsForAllocation loads one row per investor for a date;
 * AllocatePositions sizes each row, calling CalculateOrder on the passed order for each row, then
 * puts back the order's quantity, expense and amount fields in its finally block. It leaves buy
 * and sale totals in the instance properties. SaveOrders replaces or numbers an order and writes
 * it with its lot orders and allocations.
 */
using System;
using System.Collections.Generic;
using CommonUtilsCore;
using static CommonUtilsCore.GlobalLog;
using Dapper;
using DatabaseDefinitionCore;
using System.Data.Common;


namespace BusinessBaseCore.Models
{
    public class OrderRepository : BaseRepository, IOrderRepository
    {
        /// <summary>
        /// Used only for RoundLot, which snaps a quantity to the instrument's lot size.
        /// </summary>
        IInstrumentsRepository instrRep;
        /// <summary>
        /// Static, so every instance shares one object, and each constructor call replaces it with
        /// a new one.
        /// </summary>
        static ITransactionsRepository transRep;
        /// <summary>
        /// These eight totals are only written by AllocatePositions: zeroed, then summed over the
        /// rows it marks Include, split by each row's final side.
        /// </summary>
        public decimal TotalBuyQuantity { get; set; }
        public decimal TotalSaleQuantity { get; set; }
        public decimal TotalBuyOrderAmountBase { get; set; }
        public decimal TotalBuyOrderAmountInstrument { get; set; }
        public decimal TotalBuyExpenses { get; set; }
        public decimal TotalSaleOrderAmountBase { get; set; }
        public decimal TotalSaleOrderAmountInstrument { get; set; }
        public decimal TotalSaleExpenses { get; set; }

        /// <summary>
        /// Both repositories are created here, so an instance can calculate straight after
        /// construction with no further setup.
        /// </summary>
        public OrderRepository()
        {
            instrRep = new InstrumentsRepository();
            transRep = new TransactionsRepository();
        }

        /// <summary>
        /// Mutates the order passed in and returns that same object. changedField "AmountBase" or
        /// "AmountInstrument" makes that amount the input and solves quantity from it; any other
        /// value makes quantity the input and derives both amounts. On an exception the order comes
        /// back with whatever fields were set before the failure.
        /// </summary>
        public Order CalculateOrder(Order currOrder, string changedField)
        {
            try
            {
                // Sales use -1 so the broker percentage lowers the amount and expenses are taken
                // off rather than added.
                int sideFactor = 1;
                if (currOrder.Side == TransTypes.Sale)
                {
                    sideFactor = -1;
                }
                // Converts instrument-currency money to base currency, e.g. rate 10.5 with a
                // divide of 1 gives 10.5 base per instrument unit.
                decimal rateMultiply = currOrder.CurrencyRate / CurrencyRepository.CurrencyDivide(currOrder.CurrencyCode);
                // A missing price becomes 0, and the divisions below then throw
                // DivideByZeroException, which the catch logs.
                decimal price = currOrder.LastPrice.GetValueOrDefault();
                decimal totalExpense;
                decimal expenses;
                decimal broker;
                decimal module;
                totalExpense = 0;

                // broker comes back as a percentage and is used only in the first pass, where the
                // real expense is not known yet.
                transRep.ExpensesFactors(currOrder.Investor, currOrder.Symbol, currOrder.Broker, currOrder.Module, currOrder.Side, out broker, out module, out expenses);
                if (currOrder.OrderType == OrderTypes.LimitOrder || currOrder.OrderType == OrderTypes.StopLimitOrder)
                {
                    price = currOrder.LimitPrice.GetValueOrDefault();
                }
                else if (currOrder.OrderType == OrderTypes.TrailingStopOrder)
                {
                    // Raises the last price by the stop percent, e.g. last 200 and StopPercent 5
                    // give 200 × 1.05 = 210.
                    price = currOrder.LastPrice.GetValueOrDefault() * (currOrder.StopPercent.GetValueOrDefault() / (decimal)100 + (decimal)1);
                }

                // Two passes: the first estimates quantity from the amount using the broker
                // percentage alone; the second recomputes expenses from that quantity and solves
                // quantity again with the actual expense.
                for (int i = 1; i <= 2; i++)
                {
                    // With fixed expenses the entered amount is used in both passes; otherwise
                    // expenses are recalculated from the current quantity, which in the second
                    // pass is the one set in the first.
                    if (currOrder.FixedExpenses)
                    {
                        totalExpense = currOrder.Expenses.GetValueOrDefault();
                    }
                    else
                    {
                        totalExpense = transRep.CalculateExpenses(currOrder.Investor, currOrder.Symbol, currOrder.Broker, currOrder.Module, currOrder.Side, currOrder.Quantity.GetValueOrDefault(), price);
                        currOrder.Expenses = totalExpense;
                    }
                    if (changedField == "AmountBase")
                    {
                        if (i == 1)
                        {
                            // Example, buy: AmountBase 10,000, rateMultiply 10, broker 0.5, price
                            // 50 gives 10,000 / 10 / 1.005 / 50 = 19.900498 before lot rounding.
                            currOrder.Quantity = Math.Round(currOrder.AmountBase.GetValueOrDefault() / rateMultiply / ((decimal)1 + broker / (decimal)100 * sideFactor) / price, 6);
                            currOrder.Quantity = instrRep.RoundLot(currOrder.Symbol, currOrder.Quantity.GetValueOrDefault());
                            // The two sideFactor multiplications cancel, so the result is positive
                            // on both sides; if RoundLot gave 19, this is 19 × 50 × 1.005 =
                            // 954.75.
                            currOrder.AmountInstrument = Math.Round(currOrder.Quantity.GetValueOrDefault() * sideFactor * price * ((decimal)1 + broker / (decimal)100 * sideFactor) * sideFactor, 2);
                        }
                        else
                        {
                            // Reads the instrument amount set in the first pass, takes off the
                            // expense for a buy or adds it back for a sale, and divides by price.
                            currOrder.Quantity = Math.Round((currOrder.AmountInstrument.GetValueOrDefault() - totalExpense * sideFactor) / price, 6);
                            currOrder.Quantity = instrRep.RoundLot(currOrder.Symbol, currOrder.Quantity.GetValueOrDefault());
                            currOrder.AmountInstrument = Math.Round(currOrder.Quantity.GetValueOrDefault() * price + totalExpense * sideFactor, 2);
                        }
                        // The entered base amount is kept as the fixed input and only rounded to
                        // two decimals.
                        currOrder.AmountBase = Math.Round(currOrder.AmountBase.GetValueOrDefault(), 2);

                    }
                    else if (changedField == "AmountInstrument")
                    {
                        if (i == 1)
                        {
                            // Same as the base branch but with no currency conversion, since the
                            // input is already in instrument currency.
                            currOrder.Quantity = Math.Round(currOrder.AmountInstrument.GetValueOrDefault() / ((decimal)1 + broker / (decimal)100 * sideFactor) / price, 6);
                            currOrder.Quantity = instrRep.RoundLot(currOrder.Symbol, currOrder.Quantity.GetValueOrDefault());
                            // sideFactor cancels again, so this is quantity × price × (1 +
                            // broker%) × rateMultiply, e.g. 19 × 50 × 1.005 × 10 = 9,547.50.
                            currOrder.AmountBase = Math.Round(currOrder.Quantity.GetValueOrDefault() * sideFactor * price * ((decimal)1 + broker / (decimal)100 * sideFactor) * rateMultiply * sideFactor, 2);
                        }
                        else
                        {
                            // The instrument amount is never recomputed in this branch, so both
                            // passes solve from the caller's value.
                            currOrder.Quantity = Math.Round((currOrder.AmountInstrument.GetValueOrDefault() - totalExpense * sideFactor) / price, 6);
                            currOrder.Quantity = instrRep.RoundLot(currOrder.Symbol, currOrder.Quantity.GetValueOrDefault());
                            currOrder.AmountBase = Math.Round((currOrder.Quantity.GetValueOrDefault() * price + totalExpense * sideFactor) * rateMultiply, 2);
                        }
                        currOrder.AmountInstrument = Math.Round(currOrder.AmountInstrument.GetValueOrDefault(), 2);
                    }
                    else
                    {
                        // Quantity-driven amounts are signed: a sale of 10 at 50 with expenses 20
                        // gives -500 + 20 = -480.
                        currOrder.AmountInstrument = Math.Round(currOrder.Quantity.GetValueOrDefault() * sideFactor * price + currOrder.Expenses.GetValueOrDefault(), 2);
                        currOrder.AmountBase = Math.Round((currOrder.Quantity.GetValueOrDefault() * sideFactor * price + currOrder.Expenses.GetValueOrDefault()) * rateMultiply, 2);

                    }
                }

                return currOrder;
            }
            catch (Exception E)
            {
                // The error is logged and swallowed, so callers get the partly updated order, not
                // an exception.
                StaticLog.Log(E, E.Message, location: "CalculateOrder");
                return currOrder;
            }
        }

        /// <summary>
        /// Builds a grouped query over positions for one report date, one row per investor, with
        /// most OrderAllocation columns returned as zero or text placeholders that
        /// AllocatePositions fills in.
        /// </summary>
        public List<OrderAllocation> GetPositionsForAllocation(string symbol, string side, string criteria, DateTime posDate)
        {
            // Extra criteria are appended to the WHERE clause; " AND " is prefixed unless the text
            // already starts with it in any letter case, and an empty string adds nothing.
            if (criteria != "" && !criteria.ToUpper().StartsWith(" AND "))
            {
                criteria = " AND " + criteria;
            }
            // Single quotes are doubled so the value can sit inside a SQL string literal; null
            // becomes an empty string.
            string safeSymbol = (symbol ?? "").Replace("'", "''");
            string safeSide = (side ?? "").Replace("'", "''");
            // MarketValueCash sums only rows whose module is 'Money', CurrentAsset sums positions
            // in the given symbol, and InvestmentAccount picks the investor's highest-balance
            // account in currency 'NOK'. The ORDER BY keeps each investor group's rows next to
            // each other, which the group totals in AllocatePositions depend on.
            string query = "SELECT Address.InvestorGroup, PositionsSymbol.Investor, Min(Address.Name) [InvestorName], COALESCE(Address.DefaultPortfolio,(SELECT DefaultPortfolio FROM OptionsService)) [DefaultPortfolio], " +
                "Sum(CASE WHEN PositionsSymbol.Module='Money' THEN PositionsSymbol.MarketValue ELSE 0 END) [MarketValueCash], " +
                "(SELECT TOP 1 InvestmentAccount FROM Account WHERE Creditor=PositionsSymbol.Investor AND Account.CurrencyAccount='NOK' ORDER BY Balance DESC) [InvestmentAccount], " +
                "0 [Include], 0 [MarketValueLimit], 0 [MarketValueOther],Sum(PositionsSymbol.MarketValue) [MarketValueInvestor], 0 [MarketValueInvestorGroup]," +
                "Sum((CASE WHEN PositionsSymbol.Symbol='" + safeSymbol + "' THEN PositionsSymbol.Position ELSE 0 END)) [CurrentAsset], 0 [AssetInvestorGroup], 0 [OrderAssetCashLimit], " +
                "'' [RegisteredLimit], 'Cash' [LimitType],0 [OrderAssetRegLimit], 'Limitation' [Limitation],0 [OrderLimit], 0 [NewPercent], 0 [OverdrawnAsset], '" + safeSide + "' [Side], 0 [OrderAsset], " +
                "0 [Expenses], 0 [Interest], Min(Address.VPSAccount) [SecurityAccount],'' [Transnumber], 0 [AmountInstrument], 0 [AmountBase] " +
                "FROM PositionsSymbol " +
                "INNER JOIN Address ON PositionsSymbol.Investor=Address.ShortCode " +
                "WHERE PositionsSymbol.ReportDate= " + Parse.ParseToDatabaseDate(posDate) + criteria + " GROUP BY Address.InvestorGroup, Address.DefaultPortfolio, PositionsSymbol.Investor " +
                "ORDER BY Address.InvestorGroup, Address.DefaultPortfolio, PositionsSymbol.Investor";

            return DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<OrderAllocation>(query);
        }

        /// <summary>
        /// Works through the rows in three passes: group totals, per-row sizing, then choosing
        /// which rows to include. The order's quantity, expenses, FixedExpenses and amounts are
        /// saved first and restored in finally, so the caller sees them unchanged even after an
        /// exception.
        /// </summary>
        public List<OrderAllocation> AllocatePositions(List<OrderAllocation> posList, Order currOrder, Instruments selectedInstrument)
        {
            decimal? OldQty = currOrder.Quantity;
            decimal? OldExp = currOrder.Expenses;
            bool OldFixedExp = currOrder.FixedExpenses;
            decimal? OldAmtInstrument = currOrder.AmountInstrument;
            decimal? OldAmtBase = currOrder.AmountBase;
            try
            {
                string currInvestorGroup = "";
                decimal aggrMVInvestorGroup;
                decimal aggrAssetInvestorGroup;

                aggrMVInvestorGroup = 0;
                aggrAssetInvestorGroup = 0;
                // Counts orders for EqualShares: per-group mode starts at 1 and adds one per group
                // change, other modes add one per row; groups A, A, B give 2 and 3.
                int noOrders = currOrder.OneOrderPer == OneOrderPer.InvestorGroup ? 1 : 0;

                if (posList != null && posList.Count > 0)
                {
                    currInvestorGroup = posList[0].InvestorGroup;
                }
                foreach (OrderAllocation p in posList)
                {
                    if (currOrder.OneOrderPer != OneOrderPer.InvestorGroup)
                    {
                        noOrders = noOrders + 1;
                    }
                    // A new group closes the previous one: its running totals are written to all
                    // of its rows, and the sums restart from the current row. This only works
                    // while rows of one group are adjacent.
                    if (p.InvestorGroup != currInvestorGroup)
                    {
                        if (currOrder.OneOrderPer == OneOrderPer.InvestorGroup)
                            noOrders = noOrders + 1;
                        posList.ForEach(x => { if (x.InvestorGroup == currInvestorGroup) { x.MarketValueInvestorGroup = aggrMVInvestorGroup; } });
                        posList.ForEach(x => { if (x.InvestorGroup == currInvestorGroup) { x.AssetInvestorGroup = aggrAssetInvestorGroup; } });
                        aggrAssetInvestorGroup = p.CurrentAsset;
                        aggrMVInvestorGroup = p.MarketValueInvestor;
                        currInvestorGroup = p.InvestorGroup;
                    }
                    else
                    {
                        aggrAssetInvestorGroup = aggrAssetInvestorGroup + p.CurrentAsset;
                        aggrMVInvestorGroup = aggrMVInvestorGroup + p.MarketValueInvestor;
                    }
                }
                // The last group is never followed by a change, so its totals are written here.
                posList.ForEach(x => { if (x.InvestorGroup == currInvestorGroup) { x.MarketValueInvestorGroup = aggrMVInvestorGroup; } });
                posList.ForEach(x => { if (x.InvestorGroup == currInvestorGroup) { x.AssetInvestorGroup = aggrAssetInvestorGroup; } });
                // An empty list leaves the count at 0 in per-investor mode; 1 keeps the
                // EqualShares division from hitting zero.
                if (noOrders == 0)
                {
                    noOrders = 1;
                }
                foreach (OrderAllocation s in posList)
                {
                    decimal assetCashLimit;
                    decimal currencyDivide = CurrencyRepository.CurrencyDivide(selectedInstrument.CurrencyCode);

                    // Shares the investor's cash can buy: cash 100,000, OrderPrice 50, PriceDivide
                    // 1, rate 10, divide 1 give 100,000 / 50 / 10 = 200.
                    if (currOrder.OrderPrice != 0)
                    {
                        assetCashLimit = ((s.MarketValueCash) / (currOrder.OrderPrice / currOrder.PriceDivide) / (currOrder.CurrencyRate / currencyDivide));
                    }
                    else
                    {
                        assetCashLimit = 0;
                    }
                    // When existing holdings are not counted, a sale is limited by the current
                    // holding instead of cash.
                    if (currOrder.Side == TransTypes.Sale && currOrder.IncludeExistingAsset == false)
                    {
                        assetCashLimit = s.CurrentAsset;
                    }
                    decimal assetOrderLimit;
                    // Buys are capped by cash and sales by the current holding; this cap is
                    // applied after the order calculation.
                    if (currOrder.Side == TransTypes.Buy)
                    {
                        assetOrderLimit = assetCashLimit;
                    }
                    else
                    {
                        assetOrderLimit = s.CurrentAsset;
                    }
                    s.OrderAssetCashLimit = assetCashLimit;
                    s.OrderLimit = assetOrderLimit;
                    decimal totalAmountAvailable = 0;
                    // Picks the base-currency value the row's order is sized from. EqualShares
                    // splits the original order value evenly, e.g. 1,000 × 50 × 10 / 1 over 2
                    // orders is 250,000 each. A method not listed here leaves 0, so the row is
                    // skipped.
                    if (currOrder.AllocationMethod == AllocationMethods.EqualShares)
                    {
                        totalAmountAvailable = OldQty.GetValueOrDefault() * currOrder.OrderPrice * currOrder.CurrencyRate / currencyDivide / noOrders;
                    }
                    else if (currOrder.AllocationMethod == AllocationMethods.InvestorCash)
                    {
                        totalAmountAvailable = s.MarketValueCash;
                    }
                    else if (currOrder.AllocationMethod == AllocationMethods.InvestorAsset)
                    {
                        totalAmountAvailable = s.CurrentAsset * currOrder.OrderPrice * currOrder.CurrencyRate / currencyDivide;
                    }
                    else if (currOrder.AllocationMethod == AllocationMethods.InvestorGroupAsset)
                    {
                        totalAmountAvailable = (s.AssetInvestorGroup) * currOrder.OrderPrice * currOrder.CurrencyRate / currencyDivide;
                    }
                    else if (currOrder.AllocationMethod == AllocationMethods.InvestorMarketValue)
                    {
                        totalAmountAvailable = s.MarketValueInvestor;
                    }
                    else if (currOrder.AllocationMethod == AllocationMethods.InvestorGroupMarketValue)
                    {
                        totalAmountAvailable = s.MarketValueInvestorGroup;
                    }
                    if (currOrder.Side == TransTypes.Buy)
                    {
                        s.Limitation = "Cash";
                    }
                    else
                    {
                        s.Limitation = "Asset";
                    }
                    // The row starts on the order's side and may be flipped below when the wanted
                    // quantity comes out negative.
                    s.Side = currOrder.Side;
                    int sideFactor = 1;
                    if (s.Side == TransTypes.Sale)
                    {
                        sideFactor = -1;
                    }
                    // Rows with nothing available keep the zero amounts from the query.
                    if (totalAmountAvailable > 0)
                    {
                        // With TargetPercent set, the factor is that percent, e.g. 5 gives 0.05.
                        // Without it, it is a market value over the available amount, so the
                        // quantity below equals that whole market value in shares. Per-investor
                        // mode uses the investor's value, every other mode the group's.
                        decimal percentFactor = 1;
                        if (currOrder.AllocationMethod != AllocationMethods.EqualShares)
                        {
                            if (currOrder.TargetPercent.GetValueOrDefault() == 0)
                            {
                                if (currOrder.OneOrderPer != OneOrderPer.Investor)
                                {
                                    percentFactor = s.MarketValueInvestorGroup / totalAmountAvailable;
                                }
                                else if (currOrder.OneOrderPer != OneOrderPer.InvestorGroup)
                                {
                                    percentFactor = s.MarketValueInvestor / totalAmountAvailable;
                                }
                            }
                            else
                            {
                                percentFactor = currOrder.TargetPercent.GetValueOrDefault() / 100;
                            }
                        }
                        // Turns value into shares: 1,000,000 base at price 50, PriceDivide 1, rate
                        // 10, divide 1 with factor 0.05 gives 1,000,000 / 50 / 10 × 0.05 = 100.
                        decimal quantity = totalAmountAvailable / currOrder.OrderPrice * currOrder.PriceDivide / (currOrder.CurrencyRate / currencyDivide) * percentFactor;
                        if (currOrder.IncludeExistingAsset == true)
                        {
                            // Subtracts the holding to get the change needed: buy target 100 with
                            // 30 held gives 70; sale target 100 with 130 held gives (100 − 130) ×
                            // -1 = 30.
                            quantity = (quantity - (decimal)s.CurrentAsset) * sideFactor;
                        }
                        // A negative result means the wanted trade is on the other side, e.g. a
                        // buy target of 100 with 130 held gives -30. With SwitchSide that becomes
                        // a sale of 30; without it the row gets nothing.
                        if (quantity < 0)
                        {
                            if (currOrder.SwitchSide)
                            {
                                quantity = -quantity;
                                if (s.Side == TransTypes.Buy)
                                {
                                    s.Side = TransTypes.Sale;
                                }
                                else
                                {
                                    s.Side = TransTypes.Buy;
                                }
                            }
                            else
                            {
                                quantity = 0;
                            }
                        }
                        // Loads the raw quantity and amounts into the shared order and lets
                        // CalculateOrder solve from AmountBase with calculated expenses, so each
                        // row's quantity includes broker costs and lot rounding.
                        currOrder.AmountInstrument = quantity * currOrder.OrderPrice;
                        currOrder.AmountBase = quantity * currOrder.OrderPrice / currOrder.PriceDivide * currOrder.CurrencyRate / CurrencyRepository.CurrencyDivide(currOrder.CurrencyCode);
                        currOrder.Quantity = quantity;
                        currOrder.FixedExpenses = false;
                        currOrder = CalculateOrder(currOrder, "AmountBase");
                        quantity = instrRep.RoundLot(currOrder.Symbol, currOrder.Quantity.GetValueOrDefault());
                        if (quantity > s.OrderLimit)
                        {
                            quantity = s.OrderLimit;
                        }
                        // Compares a nullable value, so only an explicit 0 matches, not null; such
                        // a sale is set to the full holding limit.
                        if (s.Side == TransTypes.Sale && currOrder.TargetPercent == 0)
                        {
                            quantity = s.OrderLimit;
                        }
                        s.OrderAsset = quantity;
                        s.Expenses = currOrder.Expenses.GetValueOrDefault();
                        // sideFactor appears twice to give a positive total, adding expenses on a
                        // buy and subtracting them on a sale: sell 30 at 50 with 20 expenses gives
                        // (−1500 + 20) × −1 = 1480. Null expenses make the whole sum null, which
                        // becomes 0.
                        s.AmountInstrument = (((quantity * sideFactor) * currOrder.OrderPrice / currOrder.PriceDivide) + currOrder.Expenses).GetValueOrDefault() * sideFactor;
                        // Same sum as the instrument amount, converted with the order currency's
                        // rate and divide.
                        s.AmountBase = ((((quantity * sideFactor) * currOrder.OrderPrice / currOrder.PriceDivide) + currOrder.Expenses) * sideFactor * currOrder.CurrencyRate / CurrencyRepository.CurrencyDivide(currOrder.CurrencyCode)).GetValueOrDefault();
                    }
                }

                // In per-group mode each group keeps a single row: the buy row with the most cash
                // or the sale row with the largest holding. Of those two candidates, the one
                // further down the list wins.
                if (currOrder.OneOrderPer == OneOrderPer.InvestorGroup && posList != null && posList.Count > 0)
                {
                    currInvestorGroup = posList[0].InvestorGroup;
                    // Seeded from the first row; the >= tests below then let that row itself
                    // become a candidate.
                    decimal maxPercentBuy = posList[0].MarketValueCash;
                    decimal maxPercentSale = posList[0].CurrentAsset;
                    // -1 is a side that the group has no candidate for.
                    int maxPercentBuyNo = -1;
                    int maxPercentSaleNo = -1;
                    int count = 0;
                    foreach (OrderAllocation p in posList)
                    {
                        // Cleared on every row whenever this branch runs.
                        p.OverdrawnAsset = 0;
                        if (p.InvestorGroup != currInvestorGroup)
                        {
                            // Leaving a group: the higher list index wins, so a later candidate
                            // beats an earlier one whatever its side.
                            if (maxPercentBuyNo > maxPercentSaleNo)
                            {
                                if (maxPercentBuyNo >= 0)
                                {
                                    posList[maxPercentBuyNo].Include = true;
                                }
                            }
                            else
                            {
                                if (maxPercentSaleNo >= 0)
                                {
                                    posList[maxPercentSaleNo].Include = true;
                                }
                            }
                            // The new group starts from its first row, on that row's side.
                            maxPercentBuy = p.MarketValueCash;
                            maxPercentBuyNo = p.Side == TransTypes.Buy ? count : -1;
                            maxPercentSale = p.CurrentAsset;
                            maxPercentSaleNo = p.Side == TransTypes.Sale ? count : -1;
                        }
                        else
                        {
                            // >= lets later rows win ties.
                            if (p.MarketValueCash >= maxPercentBuy && p.Side == TransTypes.Buy)
                            {
                                maxPercentBuy = p.MarketValueCash;
                                maxPercentBuyNo = count;
                            }
                            if (p.CurrentAsset >= maxPercentSale && p.Side == TransTypes.Sale)
                            {
                                maxPercentSale = p.CurrentAsset;
                                maxPercentSaleNo = count;
                            }
                        }
                        currInvestorGroup = p.InvestorGroup;
                        // count is the current row's index into posList, recorded when a row
                        // becomes a candidate.
                        count = count + 1;
                    }
                    // Closes the final group, which no group change reaches inside the loop.
                    if (maxPercentBuyNo > maxPercentSaleNo)
                    {
                        posList[maxPercentBuyNo].Include = true;
                    }
                    else
                    {
                        posList[maxPercentSaleNo].Include = true;
                    }
                    // Rows that were not picked lose their order size and amounts but keep their
                    // Expenses value.
                    foreach (OrderAllocation s in posList)
                    {
                        if (s.Include == false)
                        {
                            s.OrderAsset = 0;
                            s.AmountBase = 0;
                            s.AmountInstrument = 0;
                        }
                    }
                }
                else
                {
                    if (posList != null && posList.Count > 0)
                    {
                        // Outside per-group mode every row with a positive order size is included;
                        // rows with zero stay as the query left them.
                        foreach (OrderAllocation s in posList)
                        {
                            if (s.OrderAsset > 0)
                            {
                                s.Include = true;
                            }
                        }
                    }
                }

                // Totals are recomputed from scratch on each run. If a failure comes before this
                // point, they keep their earlier values.
                TotalBuyQuantity = 0;
                TotalSaleQuantity = 0;
                TotalBuyOrderAmountBase = 0;
                TotalBuyOrderAmountInstrument = 0;
                TotalBuyExpenses = 0;
                TotalSaleOrderAmountBase = 0;
                TotalSaleOrderAmountInstrument = 0;
                TotalSaleExpenses = 0;
                // The side used is the row's final side, so switched rows count toward the
                // opposite total.
                foreach (OrderAllocation s in posList)
                {
                    if (s.Include == true)
                    {
                        if (s.Side == TransTypes.Buy)
                        {
                            TotalBuyQuantity = TotalBuyQuantity + s.OrderAsset;
                            TotalBuyOrderAmountBase = TotalBuyOrderAmountBase + s.AmountBase;
                            TotalBuyOrderAmountInstrument = TotalBuyOrderAmountInstrument + s.AmountInstrument;
                            TotalBuyExpenses = TotalBuyExpenses + s.Expenses;
                        }
                        else
                        {
                            TotalSaleQuantity = TotalSaleQuantity + s.OrderAsset;
                            TotalSaleOrderAmountBase = TotalSaleOrderAmountBase + s.AmountBase;
                            TotalSaleOrderAmountInstrument = TotalSaleOrderAmountInstrument + s.AmountInstrument;
                            TotalSaleExpenses = TotalSaleExpenses + s.Expenses;
                        }
                    }
                }

                // Returns the same list object passed in, now updated.
                return posList;
            }
            catch (Exception E)
            {
                // Logged and swallowed, so callers get the list as far as it was filled.
                StaticLog.Log(E, E.Message, location: "AllocatePositions");
                return posList;
            }
            finally
            {
                // Undoes the per-row CalculateOrder changes so the caller's order keeps its own
                // values.
                currOrder.Quantity = OldQty;
                currOrder.FixedExpenses = OldFixedExp;
                currOrder.Expenses = OldExp;
                currOrder.AmountInstrument = OldAmtInstrument;
                currOrder.AmountBase = OldAmtBase;
            }

        }

        public IEnumerable<Order> GetOrderList(string criteria = "")
        {
            // Reads Orders rows matching the criteria through the table helper, with OrderNumber
            // passed as the sort field.
            return DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<Order>("Orders", "*", criteria, "", "OrderNumber", "Orders");
        }

        /// <summary>
        /// An order that already has a number is replaced: its Orders and OrderAllocation rows are
        /// deleted before rewriting. A new order takes the next number from the Orders sequence. It
        /// returns whatever the order write returns.
        /// </summary>
        public int SaveOrders(Order currOrder, List<Order> lotOrders, List<OrderAllocation> posList)
        {
            if (currOrder.OrderNumber != null && currOrder.OrderNumber > 0)
            {
                string oNr = "OrderNumber=" + currOrder.OrderNumber;
                DatabaseHandler.Databases.TotalBase.DeleteTable("Orders", oNr);
                DatabaseHandler.Databases.TotalBase.DeleteTable("OrderAllocation", oNr);
            }
            else
            {
                long next = CommonRepository.GetNextTransnumber(CommonRepository.TransnumberType.Orders);
                // The sequence value is long; the explicit cast narrows it to the int the order
                // field holds.
                currOrder.OrderNumber = (int)next;
            }
            List<string> excludeFields = new()
            {
                "OrderNumber"
            };
            // The order and the lot orders share one exclusion list, naming OrderNumber.
            int id =  DatabaseHandler.Databases.TotalBase.UpdateClassObjectToDatabase(currOrder, excludeFields, "Orders");
            DatabaseHandler.Databases.TotalBase.UpdateListToDatabase(lotOrders, excludeFields, "Orders");
            // The allocations belong to the order, one row an investor.
            posList.ForEach(p => p.OrderNumber = currOrder.OrderNumber ?? 0);
            // Allocation rows are written with OrderNumber and Investor in the field list, where
            // the order writes passed only OrderNumber.
            DatabaseHandler.Databases.TotalBase.UpdateListToDatabase(posList, new List<string> { "OrderNumber", "Investor" }, "OrderAllocation");
            return id;
        }
    }
}
