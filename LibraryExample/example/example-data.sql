-- Example rows for the library example: a base currency and two others (SEK quoted per 100), three instruments,
-- trades of one investor, and a few days of prices.
USE [Invest Service]
GO
INSERT INTO Options (BaseCurrency, UseReplicatedData) VALUES ('NOK', 1);
INSERT INTO GeneralSetup (Company, BaseCurrency, BaseLanguage, BaseCountry, LastTransnumber) VALUES ('Example Asset Management', 'NOK', 'English', 'Norway', 0);
INSERT INTO Currency2 (Code, Description, Divide, LinkType) VALUES ('NOK', 'Norske kroner', 1, '');
INSERT INTO Currency2 (Code, Description, Divide, LinkType) VALUES ('USD', 'US dollar', 1, '');
INSERT INTO Currency2 (Code, Description, Divide, LinkType) VALUES ('SEK', 'Svenske kroner', 100, '');
INSERT INTO CountryCodes (Country, StockCode, CurrencyCode, ISOCode, YahooCode) VALUES ('Norway', 'NO', 'NOK', 'NOR', 'OL');
INSERT INTO CountryCodes (Country, StockCode, CurrencyCode, ISOCode, YahooCode) VALUES ('United States', 'US', 'USD', 'USA', '');
GO
USE [Invest Total]
GO
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, ExchangeCode, CalculationFactor, Sector)
VALUES ('EQNR', 'Equinor', 'NO0010096985', 'NOK', 'Norway', 'Stocks', 'XOSL', 1, 'Energy');
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, ExchangeCode, CalculationFactor, Sector)
VALUES ('AAPL', 'Apple', 'US0378331005', 'USD', 'United States', 'Stocks', 'XNAS', 1, 'Technology');
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, ExchangeCode, CalculationFactor, Sector)
VALUES ('NHY', 'Norsk Hydro', 'NO0005052605', 'NOK', 'Norway', 'Stocks', 'XOSL', 1, 'Materials');
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, Expenses, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)
VALUES (1, 'EQNR', 'INV1', 'P1', 'BRK', '20241002', 100, 100, 250, 0, 'NOK', 1, 1, 'Buy', 'Buy', 0);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, Expenses, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)
VALUES (2, 'AAPL', 'INV1', 'P1', 'BRK', '20241002', 10, 6, 220, 0, 'USD', 10.5, 10.5, 'Buy', 'Buy', 0);
-- A sale of 4 AAPL matched against the buy, and a dividend on EQNR.
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, RateBuy, Expenses, ExpensesBuy, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, ClosedNumber, OpenedNumber)
VALUES (7, 'AAPL', 'INV1', 'P1', 'BRK', '20241115', -4, -4, 240, 220, 0, 0, 'USD', 11, 10.5, 'Sale', 'Sale', -1000, -4, 0);
INSERT INTO ProTransLink (Transnumber, TransnumberBuy, TradeDate, Number, TransLinkType) VALUES (7, 2, '20241002', 4, 'FIFO-INV-INT');
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, Number, Rate, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)
VALUES (8, 'EQNR', 'INV1', 'P1', '20241120', 100, 3.5, 'NOK', 1, 1, 'Dividend', 'Sale', -999);
GO
USE [Invest History]
GO
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('EQNR', '20241227', 268.4, 'Manual', 'STOCKS');
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('EQNR', '20241230', 270.5, 'Manual', 'STOCKS');
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('AAPL', '20241230', 252.2, 'Manual', 'STOCKS');
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('NHY', '20241230', 70.1, 'Manual', 'STOCKS');
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('USD', '20241230', 11.35, 'Manual', 'FOREX');
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('SEK', '20241230', 103.2, 'Manual', 'FOREX');
GO
USE [Invest Total]
GO
INSERT INTO Instruments (Symbol, SymbolName, CurrencyCode, Module, Owner, Issuer, DefaultPortfolio, AssetClass, CalculationFactor, OriginalInterest, InterestCalculate)
VALUES ('NOK-1', 'INV1 NOK account', 'NOK', 'Money', 'INV1', 'Bank', 'CASH', 'Cash', 1, 3.65, '365');
INSERT INTO Instruments (Symbol, SymbolName, CurrencyCode, Module, Owner, Issuer, DefaultPortfolio, AssetClass, CalculationFactor, OriginalInterest, InterestCalculate)
VALUES ('USD-1', 'INV1 USD account', 'USD', 'Money', 'INV1', 'Bank', 'CASH', 'Cash', 1, 1, '360');
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, PayDate, Number, PaidAmount, Rate, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, Paid, TextField)
VALUES (3, 'NOK-1', 'INV1', 'P1', '20240930', '20240930', 100000, 100000, 1, 'NOK', 1, 1, 'Manual', 'Deposits', 0, 1, 'Deposit');
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, PayDate, Number, PaidAmount, Rate, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, Paid, TextField, SourceTransnumber)
VALUES (4, 'NOK-1', 'INV1', 'P1', '20241002', '20241004', -25000, -25000, 1, 'NOK', 1, 1, 'Buy', 'Deposits', 0, 1, 'Buy EQNR', 1);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, PayDate, Number, PaidAmount, Rate, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, Paid, TextField)
VALUES (5, 'USD-1', 'INV1', 'P1', '20240930', '20240930', 5000, 5000, 1, 'USD', 10.5, 10.5, 'Manual', 'Deposits', 0, 1, 'Deposit');
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, PayDate, Number, PaidAmount, Rate, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, Paid, TextField, SourceTransnumber)
VALUES (6, 'USD-1', 'INV1', 'P1', '20241002', '20241004', -2200, -2200, 1, 'USD', 10.5, 10.5, 'Buy', 'Deposits', 0, 1, 'Buy AAPL', 2);
GO
USE [Invest Service]
GO
INSERT INTO ModuleSetup (Module, DefaultPortfolio, DaysToSettlement, UseOfPaid, EstimateExpenses, ExpensesPercent, FixedExpenses, MinimumExpenses, AverageValues)
VALUES ('Stocks', 'P1', 2, 0, 'Estimate from Broker', 0.1, 0, 50, 0);
INSERT INTO ModuleSetup (Module, DefaultPortfolio, DaysToSettlement, UseOfPaid, EstimateExpenses, ExpensesPercent, FixedExpenses, MinimumExpenses, AverageValues)
VALUES ('Bonds', 'P1', 3, 0, '', 0.05, 0, 0, 0);
INSERT INTO ModuleSetup (Module, DefaultPortfolio, DaysToSettlement, UseOfPaid, EstimateExpenses, ExpensesPercent, FixedExpenses, MinimumExpenses, AverageValues)
VALUES ('Money', 'P1', 0, 0, '', 0, 0, 0, 0);
INSERT INTO Address (ShortCode, Name, Country, DefaultPortfolio, InvestorGroup, BrokeragePercent, FixedBrokerage, MinimumBrokerage)
VALUES ('INV1', 'Ola Investor', 'Norway', 'P1', 'G1', 0, 0, 0);
INSERT INTO Address (ShortCode, Name, Country, DefaultPortfolio, InvestorGroup, BrokeragePercent, FixedBrokerage, MinimumBrokerage)
VALUES ('INV2', 'Kari Investor', 'Norway', 'P2', 'G1', 0, 0, 0);
INSERT INTO Address (ShortCode, Name, Country, BrokeragePercent, FixedBrokerage, MinimumBrokerage)
VALUES ('BRK', 'Example Securities', 'Norway', 0.05, 29, 99);
GO
USE [Invest Total]
GO
INSERT INTO PublicHolidays (Country, HolidaysDate, Name) VALUES ('Norway', '20241225', 'Christmas Day');
INSERT INTO PublicHolidays (Country, HolidaysDate, Name) VALUES ('Norway', '20241226', 'Boxing Day');
GO
-- Set-up registers: portfolios, categories, markets, a piece of GICS in two languages, the performance queue.
USE [Invest Service]
GO
UPDATE GeneralSetup SET DefaultPortfolio = 'P0', NextPortfolioCode = 10000, InsertPortfolioNumber = 1;
INSERT INTO Portfolio (Code, Name, Owner, PortfolioType) VALUES ('P1', 'INV1 main', 'INV1', '');
INSERT INTO Portfolio (Code, Name, Owner, PortfolioType) VALUES ('P2', 'INV2 main', 'INV2', '');
INSERT INTO Category (Category, Description, CategoryGroup) VALUES ('Growth', 'Growth stocks', '');
INSERT INTO Category (Category, Description, CategoryGroup) VALUES ('Value', 'Value stocks', 'Style');
INSERT INTO Category (Category, Description, CategoryGroup) VALUES ('Nordic', 'Nordic markets', 'Region');
INSERT INTO People (FirstName, LastName, EmailAddress) VALUES ('Ola', 'Hansen', 'ola@example.com');
GO
USE [Invest Total]
GO
UPDATE Instruments SET DefaultPortfolio = 'P3' WHERE Symbol = 'EQNR';
INSERT INTO Markets (MIC, OperatingMIC, Description, Country, CountryCode, City) VALUES ('XOSL', 'XOSL', 'Oslo Bors', 'NORWAY', 'NO', 'OSLO');
INSERT INTO Markets (MIC, OperatingMIC, Description, Country, CountryCode, City) VALUES ('XOAS', 'XOSL', 'Euronext Expand Oslo', 'NORWAY', 'NO', 'OSLO');
INSERT INTO Markets (MIC, OperatingMIC, Description, Country, CountryCode, City) VALUES ('XNAS', 'XNAS', 'Nasdaq', 'UNITED STATES OF AMERICA', 'US', 'NEW YORK');
INSERT INTO GICSMap (SectorId, SectorName, IndustryGroupId, IndustryGroupName, IndustryId, IndustryName, SubIndustryId, SubIndustryName, SubIndustryDescription)
VALUES ('40', 'Financials', '4010', 'Banks', '401010', 'Banks', '40101010', 'Diversified Banks', 'Large banks with a national footprint');
INSERT INTO GICSMap (SectorId, SectorName, IndustryGroupId, IndustryGroupName, IndustryId, IndustryName, SubIndustryId, SubIndustryName, SubIndustryDescription)
VALUES ('40', 'Financials', '4010', 'Banks', '401010', 'Banks', '40101015', 'Regional Banks', 'Banks with regional operations');
INSERT INTO GICSMap (SectorId, SectorName, IndustryGroupId, IndustryGroupName, IndustryId, IndustryName, SubIndustryId, SubIndustryName, SubIndustryDescription)
VALUES ('10', 'Energy', '1010', 'Energy', '101020', 'Oil, Gas & Consumable Fuels', '10102010', 'Integrated Oil & Gas', 'Integrated oil companies');
INSERT INTO GICSMapNorwegian (SectorId, SectorName, IndustryGroupId, IndustryGroupName, IndustryId, IndustryName, SubIndustryId, SubIndustryName, SubIndustryDescription)
VALUES ('40', 'Finans', '4010', 'Banker', '401010', 'Banker', '40101015', 'Regionale banker', 'Banker med regional virksomhet');
INSERT INTO PerformanceProcess (Criteria, FromDate, ToDate, ReportDate, ChangeDate) VALUES ('Investor=''INV1''', '20240101', '20241231', '20241231', '20241231');
INSERT INTO PendingEvents (Investor, Symbol, FromDate, EventType, ExecutionCode, CurrencyCode, Source) VALUES ('INV1', 'EQNR', '20241120', 'Dividend', 'New', 'NOK', 'CA');
INSERT INTO PendingEvents (Investor, Symbol, FromDate, EventType, ExecutionCode, CurrencyCode, Source) VALUES ('INV1', 'AAPL', '20241115', 'Trade', 'Done', 'USD', 'Trade');
GO
-- The chart of accounts: a ledger account per module and transaction type (1 asset, 2/3 realised profit/loss,
-- 4 brokerage, 5/6 agio/disagio, 7 dividend, 8 balance, 9 bank, 10/11 liabilities/receivable, 12 withholding tax), US
-- holdings on an account of their own.
USE [Invest Ledger]
GO
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName, DefaultAccount) VALUES (1500, 1, 'Stocks', 'Shares', 1);
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName, CurrencyCode) VALUES (1510, 1, 'Stocks', 'Shares in USD', 'USD');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (8000, 2, 'Stocks', 'Realised profit');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (8100, 3, 'Stocks', 'Realised loss');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (7770, 4, 'Stocks', 'Brokerage');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (8050, 5, 'Stocks', 'Agio');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (8150, 6, 'Stocks', 'Disagio');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (8070, 7, 'Stocks', 'Dividend');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (1920, 9, 'Stocks', 'Bank');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (2400, 10, 'Stocks', 'Liabilities');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (1530, 11, 'Stocks', 'Receivable');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (7780, 12, 'Stocks', 'Withholding tax');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (8060, 15, 'Stocks', 'Settlement agio');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (8160, 16, 'Stocks', 'Settlement disagio');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (1930, 8, 'Money', 'Deposit accounts');
INSERT INTO Accounts (LedgerAccount, TransType, Module, AccountName) VALUES (1920, 9, 'Money', 'Bank');
GO
USE [Invest Service]
GO
INSERT INTO ModuleSetup (Module, DefaultPortfolio, DaysToSettlement, UseOfPaid, EstimateExpenses, ExpensesPercent, FixedExpenses, MinimumExpenses, AverageValues)
VALUES ('Fund', 'P1', 2, 0, '', 0, 0, 0, 0);
INSERT INTO ModuleSetup (Module, DefaultPortfolio, DaysToSettlement, UseOfPaid, EstimateExpenses, ExpensesPercent, FixedExpenses, MinimumExpenses, AverageValues)
VALUES ('Derivat', 'P1', 2, 0, '', 0, 0, 0, 0);
GO
-- A second investor with its own portfolio, for allocation and rebalancing; INV1 follows model portfolio 1 and
-- INV2's portfolio P2 model portfolio 2; report dates for the positions view.
USE [Invest Service]
GO
UPDATE Address SET ModelPortfolioId = 1 WHERE ShortCode = 'INV1';
UPDATE Portfolio SET ModelPortfolioId = 2 WHERE Code = 'P2';
GO
USE [Invest Total]
GO
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, Expenses, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)
VALUES (20, 'EQNR', 'INV2', 'P2', 'BRK', '20241001', 300, 300, 245, 0, 'NOK', 1, 1, 'Buy', 'Buy', 0);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, Expenses, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)
VALUES (21, 'NHY', 'INV2', 'P2', 'BRK', '20241001', 500, 500, 65, 0, 'NOK', 1, 1, 'Buy', 'Buy', 0);
INSERT INTO Account (InvestmentAccount, Creditor, CurrencyAccount, Balance) VALUES ('NOK-1', 'INV1', 'NOK', 75000);
INSERT INTO ReportDates (ReportDate) VALUES ('20241230');
INSERT INTO ReportDates (ReportDate) VALUES ('20241231');
GO
-- A five per cent bullet bond paying twice a year (ACT/365), with its events registered, held by INV1 and INV2.
USE [Invest Total]
GO
INSERT INTO Instruments (Symbol, SymbolName, CurrencyCode, Country, Module, AssetClass, CalculationFactor, OpenDate, ExpiryDate, FirstInterest, FirstInstalment,
  NominalAmount, TypeAccount, TermOfBalance, TermOfInterest, OriginalInterest, InterestCalculate, BuyInterestCalculate, ClosePrice, YieldDurationCalc,
  DaysInterestPay, DaysAmortization, ConstantYield, ConstantDuration)
