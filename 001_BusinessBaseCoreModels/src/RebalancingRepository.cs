/*
 * Computes rebalancing trades and weight gaps between an investor's current holdings and a model
 * portfolio's target weights. Callers reach RebalancePositions either directly with positions, or
 * through the two GetRebalanceOrders overloads, which resolve a model portfolio id and load
 * positions before calling it. RebalancePositions merges the target weights into the positions,
 * prices each one, and emits one order per position sized to close the gap. GetRebalancePositions
 * does the same merge and pricing but returns the positions with current weight and difference
 * instead of orders. Every public method clears ErrorMessage on entry and reports failures there
 * while returning an empty list.
 */
#nullable enable
#pragma warning disable IDE0058
#pragma warning disable IDE0060
#pragma warning disable CA1305

namespace BusinessBaseCore.Models;

public class RebalancingRepository
{
    /// <summary>
    /// Holds the last failure reason from any public method; an empty string after a call means the
    /// early checks passed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// These two repositories are per instance, while the model portfolio, transaction and position
    /// repositories further down are static and shared by all instances.
    /// </summary>
    private IInstrumentsRepository instrRep = new InstrumentsRepository();
    private IHistoryRepository histRep = new HistoryRepository();
    
    /// <summary>
    /// The target weights come from the first source that is set: modelPortfolioId, then
    /// inModelPostfolioDetailsList, then inPositionList. The caller's positions list is extended in
    /// place with any model symbols it lacks, and the method returns one order per position in that
    /// list.
    /// </summary>
    public List<Order> RebalancePositions(List<Position> positions, int? modelPortfolioId=null, List<ModelPortfolioDetails>? inModelPostfolioDetailsList=null,List<Position>? inPositionList=null)
    {

        ErrorMessage = "";

        List<ModelPortfolioDetails> modelPortDetails = new List<ModelPortfolioDetails>();

        // A null or empty list returns an empty order list rather than throwing.
        if (positions == null || positions.Count == 0)
        {
            ErrorMessage = "Position list for rebalancing is empty!";
            return new List<Order>(); ;
        }

        // Calculate net market value base
        decimal netMarketValueBase = 0;
        foreach (Position p in positions)
        {
            netMarketValueBase += p.MarketValueBase;
        }

        // The total must be at least 0.01 in base currency, because every weight and target value
        // below is divided by or scaled from it.
        if (netMarketValueBase < 0.01M)
        {
            ErrorMessage = "Net market value for the positions are 0 or negative (" + netMarketValueBase.ToString("N") + "), please enter a positive asset!";
            return new List<Order>(); 
        }

        // If none of the three sources is given, modelPortDetails stays empty, so no position gets
        // a model weight.
        if (modelPortfolioId.HasValue)
        {

            var mp = modelPortfolioRep.GetModelPortfolio(modelPortfolioId.Value);
            modelPortDetails = (List<ModelPortfolioDetails>)mp.ModelPortfolioDetails;

        }
        else if (inModelPostfolioDetailsList != null)
        {
            modelPortDetails = inModelPostfolioDetailsList;
        }
        else if (inPositionList != null)
        {
            modelPortDetails = new List<ModelPortfolioDetails>();

            // Each supplied position becomes a target line whose weight is the position's
            // PercentWeight, and a missing weight counts as 0.
            foreach (Position p in inPositionList)
            {
                ModelPortfolioDetails mp = new ModelPortfolioDetails();
                mp.Symbol = p.Symbol;
                mp.PercentWeight = p.PercentWeight.GetValueOrDefault();
                mp.Sector = p.Sector;
                mp.CurrencyCode = p.CurrencyCode;
                mp.AssetClass = p.AssetClass;
                mp.Country = p.Country;
                mp.Module = p.Module;
                mp.SymbolName = p.SymbolName;
                mp.LastRate = p.MarketRate;
                mp.AllocationType = AllocationTypes.ManualChange;
                modelPortDetails.Add(mp);
            }
        }

        List<Position> missingPositions = new List<Position>();

        // Symbols are matched by exact equality, and only the first position with a given symbol
        // receives the model weight.
        foreach (ModelPortfolioDetails mpd in modelPortDetails)
        {
            //find Position with symbol                    
            Position? position = positions.FirstOrDefault(p => p.Symbol == mpd.Symbol);

            if (position == null)
            {
                // A model symbol the investor does not hold is added with no asset and zero
                // current weight, so its order is a pure buy up to its model weight.
                position = new Position
                {
                    Symbol = mpd.Symbol,
                    SymbolName = mpd.SymbolName,
                    Sector = mpd.Sector,
                    AssetClass = mpd.AssetClass,
                    Country = mpd.Country,
                    Module = mpd.Module,
                    CurrencyCode = mpd.CurrencyCode,
                    PercentWeight = 0,
                    ModelWeight = mpd.PercentWeight,
                    Difference = 0,
                    Asset = 0,
                };

                missingPositions.Add(position);
            }
            else
            {
                // add model weight to Position
                position.ModelWeight = mpd.PercentWeight;
            }
        }

        // The new positions are appended only after the loop, so the FirstOrDefault lookups above
        // search only the original positions.
        positions.AddRange(missingPositions);

        List<Order> orders = new List<Order>();
        foreach (Position p in positions)
        {
            Order newOrder = new Order();

            // Set current rate and changerate
            if (p.Module != Modules.Money)
            {
                // A missing rate for today becomes 0, which leads to a zero quantity below. Money
                // positions are priced at 1 per unit.
                p.MarketRate = histRep.GetHistoricRate(p.Symbol, DateTime.Now.Date, true).GetValueOrDefault();
            }
            else
            {
                p.MarketRate = 1;
            }

            // No rate (the base currency) counts as 1.
            p.MarketCurrencyRate = histRep.GetHistoricRate(p.CurrencyCode, DateTime.Now.Date, true).GetValueOrDefault(1);

            // The current weight uses the position's existing MarketValueBase and the total taken
            // before missing positions were added.
            p.PercentWeight = (p.MarketValueBase / netMarketValueBase) * 100;

            // The target value minus the current value gives the base-currency amount to trade.
            // For example, model weight 30 on a total of 100000 with 20000 held gives 30000 −
            // 20000 = 10000 to buy, and a negative result means a sale.
            decimal valueToChange = ((p.ModelWeight.GetValueOrDefault()) * netMarketValueBase / 100m) - p.MarketValueBase;

            newOrder.Symbol = p.Symbol;
            newOrder.LastPrice = p.MarketRate;
            if (newOrder.LastPrice != 0)
            {
                // The base amount is converted to the instrument currency and then to units. With
                // 10000 at currency rate 10 and price 50, this gives 1000 / 50 = 20 before
                // RoundLot adjusts it.
                newOrder.Quantity = instrRep.RoundLot(newOrder.Symbol, valueToChange / p.MarketCurrencyRate / newOrder.LastPrice.GetValueOrDefault());
            }
            else
            {
                newOrder.Quantity = 0;
            }

            // The expense calculation picks buy or sale from the sign of the value change, using
            // the first quantity estimate.
            var expenses = transRep.CalculateExpenses(p.Investor, p.Symbol, p.Broker, p.Module, valueToChange >= 0 ? TransTypes.Buy : TransTypes.Sale, newOrder.Quantity.GetValueOrDefault(), p.MarketRate);
            newOrder.Expenses = expenses;

            // Correct quantity regarding expenses
            if (expenses != 0)
            {
                // Expenses are taken off the instrument-currency amount before dividing by the
                // price. Continuing the example, expenses of 20 give (1000 − 20) / 50 = 19.6
                // before lot rounding.
                newOrder.Quantity = instrRep.RoundLot(newOrder.Symbol, (valueToChange / p.MarketCurrencyRate - expenses) / newOrder.LastPrice.GetValueOrDefault());
            }

            newOrder.Module = p.Module;

            if (newOrder.Module != Modules.Money)
            {
                // Regular buy/sale order
                if (newOrder.Quantity < 0)
                {
                    // Non-money orders take their side from the sign of the final quantity, so a
                    // quantity rounded to 0 is labelled a buy.
                    newOrder.Side = TransTypes.Sale;
                }
                else
                {
                    newOrder.Side = TransTypes.Buy;
                }
            }
            else
            {
                // Money transfers                                
                newOrder.Side = TransTypes.Deposits;
            }

            newOrder.AllocationMethod = AllocationMethods.InvestorMarketValue;
            newOrder.CurrencyCode = p.CurrencyCode;
            // AmountBase keeps the signed value change, and AmountInstrument is that value divided
            // by the currency rate, for example 10000 / 10 = 1000.
            newOrder.AmountBase = valueToChange;
            newOrder.AmountInstrument = valueToChange / p.MarketCurrencyRate;
            newOrder.DurationCode = DurationCodes.GTCCode;
            newOrder.OrderMethod = OrderMethods.MailTextCode;
            newOrder.CurrencyRate = p.MarketCurrencyRate;
            newOrder.Investor = p.Investor;
            newOrder.OrderStatus = OrderStatuses.New;
            newOrder.OrderType = OrderTypes.MarketOrder;
            newOrder.Portfolio = p.Portfolio;
            // TargetPercent receives the position's current weight computed above.
            newOrder.TargetPercent = p.PercentWeight;
            newOrder.IncludeExistingAsset = true;

            // Only fund buys are expressed as an amount; every other order, including fund sales,
            // is expressed in units.
            if (newOrder.Module == Modules.Fund && newOrder.Side == TransTypes.Buy)
            {
                newOrder.QuantityType = QuantityTypes.Amount;
            }
            else
            {
                newOrder.QuantityType = QuantityTypes.Quantity;
            }

            orders.Add(newOrder);
        }

        return orders;
    }

