-- The five databases of the back office, with the tables, views and functions that MarketDataProvider and the
-- library's jobs read and write, in their plainest form (a model saved whole has a column for each stored property).
-- Run with sqlcmd -i BackEnd.sql, or by the SQL Server stand-in (stubs/SqlServer),
-- which takes the prefix "Invest" written below. The prefix is SQLINFO.SYS line 2.
CREATE DATABASE [Invest Total]
GO
CREATE DATABASE [Invest Service]
GO
CREATE DATABASE [Invest History]
GO
CREATE DATABASE [Invest Ledger]
GO
CREATE DATABASE [Invest Fund]
GO
USE [Invest Total]
GO
CREATE TABLE [dbo].[Instruments] (
    [Symbol] nvarchar(255) NOT NULL PRIMARY KEY,
    [ISIN] nvarchar(255) NULL,
    [RICCode] nvarchar(255) NULL,
    [CurrencyCode] nvarchar(255) NULL,
    [InstrumentCode] nvarchar(255) NULL,
    [SymbolName] nvarchar(255) NULL,
    [Country] nvarchar(255) NULL,
    [Noted] bit NULL,
    [Category] nvarchar(255) NULL,
    [Sedol] nvarchar(255) NULL,
    [Cusip] nvarchar(255) NULL,
    [ClosePrice] float NULL,
    [ExchangeCode] nvarchar(255) NULL,
    [UnderlyingSymbol] nvarchar(255) NULL,
    [CallPut] nvarchar(255) NULL,
    [Segment] nvarchar(255) NULL,
    [Module] nvarchar(255) NULL,
    [InstrumentID] bigint NULL,
    [VATNumber] nvarchar(255) NULL,
    [LotSize] float NULL,
    [FaceValue] float NULL,
    [Volume] float NULL,
    [NominalAmount] float NULL,
    [Category2] nvarchar(255) NULL,
    [Category3] nvarchar(255) NULL,
    [Category4] nvarchar(255) NULL,
    [Issuer] nvarchar(255) NULL,
    [OpenDate] datetime NULL,
    [ExpiryDate] datetime NULL,
    [LinkType] nvarchar(255) NULL,
    [LinkString] nvarchar(255) NULL,
    [NumberInContract] float NULL,
    [Strike] float NULL,
    [AmEur] nvarchar(255) NULL,
    [Sector] nvarchar(255) NULL,
    [Industry] nvarchar(255) NULL,
    [DefaultPortfolio] nvarchar(255) NULL,
    [AssetClass] nvarchar(255) NULL,
    [InterestCode] nvarchar(255) NULL,
    [DaysToSettlement] bigint NULL,
    [CalculationFactor] bigint NULL,
    [LEI] nvarchar(255) NULL,
    [CIC] nvarchar(255) NULL,
    [IssuerSector] nvarchar(255) NULL,
    [ValuationMethodSII] nvarchar(255) NULL,
    [UnderlyingInstrument] nvarchar(255) NULL,
    [PerformanceModule] nvarchar(255) NULL,
    [MarginPercent] float NULL,
    [MarginAccount] nvarchar(255) NULL,
    [RateBand] nvarchar(255) NULL,
    [Spread] float NULL,
    [TransferMarginDaily] bit NULL,
    [Future] bit NULL,
    [PricePerContract] bit NULL,
    [CommisionFeePerUnit] float NULL,
    [TermOfInterest] bigint NULL,
    [InterestCalculate] nvarchar(255) NULL,
    [BuyInterestCalculate] nvarchar(255) NULL,
    [AnalysisInterestCalculate] nvarchar(255) NULL,
    [OriginalInterest] float NULL,
    [FirstInterest] datetime NULL,
    [FirstInstalment] datetime NULL,
    [ConstantDuration] float NULL,
    [ConstantYield] float NULL,
    [YieldDurationCalc] nvarchar(255) NULL,
    [DontCalculate] bit NULL,
    [DaysInterestPay] bigint NULL,
    [DaysAmortization] bigint NULL,
    [InterestDescription] nvarchar(255) NULL,
    [GeographicCode] nvarchar(255) NULL,
    [ExternalRating] nvarchar(255) NULL,
    [RatingAgency] nvarchar(255) NULL,
    [ChangeDate] datetime NULL,
    [RecordDate] datetime NULL,
    [Owner] nvarchar(255) NULL,
    [TypeAccount] nvarchar(255) NULL,
    [TermOfBalance] bigint NULL,
    [IMMBond] bit NULL,
    [PaymentOnWorkDays] bit NULL,
    [InterestChangeAll] bit NULL,
    [Ticker] nvarchar(255) NULL,
    [GICSCode] nvarchar(255) NULL,
    [Custodian] nvarchar(255) NULL,
    [WebSite] nvarchar(255) NULL,
    [CFICode] nvarchar(255) NULL,
    [BIC] nvarchar(255) NULL,
    [IBAN] nvarchar(255) NULL,
    [DecimalRate] int NULL,
    [DecimalPart] int NULL,
    [LastRate] decimal(18,6) NULL,
    [RateDate] datetime NULL,
    [ESGScore] float NULL,
    [EnvironmentScore] float NULL,
    [SocialScore] float NULL,
    [GovernanceScore] float NULL,
    [ControversyLevel] float NULL
)
GO
CREATE TABLE [dbo].[ProTransactions] (
    [Transnumber] bigint NOT NULL,
    [Symbol] nvarchar(255) NULL,
    [Investor] nvarchar(255) NULL,
    [Rate] decimal(18,6) NULL,
    [Number] decimal(18,6) NULL,
    [Rest] decimal(18,6) NULL,
    [Broker] nvarchar(255) NULL,
    [Expenses] decimal(18,6) NULL,
    [Include] bit NULL,
    [InterestPay] decimal(18,6) NULL,
    [TradeDate] datetime NULL,
    [SettlementDate] datetime NULL,
    [CurrencyTrade] nvarchar(255) NULL,
    [CurrencyRate] decimal(18,6) NULL,
    [Portfolio] nvarchar(255) NULL,
    [Adviser] nvarchar(255) NULL,
    [Activity] nvarchar(255) NULL,
    [Strategy] nvarchar(255) NULL,
    [InvestmentAccount] nvarchar(255) NULL,
    [VPSAccount] nvarchar(255) NULL,
    [HasOption] bigint NULL,
    [Approved] bit NULL,
    [PayDate] datetime NULL,
    [Paid] bit NULL,
    [WithHoldingTax] decimal(18,6) NULL,
    [GeneralLedgerVoucher] nvarchar(255) NULL,
    [OriginalRateBuy] decimal(18,6) NULL,
    [OriginalBuyDate] datetime NULL,
    [OriginalBrokerage] decimal(18,6) NULL,
    [OriginalCurrencyRateBuy] decimal(18,6) NULL,
    [TransnumberBuy] bigint NULL,
    [RateBuy] decimal(18,6) NULL,
    [ExpensesBuy] decimal(18,6) NULL,
    [InterestPayBuy] decimal(18,6) NULL,
    [BuyDate] datetime NULL,
    [CurrencyRateBuy] decimal(18,6) NULL,
    [AverageBooking] bit NULL,
    [AverageRate] decimal(18,6) NULL,
    [AverageExpenses] decimal(18,6) NULL,
    [AverageCurrencyRate] decimal(18,6) NULL,
    [Rep_AccruedStart] decimal(18,6) NULL,
    [Rep_AccruedEnd] decimal(18,6) NULL,
    [Rep_PaidInterest] decimal(18,6) NULL,
    [Rep_AccruedPeriod] decimal(18,6) NULL,
    [MarketRate] decimal(18,6) NULL,
    [Type] nvarchar(255) NULL,
    [Borrow] decimal(18,6) NULL,
    [CloseDate] datetime NULL,
    [Reference] nvarchar(255) NULL,
    [TransType] nvarchar(255) NULL,
    [InterestOpenDate] datetime NULL,
    [ContractFactor] decimal(18,6) NULL,
    [Duration] decimal(18,6) NULL,
    [Rep_DealDateAccruedEnd] decimal(18,6) NULL,
    [Clearing] decimal(18,6) NULL,
    [ClearingBuy] decimal(18,6) NULL,
    [Source] nvarchar(255) NULL,
    [ChangeDate] datetime NULL,
    [RecordDate] datetime NULL,
    [Instrument] nvarchar(255) NULL,
    [OriginalTransnumber] bigint NULL,
    [OriginalTransnumberBuy] bigint NULL,
    [InterestCode] nvarchar(255) NULL,
    [TextField] nvarchar(255) NULL,
    [Description] nvarchar(255) NULL,
    [SourceTransnumber] bigint NULL,
    [IncludeInProfit] bigint NULL,
    [TransactionId] bigint NULL,
    [TransactionIdRef] bigint NULL,
    [RecordType] nvarchar(255) NULL,
    [Closed] bit NULL,
    [Exercised] bit NULL,
    [PayCurrencyRate] decimal(18,6) NULL,
    [GeneralLedgerVoucher2] nvarchar(255) NULL,
    [ExerciseDate] datetime NULL,
    [TradeTime] datetime NULL,
    [TransactionIdType] nvarchar(255) NULL,
    [IsISKTaxed] bit NULL,
    [ClosedNumber] decimal(18,6) NULL,
    [OpenedNumber] decimal(18,6) NULL,
    [Brokerage] decimal(18,6) NULL,
    [ExtraCost] decimal(18,6) NULL,
    [TransFee] decimal(18,6) NULL,
    [TradeFee] decimal(18,6) NULL,
    [RegionalFee] decimal(18,6) NULL,
    [CouponTax] decimal(18,6) NULL,
    [WithHoldingTaxPct] decimal(18,6) NULL,
    [CouponTaxPct] decimal(18,6) NULL,
    [RefNo] bigint NULL,
    [Counterpart] nvarchar(255) NULL,
    [CountryCode] nvarchar(255) NULL,
    [PaymentCode] bigint NULL,
    [TransGroupId] bigint NULL,
    [SystemDate] datetime NULL,
    [LinkedSymbol] nvarchar(255) NULL,
    [UnknownRate] bit NULL,
    [PaidAmount] decimal(18,6) NULL,
    [Reinvested] bit NULL,
    [CAID] bigint NULL,
    PRIMARY KEY ([Transnumber])
)
GO

