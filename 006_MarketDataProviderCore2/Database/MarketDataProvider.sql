-- The databases, tables and columns that MarketDataProvider reads and writes, in their plainest form.
-- Run with sqlcmd -v Prefix="Invest" -i MarketDataProvider.sql, or by the SQL Server stand-in (stubs/SqlServer),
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
    [LastRate] decimal(18,6) NULL,
    [RateDate] datetime NULL,
    [ESGScore] float NULL,
    [EnvironmentScore] float NULL,
    [SocialScore] float NULL,
    [GovernanceScore] float NULL,
    [ControversyLevel] float NULL
)
GO
CREATE TABLE [dbo].[Transactions] (
    [Transnumber] int IDENTITY(1,1) PRIMARY KEY,
    [Symbol] nvarchar(255) NULL,
    [Module] nvarchar(255) NULL,
    [Investor] nvarchar(255) NULL,
    [TradeDate] datetime NULL,
    [Number] decimal(18,6) NULL,
    [TransnumberBuy] int NULL
)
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
USE [Invest Service]
GO
CREATE TABLE [dbo].[Options] (
    [BaseCurrency] nvarchar(3) NULL,
    [UseReplicatedData] bit NULL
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
