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
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, Number, Rate, CurrencyTrade, CurrencyRate, TransType, Type, TransnumberBuy)
VALUES (1, 'EQNR', 'INV1', 'P1', '20241002', 100, 250, 'NOK', 1, 'Buy', 'Stocks', 0);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, Number, Rate, CurrencyTrade, CurrencyRate, TransType, Type, TransnumberBuy)
VALUES (2, 'AAPL', 'INV1', 'P1', '20241002', 10, 220, 'USD', 10.5, 'Buy', 'Stocks', 0);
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