CREATE TABLE [dbo].[ProTransLink] (
    [AutoID] bigint IDENTITY(1,1) PRIMARY KEY,
    [Transnumber] bigint NULL,
    [TransnumberBuy] bigint NULL,
    [TradeDate] datetime NULL,
    [Number] decimal(18,6) NULL,
    [TransLinkType] nvarchar(255) NULL
)
GO

CREATE FUNCTION [dbo].[fn_HistoricRate](@Symbol nvarchar(255), @RateDate datetime, @Module nvarchar(255))
RETURNS decimal(18,6) AS
BEGIN
    -- The last rate on or before the date, of the module when one is given; the base currency is 1.
    RETURN COALESCE((SELECT TOP 1 Rate FROM History WHERE Symbol = @Symbol AND RateDate <= @RateDate
                     AND (COALESCE(@Module, '') = '' OR Module = @Module) ORDER BY RateDate DESC),
                    CASE WHEN @Symbol = (SELECT TOP 1 BaseCurrency FROM GeneralSetup) THEN 1 END)
END
GO
CREATE FUNCTION [dbo].[fn_CurrencyDivide](@Currency nvarchar(255))
RETURNS int AS
BEGIN
    -- Currency2.Divide of the currency (a rate quoted per 100 units has 100); 1 when none is set.
    RETURN COALESCE(NULLIF((SELECT TOP 1 Divide FROM Currency2 WHERE Code = @Currency), 0), 1)
END
GO
-- Transactions and DetailedTransactions: the trades with their instruments' fields (DatabaseModel.cs).
CREATE VIEW [dbo].[Transactions] AS
SELECT ProTransactions.*,
    Instruments.Module,
    Instruments.SymbolName,
    Instruments.SymbolName StockName,
    dbo.fn_HistoricRate(Instruments.Symbol,
    GETDATE(),
    '') InstrumentMarketRate,
    Instruments.Sector,
    Instruments.Sector StockType,
    Instruments.ISIN,
    Instruments.ISIN ISINNumber,
    Instruments.Ticker,
    Instruments.RICCode,
    Instruments.LEI,
    Instruments.CurrencyCode,
    Instruments.OpenDate,
    Instruments.ExpiryDate,
    Instruments.LinkType,
    Instruments.LinkString,
    Instruments.Strike,
    Instruments.AmEur,
    Instruments.ClosePrice,
    Instruments.UnderlyingSymbol,
    Instruments.CallPut,
    Instruments.Segment,
    Instruments.InstrumentID,
    Instruments.VATNumber,
    Instruments.LotSize,
    Instruments.FaceValue,
    Instruments.Volume,
    Instruments.NominalAmount,
    Instruments.ExchangeCode,
    Instruments.BIC,
    Instruments.Issuer,
    Instruments.Category2,
    Instruments.Category2 StockCategory,
    Instruments.Industry,
    Instruments.Country,
    Instruments.Category3,
    Instruments.Category4,
    Instruments.NumberInContract,
    Instruments.PricePerContract,
    Instruments.CalculationFactor,
    Instruments.ConstantDuration,
    Instruments.Cusip,
    Instruments.Sedol,
    Instruments.TypeAccount,
    Instruments.TermOfBalance,
    Instruments.Owner,
    Instruments.IBAN,
    Instruments.FirstInterest,
    Instruments.FirstInstalment,
    Instruments.DaysToSettlement,
    Instruments.TermOfInterest
FROM ProTransactions INNER JOIN Instruments ON ProTransactions.Symbol=Instruments.Symbol
GO
CREATE VIEW [dbo].[DetailedTransactions] AS
SELECT ProTransactions.*,
    Instruments.Module,
    Instruments.SymbolName,
    Instruments.SymbolName StockName,
    dbo.fn_HistoricRate(Instruments.Symbol,
    GETDATE(),
    '') InstrumentMarketRate,
    Instruments.Sector,
    Instruments.Sector StockType,
    Instruments.ISIN,
    Instruments.ISIN ISINNumber,
    Instruments.Ticker,
    Instruments.RICCode,
    Instruments.LEI,
    Instruments.CurrencyCode,
    Instruments.OpenDate,
    Instruments.ExpiryDate,
    Instruments.LinkType,
    Instruments.LinkString,
    Instruments.Strike,
    Instruments.AmEur,
    Instruments.ClosePrice,
    Instruments.UnderlyingSymbol,
    Instruments.CallPut,
    Instruments.Segment,
    Instruments.InstrumentID,
    Instruments.VATNumber,
    Instruments.LotSize,
    Instruments.FaceValue,
    Instruments.Volume,
    Instruments.NominalAmount,
    Instruments.ExchangeCode,
    Instruments.BIC,
    Instruments.Issuer,
    Instruments.Category2,
    Instruments.Category2 StockCategory,
    Instruments.Industry,
    Instruments.Country,
    Instruments.Category3,
    Instruments.Category4,
    Instruments.NumberInContract,
    Instruments.PricePerContract,
    Instruments.CalculationFactor,
    Instruments.ConstantDuration,
    Instruments.Cusip,
    Instruments.Sedol,
    Instruments.TypeAccount,
    Instruments.TermOfBalance,
    Instruments.Owner,
    Instruments.IBAN,
    Instruments.FirstInterest,
    Instruments.FirstInstalment,
    Instruments.DaysToSettlement,
    Instruments.TermOfInterest
