-- Example rows for the example installation: three instruments with positions (one the provider doesn't
-- know), one without a position, a currency other than the base, and history already stored for one.
USE [Invest Service]
GO
INSERT INTO Options (BaseCurrency, UseReplicatedData) VALUES ('NOK', 1);
INSERT INTO Currency2 (Code, Description, Divide, LinkType) VALUES ('NOK', 'Norske kroner', 1, '');
INSERT INTO Currency2 (Code, Description, Divide, LinkType) VALUES ('USD', 'US dollar', 1, '');
INSERT INTO Currency2 (Code, Description, Divide, LinkType) VALUES ('SEK', 'Svenske kroner', 100, '');
INSERT INTO CountryCodes (Country, StockCode, CurrencyCode, ISOCode, YahooCode) VALUES ('Norway', 'NO', 'NOK', 'NOR', 'OL');
INSERT INTO CountryCodes (Country, StockCode, CurrencyCode, ISOCode, YahooCode) VALUES ('Sweden', 'SE', 'SEK', 'SWE', 'ST');
INSERT INTO CountryCodes (Country, StockCode, CurrencyCode, ISOCode, YahooCode) VALUES ('United States', 'US', 'USD', 'USA', '');
GO
USE [Invest Total]
GO
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, RICCode, ExchangeCode, LinkType, CalculationFactor, Sector)
VALUES ('EQNR', 'Equinor', 'NO0010096985', 'NOK', 'Norway', 'Stocks', '', 'XOSL', '', 1, 'Energy');
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, RICCode, ExchangeCode, LinkType, CalculationFactor, Sector)
VALUES ('AAPL', 'Apple', 'US0378331005', 'USD', 'United States', 'Stocks', 'AAPL', 'XNAS', '', 1, 'Technology');
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, RICCode, ExchangeCode, LinkType, CalculationFactor, Sector)
VALUES ('NHY', 'Norsk Hydro', 'NO0005052605', 'NOK', 'Norway', 'Stocks', '', 'XOSL', '', 1, 'Materials');
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, RICCode, ExchangeCode, LinkType, CalculationFactor, Sector)
VALUES ('XYZ', 'Unlisted Holding', '', 'NOK', 'Norway', 'Stocks', 'XYZ.OL', '', '', 1, '');
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, TradeDate, Number, TransnumberBuy) VALUES (1, 'EQNR', 'INV1', '20240115', 100, 0);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, TradeDate, Number, TransnumberBuy) VALUES (2, 'AAPL', 'INV1', '20240115', 10, 0);
INSERT INTO ProTransactions (Transnumber, Symbol, Investor, TradeDate, Number, TransnumberBuy) VALUES (3, 'XYZ', 'INV1', '20240115', 5, 0);
GO
USE [Invest History]
GO
INSERT INTO History (Symbol, RateDate, Rate, Volume, Source, Module) VALUES ('EQNR', '20241231', 270.5, 1000, 'Manual', 'STOCKS');
GO
