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
    [ShortCode] nvarchar(255) NULL,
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