    /// <summary>
    /// The model portfolio is looked up on the account first and then on the investor, and the
    /// investor's positions, optionally limited to one account, are then passed to
    /// RebalancePositions.
    /// </summary>
    public List<Order> GetRebalanceOrders(string investorCode, string? portfolioCode = null)
    {
        ErrorMessage = "";

        if (string.IsNullOrEmpty(investorCode))
        {
            ErrorMessage = "Missing Investor Code!";
            return new List<Order>();
        }

        // Quote characters are doubled by SqlEscape before the codes are embedded in the filter
        // text.
        string sql = "Portfolio.Owner='" + SqlEscape(investorCode) + "'";

        if (!string.IsNullOrEmpty(portfolioCode))
        {
            sql += " AND Portfolio.Code='" + SqlEscape(portfolioCode) + "'";
        }

        // First get Model Portfolio
        int modelPortfolioId = CommonUtilsCore.Parse.ParseInt(DatabaseRepository.GetFieldValue(Modules.Service, "SELECT TOP 1 ModelPortfolioId FROM Portfolio WHERE " + sql, "ModelPortfolioId")?.ToString());

        // A result of 0 is treated as "no model portfolio on the account", which triggers the
        // investor-level lookup.
        if (modelPortfolioId == 0)
        {
            // Not set on Portfolio level, look on Investor level
            modelPortfolioId = CommonUtilsCore.Parse.ParseInt(DatabaseRepository.GetFieldValue(Modules.Service, "SELECT TOP 1 ModelPortfolioId FROM Address WHERE ShortCode='" + SqlEscape(investorCode) + "'", "ModelPortfolioId")?.ToString());
        }

        if (modelPortfolioId == 0)
        {
            ErrorMessage = "No Model Portfolio connected to the Investor (Address) or Account (Portfolio)!";
            return new List<Order>(); ;
        }

        // The position filter is built separately because it targets the Transactions columns
        // instead of the Portfolio ones.
        string sqlPositions = "Transactions.Investor='" + SqlEscape(investorCode) + "'";

        if (!string.IsNullOrEmpty(portfolioCode))
        {
            sqlPositions += " AND Transactions.Portfolio='" + SqlEscape(portfolioCode) + "'";
        }

        List<Position> positions = positionRep.GetPositionsList(null, sqlPositions,"",true,false,true,false,false,false,false,false);

        // Passing only the id makes RebalancePositions load the target weights from the model
        // portfolio repository.
        return RebalancePositions(positions, modelPortfolioId, null, null);

    }