VALUES ('NOR27', 'Norwegian bond 2027', 'NOK', 'Norway', 'Bonds', 'Fixed Income', 1, '20240115', '20270115', '20240715', '20270115',
  1000, 'Bullet loan', 1, 2, 5, '365/365', '365/365', 100, 'YTM', 0, 0, 4.5, 2);
INSERT INTO BondsEvent (Symbol, EventDate, Instalment, InterestRate, InterestPay, NewInterest) VALUES ('NOR27', '20240715', 0, 5, 1, 0);
INSERT INTO BondsEvent (Symbol, EventDate, Instalment, InterestRate, InterestPay, NewInterest) VALUES ('NOR27', '20250115', 0, 5, 1, 0);
INSERT INTO BondsEvent (Symbol, EventDate, Instalment, InterestRate, InterestPay, NewInterest) VALUES ('NOR27', '20250715', 0, 5, 1, 0);
INSERT INTO BondsEvent (Symbol, EventDate, Instalment, InterestRate, InterestPay, NewInterest) VALUES ('NOR27', '20260115', 0, 5, 1, 0);
INSERT INTO BondsEvent (Symbol, EventDate, Instalment, InterestRate, InterestPay, NewInterest) VALUES ('NOR27', '20260715', 0, 5, 1, 0);
INSERT INTO BondsEvent (Symbol, EventDate, Instalment, InterestRate, InterestPay, NewInterest) VALUES ('NOR27', '20270115', 1000, 5, 1, 0);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, Expenses, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)
VALUES (30, 'NOR27', 'INV1', 'P1', 'BRK', '20240301', 100000, 100000, 99.5, 0, 'NOK', 1, 1, 'Buy', 'Buy', 0);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, Expenses, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)
VALUES (31, 'NOR27', 'INV2', 'P2', 'BRK', '20240301', 50000, 50000, 99.5, 0, 'NOK', 1, 1, 'Buy', 'Buy', 0);
GO
USE [Invest History]
GO
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('NOR27', '20241230', 101.5, 'Manual', 'BONDS');
GO
-- An instrument nobody holds.
USE [Invest Total]
GO
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, ExchangeCode, CalculationFactor, Sector)
VALUES ('TEL', 'Telenor', 'NO0010063308', 'NOK', 'Norway', 'Stocks', 'XOSL', 1, 'Telecom');
GO
USE [Invest History]
GO
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('TEL', '20241230', 128.9, 'Manual', 'STOCKS');
GO
-- A fund FUND1: its portfolio is held in Total under the investor FUND1 (EQNR and a cash account), its shareholders
-- INV1 and INV2 subscribed units and INV1 redeemed some; a share class, a dealer, a fund deal, the export of NAV
-- rates to the custodian and the mail account (the example's fake SMTP server on 127.0.0.1).
USE [Invest Fund]
GO
INSERT INTO Funds (ShortCode, CurrencyCode, Dealer, Rate, RateDate, OpenDate, InvestmentAccount, ExportToCustodian, SendMailToExchange, MailSubject, CID,
  MappingID, InstituteNumber, Nominal, BrokerageNew, BrokerageOut)
VALUES ('FUND1', 'NOK', 'DLR', 100, '20241201', '20241201', 'FUND-NOK', 'DNB', 1, 'FUND1-NAV', 'C123', 'SRNED', 'NO0000000001', 100, 1, 0.5);
INSERT INTO ShareClass (FundCode, ShareClassCode) VALUES ('FUND1', 'A');
INSERT INTO ShareClass (FundCode, ShareClassCode) VALUES ('FUND1', 'B');
INSERT INTO Dealer (ShortCode, IncNewCharge, IncOutCharge, IncYearCharge) VALUES ('DLR', 0.5, 0, 0.1);
INSERT INTO FundTransactions (Transnumber, FundCode, PaymentType, DealDate, SettlementDate, Amount, Decription, CurrencyCode, CurrencyRate) VALUES (800001, 'FUND1', 'Fee', '20241210', '20241231', -250, 'Custody fee', 'NOK', 1);
INSERT INTO Transactions (Transnumber, FundCode, TransType, Investor, Dealer, DealDate, SettlementDate, UnitNumber, Rate, Cost, TotalAmount, CurrencyRate, CurrencyTrade, Rest, OpenedNumber, Portfolio)
VALUES (700001, 'FUND1', 'BUY', 'INV1', 'DLR', '20241201', '20241203', 1000, 100, 50, 100050, 1, 'NOK', 1000, 1000, 'A');
INSERT INTO Transactions (Transnumber, FundCode, TransType, Investor, Dealer, DealDate, SettlementDate, UnitNumber, Rate, Cost, TotalAmount, CurrencyRate, CurrencyTrade, Rest, OpenedNumber, Portfolio)
VALUES (700002, 'FUND1', 'BUY', 'INV2', 'DLR', '20241201', '20241203', 500, 100, 25, 50025, 1, 'NOK', 500, 500, 'A');
INSERT INTO Transactions (Transnumber, FundCode, TransType, Investor, Dealer, DealDate, SettlementDate, UnitNumber, Rate, Cost, TotalAmount, CurrencyRate, CurrencyTrade, Rest, OpenedNumber, Portfolio)
VALUES (700003, 'FUND1', 'SELL', 'INV1', 'DLR', '20241220', '20250105', 200, 104, 0, 20800, 1, 'NOK', 200, 0, 'A');
INSERT INTO UserSetup (FundTransnumber, DealsTransnumber) VALUES (800001, 700003);
GO
USE [Invest Service]
GO
UPDATE FundSetup SET AmountPrecision = 2;
UPDATE Address SET FeeDate = '20231231' WHERE ShortCode IN ('INV1', 'INV2');
INSERT INTO FundSetup (AmountPrecision, RatePrecision) SELECT 2, 4 WHERE NOT EXISTS (SELECT 1 FROM FundSetup);
INSERT INTO Address (ShortCode, Name, Country, DefaultPortfolio) VALUES ('FUND1', 'Example Equity Fund', 'Norway', 'F1');
INSERT INTO Address (ShortCode, Name, EMail) VALUES ('FUNDUPDATE', 'Exchange fund updates', 'fundupdate@example.com');
INSERT INTO Address (ShortCode, Name, EMail) VALUES ('FUNDHISTUPDATE', 'Exchange historic fund updates', 'fundhistupdate@example.com');
INSERT INTO MailSettings (AccountName, FromName, SMTPHost, Port, TLS, AsHTML, DefaultAccount, UseInstalledMailClient) VALUES ('NAV', 'nav@example.com', '127.0.0.1', 2525, 0, 0, 1, 0);
INSERT INTO GeneralExportHeader (ExportName, FileName, Separator, SQLString, Module, DateField, IncludeHeader, FileHeader, ExportGroup, Investor)
VALUES ('NAV rates', 'nav-rates.txt', ';', 'SELECT Symbol, RateDate, Rate FROM History', 'History', 'RateDate', 1, 'SYMBOL;DATE;NAV', 'DNB DEPOT', '');
INSERT INTO GeneralExportLines (ExportName, FieldNumber, FieldName, FieldType, FieldSize) VALUES ('NAV rates', 1, 'Symbol', 'Text', 0);
INSERT INTO GeneralExportLines (ExportName, FieldNumber, FieldName, FieldType, FieldSize, Format) VALUES ('NAV rates', 2, 'RateDate', 'Date', 0, 'yyyyMMdd');
INSERT INTO GeneralExportLines (ExportName, FieldNumber, FieldName, FieldType, FieldSize, Format) VALUES ('NAV rates', 3, 'Rate', 'Number', 0, '0.0000');
GO
USE [Invest Total]
GO
INSERT INTO Instruments (Symbol, SymbolName, CurrencyCode, Module, Owner, Issuer, DefaultPortfolio, AssetClass, CalculationFactor, OriginalInterest, InterestCalculate)
VALUES ('FUND-NOK', 'FUND1 NOK account', 'NOK', 'Money', 'FUND1', 'Bank', 'CASH', 'Cash', 1, 2, '365');
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, Expenses, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)
VALUES (40, 'EQNR', 'FUND1', 'F1', 'BRK', '20241202', 400, 400, 250, 0, 'NOK', 1, 1, 'Buy', 'Buy', 0);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, PayDate, Number, PaidAmount, Rate, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, Paid, TextField)
VALUES (41, 'FUND-NOK', 'FUND1', 'F1', '20241202', '20241202', 50075, 50075, 1, 'NOK', 1, 1, 'Manual', 'Deposits', 0, 1, 'Subscriptions less the EQNR buy');
GO
