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
VALUES (3, 'NOK-1', 'INV1', 'P1', '20240930', '20240930', 100000, 100000, 1, 'NOK', 1, 1, 'Deposit', 'Deposits', 0, 1, 'Deposit');
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, PayDate, Number, PaidAmount, Rate, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, Paid, TextField, SourceTransnumber)
VALUES (4, 'NOK-1', 'INV1', 'P1', '20241002', '20241004', -25000, -25000, 1, 'NOK', 1, 1, 'Buy', 'Deposits', 0, 1, 'Buy EQNR', 1);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, PayDate, Number, PaidAmount, Rate, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy, Paid, TextField)
VALUES (5, 'USD-1', 'INV1', 'P1', '20240930', '20240930', 5000, 5000, 1, 'USD', 10.5, 10.5, 'Deposit', 'Deposits', 0, 1, 'Deposit');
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