    /// <summary>
    /// Finds every investor or account linked to the model portfolio and concatenates the
    /// rebalancing orders for all of them.
    /// </summary>
    public List<Order> GetRebalanceOrders(int modelPortfolioId)
    {
        var resOrders = new List<Order>();

        ErrorMessage = "";

        try
        {
            // An id of 0 is rejected inside the try block, and the method returns before any
            // lookup runs.
            if (modelPortfolioId == 0)
            {
                ErrorMessage = "No Model Portfolio Id provided to rebalance!";
                return new List<Order>(); ;
            }

            // If the model portfolio is not found, the method returns an empty list and
            // ErrorMessage stays empty.
            var mpInfo = modelPortfolioRep.GetModelPortfolio(modelPortfolioId);
            if (mpInfo != null)
            {
                // The left join keeps investors that have no accounts. A row matches when either
                // the investor or the account points at this model portfolio.
                string sql = "SELECT Address.ShortCode,Address.ModelPortfolioId,Portfolio.Code,Portfolio.ModelPortfolioId " +
                             "FROM Address LEFT JOIN Portfolio ON Address.ShortCode=Portfolio.Owner " +
                             "WHERE (Address.ModelPortfolioId=" + modelPortfolioId.ToString() + " OR Portfolio.ModelPortfolioId=" + modelPortfolioId.ToString() + ")";

                // The same investor can come back on several rows, one per matching account.
                var accountNumbers = DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase.FillDataTable(sql);

                foreach (System.Data.DataRow r in accountNumbers.Rows)
                {
                    string? investor = r["ShortCode"].ToString();
                    // A null account code from the left join converts to an empty string, so the
                    // position filter then covers all of that investor's accounts.
                    string? portfolio = r["Code"].ToString();

                    string sql1 = "Investor='" + SqlEscape(investor) + "'";
                    if (!string.IsNullOrEmpty(portfolio))
                    {
                        sql1 += " AND Portfolio='" + SqlEscape(portfolio) + "'";
                    }

                    List<Position> positions = positionRep.GetPositionsList(null, sql1, "", true, false, true, false, false, false, false, false);

                    // RebalancePositions resets ErrorMessage on each call, so after the loop the
                    // property reflects only the last account processed.
                    var res = RebalancePositions(positions, modelPortfolioId, null, null);

                    resOrders.AddRange(res);

                }
            }

        }
        catch (Exception e)
        {
            // Any exception stops the loop and returns the orders gathered up to that point, with
            // the exception message in ErrorMessage.
            ErrorMessage = e.Message;
            return resOrders;
        }

        return resOrders;
    }

