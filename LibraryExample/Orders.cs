// The library example's jobs on orders, model portfolios and rebalancing (O1, MP1, RB1 of ../shared/JOBS.md): the
// caller's part only, each call's answer printed.
using BusinessBaseCore.Models;

namespace LibraryExample
{
    public static partial class Program
    {
        /// <summary>
        /// Builds an unsaved model portfolio with every line marked as a manual change and valid
        /// from 2024 to 2030. With no weights, the detail list is empty rather than null.
        /// </summary>
        private static ModelPortfolio Model(string name, int risk, params (string Symbol, decimal Weight)[] weights) => new ModelPortfolio
        {
            ModelPortfolioHeader = new ModelPortfolioHeader { ModelPortfolioName = name, RiskFactor = risk, Description = name + " model", FromDate = new DateTime(2024, 1, 1), ToDate = new DateTime(2030, 12, 31) },
            ModelPortfolioDetails = weights.Select(w => new ModelPortfolioDetails { Symbol = w.Symbol, PercentWeight = w.Weight, AllocationType = AllocationTypes.ManualChange, FromDate = new DateTime(2024, 1, 1), ToDate = new DateTime(2030, 12, 31) }).ToList()
        };

        /// <summary>
        /// Flattens a model into id, name, risk factor and one text of details. A weight of 40
        /// prints as "40%", and 33.333 prints as "33.33%". Null details give an empty text, and a
        /// null model gives null.
        /// </summary>
        private static object Weights(ModelPortfolio m) => m == null ? null : new
        {
            m.ModelPortfolioHeader?.ModelPortfolioId, m.ModelPortfolioHeader?.ModelPortfolioName, m.ModelPortfolioHeader?.RiskFactor,
            Details = string.Join("; ", m.ModelPortfolioDetails?.Select(d => $"{d.Symbol} {d.PercentWeight:0.##}% {d.SymbolName} {d.CurrencyCode}") ?? Enumerable.Empty<string>())
        };

        /// <summary>
        /// Saves two named models, then edits and saves the first again. It prints the list,
        /// filtered and name-only views, lookups by name, by id 2 and with an empty name, and then
        /// the answer for a model with null details.
        /// </summary>
        private static void ModelPortfolios(string first, string second)
        {
            var models = new ModelPortfolioRepository();
            Show("SaveModelPortfolio " + first, models.SaveModelPortfolio(Model(first, 3, ("EQNR", 40), ("AAPL", 30), ("NOK-1", 30))));
            Show("SaveModelPortfolio " + second, models.SaveModelPortfolio(Model(second, 5, ("AAPL", 70), ("NHY", 30))));
            var changed = models.GetModelPortfolio(first);
            // The reloaded first model loses its NOK-1 line. The first remaining line is set to
            // 70, and the model is saved again under the same name.
            changed.ModelPortfolioDetails = changed.ModelPortfolioDetails.Where(d => d.Symbol != "NOK-1").ToList();
            changed.ModelPortfolioDetails[0].PercentWeight = 70;
            Show("SaveModelPortfolio " + first + " without NOK-1", models.SaveModelPortfolio(changed));
            Show("GetModelPortfolioList", models.GetModelPortfolioList("").Select(Weights));
            // The second argument is the risk value 4; the models saved here have risk factors 3
            // and 5.
            Show("GetModelPortfolioList of risk 4 at most", models.GetModelPortfolioList("", 4).Select(Weights));
            Show("GetModelPortfolioNameList", models.GetModelPortfolioNameList(""));
            Show("GetModelPortfolio " + first, Weights(models.GetModelPortfolio(first)));
            Show("GetModelPortfolio 2", Weights(models.GetModelPortfolio(2)));
            Show("GetModelPortfolio without a name", models.GetModelPortfolio(""));
            var headerOnly = Model("Header only", 1);
            headerOnly.ModelPortfolioDetails = null;
            Show("SaveModelPortfolio of a model without details", models.SaveModelPortfolio(headerOnly));
        }

        /// <summary>
        /// Projection of the order fields printed by each order listing below.
        /// </summary>
        private static object OrderLine(Order o) => new
        {
            o.OrderNumber, o.LotNumber, o.Investor, o.Portfolio, o.Symbol, o.Side, o.Quantity, o.LastPrice, o.Expenses, o.CurrencyCode, o.CurrencyRate,
            o.AmountInstrument, o.AmountBase, o.TargetPercent
        };