FROM ProTransactions INNER JOIN Instruments ON ProTransactions.Symbol=Instruments.Symbol
GO
CREATE TABLE [dbo].[Stocks] (
    [Symbol] nvarchar(255) NOT NULL,
    [LinkType] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[Bonds] (
    [Symbol] nvarchar(255) NOT NULL,
    [LinkType] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[Options] (
    [Ticker] nvarchar(255) NOT NULL,
    [LinkType] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[PublicHolidays] (
    [AutoID] int IDENTITY(1,1) PRIMARY KEY,
    [Country] nvarchar(255) NULL,
    [HolidaysDate] datetime NULL,
    [Name] nvarchar(255) NULL,
    [LocalName] nvarchar(255) NULL,
    [Fixed] bit NULL,
    [Global] bit NULL,
    [Type] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[BondsEvent] (
    [Symbol] nvarchar(255) NOT NULL,
    [EventDate] datetime NOT NULL,
    [Instalment] decimal(18,6) NULL,
    [NewInterest] bit NULL,
    [InterestRate] decimal(18,6) NULL,
    [PutPrice] decimal(18,6) NULL,
    [CallPrice] decimal(18,6) NULL,
    [InterestPay] bit NULL,
    [InterestCap] decimal(18,6) NULL,
    [InterestFloor] decimal(18,6) NULL,
    PRIMARY KEY ([Symbol], [EventDate])
)
GO
CREATE TABLE [dbo].[PeriodicPerformance] (
    [AutoID] int IDENTITY(1,1) PRIMARY KEY,
    [CalcLevel] nvarchar(255) NULL,
    [Investor] nvarchar(255) NULL,
    [StartDate] datetime NULL,
    [EndDate] datetime NULL,
    [TWRPercent] float NULL,
    [CalcIndex] nvarchar(255) NULL,
    [IndexPercent] float NULL,
    [IndexCurrency] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[Markets] (
    [AutoID] int IDENTITY(1,1) PRIMARY KEY,
    [MIC] nvarchar(255) NULL,
    [OperatingMIC] nvarchar(255) NULL,
    [OS] nvarchar(255) NULL,
    [Country] nvarchar(255) NULL,
    [City] nvarchar(255) NULL,
    [CountryCode] nvarchar(255) NULL,
    [Description] nvarchar(255) NULL,
    [Status] nvarchar(255) NULL,
    [StatusDate] datetime NULL,
    [Comments] nvarchar(255) NULL,
    [Website] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[GICSMap] (
    [SectorId] nvarchar(255) NULL,
    [SectorName] nvarchar(255) NULL,
    [IndustryGroupId] nvarchar(255) NULL,
    [IndustryGroupName] nvarchar(255) NULL,
    [IndustryId] nvarchar(255) NULL,
    [IndustryName] nvarchar(255) NULL,
    [SubIndustryId] nvarchar(255) NULL,
    [SubIndustryName] nvarchar(255) NULL,
    [SubIndustryDescription] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[GICSMapNorwegian] (
    [SectorId] nvarchar(255) NULL,
    [SectorName] nvarchar(255) NULL,
    [IndustryGroupId] nvarchar(255) NULL,
    [IndustryGroupName] nvarchar(255) NULL,
    [IndustryId] nvarchar(255) NULL,
    [IndustryName] nvarchar(255) NULL,
    [SubIndustryId] nvarchar(255) NULL,
    [SubIndustryName] nvarchar(255) NULL,
    [SubIndustryDescription] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[PerformanceProcess] (
    [Criteria] nvarchar(255) NULL,
    [FromDate] datetime NULL,
    [ToDate] datetime NULL,
    [ReportDate] datetime NULL,
    [ChangeDate] datetime NULL
)
GO
CREATE TABLE [dbo].[PendingEvents] (
    [AutoID] int IDENTITY(1,1) PRIMARY KEY,
    [Investor] nvarchar(255) NULL,
    [Symbol] nvarchar(255) NULL,
    [FromDate] datetime NULL,
    [EventType] nvarchar(255) NULL,
    [ExecutionCode] nvarchar(255) NULL,
    [ChangeDate] datetime NULL,
    [RecordDate] datetime NULL,
    [CurrencyCode] nvarchar(255) NULL,
    [Source] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[Orders] (
    [OrderNumber] int NULL,
    [LotNumber] int NULL,
    [Investor] nvarchar(255) NULL,
    [Portfolio] nvarchar(255) NULL,
    [Symbol] nvarchar(255) NULL,
    [Side] nvarchar(255) NULL,
    [OrderType] nvarchar(255) NULL,
    [LastPrice] decimal(18,6) NULL,
    [LimitPrice] decimal(18,6) NULL,
    [StopPrice] decimal(18,6) NULL,
    [StopPercent] decimal(18,6) NULL,
    [LimitEndTime] datetime NULL,
    [DurationCode] nvarchar(255) NULL,
    [QuantityType] nvarchar(255) NULL,
    [Quantity] decimal(18,6) NULL,
    [AmountBase] decimal(18,6) NULL,
    [AmountInstrument] decimal(18,6) NULL,
    [CurrencyCode] nvarchar(255) NULL,
    [CurrencyRate] decimal(18,6) NULL,
    [Expenses] decimal(18,6) NULL,
    [FixedExpenses] bit NULL,
    [OneOrderPer] nvarchar(255) NULL,
    [Broker] nvarchar(255) NULL,
    [OrderMethod] nvarchar(255) NULL,
    [TargetPercent] decimal(18,6) NULL,
    [AllocationMethod] nvarchar(255) NULL,
    [IncludeExistingAsset] bit NULL,
    [SwitchSide] bit NULL,
    [OrderStatus] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[OrderAllocation] (
    [OrderNumber] bigint NULL,
    [Symbol] nvarchar(255) NULL,
    [InvestorGroup] nvarchar(255) NULL,
    [Investor] nvarchar(255) NULL,
    [InvestorName] nvarchar(255) NULL,
    [Portfolio] nvarchar(255) NULL,
    [Side] nvarchar(255) NULL,
    [MarketValueCash] decimal(18,6) NULL,
    [InvestmentAccount] nvarchar(255) NULL,
    [MarketValueLimit] decimal(18,6) NULL,
    [MarketValueOther] decimal(18,6) NULL,
    [MarketValueInvestor] decimal(18,6) NULL,
    [MarketValueInvestorGroup] decimal(18,6) NULL,
    [CurrentAsset] decimal(18,6) NULL,
    [AssetInvestorGroup] decimal(18,6) NULL,
    [OrderAssetCashLimit] decimal(18,6) NULL,
    [RegisteredLimit] nvarchar(255) NULL,
    [LimitType] nvarchar(255) NULL,
    [OrderAssetRegLimit] decimal(18,6) NULL,
    [Limitation] nvarchar(255) NULL,
    [OrderLimit] decimal(18,6) NULL,
    [NewPercent] decimal(18,6) NULL,
    [OverdrawnAsset] decimal(18,6) NULL,
    [OrderAsset] decimal(18,6) NULL,
    [Expenses] decimal(18,6) NULL,
    [Interest] decimal(18,6) NULL,
    [VPSAccount] nvarchar(255) NULL,
    [Transnumber] bigint NULL,
    [AmountInstrument] decimal(18,6) NULL,
    [AmountBase] decimal(18,6) NULL,
    [Include] bit NULL,
    [ErrorCode] nvarchar(255) NULL,
    [ErrorText] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[Account] (
    [InvestmentAccount] nvarchar(255) NOT NULL PRIMARY KEY,
    [Creditor] nvarchar(255) NULL,
    [CurrencyAccount] nvarchar(3) NULL,
    [Balance] decimal(18,2) NULL
)
GO
CREATE TABLE [dbo].[ReportDates] (
    [ReportDate] datetime NOT NULL PRIMARY KEY
)
GO
CREATE TABLE [dbo].[ModelPortfolioHeader] (
    [ModelPortfolioId] int NULL,
    [ModelPortfolioName] nvarchar(255) NULL,
    [GroupLevel] nvarchar(255) NULL,
    [Description] nvarchar(255) NULL,
    [Status] nvarchar(255) NULL,
    [StatusDate] datetime NULL,
    [RiskFactor] int NULL,
    [MiFIDCode] nvarchar(255) NULL,
    [Investor] nvarchar(255) NULL,
    [FromDate] datetime NULL,
    [ToDate] datetime NULL
)
GO
CREATE TABLE [dbo].[ModelPortfolioDetails] (
    [ModelPortfolioId] int NULL,
    [Symbol] nvarchar(255) NULL,
    [PercentWeight] decimal(18,6) NULL,
    [FixedWeight] bit NULL,
    [LastRate] decimal(18,6) NULL,
    [AllocationType] nvarchar(255) NULL,
    [FromDate] datetime NULL,
    [ToDate] datetime NULL
)
GO
-- PositionsSymbol: positions per investor, portfolio, symbol and report date (DatabaseModel.cs), its help columns
-- expanded as ParseSQL does with ReportDate for the report end date and the base currency NOK.
CREATE VIEW [dbo].[PositionsSymbol] AS
SELECT Investor,Portfolio,Symbol,CurrencyCode,Module,ReportDate,
Sum(CASE WHEN TradeDate<=ReportDate THEN (IIf(Currency2.Code='NOK',1,(SELECT TOP 1 Rate FROM History WHERE RateDate <= ReportDate AND Symbol=Currency2.Code ORDER BY RateDate DESC)))/Currency2.Divide*((((CASE WHEN Transactions.TransnumberBuy=-999 THEN 0 ELSE Transactions.[Number] END))*(COALESCE((SELECT TOP 1 Rate FROM History WHERE RateDate <= ReportDate AND Symbol=Transactions.Symbol ORDER BY RateDate DESC),Transactions.Rate))*COALESCE(Transactions.CalculationFactor,1)/(CASE WHEN Transactions.[Module]='Bonds' THEN 100 ELSE 1 END))+(COALESCE(Transactions.Rep_AccruedEnd,0))) ELSE 0 END) As MarketValue,
Sum(CASE WHEN TradeDate<ReportDate THEN (IIf(Currency2.Code='NOK',1,(SELECT TOP 1 Rate FROM History WHERE RateDate <= Dateadd(day,-1,ReportDate) AND Symbol=Currency2.Code ORDER BY RateDate DESC)))/Currency2.Divide*((((CASE WHEN Transactions.TransnumberBuy=-999 THEN 0 ELSE Transactions.[Number] END))*(COALESCE((SELECT TOP 1 Rate FROM History WHERE RateDate <= Dateadd(day,-1,ReportDate) AND Symbol=Transactions.Symbol ORDER BY RateDate DESC),Transactions.Rate))*COALESCE(Transactions.CalculationFactor,1)/(CASE WHEN Transactions.[Module]='Bonds' THEN 100 ELSE 1 END))+(COALESCE(Transactions.Rep_AccruedEnd,0))) ELSE 0 END) As MarketValuePrev,
Sum(CASE WHEN TradeDate<=ReportDate THEN ((CASE WHEN Transactions.TransnumberBuy=-999 THEN 0 ELSE Transactions.[Number] END)) ELSE 0 END) As Position,
Sum(CASE WHEN TradeDate=ReportDate THEN (CASE WHEN Transactions.IncludeInProfit=0 OR Transactions.IncludeInProfit IS NULL THEN Transactions.CurrencyRate/Currency2.Divide*((Transactions.[Number]*Transactions.Rate*COALESCE(Transactions.CalculationFactor,1)/(CASE WHEN Transactions.[Module]='Bonds' THEN 100 ELSE 1 END))+(COALESCE(Transactions.Expenses,0))+(COALESCE(Transactions.InterestPay,0))) ELSE 0 END) ELSE 0 END) As Amount,
Sum(CASE WHEN TradeDate<=ReportDate THEN 0 ELSE 0 END) As AccruedInterest
FROM Transactions CROSS JOIN ReportDates INNER JOIN Currency2 ON Transactions.CurrencyTrade=Currency2.Code
WHERE ReportDate>=(SELECT TOP 1 TradeDate FROM Transactions PT WHERE PT.Investor=Transactions.Investor ORDER BY PT.TradeDate)
GROUP BY Investor,Portfolio,Symbol,CurrencyCode,Module,ReportDate
GO
-- OptionsService: the Service database's Options (DatabaseModel.cs).
CREATE VIEW [dbo].[OptionsService] AS SELECT * FROM [Invest Service].dbo.Options
GO
CREATE TABLE [dbo].[PaymentPlan] (
    [Symbol] nvarchar(255) NOT NULL,
    [PaymentDate] datetime NOT NULL,
    [Instalment] decimal(18,6) NULL,
    [InterestPay] bit NULL,
    [SameInstalmentUntilNextPlan] bit NULL,
    PRIMARY KEY ([Symbol], [PaymentDate])
)
GO
CREATE TABLE [dbo].[FeeModel] (
    [FeeModelName] nvarchar(255) NULL,
    [FeeType] nvarchar(255) NULL,
    [FeeMethod] nvarchar(255) NULL,
    [SelectionCriteria] nvarchar(255) NULL,
    [PeriodType] nvarchar(255) NULL,
    [PeriodCount] int NULL,
    [StartDate] datetime NULL,
    [EndDate] datetime NULL,
    [FeePercent] decimal(18,6) NULL,
    [FixedFee] decimal(18,6) NULL,
    [MinimumFee] decimal(18,6) NULL,
    [LastExecutionDate] datetime NULL
)
GO
-- FIRDS instruments found in ESMA's files, by the batch that found them (FIRDSRepository.GetFIRDSInstruments).
CREATE TABLE [dbo].[FIRDSInstruments] (
    [BatchId] int NOT NULL,
    [ISIN] nvarchar(30) NULL,
    [FullName] nvarchar(255) NULL,
    [ShortName] nvarchar(255) NULL,
    [CFICode] nvarchar(30) NULL,
    [CurrencyCode] nvarchar(30) NULL,
    [Issuer] nvarchar(30) NULL,
    [ExchangeCode] nvarchar(30) NULL,
    [CountryCode] nvarchar(2) NULL,
    [OpenDate] datetime NULL,
    [ExpiryDate] datetime NULL,
    [NumberInContract] nvarchar(30) NULL
)
GO
USE [Invest Service]
GO
CREATE TABLE [dbo].[Options] (
    [BaseCurrency] nvarchar(3) NULL,
    [UseReplicatedData] bit NULL,
    [LastTransnumber] bigint NULL,
    [NextShortCode] bigint NULL,
    [NextPortfolioCode] bigint NULL
)
GO
CREATE TABLE [dbo].[Currency2] (
    [Code] nvarchar(3) NOT NULL,
    [Description] nvarchar(255) NULL,
    [Divide] int NULL,
    [LinkType] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[CountryCodes] (
    [Country] nvarchar(255) NOT NULL,
    [StockCode] nvarchar(255) NULL,
    [CurrencyCode] nvarchar(3) NULL,
    [UserCode] nvarchar(255) NULL,
    [TaxCode] nvarchar(255) NULL,
    [ISOCode] nvarchar(255) NULL,
    [BloombergCode] nvarchar(255) NULL,
    [EcovisionCode] nvarchar(255) NULL,
    [FalconCode] nvarchar(255) NULL,
    [ReuterCode] nvarchar(255) NULL,
    [SixTraderCode] nvarchar(255) NULL,
    [OnlineTraderCode] nvarchar(255) NULL,
    [NetfondsCode] nvarchar(255) NULL,
    [YahooCode] nvarchar(255) NULL,
    [Region] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[ModuleSetup] (
    [AutoID] int IDENTITY(1,1) PRIMARY KEY,
    [Module] nvarchar(255) NULL,
    [DefaultInvestor] nvarchar(255) NULL,
    [DefaultPortfolio] nvarchar(255) NULL,
    [DefaultBroker] nvarchar(255) NULL,
    [DefaultSymbolPrefix] nvarchar(255) NULL,
    [DefaultInterest] nvarchar(255) NULL,
    [AddressTypes] nvarchar(255) NULL,
    [UpdateToMoney] bit NULL,
    [NotUpdateImported] bit NULL,
    [AlarmDays] int NULL,
    [AlarmOn] bit NULL,
    [EstimateExpenses] nvarchar(255) NULL,
    [MinimumExpenses] decimal(18,6) NULL,
    [FixedExpenses] decimal(18,6) NULL,
    [ExpensesPercent] decimal(18,6) NULL,
    [IncludeExpensesInAmount] bit NULL,
    [UseOfPaid] bit NULL,
    [DaysToSettlement] int NULL,
    [UseOfApproved] bit NULL,
    [LockedIfApproved] bit NULL,
    [MirrorBooking] bit NULL,
    [RatePrecision] int NULL,
    [AmountPrecision] int NULL,
    [AverageValues] bit NULL,
    [FIFOValues] bit NULL,
    [DealCurrRateFromPayment] bit NULL,
    [AccruedWithMarketRate] bit NULL,
    [ShowUSRate] bit NULL,
    [RoundTransAmount] decimal(18,6) NULL,
    [SellPerBroker] bit NULL,
    [SellPerPortfolio] bit NULL,
    [ManuallyClosing] bit NULL,
    [LIFOOnReservation] bit NULL,
    [VoucherPerPortfolio] bit NULL,
    [SplitProfitLoss] bit NULL,
    [SplitReceivableAndLiabilities] bit NULL,
    [ExcludeExpenses] bit NULL,
    [ExcludeAgio] bit NULL,
    [ExpensesOnSale] bit NULL,
    [BookingWithApproved] bit NULL,
    [BookingWithPayment] bit NULL,
    [BookingWithSettlement] bit NULL,
    [BookMVPBooking] bit NULL,
    [BookAccrued] bit NULL,
    [BookUnrealizedAgio] bit NULL,
    [BookAmortizedCost] bit NULL,
    [RoundingOnCorporateActions] bit NULL
)
GO

CREATE TABLE [dbo].[FundSetup] (
    [AutoID] bigint IDENTITY(1,1) PRIMARY KEY,
    [DealsTransnumber] bigint NULL,
    [StartDealsTransnumber] bigint NULL,
    [FundTransnumber] bigint NULL,
    [StartFundTransnumber] bigint NULL,
    [InstituteNumber] nvarchar(255) NULL,
    [InstituteType] nvarchar(255) NULL,
    [ArchiveNumber] nvarchar(255) NULL,
    [IncludeFundFee] bit NULL,
    [IncludeManagementFee] bit NULL,
    [IncludeDealerFee] bit NULL,
    [CalculateManagementFee] bit NULL,
    [CalculateCustodyFee] bit NULL,
    [SaveRateAutomatic] bit NULL,
    [SaveOnlyPaid] bit NULL,
    [AmountPrecision] int NULL,
    [RatePrecision] int NULL,
    [HoldingsPrecision] int NULL,
    [CalculatePerformanceP] bit NULL,
    [CalculatePerformanceM] bit NULL,
    [TurnOffWarnings] bit NULL,
    [ShowFundInTotal] bit NULL,
    [SetTransactionRateAfterNAV] bit NULL
)
GO

CREATE TABLE [dbo].[GeneralSetup] (
    [AutoID] bigint IDENTITY(1,1) PRIMARY KEY,
    [Company] nvarchar(255) NULL,
    [LogoFile] nvarchar(255) NULL,
    [BaseCurrency] nvarchar(255) NULL,
    [BaseLanguage] nvarchar(255) NULL,
    [MultiUser] bit NULL,
    [DenyMessage] nvarchar(255) NULL,
    [OnlyAccessibleInvestors] bit NULL,
    [InsertNumber] bit NULL,
    [InsertPortfolioNumber] bit NULL,
    [TWRLockDate] datetime NULL,
    [AverageInvestorGroup] bit NULL,
    [EstimateNotCurrencyAdjustedTWR] bit NULL,
    [EstimateTWRFromLastChange] bit NULL,
    [EditLockDate] datetime NULL,
    [MemoPath] nvarchar(255) NULL,
    [NextShortCode] bigint NULL,
    [NextPortfolioCode] bigint NULL,
    [CAExecuting] bit NULL,
    [LastTransnumber] bigint NULL,
    [DefaultPortfolio] nvarchar(255) NULL,
    [DefaultBroker] nvarchar(255) NULL,
    [DefaultInvestor] nvarchar(255) NULL,
    [ClientMailAccount] nvarchar(255) NULL,
    [RepairEXEDate] datetime NULL,
    [ReplicateToTotal] bit NULL,
    [UseReplicatedData] bit NULL,
    [RecordLimit] int NULL,
    [BaseCountry] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[Address] (
    [AutoID] bigint IDENTITY(1,1) PRIMARY KEY,
    [ShortCode] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [AddressRoad] nvarchar(255) NULL,
    [POBox] nvarchar(255) NULL,
    [AddressCity] nvarchar(255) NULL,
    [AttensionPerson] nvarchar(255) NULL,
    [Country] nvarchar(255) NULL,
    [Telephone] nvarchar(255) NULL,
    [Telefax] nvarchar(255) NULL,
    [BankAccount] nvarchar(255) NULL,
    [InvestmentAccount] nvarchar(255) NULL,
    [InternalCompany] bit NULL,
    [OwnBy1] nvarchar(255) NULL,
    [OwnBy2] nvarchar(255) NULL,
    [OwnBy3] nvarchar(255) NULL,
    [Percent1] decimal(18,6) NULL,
    [Percent2] decimal(18,6) NULL,
    [Percent3] decimal(18,6) NULL,
    [Category] nvarchar(255) NULL,
    [AddressType] nvarchar(255) NULL,
    [FeePercent] decimal(18,6) NULL,
    [MinimumFee] decimal(18,6) NULL,
    [TermOfAdminFee] int NULL,
    [FixedFee] decimal(18,6) NULL,
    [Hotline] nvarchar(255) NULL,
    [ID] nvarchar(255) NULL,
    [Advisers] nvarchar(255) NULL,
    [VPSAccount] nvarchar(255) NULL,
    [AttensionPersons] nvarchar(255) NULL,
    [MarketModel] nvarchar(255) NULL,
    [BrokeragePercent] decimal(18,6) NULL,
    [MinimumBrokerage] decimal(18,6) NULL,
    [FixedBrokerage] decimal(18,6) NULL,
    [FeeDate] datetime NULL,
    [Locality] nvarchar(255) NULL,
    [OpenDate] datetime NULL,
    [CloseDate] datetime NULL,
    [EMail] nvarchar(255) NULL,
    [CountyNumber] nvarchar(255) NULL,
    [CountryCode] nvarchar(255) NULL,
    [FundCustomer] bit NULL,
    [AverageBooking] bit NULL,
    [NotReinvest] bit NULL,
    [ReportLanguage] nvarchar(255) NULL,
    [PercentReinvest] decimal(18,6) NULL,
    [Groups] nvarchar(255) NULL,
    [ImportCode] nvarchar(255) NULL,
    [InvestorGroup] nvarchar(255) NULL,
    [SaleEstimationMethod] nvarchar(255) NULL,
    [AttentionOwner] nvarchar(255) NULL,
    [TWRLockDate] datetime NULL,
    [KeepTWRLockDate] bit NULL,
    [RecordDate] datetime NULL,
    [ChangeDate] datetime NULL,
    [FirstTWRDate] datetime NULL,
    [LastAttentionOwner] nvarchar(255) NULL,
    [RecoveryStatus] bigint NULL,
    [Role] nvarchar(255) NULL,
    [AutoShortCode] bit NULL,
    [AccountType] nvarchar(255) NULL,
    [CopyOfReportPrints] bit NULL,
    [IsDeposit] bit NULL,
    [LastName] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [ZipCode] nvarchar(255) NULL,
    [City] nvarchar(255) NULL,
    [BirthCountryCode] nvarchar(255) NULL,
    [PlaceOfBirth] nvarchar(255) NULL,
    [AddressRoad2] nvarchar(255) NULL,
    [AddressRoad3] nvarchar(255) NULL,
    [TIN] nvarchar(255) NULL,
    [GIIN] nvarchar(255) NULL,
    [AttachedAddress] nvarchar(255) NULL,
    [BirthDate] datetime NULL,
    [JuristicPerson] bit NULL,
    [LegalEntity] nvarchar(255) NULL,
    [InternationalReportType] nvarchar(255) NULL,
    [BIC] nvarchar(255) NULL,
    [LEI] nvarchar(255) NULL,
    [DefaultPortfolio] nvarchar(255) NULL,
    [DeleteMeDate] datetime NULL,
    [Adviser] nvarchar(255) NULL,
    [ModelPortfolioId] int NULL,
    [ClientCurrency] nvarchar(255) NULL,
    [InternationalIdIssuerCountryCode] nvarchar(255) NULL,
    [ExternalID] nvarchar(255) NULL,
    [ImportFileId] bigint NULL,
    [IsDistributor] bit NULL
)
GO
CREATE TABLE [dbo].[Portfolio] (
    [Code] nvarchar(255) NOT NULL,
    [Name] nvarchar(255) NULL,
    [Owner] nvarchar(255) NULL,
    [EstimatePA] int NULL,
    [PortfolioGroup] nvarchar(255) NULL,
    [Custodian] nvarchar(255) NULL,
    [PortfolioType] nvarchar(255) NULL,
    [AutoCode] bit NULL,
    [ModelPortfolioId] int NULL,
    PRIMARY KEY ([Code])
)
GO
CREATE TABLE [dbo].[MemoItems] (
    [AutoID] bigint IDENTITY(1,1) PRIMARY KEY,
    [Code] nvarchar(255) NULL,
    [MemoDate] datetime NULL,
    [MemoText] nvarchar(max) NULL,
    [Responsible1] nvarchar(255) NULL,
    [Responsible2] nvarchar(255) NULL,
    [Responsible3] nvarchar(255) NULL,
    [Receiver] nvarchar(255) NULL,
    [EndDate] datetime NULL,
    [Done] bigint NULL,
    [LinkFile] nvarchar(255) NULL,
    [LinkProgram] nvarchar(255) NULL,
    [MemoTime] datetime NULL,
    [EndTime] datetime NULL,
    [RecordDate] datetime NULL,
    [ChangeDate] datetime NULL,
    [MemoType] nvarchar(255) NULL,
    [Quantity] decimal(18,6) NULL,
    [Unit] nvarchar(255) NULL,
    [Title] nvarchar(255) NULL
)
GO
-- Memo: the memos with the ShortCode, Name and ID of the investor that Code names, which the memo search reads.
CREATE VIEW [dbo].[Memo] AS
SELECT MemoItems.*, Address.ShortCode, Address.Name, Address.ID FROM MemoItems LEFT JOIN Address ON MemoItems.Code = Address.ShortCode
GO
CREATE TABLE [dbo].[Category] (
    [Category] nvarchar(255) NULL,
    [Description] nvarchar(255) NULL,
    [CategoryGroup] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[UserSettings] (
    [AutoID] int IDENTITY(1,1) PRIMARY KEY,
    [UserName] nvarchar(255) NULL,
    [SettingType] int NULL,
    [SettingValue] nvarchar(max) NULL
)
GO
CREATE TABLE [dbo].[People] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [FirstName] nvarchar(255) NOT NULL,
    [LastName] nvarchar(255) NOT NULL,
    [EmailAddress] nvarchar(255) NOT NULL
)
GO
CREATE TABLE [dbo].[GeneralExportHeader] (
    [ExportName] nvarchar(255) NULL,
    [FileName] nvarchar(255) NULL,
    [Separator] nvarchar(255) NULL,
    [ShowPosition] bit NULL,
    [StartDate] datetime NULL,
    [EndDate] datetime NULL,
    [SQLString] nvarchar(max) NULL,
    [Module] nvarchar(255) NULL,
    [GroupField] nvarchar(255) NULL,
    [IgnoreStartDate] bit NULL,
    [IgnoreEndDate] bit NULL,
    [IncludeHeader] bit NULL,
    [MergeFile] bit NULL,
    [FileHeader] nvarchar(255) NULL,
    [FileFooter] nvarchar(255) NULL,
    [FTPPath] nvarchar(255) NULL,
    [ExportTable] nvarchar(255) NULL,
    [ExportJoin] nvarchar(255) NULL,
    [DateField] nvarchar(255) NULL,
    [Precalculate] bit NULL,
    [ExportXML] bit NULL,
    [FileEncoding] nvarchar(255) NULL,
    [ExportOrder] int NULL,
    [ExportGroup] nvarchar(255) NULL,
    [DoNotExport] bit NULL,
    [StoreAsView] nvarchar(255) NULL,
    [ViewAlias] nvarchar(255) NULL,
    [SetTransferred] bit NULL,
    [Investor] nvarchar(255) NULL,
    [MainTable] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[GeneralExportLines] (
    [ExportName] nvarchar(255) NULL,
    [FieldNumber] int NULL,
    [FieldName] nvarchar(255) NULL,
    [FieldType] nvarchar(255) NULL,
    [FieldSize] int NULL,
    [Condition] nvarchar(255) NULL,
    [Format] nvarchar(255) NULL,
    [Alignment] nvarchar(255) NULL,
    [Options] nvarchar(255) NULL,
    [LeadingSymbol] nvarchar(255) NULL,
    [StartEndSymbol] nvarchar(255) NULL,
    [Description] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[MailSettings] (
    [AccountName] nvarchar(255) NULL,
    [AsHTML] bit NULL,
    [FromName] nvarchar(255) NULL,
    [FromDisplayName] nvarchar(255) NULL,
    [SMTPHost] nvarchar(255) NULL,
    [EncodeType] int NULL,
    [TLS] bit NULL,
    [UserName] nvarchar(255) NULL,
    [Password] nvarchar(255) NULL,
    [UseAuthentication] bit NULL,
    [UsePopAuthentication] bit NULL,
    [POP3Host] nvarchar(255) NULL,
    [DefaultAccount] bit NULL,
    [Port] int NULL,
    [UseInstalledMailClient] bit NULL
)
GO
-- The report set-ups (ReportRepository): ReportSetup holds the settings and criteria, ReportLayout the columns, header and output of each.
CREATE TABLE [dbo].[ReportSetup] (
    [Module] nvarchar(255) NOT NULL,
    [ReportName] nvarchar(255) NOT NULL,
    [ReportSet] nvarchar(255) NOT NULL,
    [Language] nvarchar(255) NOT NULL,
    [StartDate] nvarchar(max) NULL,
    [EndDate] nvarchar(max) NULL,
    [InvestorCode] nvarchar(max) NULL,
    [SymbolCode] nvarchar(max) NULL,
    [PortfolioCode] nvarchar(max) NULL,
    [CurrencyCode] nvarchar(max) NULL,
    [InvestorGroup] nvarchar(max) NULL,
    [ChooseType] nvarchar(max) NULL,
    [ListInvestors] nvarchar(max) NULL,
    [ListCategories] nvarchar(max) NULL,
    [ListPortfolios] nvarchar(max) NULL,
    [ListSymbols] nvarchar(max) NULL,
    [ListCurrencies] nvarchar(max) NULL,
    [SourceType] nvarchar(max) NULL,
    [SortField1] nvarchar(max) NULL,
    [SortField2] nvarchar(max) NULL,
    [SortField3] nvarchar(max) NULL,
    [SortField4] nvarchar(max) NULL,
    [SortField5] nvarchar(max) NULL,
    [SortField6] nvarchar(max) NULL,
    [SumProperties1] nvarchar(max) NULL,
    [SumProperties2] nvarchar(max) NULL,
    [SumProperties3] nvarchar(max) NULL,
    [SumProperties4] nvarchar(max) NULL,
    [SumProperties5] nvarchar(max) NULL,
    [HeaderProperties1] nvarchar(max) NULL,
    [HeaderProperties2] nvarchar(max) NULL,
    [HeaderProperties3] nvarchar(max) NULL,
    [HeaderProperties4] nvarchar(max) NULL,
    [HeaderProperties5] nvarchar(max) NULL,
    [GroupField] nvarchar(max) NULL,
    [GrandTotalProperties] nvarchar(max) NULL,
    [LineSpacingProperties] nvarchar(max) NULL,
    [PageBreakField] nvarchar(max) NULL,
    [SortColumn] nvarchar(max) NULL,
    [FieldName] nvarchar(max) NULL,
    [Operator] nvarchar(max) NULL,
    [MultipleList] nvarchar(max) NULL,
    [SQLString] nvarchar(max) NULL,
    [Orientation] nvarchar(max) NULL,
    [TotalROIText] nvarchar(max) NULL,
    [ROISymbol] nvarchar(max) NULL,
    [ROIText] nvarchar(max) NULL,
    [ProfitLossInterval] nvarchar(max) NULL,
    [ShowOnlyNotApproved] bit NULL,
    [AddToFavorites] bit NULL,
    [UseDataBound] bit NULL,
    [SortByCode] bit NULL,
    [Descending1] bit NULL,
    [Descending2] bit NULL,
    [Descending3] bit NULL,
    [Descending4] bit NULL,
    [Descending5] bit NULL,
    [InsertSum1] bit NULL,
    [InsertSum2] bit NULL,
    [InsertSum3] bit NULL,
    [InsertSum4] bit NULL,
    [InsertSum5] bit NULL,
    [InsertHeader1] bit NULL,
    [InsertHeader2] bit NULL,
    [InsertHeader3] bit NULL,
    [InsertHeader4] bit NULL,
    [InsertHeader5] bit NULL,
    [InsertGrandTotal] bit NULL,
    [MultipleValues] bit NULL,
    [InsertCash] bit NULL,
    [InsertStock] bit NULL,
    [InsertBond] bit NULL,
    [InsertForeign] bit NULL,
    [InsertOption] bit NULL,
    [InsertAccrued] bit NULL,
    [InsertTotalROI] bit NULL,
    [TWR] bit NULL,
    [InsertROI] bit NULL,
    [ProfitLoss] bit NULL,
    [InsertAddress] bit NULL,
    [PrintHeader] bit NULL,
    [VerticalGridlines] bit NULL,
    [UseLastUpdated] bit NULL,
    [ReportType] int NULL
)
GO
CREATE TABLE [dbo].[ReportLayout] (
    [AutoID] int IDENTITY(1,1) PRIMARY KEY,
    [Module] nvarchar(255) NOT NULL,
    [ReportName] nvarchar(255) NOT NULL,
    [ReportSet] nvarchar(255) NOT NULL,
    [Language] nvarchar(255) NOT NULL,
    [ColName] nvarchar(max) NULL,
    [ColSize] nvarchar(max) NULL,
    [ColType] nvarchar(max) NULL,
    [ColCaption] nvarchar(max) NULL,
    [ColField] nvarchar(max) NULL,
    [ColDescription] nvarchar(max) NULL,
    [ColGroup] nvarchar(max) NULL,
    [ColCaptionProperties] nvarchar(max) NULL,
    [ColFormulaProperties] nvarchar(max) NULL,
    [CreatedByUser] nvarchar(max) NULL,
    [Password] nvarchar(max) NULL,
    [ReportTitleProperties] nvarchar(max) NULL,
    [ReportSetProperties] nvarchar(max) NULL,
    [CompanyNameProperties] nvarchar(max) NULL,
    [LabelReportDateProperties] nvarchar(max) NULL,
    [LabelStartDateProperties] nvarchar(max) NULL,
    [LabelEndDateProperties] nvarchar(max) NULL,
    [ReportDateProperties] nvarchar(max) NULL,
    [StartDateProperties] nvarchar(max) NULL,
    [EndDateProperties] nvarchar(max) NULL,
    [ModuleProperties] nvarchar(max) NULL,
    [DescriptionProperties] nvarchar(max) NULL,
    [CompanyLogoProperties] nvarchar(max) NULL,
    [ReportTableProperties] nvarchar(max) NULL,
    [PageNoProperties] nvarchar(max) NULL,
    [HeaderName] nvarchar(max) NULL,
    [Address1Properties] nvarchar(max) NULL,
    [Address2Properties] nvarchar(max) NULL,
    [Address3Properties] nvarchar(max) NULL,
    [Address4Properties] nvarchar(max) NULL,
    [Address5Properties] nvarchar(max) NULL,
    [Address6Properties] nvarchar(max) NULL,
    [FileFolder] nvarchar(max) NULL,
    [PrinterName] nvarchar(max) NULL,
    [OutputType] nvarchar(max) NULL,
    [SMTPAccount] nvarchar(max) NULL,
    [MsgSubject] nvarchar(max) NULL,
    [MsgBody] nvarchar(max) NULL,
    [Aggregate] bit NULL,
    [ShowWarningWhenAll] bit NULL,
    [OutputAsFile] bit NULL,
    [OutputPerPagebreak] bit NULL,
    [OutputToHtml] bit NULL,
    [SendMail] bit NULL,
    [Columns] int NULL,
    [HTMLSettings] int NULL,
    [eMailClient] int NULL,
    [MailFormat] int NULL,
    [LastUsedDate] datetime NULL
)
GO
USE [Invest History]
GO
CREATE TABLE [dbo].[History] (
    [Symbol] nvarchar(255) NOT NULL,
    [RateDate] datetime NOT NULL,
    [Rate] decimal(18,6) NOT NULL,
    [Calculated] bit NULL,
    [Volume] decimal(18,2) NULL,
    [Source] nvarchar(255) NULL,
    [Module] nvarchar(255) NULL,
    [RecordDate] datetime NULL,
    [ChangeDate] datetime NULL,
    PRIMARY KEY ([Symbol], [RateDate])
)
GO
CREATE FUNCTION [dbo].[fn_HistoricRate](@Symbol nvarchar(255), @RateDate datetime, @Module nvarchar(255))
RETURNS decimal(18,6) AS
BEGIN
    -- The last rate on or before the date, of the module when one is given; the base currency is 1.
    RETURN COALESCE((SELECT TOP 1 Rate FROM History WHERE Symbol = @Symbol AND RateDate <= @RateDate
                     AND (COALESCE(@Module, '') = '' OR Module = @Module) ORDER BY RateDate DESC),
                    CASE WHEN @Symbol = (SELECT TOP 1 BaseCurrency FROM GeneralSetup) THEN 1 END)
END
GO
CREATE FUNCTION [dbo].[fn_CurrencyDivide](@Currency nvarchar(255))
RETURNS int AS
BEGIN
    -- Currency2.Divide of the currency (a rate quoted per 100 units has 100); 1 when none is set.
    RETURN COALESCE(NULLIF((SELECT TOP 1 Divide FROM Currency2 WHERE Code = @Currency), 0), 1)
END
GO
CREATE TABLE [dbo].[CorporateActions] (
    [Module] nvarchar(255) NULL,
    [CADate] datetime NULL,
    [PayDate] datetime NULL,
    [CAType] nvarchar(255) NULL,
    [CAID] bigint NULL,
    [CAOrdinal] int NULL,
    [FromSymbol] nvarchar(255) NULL,
    [ToSymbol] nvarchar(255) NULL,
    [RateFactor] decimal(18,6) NULL,
    [RateChange] decimal(18,6) NULL,
    [FromCurrency] nvarchar(255) NULL,
    [ToCurrency] nvarchar(255) NULL,
    [UserFactor1] decimal(18,6) NULL,
    [UserFactor2] decimal(18,6) NULL,
    [UserFactor3] decimal(18,6) NULL,
    [UserFactor4] decimal(18,6) NULL,
    [NewRate] decimal(18,6) NULL,
    [NewCurrencyRate] decimal(18,6) NULL,
    [RoundingRule] nvarchar(255) NULL,
    [ExpiryDate] datetime NULL,
    [Executed] bit NULL,
    [RoundUpLimit] decimal(18,6) NULL,
    [FromInvestor] nvarchar(255) NULL,
    [ToInvestor] nvarchar(255) NULL,
    [Deactivated] bit NULL,
    [WithholdingTax] decimal(18,6) NULL,
    [ExtraordinaryPayment] bit NULL
)
GO
USE [Invest Ledger]
GO
CREATE TABLE [dbo].[GeneralLedger] (
    [AutoID] bigint IDENTITY(1,1) PRIMARY KEY,
    [TableType] nvarchar(255) NULL,
    [Investor] nvarchar(255) NULL,
    [Text] nvarchar(255) NULL,
    [Portfolio] nvarchar(255) NULL,
    [Broker] nvarchar(255) NULL,
    [Transnumber] bigint NULL,
    [Date] datetime NULL,
    [Voucher] bigint NULL,
    [TransType] int NULL,
    [LedgerAccount] nvarchar(255) NULL,
    [AccountName] nvarchar(255) NULL,
    [Status] nvarchar(255) NULL,
    [Amount] decimal(18,6) NULL,
    [IsSettlement] bit NULL,
    [Symbol] nvarchar(255) NULL,
    [CurrencyAmount] decimal(18,6) NULL,
    [CurrencyCode] nvarchar(255) NULL,
    [InvestmentAccount] nvarchar(255) NULL,
    [Reference] nvarchar(255) NULL,
    [Adviser] nvarchar(255) NULL,
    [StockType] nvarchar(255) NULL,
    [Country] nvarchar(255) NULL,
    [LedgerDate] datetime NULL,
    [Public] bit NULL,
    [ManualVoucher] bit NULL
)
GO
CREATE TABLE [dbo].[Accounts] (
    [AutoID] int IDENTITY(1,1) PRIMARY KEY,
    [LedgerAccount] int NULL,
    [TransType] int NULL,
    [Module] nvarchar(255) NULL,
    [AccountName] nvarchar(255) NULL,
    [Investor] nvarchar(255) NULL,
    [Portfolio] nvarchar(255) NULL,
    [Broker] nvarchar(255) NULL,
    [CurrencyCode] nvarchar(255) NULL,
    [StockType] nvarchar(255) NULL,
    [InvestmentAccount] nvarchar(255) NULL,
    [Country] nvarchar(255) NULL,
    [TableType] nvarchar(255) NULL,
    [DefaultAccount] bit NULL
)
GO
CREATE TABLE [dbo].[Voucher] (
    [VoucherLast] nvarchar(255) NULL,
    [Investor] nvarchar(255) NULL,
    [Portfolio] nvarchar(255) NULL,
    [Module] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[LedgerTransTypes] (
    [AutoID] int IDENTITY(1,1) PRIMARY KEY,
    [Module] nvarchar(255) NULL,
    [TransType] int NULL,
    [NorwegianName] nvarchar(255) NULL,
    [EnglishName] nvarchar(255) NULL
)
GO
USE [Invest Fund]
GO
CREATE FUNCTION [dbo].[fn_HistoricRate](@Symbol nvarchar(255), @RateDate datetime, @Module nvarchar(255))
RETURNS decimal(18,6) AS
BEGIN
    -- The last rate on or before the date, of the module when one is given; the base currency is 1.
    RETURN COALESCE((SELECT TOP 1 Rate FROM History WHERE Symbol = @Symbol AND RateDate <= @RateDate
                     AND (COALESCE(@Module, '') = '' OR Module = @Module) ORDER BY RateDate DESC),
                    CASE WHEN @Symbol = (SELECT TOP 1 BaseCurrency FROM GeneralSetup) THEN 1 END)
END
GO
CREATE FUNCTION [dbo].[fn_CurrencyDivide](@Currency nvarchar(255))
RETURNS int AS
BEGIN
    -- Currency2.Divide of the currency (a rate quoted per 100 units has 100); 1 when none is set.
    RETURN COALESCE(NULLIF((SELECT TOP 1 Divide FROM Currency2 WHERE Code = @Currency), 0), 1)
END
GO
CREATE TABLE [dbo].[Funds] (
    [ShortCode] nvarchar(255) NULL,
    [Type] nvarchar(255) NULL,
    [CompanyNumber] nvarchar(255) NULL,
    [RateCode] nvarchar(255) NULL,
    [Nominal] decimal(18,6) NULL,
    [Partial] bigint NULL,
    [MinimumUnit] decimal(18,6) NULL,
    [MinimumAmount] decimal(18,6) NULL,
    [CurrencyCode] nvarchar(255) NULL,
    [Dealer] nvarchar(255) NULL,
    [Payment] bigint NULL,
    [Reminder] bigint NULL,
    [BankDays] bigint NULL,
    [BrokerageNew] decimal(18,6) NULL,
    [ManagementBrokerageNew] decimal(18,6) NULL,
    [BrokerageOut] decimal(18,6) NULL,
    [ManagementBrokerageOut] decimal(18,6) NULL,
    [BrokerageYear] decimal(18,6) NULL,
    [BrokerageDate] datetime NULL,
    [BrokerageNumberPerYear] decimal(18,6) NULL,
    [DecimalPart] bigint NULL,
    [DecimalRate] bigint NULL,
    [YearRate3112] decimal(18,6) NULL,
    [YearRate0101] decimal(18,6) NULL,
    [Rate] decimal(18,6) NULL,
    [RateDate] datetime NULL,
    [InterestRate] decimal(18,6) NULL,
    [ManagementCode] nvarchar(255) NULL,
    [ManagementCompanyNumber] nvarchar(255) NULL,
    [AttentionPerson] nvarchar(255) NULL,
    [SaleLimit] decimal(18,6) NULL,
    [SaleLimitCharge] decimal(18,6) NULL,
    [SaleLimitBook] decimal(18,6) NULL,
    [SaleLimitAmount] decimal(18,6) NULL,
    [PreformanceFee] decimal(18,6) NULL,
    [InstituteNumber] nvarchar(255) NULL,
    [InstituteType] nvarchar(255) NULL,
    [TypeCode] nvarchar(255) NULL,
    [MimimumOnlyFirstTrans] bigint NULL,
    [AdvancedBrokerage] bit NULL,
    [AdminFeeAmountYear] decimal(18,6) NULL,
    [AdminFeeAmountToday] decimal(18,6) NULL,
    [PreviousRateDate] datetime NULL,
    [InterestAmountYear] decimal(18,6) NULL,
    [InterestAmountToday] decimal(18,6) NULL,
    [PreviousInterestDate] datetime NULL,
    [RiskAmount] decimal(18,6) NULL,
    [RiskDate] datetime NULL,
    [RiskHistory] nvarchar(255) NULL,
    [PerformanceFund] decimal(18,6) NULL,
    [PerformanceTotal] decimal(18,6) NULL,
    [IndexFund] nvarchar(255) NULL,
    [IncDividend] bigint NULL,
    [PreviousDividendDate] datetime NULL,
    [DividendAmountYear] decimal(18,6) NULL,
    [DividendAmountToday] decimal(18,6) NULL,
    [MinimumAccount] nvarchar(255) NULL,
    [DividendAccount] nvarchar(255) NULL,
    [InvestmentAccount] nvarchar(255) NULL,
    [CalculatePerformance] bit NULL,
    [AutoPaymentID] nvarchar(255) NULL,
    [FileName] nvarchar(255) NULL,
    [ExactDate] bigint NULL,
    [TransferAccount] nvarchar(255) NULL,
    [CustodyFeeYear] decimal(18,6) NULL,
    [CustodyFeeAmountYear] decimal(18,6) NULL,
    [CustodyFeeAmountToday] decimal(18,6) NULL,
    [OpenDate] datetime NULL,
    [YearRate] decimal(18,6) NULL,
    [DeferredTax] bit NULL,
    [LossCarryforward] decimal(18,6) NULL,
    [TaxOnProfitPercent] decimal(18,6) NULL,
    [AccruedPreviousDate] bigint NULL,
    [ExportToCustodian] nvarchar(255) NULL,
    [LastExportDate] datetime NULL,
    [IsFundManager] bit NULL,
    [FundClassification] nvarchar(255) NULL,
    [SendMailToExchange] bit NULL,
    [MappingID] nvarchar(255) NULL,
    [CID] nvarchar(255) NULL,
    [MailSubject] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[ShareClass] (
    [FundCode] nvarchar(255) NULL,
    [ShareClassCode] nvarchar(255) NULL,
    [ShareClassName] nvarchar(255) NULL,
    [MinimumAmount] decimal(18,6) NULL,
    [IncludeInvestedAmount] decimal(18,6) NULL,
    [FallBehindShareClassCode] nvarchar(255) NULL,
    [ExceedShareClassCode] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[Transactions] (
    [RecordType] nvarchar(255) NULL,
    [Rest] decimal(18,6) NULL,
    [OpenedNumber] decimal(18,6) NULL,
    [CurrencyTrade] nvarchar(3) NULL,
    [Transnumber] bigint NULL,
    [FundCode] nvarchar(255) NULL,
    [TransType] nvarchar(255) NULL,
    [Investor] nvarchar(255) NULL,
    [Dealer] nvarchar(255) NULL,
    [Reference] nvarchar(255) NULL,
    [DealDate] datetime NULL,
    [SettlementDate] datetime NULL,
    [UnitNumber] decimal(18,6) NULL,
    [BlockedUnits] decimal(18,6) NULL,
    [BlockedDescription] nvarchar(255) NULL,
    [Rate] decimal(18,6) NULL,
    [IncInterest] decimal(18,6) NULL,
    [IncDividend] decimal(18,6) NULL,
    [Correction] decimal(18,6) NULL,
    [Value] decimal(18,6) NULL,
    [Cost] decimal(18,6) NULL,
    [BankCost] decimal(18,6) NULL,
    [TotalAmount] decimal(18,6) NULL,
    [Description] nvarchar(255) NULL,
    [BankAccount] nvarchar(255) NULL,
    [Paid] bigint NULL,
    [DealerAmount] decimal(18,6) NULL,
    [DealerPaid] bigint NULL,
    [GeneralLedgerVoucher] nvarchar(255) NULL,
    [DealerCharge] decimal(18,6) NULL,
    [ManagementCharge] decimal(18,6) NULL,
    [FundCharge] decimal(18,6) NULL,
    [PerformanceCharge] decimal(18,6) NULL,
    [Printed] bigint NULL,
    [PrintedBookKeeping] bigint NULL,
    [CurrencyRate] decimal(18,6) NULL,
    [BuyRate] decimal(18,6) NULL,
    [BuyCurrencyRate] decimal(18,6) NULL,
    [BuyBrokerage] decimal(18,6) NULL,
    [Allotment] bigint NULL,
    [Reinvested] bigint NULL,
    [TotalHoldingsInFund] decimal(18,6) NULL,
    [Approved] bigint NULL,
    [Adviser] nvarchar(255) NULL,
    [ImportCode] nvarchar(255) NULL,
    [ChangeDate] datetime NULL,
    [RecordDate] datetime NULL,
    [DealTime] datetime NULL,
    [GeneralLedgerVoucher2] nvarchar(255) NULL,
    [PayCurrencyRate] decimal(18,6) NULL,
    [Heritage] bigint NULL,
    [OriginalRate] decimal(18,6) NULL,
    [Status] nvarchar(255) NULL,
    [HeritageType] nvarchar(255) NULL,
    [HeritageBuyTransnumber] bigint NULL,
    [OriginalBuyDate] datetime NULL,
    [OriginalBuyCost] decimal(18,6) NULL,
    [OriginalBuyCurrencyRate] decimal(18,6) NULL,
    [Portfolio] nvarchar(255) NULL,
    [FixedUnits] bit NULL,
    [FixedCost] bit NULL,
    [FixedAmount] bit NULL
)
GO
CREATE TABLE [dbo].[Sales] (
    [TransnumberSale] bigint NULL,
    [TransnumberBuy] bigint NULL,
    [DealDate] datetime NULL,
    [UnitNumber] decimal(18,6) NULL,
    [TaxRegulation3] decimal(18,6) NULL,
    [ChangeDate] datetime NULL,
    [RecordDate] datetime NULL
)
GO
CREATE TABLE [dbo].[FundTransactions] (
    [RecordType] nvarchar(255) NULL,
    [Transnumber] bigint NULL,
    [FundCode] nvarchar(255) NULL,
    [Paid] bit NULL,
    [Amount] decimal(18,6) NULL,
    [Counterpart] nvarchar(255) NULL,
    [DealDate] datetime NULL,
    [SettlementDate] datetime NULL,
    [PaymentType] nvarchar(255) NULL,
    [Decription] nvarchar(255) NULL,
    [Category] nvarchar(255) NULL,
    [CurrencyCode] nvarchar(255) NULL,
    [CurrencyRate] decimal(18,6) NULL,
    [Status] nvarchar(255) NULL,
    [GeneralLedgerVoucher] nvarchar(255) NULL,
    [GeneralLedgerVoucher2] nvarchar(255) NULL,
    [Include] bit NULL,
    [Approved] bit NULL,
    [Adviser] nvarchar(255) NULL,
    [InvestmentAccount] nvarchar(255) NULL,
    [PayCurrencyRate] decimal(18,6) NULL,
    [UserDefinedType] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[NAVCalculation] (
    [FundCode] nvarchar(255) NULL,
    [NAVDate] datetime NULL,
    [CostPrice] decimal(18,6) NULL,
    [PaidSecurityInterest] decimal(18,6) NULL,
    [UnrealizedResult] decimal(18,6) NULL,
    [AccruedBondsEnd] decimal(18,6) NULL,
    [AccruedBondsStart] decimal(18,6) NULL,
    [PortfolioValue] decimal(18,6) NULL,
    [Cash] decimal(18,6) NULL,
    [AccruedMoneyToLastNAV] decimal(18,6) NULL,
    [AccruedMoneyFromLastNAV] decimal(18,6) NULL,
    [ReceivableSecurities] decimal(18,6) NULL,
    [ReceivableFund] decimal(18,6) NULL,
    [ReceivableShareholder] decimal(18,6) NULL,
    [ReceivableCash] decimal(18,6) NULL,
    [LiabilitiesSecurities] decimal(18,6) NULL,
    [LiabilitiesFund] decimal(18,6) NULL,
    [LiabilitiesShareholder] decimal(18,6) NULL,
    [LiabilitiesCash] decimal(18,6) NULL,
    [SubscriptionChargeThisYear] decimal(18,6) NULL,
    [AdministrationFeeToLastNAV] decimal(18,6) NULL,
    [AdministrationFeeFromLastNAV] decimal(18,6) NULL,
    [CustodyFeeToLastNAV] decimal(18,6) NULL,
    [CustodyFeeFromLastNAV] decimal(18,6) NULL,
    [DeferredTaxToLastNAV] decimal(18,6) NULL,
    [DeferredTaxFromLastNAV] decimal(18,6) NULL,
    [TotalFundValue] decimal(18,6) NULL,
    [NumberOfUnits] decimal(18,6) NULL,
    [ValuePerUnit] decimal(18,6) NULL,
    [SubscriptionRate] decimal(18,6) NULL,
    [RedemptionRate] decimal(18,6) NULL,
    [InterestDividendPerUnit] decimal(18,6) NULL,
    [PaidShareholderInterest] decimal(18,6) NULL,
    [CapitalizedFundInterest] decimal(18,6) NULL,
    [CapitalizedBankInterest] decimal(18,6) NULL,
    [CapitalizedFundFee] decimal(18,6) NULL,
    [CapitalizedAdminFee] decimal(18,6) NULL,
    [CapitalizedCost] decimal(18,6) NULL,
    [CapitalizedTax] decimal(18,6) NULL,
    [TotalFundTransAmountBaseThisYear] decimal(18,6) NULL,
    [IncludedNAVInterest] decimal(18,6) NULL,
    [RealizedResult] decimal(18,6) NULL,
    [Adviser] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[DailyFee] (
    [RecordType] nvarchar(255) NULL,
    [FundCode] nvarchar(255) NULL,
    [FeeDate] datetime NULL,
    [FeeCode] nvarchar(255) NULL,
    [Amount] decimal(18,6) NULL,
    [AmountPerUnit] decimal(18,6) NULL,
    [NumberOfUnits] decimal(18,6) NULL,
    [ChangeCode] nvarchar(255) NULL
)
GO
CREATE TABLE [dbo].[Dealer] (
    [ShortCode] nvarchar(255) NULL,
    [IncNewCharge] decimal(18,6) NULL,
    [IncOutCharge] decimal(18,6) NULL,
    [IncYearCharge] decimal(18,6) NULL,
    [IncNewBook] decimal(18,6) NULL,
    [IncOutBook] decimal(18,6) NULL,
    [IncYearBook] decimal(18,6) NULL
)
GO
CREATE TABLE [dbo].[UserSetup] (
    [FundTransnumber] bigint NULL,
    [DealsTransnumber] bigint NULL
)
GO
CREATE TABLE [dbo].[DailyInterest] (
    [RecordType] nvarchar(255) NULL,
    [FundCode] nvarchar(255) NULL,
    [InterestDate] datetime NULL,
    [InterestAmount] decimal(18,6) NULL,
    [BankAccount] nvarchar(255) NULL,
    [CurrencyCode] nvarchar(255) NULL,
    [ChangeCode] nvarchar(255) NULL,
    [InterestAmountBase] decimal(18,6) NULL,
    [MarketCurrencyRate] decimal(18,6) NULL
)
GO
