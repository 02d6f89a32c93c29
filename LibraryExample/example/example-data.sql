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
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, Broker, TradeDate, Number, Rest, Rate, RateBuy, Expenses, ExpensesBuy, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, ClosedNumber)
VALUES (7, 'AAPL', 'INV1', 'P1', 'BRK', '20241115', -4, -4, 240, 220, 0, 0, 'USD', 11, 10.5, 'Sale', 'Sale', -1000, -4);
INSERT INTO ProTransLink (Transnumber, TransnumberBuy, TradeDate, Number, TransLinkType) VALUES (7, 2, '20241002', 4, 'FIFO-INV-INT');
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, Number, Rate, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)
VALUES (8, 'EQNR', 'INV1', 'P1', '20241120', 100, 3.5, 'NOK', 1, 1, 'Dividend', 'Buy', -999);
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
VALUES ('NOK-1', 'INV1 NOK account', 'NOK', 'Money', 'INV1', 'Bank', 'P1', 'Cash', 1, 3.65, '365');
INSERT INTO Instruments (Symbol, SymbolName, CurrencyCode, Module, Owner, Issuer, DefaultPortfolio, AssetClass, CalculationFactor, OriginalInterest, InterestCalculate)
VALUES ('USD-1', 'INV1 USD account', 'USD', 'Money', 'INV1', 'Bank', 'P1', 'Cash', 1, 1, '360');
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