    /// <summary>
    /// These static repositories are created once and shared by every instance of the class.
    /// </summary>
    private static IModelPortfolioRepository modelPortfolioRep = new ModelPortfolioRepository();
    private static ITransactionsRepository transRep = new TransactionsRepository();
    private static IPositionsRepository positionRep = new PositionsRepository();

    /// <summary>
    /// Returns the investor's positions merged with the model's symbols, each priced today and
    /// carrying its current weight and the gap to its model weight.
    /// </summary>
    public List<Position> GetRebalancePositions(int? modelPortfolioId,string investorCode, string? portfolioCode = null)
    {
        ErrorMessage = "";

        // Null and empty investor codes are both rejected here.
        if ((investorCode ?? "") == "")
        {
            ErrorMessage = "No Investor Code provided to rebalance!";
            return new List<Position>(); ;
        }

        string sql = "Owner='" + SqlEscape(investorCode) + "'";

        if (!string.IsNullOrEmpty(portfolioCode))
        {
            sql += " AND Code='" + SqlEscape(portfolioCode) + "'";
        }

        // The account-level lookup runs only when no id is passed. An explicit 0 skips it and goes
        // straight to the investor-level lookup below.
        if (!modelPortfolioId.HasValue)
        {

            modelPortfolioId = CommonUtilsCore.Parse.ParseInt(DatabaseRepository.GetFieldValue(Modules.Service, "SELECT TOP 1 ModelPortfolioId FROM Portfolio WHERE " + sql, "ModelPortfolioId")?.ToString());
        }

        if (modelPortfolioId==0)
        {
            // Not set on Portfolio level, look on Investor level
            modelPortfolioId = CommonUtilsCore.Parse.ParseInt(DatabaseRepository.GetFieldValue(Modules.Service, "SELECT TOP 1 ModelPortfolioId FROM Address WHERE ShortCode='" + SqlEscape(investorCode) + "'", "ModelPortfolioId")?.ToString());
        }

        if (modelPortfolioId == 0)
        {
            ErrorMessage = "No Model Portfolio provided, or no Model Portfolio connected to the Investor (Address) or Account (Portfolio)!";
            return new List<Position>(); 
        }

        string sqlPositions = "Investor='" + SqlEscape(investorCode) + "'";

        if (!string.IsNullOrEmpty(portfolioCode))
        {
            sqlPositions += " AND Portfolio='" + SqlEscape(portfolioCode) + "'";
        }

        // These positions are ordered by symbol, and unlike the order paths their market values
        // are recomputed from today's rates below.
        var positions = positionRep.GetPositionsList(null, sqlPositions, "Transactions.Symbol",true,false,false,false,false,false,false,false);


        // Add Model Portfolio to position list if not there
        foreach (ModelPortfolioDetails modelPortDetail in modelPortfolioRep.GetModelPortfolio(modelPortfolioId.GetValueOrDefault()).ModelPortfolioDetails)
        {
            // Model symbols the investor already holds only receive their model weight, and the
            // rest are appended with no asset.
            var pos = positions.FirstOrDefault(s => s.Symbol == modelPortDetail.Symbol);
            if (pos == null)
            {
                // The PercentWeight set here is overwritten in the weighting loop; with no asset,
                // its value becomes 0 there.
                pos = new Position
                {
                    Symbol = modelPortDetail.Symbol,
                    SymbolName = modelPortDetail.SymbolName,
                    Sector = modelPortDetail.Sector,
                    AssetClass = modelPortDetail.AssetClass,
                    Country = modelPortDetail.Country,
                    Module = modelPortDetail.Module,
                    CurrencyCode = modelPortDetail.CurrencyCode,
                    PercentWeight = modelPortDetail.PercentWeight,
                    ModelWeight = modelPortDetail.PercentWeight,
                    Difference = 0,
                    Asset = 0,
                };

                positions.Add(pos);
            }
            else
            {
                pos.ModelWeight = modelPortDetail.PercentWeight;
            }
        }

        // Calculate prices, weights, changes
        decimal netMarketValueBase = 0;        
        foreach (Position p in positions)
        {
            // Positions without a symbol are left out of pricing and out of the total.
            if (p.Symbol != null)
            {
                p.MarketRate = p.Module != Modules.Money ? histRep.GetHistoricRate(p.Symbol, DateTime.Now.Date, true).GetValueOrDefault() : 1;
                // No rate (the base currency) counts as 1.
            p.MarketCurrencyRate = histRep.GetHistoricRate(p.CurrencyCode, DateTime.Now.Date, true).GetValueOrDefault(1);
                p.MarketValueInstrument = p.Asset * p.MarketRate;
                // Base value equals units times price times currency rate. For example, 100 units
                // at 50 with a rate of 10 give 50000.
                p.MarketValueBase= p.Asset*p.MarketRate* p.MarketCurrencyRate;
                netMarketValueBase += p.MarketValueBase;
            }            
        }

        foreach (Position p in positions)
        {
            // A position without a symbol is given the full total, so its weight comes out as 100
            // whenever the total is non-zero.
            if (p.Symbol == null)
            {
                p.MarketValueBase = netMarketValueBase;
            }

            // A zero total sets every weight to 0 instead of dividing by zero.
            if (netMarketValueBase != 0)
            {
                p.PercentWeight = (p.MarketValueBase / netMarketValueBase) * 100;
            }
            else
            {
                p.PercentWeight = 0;
            }

            // A positive difference means the position sits below its model weight. For example,
            // model 30 against a current weight of 20 gives 10.
            p.Difference = p.ModelWeight.GetValueOrDefault() - p.PercentWeight;
        }

        return positions;


        
    }

    /// <summary>
    /// Doubles each single quote and turns null into an empty string, so "a'b" becomes "a''b".
    /// </summary>
    private static string SqlEscape(string? value)
    {
        return (value ?? "").Replace("'", "''");
    }

}