        /// <summary>
        /// Saves the Balanced (risk 3) and Growth (risk 5) models and then asks for rebalance
        /// positions and orders by investor, by model 1 and by another investor's portfolio "P2".
        /// It ends with two calls expected to give no result.
        /// </summary>
        private static void Rebalancing(string investor, string otherInvestor)
        {
            var models = new ModelPortfolioRepository();
            models.SaveModelPortfolio(Model("Balanced", 3, ("EQNR", 40), ("AAPL", 30), ("NHY", 30)));
            models.SaveModelPortfolio(Model("Growth", 5, ("AAPL", 70), ("NHY", 30)));
            var rebalancing = new RebalancingRepository();
            var positions = rebalancing.GetRebalancePositions(null, investor);
            Show("GetRebalancePositions " + investor, positions.Select(p => new { p.Symbol, p.CurrencyCode, p.Asset, p.MarketRate, p.MarketCurrencyRate, p.MarketValueBase, p.PercentWeight, p.ModelWeight, p.Difference }));
            Show("GetRebalanceOrders " + investor, rebalancing.GetRebalanceOrders(investor).Select(OrderLine));
            Show("GetRebalanceOrders for model 1", rebalancing.GetRebalanceOrders(1).Select(OrderLine));
            Show("GetRebalanceOrders " + otherInvestor + " P2", rebalancing.GetRebalanceOrders(otherInvestor, "P2").Select(OrderLine));
            Show("RebalancePositions without positions", rebalancing.RebalancePositions(new List<Position>(), 1));
            // Each ErrorMessage is read directly after the call it is meant to explain: an empty
            // position list for model 1, then investor "BRK".
            Show("ErrorMessage", rebalancing.ErrorMessage);
            Show("GetRebalancePositions of an investor without a model", rebalancing.GetRebalancePositions(null, "BRK"));
            Show("ErrorMessage", rebalancing.ErrorMessage);
        }

        /// <summary>
        /// Takes one buy market order for a base-currency amount through calculation, allocation to
        /// investors, saving, re-saving and a second allocation.
        /// </summary>
        private static void Orders(string symbol, decimal amount, DateTime date)
        {
            var orders = new OrderRepository();
            var instrument = new InstrumentsRepository().GetInstrument(symbol);
            // The order's module and currency come from the stored instrument. The currency rate
            // falls back to 1 when history has none, while LastPrice stays null when no historic
            // rate exists.
            var order = new Order
            {
                Symbol = symbol, Side = TransTypes.Buy, OrderType = OrderTypes.MarketOrder, Module = instrument.Module, Broker = "BRK", CurrencyCode = instrument.CurrencyCode,
                CurrencyRate = new HistoryRepository().GetHistoricRate(instrument.CurrencyCode, date) ?? 1, LastPrice = new HistoryRepository().GetHistoricRate(symbol, date),
                AmountBase = amount, AllocationMethod = AllocationMethods.InvestorMarketValue, OrderStatus = OrderStatuses.New, DurationCode = DurationCodes.GTCCode
            };
            // "AmountBase" names the field the calculation starts from.
            Show($"CalculateOrder from AmountBase {amount}", OrderLine(orders.CalculateOrder(order, "AmountBase")));
            var positions = orders.GetPositionsForAllocation(symbol, order.Side, "", date);
            Show("GetPositionsForAllocation", positions.Select(p => new { p.Investor, p.InvestorName, p.MarketValueInvestor, p.MarketValueCash, p.CurrentAsset, p.InvestmentAccount }));
            var allocated = orders.AllocatePositions(positions, order, instrument);
            Show("AllocatePositions", allocated.Select(p => new { p.Investor, p.Include, p.OrderAsset, p.NewPercent, p.AmountInstrument, p.AmountBase, p.Expenses }));
            Show("SaveOrders", orders.SaveOrders(order, new List<Order>(), allocated));
            Show("GetOrderList", orders.GetOrderList().Select(OrderLine));
            // Counts the allocated positions that carry the order's number after SaveOrders.
            Show("Saved allocations", allocated.Count(p => p.OrderNumber == order.OrderNumber));
            order.Quantity = 1;
            // The order is saved again with the same allocations but now a quantity of 1.
            Show("SaveOrders again (replaces the order)", orders.SaveOrders(order, new List<Order>(), allocated));
            // The criteria text is SQL that filters the list to this order's number.
            Show("GetOrderList", orders.GetOrderList("OrderNumber=" + order.OrderNumber).Select(OrderLine));
            (order.AllocationMethod, order.Quantity) = (AllocationMethods.EqualShares, 90);
            // A second allocation uses equal shares for 90 units and is only printed, not saved.
            Show("AllocatePositions of the order in equal shares", orders.AllocatePositions(positions, order, instrument).Select(p => new { p.Investor, p.OrderAsset }));
        }
    }
}
