/*
 * Turns report-definition expressions into SQL text by repeated string substitution. SettInnSQL
 * drives the work. Each pass of its loop swaps «…» tokens for database-formatted dates or settings
 * values and expands pseudo-functions such as HistoricRate( or GetTWR( into subqueries. The loop
 * repeats while any branch reports a match, so a token placed inside an inserted template, such as
 * «ReportEndDate» or «BaseCurrency», is resolved on a later pass. Private helpers read arguments
 * with SQLParser.FindArgument and fill the <ARG>, <ARG1>, <ARG2> and TableName. markers, while
 * DatabaseHandler.AllowedModules flags choose between the real subquery and a fallback such as 0.
 * Connection is shared state: it serves the investor and account date lookups, and its SQLServer
 * flag picks the TWR query shape.
 */
namespace DatabaseDefinitionCore {

	using System;
	using System.Text.RegularExpressions;

	using DBConnectionCore;

	/// <summary>
	/// The class's own state is Connection plus the two string fields. Each method takes expression
	/// text and returns a rewritten copy. The one exception is ReplaceLimitsFunctions, which writes
	/// a default back into the settings object it is given.
	/// </summary>
	public class ReportParser : IReportParser {
		public const string VALIDCHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ1234567890_";
		public const string CHAR_ZERO = "0";
		public const string CHAR_PERIOD = ".";

		//Function aruments
		public const string REPL_ARG = "<ARG>";
		/// <summary>
		/// In ReplaceFunctionEx, &lt;ARG1&gt; receives the call's first argument and &lt;ARG2&gt;
		/// its second. The single &lt;ARG&gt; marker declared above is filled by ReplaceFunction
		/// when HasArgument is true.
		/// </summary>
		public const string REPL_ARG1 = "<ARG1>";
		public const string REPL_ARG2 = "<ARG2>";

		//Replaces Module 'System' when updating modules on single investor report
		public const string STR_MODULE_SERVICE = "Service";
		//Internal module of InvestorServices which should be accessible independent of selected modules
		public const string STR_MODULE_LEDGER = "Ledger";

		//Possible modules - those values that can be added to MyReport.Module

		//Free text module for summary line
		public const string STR_MODULE_TOTAL = "Total";
		//Free text module for summary line
		public const string STR_MODULE_STOCKS = "Stocks";
		//Free text module for summary line
		public const string STR_MODULE_BONDS = "Bonds";
		//Free text module for summary line
		public const string STR_MODULE_MONEY = "Money";
		//Free text module for summary line
		public const string STR_MODULE_FOREX = "Forex";
		//Free text module for summary line
		public const string STR_MODULE_DERIVAT = "Derivat";
		//Free text module for summary line
		public const string STR_MODULE_FUND = "Fund";
		//Free text module for summary line
		public const string STR_MODULE_HISTORY = "History";

		/// <summary>
		/// Set by the constructor. SettInnSQL calls FinnFeltVerdi on it for the open-date tokens,
		/// and its SQLServer flag is read by the TWR builders and by the InterestRateOnDate branch.
		/// </summary>
		public DataConnector Connection { get; set; }
		public string ServerName = "";
		public string DatabasePrefix = "";

		/// <summary>
		/// Stores the connector as given. Nothing is checked here, so the lookups and dialect
		/// checks in later calls depend on the caller passing a usable connector.
		/// </summary>
		public ReportParser(DataConnector DBC) {
			Connection = DBC;
		}

		/// <summary>
		/// Runs a fixed sample of four aliases against four field texts and returns the
		/// comma-terminated alias recorded for the first whole-word hit. With the sample data, only
		/// field "Alias3+1" matches alias "Alias3", because \b falls between "3" and "+". The
		/// method therefore returns "Alias3,".
		/// </summary>
		public string TestRegExMatch() {
			//Tester å sjekke alle aliaser mot alle tabellnavn og erstatte alle som inneholder flere ord.
			//Må gi beskjed til brukeren at uttrykk som inneholder flere aliaser vil ikke pr i dag fungere med alias.
			string[] strAlias = new string[4];
			string[] strFelt = new string[4];
			string[] strBuffer = new string[4];
			strAlias[0] = "Alias1";
			strAlias[1] = "Alias2";
			strAlias[2] = "Alias3";
			strAlias[3] = "Alias4";

			strFelt[0] = "Test1";
			strFelt[1] = "Test2";
			strFelt[2] = "Alias3+1";
			strFelt[3] = "Test4";

			//Herifra er de nye linjene
			bool BlnFlere = false;
			string strAliasList = "";
			string strFeltList = "";
			string strPrototype = "";

			for (int i = 0; i < 4; i++) {
				// Copies field i, the outer index, so the text recorded for a hit comes from
				// strFelt[i], not from the field j that matched.
				strBuffer[i] = strFelt[i];
				for (int j = 0; j < 4; j++) {
					// The \b anchors make the match whole-word: "Alias3" is found in "Alias3+1"
					// but would not be found in "Alias30". The alias is used as a regex pattern,
					// so any metacharacters in it act as pattern syntax.
					Regex regexEx = new Regex(@$"\b{strAlias[i]}\b");
					Match exactMatch = regexEx.Match(strFelt[j]);
					if (exactMatch.Success) {
						if (!BlnFlere) {
							strAliasList = $"{strAliasList} {strBuffer[i]},";
							strFeltList = $"{strAlias[i]},";
						}
						strPrototype = SQLParser.ReplaceEx(strPrototype, strBuffer[i], strAlias[i]);
						BlnFlere = true;
					}
				}
			}
			// Only strFeltList leaves the method; strAliasList and strPrototype are local results.
			// For the built-in sample the result is "Alias3,".
			return strFeltList;
		}

		//Builds a date the way VB DateSerial does, letting month and day roll over
		private static DateTime DateSerial(int Year, int Month, int Day) {
			// Starts at 1 January and adds whole months, then days, so out-of-range parts roll
			// over instead of throwing. Day 0 lands on the last day of the previous month: (Y, 3,
			// 0) gives the last day of February in year Y, 29 in a leap year. (Y, 0, 1) gives 1
			// December of Y-1, and (Y, 13, 0) gives 31 December of Y.
			return new DateTime(Year, 1, 1).AddMonths(Month - 1).AddDays(Day - 1);
		}

		//This function converts a string with abreviations into an SQL-statement
		//for instance "HistoricStockRate" to
		//(SELECT Rate FROM Rates WHERE RatesDate =30.09.2016 AND IsSQLNull(Compnumber,Dbint(""""))=IsSQLNull(X.Compnumber,Dbint(""""))), where X is the tablename
		//Replace all conditions to figure out wether a table match has occurred
		public string SettInnSQL(string SQLUttr, IReportSettings repConst) {
			// An empty expression returns "" before any setting is read. A null expression throws
			// at .Length, because the argument is dereferenced directly.
			if (SQLUttr.Length == 0) {
				return "";
			}
			int intPos, i;
			string strUttr = SQLUttr;
			bool BlnFunction = false;
			string strReplace = "";
			string strReplace2 = "";
			string strSymbol = "";
			string strString = "";
			int intInfinite = 1;
			bool BlnLoop = true;
			bool BlnFound = false;
			// Read once up front; the «CurrentUser» branch quotes this copy on every pass.
			string strUser = repConst.CurrentUser;
			// Monday counts as 1 and Sunday as 7, so a Sunday belongs to the week that began on the
			// Monday before. The week placeholders below subtract offsets based on this value.
			int x = ((int)repConst.ReportEndDate.DayOfWeek + 6) % 7 + 1;
			// Keeps looping while the previous pass made at least one substitution and the pass
			// guard has not tripped. Each expansion can insert new tokens, so a single pass is not
			// enough.
			while (BlnLoop && !(BlnFunction)) {
				// Cleared at the top of every pass, so a pass in which no branch matches ends the
				// loop.
				BlnLoop = false;

				//If «Date» exists, convert all «Date» to correct syntax
				if (SQLParser.InStr(1, strUttr, "«Date»", true) > 0) {
					BlnLoop = true;
					intPos = SQLParser.InStr(1, strUttr, "«Date»", true);
					intPos = SQLParser.InStr(intPos, strUttr, " As ", true);
					if (intPos < 0) {
						intPos = strUttr.Length;
					}
					if (SQLParser.InStr(intPos, strUttr, ",", true) < 0) {
						i = strUttr.Length;
					}
					i = intPos; BlnFound = false;
					while ((i > 0) && (!BlnFound)) {
						if (strUttr.Substring(i, 4) == " As ") {
							BlnFound = true;
						}
						i--;
					}
					if (BlnFound) {
						i++;
					} else {
						i = 1;
					}

					// «Date» means today's date, not a report date. Both «Date» replacements use
					// DateTime.Today formatted by CommonUtilsCore.Parse.ParseToDatabaseDate.
					string strReplDate = CommonUtilsCore.Parse.ParseToDatabaseDate(DateTime.Today.Date);
					strUttr = SQLParser.ReplaceEx(strUttr, "«Date»", strReplDate);
					BlnLoop = true;
				}


				// Everything below runs only on a pass that found no «Date». Within that pass the
				// branches run top to bottom, so a token inserted by an earlier branch can already
				// be replaced by a later one in the same pass.
				if (!BlnLoop) {
					if (strUttr.Contains("«Date»")) {
						strUttr = SQLParser.ReplaceEx(strUttr, "«Date»", CommonUtilsCore.Parse.ParseToDatabaseDate(DateTime.Today));
						BlnLoop = true;
					}

					if (strUttr.Contains("«ReportStartDate»")) {
						// The start and end tokens take the report period from the settings. Every
						// relative date further down is derived from ReportEndDate alone.
						strUttr = SQLParser.ReplaceEx(strUttr, "«ReportStartDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(repConst.ReportStartDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«ReportEndDate»")) {
						strUttr = SQLParser.ReplaceEx(strUttr, "«ReportEndDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(repConst.ReportEndDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«LastMonthLastDate»")) {
						DateTime dtmLastMonthLastDate = Convert.ToDateTime(repConst.ReportEndDate);
						// Day 0 of the end date's month rolls back to the last day of the previous
						// month. A March end date gives the last day of February; a January end
						// date gives 31 December of the previous year.
						DateTime dteDate = DateSerial(dtmLastMonthLastDate.Year, dtmLastMonthLastDate.Month, 0);
						strUttr = SQLParser.ReplaceEx(strUttr, "«LastMonthLastDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«CurrentUser»")) {
						// The user name is wrapped in single quotes with embedded quotes doubled,
						// so a'b becomes 'a''b'. A null user yields '' because ?. returns null and
						// the interpolation renders it as empty.
						strUttr = SQLParser.ReplaceEx(strUttr, "«CurrentUser»", $"'{strUser?.Replace("'", "''")}'");
						BlnLoop = true;
					}

					if (strUttr.Contains("«LastMonthFirstDate»")) {
						// Month - 1 can reach 0. For a January end date, DateSerial(Y, 0, 1) gives
						// 1 December of Y-1.
						DateTime dteDate = DateSerial(repConst.ReportEndDate.Year, repConst.ReportEndDate.Month - 1, 1);
						strUttr = SQLParser.ReplaceEx(strUttr, "«LastMonthFirstDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«ThisMonthFirstDate»")) {
						DateTime dteDate = new DateTime(repConst.ReportEndDate.Year, repConst.ReportEndDate.Month, 1);
						strUttr = SQLParser.ReplaceEx(strUttr, "«ThisMonthFirstDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«ThisMonthLastDate»")) {
						// Month + 1 with day 0 gives the last day of the end date's month. For
						// December, DateSerial(Y, 13, 0) rolls to 1 January of Y+1 and back one
						// day to 31 December of Y.
						DateTime dteDate = DateSerial(repConst.ReportEndDate.Year, repConst.ReportEndDate.Month + 1, 0);
						strUttr = SQLParser.ReplaceEx(strUttr, "«ThisMonthLastDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«LastYearLastDate»")) {
						// The year-based tokens use fixed month and day values, so only the year
						// of ReportEndDate matters.
						DateTime dteDate = new DateTime(repConst.ReportEndDate.Year - 1, 12, 31);
						strUttr = SQLParser.ReplaceEx(strUttr, "«LastYearLastDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«ThisYearFirstDate»")) {
						DateTime dteDate = new DateTime(repConst.ReportEndDate.Year, 1, 1);
						strUttr = SQLParser.ReplaceEx(strUttr, "«ThisYearFirstDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«LastYearFirstDate»")) {
						DateTime dteDate = new DateTime(repConst.ReportEndDate.Year - 1, 1, 1);
						strUttr = SQLParser.ReplaceEx(strUttr, "«LastYearFirstDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«ThisYearLastDate»")) {
						DateTime dteDate = new DateTime(repConst.ReportEndDate.Year, 12, 31);
						strUttr = SQLParser.ReplaceEx(strUttr, "«ThisYearLastDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«LastQuarterLastDate»")) {
						// (Month - 1) / 3 * 3 + 1 uses integer division to get the first month of
						// the current quarter. For May, 4 / 3 = 1, giving month 4; 1 April minus
						// one day is 31 March. For January the result is 1 January minus one day,
						// which is 31 December of the previous year.
						DateTime dteDate = new DateTime(repConst.ReportEndDate.Year, (repConst.ReportEndDate.Month - 1) / 3 * 3 + 1, 1).AddDays(-1);
						strUttr = SQLParser.ReplaceEx(strUttr, "«LastQuarterLastDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«LastQuarterFirstDate»")) {
						// Subtracting 2 instead of adding 1 steps back one quarter. For May, 1 * 3
						// - 2 = 1 gives 1 January. For January, 0 - 2 = -2, and DateSerial rolls
						// that to 1 October of the previous year.
						DateTime dteDate = DateSerial(repConst.ReportEndDate.Year, (repConst.ReportEndDate.Month - 1) / 3 * 3 - 2, 1);
						strUttr = SQLParser.ReplaceEx(strUttr, "«LastQuarterFirstDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«ThisQuarterFirstDate»")) {
						// Same quarter arithmetic as LastQuarterLastDate without the one-day step
						// back. A month of 7, 8 or 9 gives 1 July.
						DateTime dteDate = new DateTime(repConst.ReportEndDate.Year, (repConst.ReportEndDate.Month - 1) / 3 * 3 + 1, 1);
						strUttr = SQLParser.ReplaceEx(strUttr, "«ThisQuarterFirstDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«LastWeekLastDate»")) {
						// x + 2 days back from the end date lands on the Friday of the previous
						// week. For a Wednesday end date (x = 3) it subtracts 5 days; for a Sunday
						// (x = 7) it subtracts 9 days, which is also the Friday of the previous
						// Monday-based week.
						DateTime dteDate = repConst.ReportEndDate.Subtract(new TimeSpan(x + 2, 0, 0, 0));
						strUttr = SQLParser.ReplaceEx(strUttr, "«LastWeekLastDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«ThisWeekFirstDate»")) {
						// x - 1 days back gives the Monday of the end date's week. A Wednesday (x
						// = 3) steps back 2 days, and a Monday (x = 1) stays on itself.
						DateTime dteDate = repConst.ReportEndDate.Subtract(new TimeSpan(x - 1, 0, 0, 0));
						strUttr = SQLParser.ReplaceEx(strUttr, "«ThisWeekFirstDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«ThisWeekLastDate»")) {
						// x - 5 can be negative, and subtracting a negative span moves forward.
						// For a Wednesday (x = 3) the result is 2 days later, the Friday. A
						// Saturday (x = 6) steps back 1 day and a Sunday steps back 2, both
						// landing on the same Friday.
						DateTime dteDate = repConst.ReportEndDate.Subtract(new TimeSpan(x - 5, 0, 0, 0));
						strUttr = SQLParser.ReplaceEx(strUttr, "«ThisWeekLastDate»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					if (strUttr.Contains("«Yesterday»")) {
						// One day before the report end date, not before today.
						DateTime dteDate = repConst.ReportEndDate.Subtract(new TimeSpan(1, 0, 0, 0));
						strUttr = SQLParser.ReplaceEx(strUttr, "«Yesterday»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
						BlnLoop = true;
					}

					//Tilbakeskift er å sammenligne 1. desember med oktober.
					if (repConst.ReportEndDate.Month != repConst.ReportEndDate.Add(new TimeSpan(1, 0, 0, 0)).Month) { //Egentlig ren måned sammenligning for å ta hensyn til skuddår
						if (strUttr.Contains("«PreviousYear»")) {
							// For a month-end date, Month - 11 with day 0 gives the last day of
							// the same month a year earlier. For the end of February in year Y,
							// DateSerial(Y, -9, 0) becomes 1 March of Y-1 minus one day, so leap
							// years come out right.
							DateTime dteDate = DateSerial(repConst.ReportEndDate.Year, repConst.ReportEndDate.Month - 11, 0);
							strUttr = SQLParser.ReplaceEx(strUttr, "«PreviousYear»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
							BlnLoop = true;
						}

						if (strUttr.Contains("«PreviousQuarter»")) {
							// Month - 2 with day 0 gives the month-end three months back. The end
							// of May becomes the last day of February.
							DateTime dteDate = DateSerial(repConst.ReportEndDate.Year, repConst.ReportEndDate.Month - 2, 0);
							strUttr = SQLParser.ReplaceEx(strUttr, "«PreviousQuarter»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
							BlnLoop = true;
						}

						if (strUttr.Contains("«PreviousMonth»")) {
							// Day 0 of the end date's own month is the last day of the previous
							// month. The end of March gives the last day of February.
							DateTime dteDate = DateSerial(repConst.ReportEndDate.Year, repConst.ReportEndDate.Month, 0);
							strUttr = SQLParser.ReplaceEx(strUttr, "«PreviousMonth»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
							BlnLoop = true;
						}
					} else {
						if (strUttr.Contains("«PreviousYear»")) {
							// Not a month-end, so the same month and day one year earlier exist.
							// 29 February is a month-end and takes the branch above.
							DateTime dteDate = new DateTime(repConst.ReportEndDate.Year - 1, repConst.ReportEndDate.Month, repConst.ReportEndDate.Day);
							strUttr = SQLParser.ReplaceEx(strUttr, "«PreviousYear»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
							BlnLoop = true;
						}

						if (strUttr.Contains("«PreviousQuarter»")) {
							// The day number is kept and may roll over. Day 30 of month 5 becomes
							// DateSerial(Y, 2, 30), which passes the end of February and lands on
							// 1 or 2 March.
							DateTime dteDate = DateSerial(repConst.ReportEndDate.Year, repConst.ReportEndDate.Month - 3, repConst.ReportEndDate.Day);
							strUttr = SQLParser.ReplaceEx(strUttr, "«PreviousQuarter»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
							BlnLoop = true;
						}

						if (strUttr.Contains("«PreviousMonth»")) {
							// Same roll-over rule one month back. Day 31 is impossible here,
							// because the 31st is always a month-end, but day 30 of March still
							// rolls into early March.
							DateTime dteDate = DateSerial(repConst.ReportEndDate.Year, repConst.ReportEndDate.Month - 1, repConst.ReportEndDate.Day);
							strUttr = SQLParser.ReplaceEx(strUttr, "«PreviousMonth»", CommonUtilsCore.Parse.ParseToDatabaseDate(dteDate));
							BlnLoop = true;
						}
					}

					//««MultiReportInvestor»», som brukes ved flere-investorer som rapport og skiller seg fra «ReportInvestor» ved at sistnevnte brukes ved klassisk rapport og gjelder kun den innlastede investoren i IS
					if (strUttr.Contains("«MultiReportInvestor»")) {
						// The raw text from the settings is inserted, so any quoting the
						// surrounding SQL needs must already be part of that value.
						strUttr = SQLParser.ReplaceEx(strUttr, "«MultiReportInvestor»", repConst.MultiReportInvestor);
						BlnLoop = true;
					}

					//««MultiReportPortfolio»»
					if (strUttr.Contains("«MultiReportPortfolio»")) {
						strUttr = SQLParser.ReplaceEx(strUttr, "«MultiReportPortfolio»", repConst.MultiReportPortfolio);
						BlnLoop = true;
					}

					//««Basisvaluta»»
					if (strUttr.Contains("«BaseCurrency»")) {
						// Also resolves the '«BaseCurrency»' that the HistoricCurrencyRate
						// expansion inserts. That insert happens later in a pass, so this branch
						// picks it up on the following pass.
						strUttr = SQLParser.ReplaceEx(strUttr, "«BaseCurrency»", repConst.BaseCurrency);
						BlnLoop = true;
					}

					//Søk ut datoen for investoren ble registrert
					if (strUttr.Contains("«InvestorOpenDate»")) {
						//Finn Shortcode
						if (!repConst.MultiReport) {
							// In single-investor mode the criterion compares ShortCode with the
							// Address.ShortCode column. In multi-report mode it compares it with
							// the investor code quoted as a string, with embedded quotes doubled.
							strSymbol = "Address.ShortCode";
						} else {
							strSymbol = $"'{repConst.MultiReportInvestor?.Replace("'", "''")}'";
						}
						// FinnFeltVerdi looks up OpenDate in Address under the criterion. The
						// token is replaced only when the returned value parses as a date.
						string? tmpSQL = Connection.FinnFeltVerdi("Address", $"ShortCode={strSymbol}", "OpenDate")?.ToString();
						if (DateTime.TryParse(tmpSQL, out DateTime tmpDateTime)) {
							strReplace = CommonUtilsCore.Parse.ParseToDatabaseDate(tmpDateTime);
							strUttr = SQLParser.ReplaceEx(strUttr, "«InvestorOpenDate»", strReplace);
						};
						BlnLoop = true;
					}

					//Søk ut datoen for den første kontoen ble registrert
					if (strUttr.Contains("«AccountOpenDate»")) {
						//Finn Shortcode
						if (!repConst.MultiReport) {
							strSymbol = "Address.ShortCode";
						} else {
							strSymbol = repConst.MultiReportInvestor;
						}
						// The criterion matches accounts where the investor is either Creditor or
						// Debtor and carries ORDER BY OpenDate, so rows are sorted by opening date
						// before FinnFeltVerdi reads OpenDate.
						string? tmpSQL = Connection.FinnFeltVerdi("Account", $"Creditor='{strSymbol?.Replace("'", "''")}' OR Debtor='{strSymbol?.Replace("'", "''")}' ORDER BY OpenDate", "OpenDate")?.ToString();
						if (DateTime.TryParse(tmpSQL, out DateTime tmpDateTime)) {
							strReplace = CommonUtilsCore.Parse.ParseToDatabaseDate(tmpDateTime);
							strUttr = SQLParser.ReplaceEx(strUttr, "«AccountOpenDate»", strReplace);
						};
						BlnLoop = true;
					}

					//Søk ut datoen for den første investeringen
					if (strUttr.Contains("«FirstSubscriptionDate»")) {
						//Finn Shortcode
						if (!repConst.MultiReport) {
							strSymbol = "Address.ShortCode";
						} else {
							strSymbol = repConst.MultiReportInvestor;
						}
						// Same lookup pattern on Transactions: FundCode is matched and rows are
						// sorted by DealDate, and that date replaces «FirstSubscriptionDate» when
						// it parses.
						string? tmpSQL = Connection.FinnFeltVerdi("Transactions", $"FundCode='{strSymbol?.Replace("'", "''")}' ORDER BY DealDate", "DealDate")?.ToString();
						if (DateTime.TryParse(tmpSQL, out DateTime tmpDateTime)) {
							strReplace = CommonUtilsCore.Parse.ParseToDatabaseDate(tmpDateTime);
							strUttr = SQLParser.ReplaceEx(strUttr, "«FirstSubscriptionDate»", strReplace);
						};
						BlnLoop = true;
					}

					// Handled only on a pass where nothing earlier matched. By then every date
					// token is a literal, so the argument can be compared with the formatted
					// ReportStartDate and ReportEndDate below.
					if (strUttr.Contains("HistoricBondPrice(") && !(BlnLoop)) {
						strString = SQLParser.FindArgument(strUttr, "HistoricBondPrice(", 1);
						//If deal is from Transactions or bond, set Table name accordingly
						if (strUttr.Contains("Transactions.")) {
							strSymbol = "Transactions";
						} else {
							strSymbol = STR_MODULE_BONDS;
						}
						// strReplace gets the interpolated price formula and strReplace2 the
						// column whose null-ness selects history instead. The checks run in order,
						// BondBuy, BondSale, BondTrade, then Transactions, and later assignments
						// overwrite earlier ones. An expression naming both BondBuy. and
						// Transactions. therefore gets the Transactions formulas.
						strReplace = strReplace2 = "";
						//Set replacecode according to tablename - we have to iterate through tables in report definitions using a specific sequence
						//First Buy, later Sale and lastly Balance(BondTrade)
						if (strUttr.Contains("BondBuy.")) {
							// Interpolates linearly from Price at BuyDate to SalePrice at
							// CloseDate by the share of elapsed days at «ReportEndDate». That
							// token is replaced on the next pass.
							strReplace = "(CDbl(«ReportEndDate»-BondBuy.BuyDate))/CDbl(BondBuy.CloseDate-BondBuy.BuyDate)*(BondBuy.SalePrice-BondBuy.Price)+BondBuy.Price";
							strReplace2 = "BondBuy.REPO";
						}
						// BondSale only contributes its REPO column, and only when no BondBuy
						// formula was set. The price part then comes from BondTrade or
						// Transactions, if either is present.
						if (strUttr.Contains("BondSale.") && strReplace.Length == 0) {
							strReplace2 = "BondSale.REPO";
						}
						if (strUttr.Contains("BondTrade.")) {
							strReplace = "(CDbl(«ReportEndDate»-BondTrade.TradeDate))/CDbl(BondTrade.CloseDate-BondTrade.TradeDate)*(BondTrade.SalePrice-BondTrade.Price)+BondTrade.Price";
							strReplace2 = "BondTrade.REPO";
						}
						if (strUttr.Contains("Transactions.")) {
							strReplace = "(CDbl(«ReportEndDate»-Transactions.TradeDate))/CDbl(Transactions.CloseDate-Transactions.TradeDate)*(Transactions.OriginalRateBuy*100-Transactions.Rate*100)+Transactions.Rate*100";
							strReplace2 = "Transactions.Borrow";
						}
						//Hvis det ikke finnes Transactions, BondBuy, BondSale eller BondTrade og det finnes bond, bruk dagspris fra bond
						if (strReplace.Length == 0 && strUttr.Contains("Bonds.")) {
							strReplace = "Bonds.Price";
							strReplace2 = "NULL";
						}

						// When the argument equals the formatted report end or start date and the
						// matching rate alias appears in the expression, the joined rate column is
						// used directly instead of a subquery.
						if (DatabaseHandler.AllowedModules.Bonds) {
							if (strUttr.Contains("SymbolEndRate") && (strString == CommonUtilsCore.Parse.ParseToDatabaseDate(repConst.ReportEndDate))) {
								strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricBondPrice({strString})", "SymbolEndRate.Rate");
								BlnLoop = true;
							}
							if (strUttr.Contains("SymbolStartRate") && (strString == CommonUtilsCore.Parse.ParseToDatabaseDate(repConst.ReportStartDate))) {
								strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricBondPrice({strString})", $"SymbolStartRate.Rate");
								BlnLoop = true;
							}
							// The general form runs when neither shortcut fired on this pass or
							// the expression mentions neither rate alias. The result is
							// IIf(IsNull(strReplace2), latest History rate up to the date,
							// strReplace).
							if (!BlnLoop || (!strUttr.Contains("SymbolStartRate") && !strUttr.Contains("SymbolEndRate"))) {
								//replacecode = IIf(IsNull(BondBuy.REPO),( SELECT Rate FROM History WHERE RateDate <=  «ReportStartDate» AND Symbol=TableName.Symbol),( ( CDbl( «ReportEndDate»  - TableName2.BuyDate))/CDbl( TableName2.CloseDate-TableName2.BuyDate)*( TableName2.SalePrice- TableName2.Price)+TableName2.Price));
								strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricBondPrice({strString})", $"IIf(IsNull({strReplace2}),{HistoriskKursSQL(strSymbol + ".Symbol", strString)},{strReplace})");
								BlnLoop = true;
							}
						} else {
							// Without the Bonds module every reference becomes 0, so the SQL stays
							// valid without bond data.
							strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricBondPrice({strString})", "0");
							BlnLoop = true;
						}
					}

					if (strUttr.Contains("HistoricRate(")) {
						// The code treats argument 3 as the whole argument text, used to rebuild
						// the exact call for replacement. Argument 1 is the date and argument 2
						// the symbol. HistoricRate(D,Stocks.Symbol) becomes (SELECT TOP 1 Rate
						// FROM History WHERE RateDate <= D AND Symbol=Stocks.Symbol ORDER BY
						// RateDate DESC).
						strReplace = SQLParser.FindArgument(strUttr, "HistoricRate(", 3);
						strString = SQLParser.FindArgument(strUttr, "HistoricRate(", 1);
						strSymbol = SQLParser.FindArgument(strUttr, "HistoricRate(", 2);
						strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricRate({strReplace})", HistoriskKursSQL(strSymbol, strString));
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricStockRateII(")) {
						strString = SQLParser.FindArgument(strUttr, "HistoricStockRateII(", 1);
						//Hvis det eksisterer Transactions eller TotalPortfolio, sett Tabellnavn tilsvarende
						if (strUttr.Contains("Transactions.")) {
							strSymbol = "Transactions";
						} else if (strUttr.Contains("TotalPortfolio.")) {
							strSymbol = "TotalPortfolio";
						} else {
							strSymbol = "TotalSystemDeals";
						}
						// ReplaceFunction swaps in the History subquery when the Stocks module is
						// allowed and 0 otherwise. It passes 1 as ReplaceEx's last argument; while
						// the function name remains in the text, the loop keeps coming back to
						// this branch.
						strUttr = ReplaceFunction(strUttr, $"HistoricStockRateII({strString})", HistoriskKursSQL(strSymbol + ".Symbol", strString), "0", DatabaseHandler.AllowedModules.Stocks);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricBondPriceII(")) {
						strString = SQLParser.FindArgument(strUttr, "HistoricBondPriceII(", 1);
						//Hvis det eksisterer Transactions eller TotalPortfolio, sett Tabellnavn tilsvarende
						if (strUttr.Contains("Transactions.")) {
							strSymbol = "Transactions";
						} else if (strUttr.Contains("TotalPortfolio.")) {
							strSymbol = "TotalPortfolio";
						} else {
							strSymbol = "TotalSystemDeals";
						}
						// Same table choice and replacement as HistoricStockRateII, gated on the
						// Bonds module instead of Stocks.
						strUttr = ReplaceFunction(strUttr, $"HistoricBondPriceII({strString})", HistoriskKursSQL(strSymbol + ".Symbol", strString), "0", DatabaseHandler.AllowedModules.Bonds);

						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricCurrencyRate(")) {
						strString = SQLParser.FindArgument(strUttr, "HistoricCurrencyRate(", 1);

						//Hvis dato er Report*Date skal det i bunnen også inneholde 'Currency*Rate'
						if (strUttr.Contains("CurrencyEndRate") && (strString == CommonUtilsCore.Parse.ParseToDatabaseDate(repConst.ReportEndDate))) {
							strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricCurrencyRate({strString})", "CurrencyEndRate.Rate");
							BlnLoop = true;
						}
						if (strUttr.Contains("CurrencyStartRate") && (strString == CommonUtilsCore.Parse.ParseToDatabaseDate(repConst.ReportStartDate))) {
							strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricCurrencyRate({strString})", "CurrencyStartRate.Rate");
							BlnLoop = true;
						}
						// The general form gives 1 when Currency2.Code is the base currency and
						// the latest History rate otherwise. No module flag applies to currency
						// rates.
						if (!BlnLoop || (!strUttr.Contains("CurrencyEndRate") && !strUttr.Contains("CurrencyStartRate"))) {
							strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricCurrencyRate({strString})", $"IIf(Currency2.Code='«BaseCurrency»',1,{HistoriskKursSQL("Currency2.Code", strString)})");
							BlnLoop = true;
						}
					}

					if (strUttr.Contains("HistoricOptionRate(")) {
						strString = SQLParser.FindArgument(strUttr, "HistoricOptionRate(", 1);
						// With the Derivat module, calls fall back to the History subquery keyed
						// on Options.OptionTicker. Without it they become 0.
						if (DatabaseHandler.AllowedModules.Derivat) {
							if (strUttr.Contains("SymbolEndRate")) {
								strUttr = SQLParser.ReplaceEx(strUttr, "HistoricOptionRate(«ReportEndDate»)", "SymbolEndRate.Rate");
							}
							if (strUttr.Contains("SymbolStartRate")) {
								strUttr = SQLParser.ReplaceEx(strUttr, "HistoricOptionRate(«ReportStartDate»)", "SymbolStartRate.Rate");
							}
							if (strUttr.Contains($"HistoricOptionRate({strString})")) {
								strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricOptionRate({strString})", HistoriskKursSQL("Options.OptionTicker", strString));
							}
						} else {
							strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricOptionRate({strString})", "0");
						}
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricOptionDealsRate(")) {
						strString = SQLParser.FindArgument(strUttr, "HistoricOptionDealsRate(", 1);
						if (DatabaseHandler.AllowedModules.Derivat) {
							// AllDealsTypes takes precedence over TotalSystemDeals as the source
							// of the symbol. When neither name appears in the expression, nothing
							// is substituted on this pass.
							if (strUttr.Contains("AllDealsTypes")) {
								strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricOptionDealsRate({strString})", HistoriskKursSQL("AllDealsTypes.Symbol", strString));
							} else if (strUttr.Contains("TotalSystemDeals")) {
								strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricOptionDealsRate({strString})", HistoriskKursSQL("TotalSystemDeals.Symbol", strString));
							}
						} else {
							strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricOptionDealsRate({strString})", "0");
						}
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricUnitRate(")) {
						//Hvis det eksisterer Transactions, Sett Tabellnavn tilsvarende
						if (strUttr.Contains("Transactions.")) {
							strSymbol = "Transactions.FundCode";
						} else {
							strSymbol = "Funds.ShortCode";
						}
						// HistoriskKursSQL receives the literal <ARG> as its date, and
						// ReplaceFunction then fills it with the call's single argument.
						// HistoricUnitRate(D) with Funds becomes (SELECT TOP 1 Rate FROM History
						// WHERE RateDate <= D AND Symbol=Funds.ShortCode ORDER BY RateDate DESC).
						strUttr = ReplaceFunction(strUttr, "HistoricUnitRate(", HistoriskKursSQL(strSymbol, REPL_ARG), "0", DatabaseHandler.AllowedModules.Fund, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricTotalUnitRate(")) {
						//I Total Fund er det tabellen Funds alltid
						strSymbol = "FOND";
						// FOND is placed into the Symbol comparison exactly as written, with the
						// same <ARG> fill-in as HistoricUnitRate.
						strUttr = ReplaceFunction(strUttr, "HistoricTotalUnitRate(", HistoriskKursSQL(strSymbol, REPL_ARG), "0", DatabaseHandler.AllowedModules.Fund, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricStockRateDate(")) {
						// The *RateDate functions return the latest History date on or before the
						// argument rather than the rate itself. A Stocks-less setup gets 0.
						strUttr = ReplaceFunction(strUttr, "HistoricStockRateDate(", "(SELECT Max(RateDate) FROM History WHERE Symbol=Stocks.Symbol And History.RateDate<=<ARG>)", "0", DatabaseHandler.AllowedModules.Stocks, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricBondPriceDate(")) {
						strUttr = ReplaceFunction(strUttr, "HistoricBondPriceDate(", "(SELECT Max(RateDate) FROM History WHERE Symbol=Bonds.Symbol And History.RateDate<=<ARG>)", "0", DatabaseHandler.AllowedModules.Bonds, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricCurrencyRateDate(")) {
						// The currency variant passes true for ReplaceOK, so it always expands
						// regardless of module flags.
						strUttr = ReplaceFunction(strUttr, "HistoricCurrencyRateDate(", "(SELECT Max(RateDate) FROM History WHERE Symbol=Currency2.Code And History.RateDate<=<ARG>)", "0", true, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricRateDate(")) {
						strReplace = SQLParser.FindArgument(strUttr, "HistoricRateDate(", 3);
						strString = SQLParser.FindArgument(strUttr, "HistoricRateDate(", 1);
						strSymbol = SQLParser.FindArgument(strUttr, "HistoricRateDate(", 2);
						// Argument 1 is the cut-off date and argument 2 the symbol expression.
						// Argument 3, the whole text, rebuilds the exact call to replace.
						strUttr = SQLParser.ReplaceEx(strUttr, $"HistoricRateDate({strReplace})", $"(SELECT Max(RateDate) FROM History WHERE RateDate<={strString} AND Symbol={strSymbol})");
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricOptionRateDate(")) {
						// Falls back to Null rather than 0 when the Derivat module is off.
						strUttr = ReplaceFunction(strUttr, "HistoricOptionRateDate(", "(SELECT Max(RateDate) FROM History WHERE Symbol=Options.Ticker And History.RateDate<=<ARG>)", "Null", DatabaseHandler.AllowedModules.Derivat, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("CashBalanceOnDate(")) {
						// Sums Manual.Balance for rows paid on or before the argument date through
						// the Account, Currency2 and Address joins. The Money module gates it.
						strUttr = ReplaceFunction(strUttr, "CashBalanceOnDate(", "(SELECT Sum(Manual.Balance) AS Balance FROM ((Account INNER JOIN Manual ON Account.InvestmentAccount = Manual.InvestmentAccount) INNER JOIN Currency2 ON Manual.PayCurrency = Currency2.Code) INNER JOIN Address ON Account.InvestmentAccount = Address.InvestmentAccount WHERE Manual.PayDate<=<ARG>)", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					// Argument 1 is the date (<ARG1>) and argument 2 the table name that replaces
					// TableName. For a lot bought before today, the result is 0 if the date
					// precedes the purchase. Otherwise it is the bought Number minus SaleTrans and
					// StockSale quantities up to the date. Later lots use their Rest column. For
					// RestStockOnDate(D,StockBuy), "IIf(<ARG1><TableName.BuyDate" becomes
					// "IIf(D<StockBuy.BuyDate".
					if (strUttr.Contains("RestStockOnDate(") && !strUttr.Contains("TotalPortfolio.")) {
						// Val(Mid('0'&Str(Sum(x)),2,50)) turns an empty Sum into 0: a null Str
						// leaves just '0', and Mid from position 2 gives an empty string that Val
						// reads as 0. With rows present, the added '0' is cut off again and Val
						// reads the sum.
						strUttr = ReplaceFunctionEx(strUttr, "RestStockOnDate(", "IIf(TableName.BuyDate<Date(),IIf(<ARG1><TableName.BuyDate,0,TableName.Number-(SELECT Val(Mid('0'&Str(Sum(SaleTrans.Number)),2,50)) FROM SaleTrans WHERE TransnumberBuy=TableName.Transnumber And SaleTrans.TradeDate<=<ARG1>)-(SELECT Val(Mid('0'&Str(Sum(StockSale.Number)),2,50)) FROM StockSale WHERE TransnumberBuy=TableName.Transnumber And StockSale.TradeDate<=<ARG1>)),TableName.Rest)", "0", DatabaseHandler.AllowedModules.Stocks, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("RestStockOnDate(") && strUttr.Contains("TotalPortfolio.")) {
						// The TotalPortfolio form works from OpenDate, OpenNumber and RestNo and
						// subtracts only StockSale quantities.
						strUttr = ReplaceFunctionEx(strUttr, "RestStockOnDate(", "IIf(TableName.OpenDate<Date(),IIf(<ARG1><TableName.OpenDate,0,TableName.OpenNumber-(SELECT Val(Mid('0'&Str(Sum(StockSale.Number)),2,50)) FROM StockSale WHERE TransnumberBuy=TableName.Transnumber And TradeDate<=<ARG1>)),TableName.RestNo)", "0", DatabaseHandler.AllowedModules.Stocks, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("RestStockOnSettlement(")) {
						// Expands to the same template as the TotalPortfolio form of
						// RestStockOnDate.
						strUttr = ReplaceFunctionEx(strUttr, "RestStockOnSettlement(", "IIf(TableName.OpenDate<Date(),IIf(<ARG1><TableName.OpenDate,0,TableName.OpenNumber-(SELECT Val(Mid('0'&Str(Sum(StockSale.Number)),2,50)) FROM StockSale WHERE TransnumberBuy=TableName.Transnumber And TradeDate<=<ARG1>)),TableName.RestNo)", "0", DatabaseHandler.AllowedModules.Stocks, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricStockSaleRate(")) {
						// In "<<ARG>" the first < is the comparison, so an argument D yields
						// BuyDate<D. When TransnumberBuy equals -1000, the rate is a
						// Number-weighted average over the matching SaleTrans and StockBuy rows.
						// Otherwise it comes from the sale line. Lots bought before D take the
						// rate at «ReportStartDate», and that token is resolved on a later pass.
						strUttr = ReplaceFunction(strUttr, "HistoricStockSaleRate(", "IIf(StockSale.TransnumberBuy=-1000,(SELECT Sum(IIf(StockBuy.BuyDate<<ARG>,HistoricStockRate(«ReportStartDate»),StockBuy.Rate)*SaleTrans.Number)/Sum(SaleTrans.Number) FROM (StockSale As StockSale1 INNER JOIN SaleTrans ON StockSale1.Transnumber = SaleTrans.Transnumber) INNER JOIN StockBuy ON SaleTrans.TransnumberBuy = StockBuy.Transnumber WHERE StockSale1.Transnumber=StockSale.Transnumber),IIf(StockSale.BuyDate<<ARG>,HistoricStockRate(«ReportStartDate»),StockSale.RateBuy))", "0", DatabaseHandler.AllowedModules.Stocks, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricBondSalePrice(")) {
						// Bond counterpart of HistoricStockSaleRate: NominalValue replaces Number
						// as the weight, and HistoricBondPrice(«ReportStartDate») is expanded by
						// its own branch once the date token is resolved.
						strUttr = ReplaceFunction(strUttr, "HistoricBondSalePrice(", "IIf(BondSale.TransnumberBuy=-1000,(SELECT Sum(IIf(BondBuy.BuyDate<<ARG>,HistoricBondPrice(«ReportStartDate»),BondBuy.Price)*BondSaleTrans.NominalValue)/Sum(BondSaleTrans.NominalValue) FROM (BondSale As BondSale1 INNER JOIN BondSaleTrans ON BondSale1.Transnumber = BondSaleTrans.Transnumber) INNER JOIN BondBuy ON BondSaleTrans.TransnumberBuy = BondBuy.Transnumber WHERE BondSale1.Transnumber=BondSale.Transnumber),IIf(BondSale.BuyDate<<ARG>,HistoricBondPrice(«ReportStartDate»),BondSale.PriceBuy))", "0", DatabaseHandler.AllowedModules.Bonds, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricStockSaleCurrRate(")) {
						// The numerator weights price times currency rate and the denominator
						// weights price alone, giving a price-weighted currency rate. The
						// HistoricCurrencyRate( calls inside are expanded by their own branch on
						// later passes.
						strUttr = ReplaceFunction(strUttr, "HistoricStockSaleCurrRate(", "IIf(StockSale.TransnumberBuy=-1000,(SELECT Sum(IIf(StockBuy.BuyDate<<ARG>,HistoricStockRate(«ReportStartDate»)*HistoricCurrencyRate(«ReportStartDate»),StockBuy.Rate*StockBuy.CurrencyRate)*SaleTrans.Number)/Sum(IIf(StockBuy.BuyDate<<ARG>,SaleTrans.Number*HistoricStockRate(«ReportStartDate»),SaleTrans.Number*StockBuy.Rate)) FROM (StockSale As StockSale1 INNER JOIN SaleTrans ON StockSale1.Transnumber = SaleTrans.Transnumber) INNER JOIN StockBuy ON SaleTrans.TransnumberBuy = StockBuy.Transnumber WHERE StockSale1.Transnumber=StockSale.Transnumber),IIf(StockSale.BuyDate<<ARG>,HistoricCurrencyRate(«ReportStartDate»),StockSale.CurrencyRateBuy))", "0", DatabaseHandler.AllowedModules.Stocks, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HistoricBondSaleCurrRate(")) {
						// Same price-weighted currency rate as the stock version, built on
						// BondBuy, BondSaleTrans and NominalValue.
						strUttr = ReplaceFunction(strUttr, "HistoricBondSaleCurrRate(", "IIf(BondSale.TransnumberBuy=-1000,(SELECT Sum(IIf(BondBuy.BuyDate<<ARG>,HistoricBondPrice(«ReportStartDate»)*HistoricCurrencyRate(«ReportStartDate»),BondBuy.Price*BondBuy.CurrencyRate)*BondSaleTrans.NominalValue)/Sum(IIf(BondBuy.BuyDate<<ARG>,BondSaleTrans.NominalValue*HistoricBondPrice(«ReportStartDate»),BondSaleTrans.NominalValue*BondBuy.Price)) FROM (BondSale As BondSale1 INNER JOIN BondSaleTrans ON BondSale1.Transnumber = BondSaleTrans.Transnumber) INNER JOIN BondBuy ON BondSaleTrans.TransnumberBuy = BondBuy.Transnumber WHERE BondSale1.Transnumber=BondSale.Transnumber),IIf(BondSale.BuyDate<<ARG>,HistoricCurrencyRate(«ReportStartDate»),BondSale.CurrencyRateBuy))", "0", DatabaseHandler.AllowedModules.Bonds, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("RestBondOnDate(") && !strUttr.Contains("TotalSystemDeals.")) {
						//Bonds have to be treated differently for Transaction
						//Determine whether bond as Transaction or regular line
						if (strUttr.Contains("Transactions.")) {
							strSymbol = "Number";
						} else {
							strSymbol = "NominalValue";
						}
						strUttr = ReplaceFunctionEx(strUttr, "RestBondOnDate(", $"IIf(TableName.BuyDate<Date(),IIf(<ARG1><TableName.BuyDate,0,TableName.{strSymbol}-(SELECT Val(Mid('0'&Str(Sum(BondSaleTrans.NominalValue)),2,50)) FROM BondSaleTrans WHERE TransnumberBuy=TableName.Transnumber And BondSaleTrans.TradeDate<=<ARG1>)-(SELECT Val(Mid('0'&Str(Sum(BondSale.NominalValue)),2,50)) FROM BondSale WHERE TransnumberBuy=TableName.Transnumber And BondSale.TradeDate<=<ARG1>)),TableName.Rest)", "0", DatabaseHandler.AllowedModules.Bonds, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("RestBondOnDate(") && strUttr.Contains("TotalSystemDeals.")) {
						// The TotalSystemDeals form works from OpenDate, OpenNumber and RestNo
						// instead of BuyDate, quantity and Rest.
						strUttr = ReplaceFunctionEx(strUttr, "RestBondOnDate(", "IIf(TableName.OpenDate<Date(),IIf(<ARG1><TableName.OpenDate,0,TableName.OpenNumber-(SELECT Val(Mid('0'&Str(Sum(BondSaleTrans.NominalValue)),2,50)) FROM BondSaleTrans WHERE TransnumberBuy=TableName.Transnumber And TradeDate<=<ARG1>)-(SELECT Val(Mid('0'&Str(Sum(BondSale.NominalValue)),2,50)) FROM BondSale WHERE TransnumberBuy=TableName.Transnumber And TradeDate<=<ARG1>)),TableName.RestNo)", "0", DatabaseHandler.AllowedModules.Bonds, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("RestOptionOnDate(") && strUttr.Contains("TotalSystemDeals.")) {
						// ClosedOnDate is not defined here; it is the alias that the
						// HoldingsOptionOnDate expansion defines. The statement must carry that
						// alias for this expression to resolve.
						strUttr = ReplaceFunctionEx(strUttr, "RestOptionOnDate(", "Abs(TotalSystemDeals.OpenNumber)-Abs(ClosedOnDate)", "0", DatabaseHandler.AllowedModules.Derivat, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("HoldingsOptionOnDate(") && strUttr.Contains("TotalSystemDeals.")) {
						// Inserts several comma-separated, aliased columns: the closed quantities
						// matched as opening and as closing transaction up to <ARG1>, their
						// absolute sum as ClosedOnDate, and then the open quantity minus that sum.
						// The call must therefore sit where a column list is valid.
						string strValue = "(SELECT Val(Mid('0'&Str(Sum(ClosedTransactions.ClosedNumber)),2,50)) FROM ClosedTransactions WHERE ClosedTransactions.TransnumberOpen=TotalSystemDeals.Transnumber And ClosedTransactions.CloseDate<=<ARG1>) As ClosedNumber1,(SELECT Val(Mid('0'&Str(Sum(ClosedTransactions.ClosedNumber)),2,50)) FROM ClosedTransactions WHERE ClosedTransactions.TransnumberClose=TotalSystemDeals.Transnumber And ClosedTransactions.CloseDate<=<ARG1>) As ClosedNumber2,Abs(ClosedNumber1)+Abs(ClosedNumber2) As ClosedOnDate,(Abs(TotalSystemDeals.OpenNumber)-ClosedOnDate)";
						strUttr = ReplaceFunctionEx(strUttr, "HoldingsOptionOnDate(", strValue, "0", DatabaseHandler.AllowedModules.Derivat, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("RestFundUnitsOnDate(") && strUttr.Contains(",Transactions")) {
						// Requires ",Transactions" in the text, meaning Transactions appears after
						// a comma. Units sold up to the date are subtracted whether the
						// transaction is referenced as the buy or the sale side of Sales.
						strUttr = ReplaceFunctionEx(strUttr, "RestFundUnitsOnDate(", "Abs(Transactions.UnitNumber)-Abs((SELECT Val(Mid('0'&Str(Sum(Sales.UnitNumber)),2,50)) FROM Sales WHERE (Sales.TransnumberBuy=Transactions.Transnumber) And Sales.DealDate<=<ARG1>))-Abs((SELECT Val(Mid('0'&Str(Sum(Sales.UnitNumber)),2,50)) FROM Sales WHERE (Sales.TransnumberSale=Transactions.Transnumber) And Sales.DealDate<=<ARG1>))", "0", DatabaseHandler.AllowedModules.Fund, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("NextAccountPayment(")) {
						strString = SQLParser.FindArgument(strUttr, "NextAccountPayment(", 1);
						// The argument is one of three tokens, «Balance», «Interest» or «Payment»,
						// each selecting the earliest Changes.Date under its own Change filter.
						// Any other argument leaves the call in place.
						if (strString == "«Balance»") {
							strUttr = SQLParser.ReplaceEx(strUttr, $"NextAccountPayment({strString})", "(SELECT Min(Changes.Date) FROM Changes WHERE Changes.Change<=23 And Changes.InvestmentAccount=Account.InvestmentAccount)", 1);
						} else if (strString == "«Interest»") {
							strUttr = SQLParser.ReplaceEx(strUttr, $"NextAccountPayment({strString})", "(SELECT Min(Changes.Date) FROM Changes WHERE (Changes.Change=23 OR Changes.Change=30 OR Changes.Change=15) And Changes.InvestmentAccount=Account.InvestmentAccount)", 1);
						} else if (strString == "«Payment»") {
							strUttr = SQLParser.ReplaceEx(strUttr, $"NextAccountPayment({strString})", "(SELECT Min(Changes.Date) FROM Changes WHERE (Changes.Change<=30) And Changes.InvestmentAccount=Account.InvestmentAccount)", 1);
						}
						BlnLoop = true;
					}

					if (strUttr.Contains("InterestRateOnDate(")) {
						string strValue;
						if (Connection.SQLServer) {
							// Takes the highest NewInterest on or before «ReportEndDate» plus the
							// account margin, with a null margin counted as 0. The date token is
							// resolved on the next pass.
							strValue = "(SELECT Max(InterestRate.NewInterest)+Val(Mid('0'&Str(Account.Margin),2,50)) FROM InterestRate WHERE InterestRate.Date<=«ReportEndDate» And InterestRate.InvestmentAccount=Account.InvestmentAccount)";
						} else {
							strValue = "(SELECT Max(InterestRate.NewInterest)+Val(Mid('0'&Str(Account.Margin),2,50)) FROM InterestRate WHERE InterestRate.Date<=«ReportEndDate» And InterestRate.InvestmentAccount=Account.InvestmentAccount)";
						}
						strUttr = ReplaceFunction(strUttr, "InterestRateOnDate(", strValue, "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("BalanceInAccountOnDate(")) {
						// The sum converts rows whose PayCurrency differs from the account
						// currency by their CurrencyRate and takes other rows as they are. The
						// total is then divided by Currency2.Divide. TableName. becomes argument
						// 2, and <ARG1> becomes the PayDate cut-off.
						strUttr = ReplaceFunctionEx(strUttr, "BalanceInAccountOnDate(", "(SELECT Val(Mid('0'&Str(Sum(IIf(Account1.CurrencyAccount<>Manual.PayCurrency,Manual.CurrencyRate*Manual.Balance,Manual.Balance))),2,50)) FROM Manual INNER JOIN Account AS Account1 ON Manual.InvestmentAccount = Account1.InvestmentAccount WHERE Manual.InvestmentAccount=TableName.InvestmentAccount AND PayDate<=<ARG1>)/Currency2.Divide", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("BalanceInLocalOnDate(")) {
						// Converts every row by its CurrencyRate, including rows in the account's
						// own currency, before dividing by Currency2.Divide.
						strUttr = ReplaceFunctionEx(strUttr, "BalanceInLocalOnDate(", "(SELECT Val(Mid('0'&Str(Sum(Manual.CurrencyRate*Manual.Balance)),2,50)) FROM Manual INNER JOIN Account AS Account1 ON Manual.InvestmentAccount = Account1.InvestmentAccount WHERE Manual.InvestmentAccount=TableName.InvestmentAccount AND PayDate<=<ARG1>)/Currency2.Divide", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("PaidInterestInAccountOnDate(")) {
						// Paid interest in account currency is a plain sum, so unlike the local
						// variant below it is not divided by Currency2.Divide.
						strUttr = ReplaceFunctionEx(strUttr, "PaidInterestInAccountOnDate(", "(SELECT Val(Mid('0'&Str(Sum(Manual.Interest)),2,50)) FROM Manual WHERE InvestmentAccount=TableName.InvestmentAccount AND PayDate<=<ARG1>)", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("PaidInterestInLocalOnDate(")) {
						strUttr = ReplaceFunctionEx(strUttr, "PaidInterestInLocalOnDate(", "(SELECT Val(Mid('0'&Str(Sum(Manual.CurrencyRate*Manual.Interest)),2,50)) FROM Manual WHERE InvestmentAccount=TableName.InvestmentAccount AND PayDate<=<ARG1>)/Currency2.Divide", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("AccruedInterestInAccountOnDate(")) {
						// Accrued amounts come from Changes, filtered on its Date column up to
						// <ARG1> instead of PayDate.
						strUttr = ReplaceFunctionEx(strUttr, "AccruedInterestInAccountOnDate(", "(SELECT Val(Mid('0'&Str(Sum(Changes.EstimatedInterest)),2,50)) FROM Changes WHERE InvestmentAccount=TableName.InvestmentAccount AND Date<=<ARG1>)", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("AccruedInterestInLocalOnDate(")) {
						strUttr = ReplaceFunctionEx(strUttr, "AccruedInterestInLocalOnDate(", "(SELECT Val(Mid('0'&Str(Sum(Changes.CurrencyRate*Changes.EstimatedInterest)),2,50)) FROM Changes WHERE InvestmentAccount=TableName.InvestmentAccount AND Date<=<ARG1>)/Currency2.Divide", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("AccruedPaymentInAccountOnDate(")) {
						// The leading minus turns the summed EstimatedPayment into a negative
						// figure.
						strUttr = ReplaceFunctionEx(strUttr, "AccruedPaymentInAccountOnDate(", "(SELECT -Val(Mid('0'&Str(Sum(Changes.EstimatedPayment)),2,50)) FROM Changes WHERE InvestmentAccount=TableName.InvestmentAccount AND Date<=<ARG1>)", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("AccruedPaymentInLocalOnDate(")) {
						strUttr = ReplaceFunctionEx(strUttr, "AccruedPaymentInLocalOnDate(", "(SELECT -Val(Mid('0'&Str(Sum(Changes.CurrencyRate*Changes.EstimatedPayment)),2,50)) FROM Changes WHERE InvestmentAccount=TableName.InvestmentAccount AND Date<=<ARG1>)/Currency2.Divide", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("AccruedAmountInAccountOnDate(")) {
						// Combines the three Changes sums as interest minus payment plus fee, each
						// made null-safe separately.
						strUttr = ReplaceFunctionEx(strUttr, "AccruedAmountInAccountOnDate(", "(SELECT Val(Mid('0'&Str(Sum(Changes.EstimatedInterest)),2,50))-Val(Mid('0'&Str(Sum(Changes.EstimatedPayment)),2,50))+Val(Mid('0'&Str(Sum(Changes.EstimatedFee)),2,50)) FROM Changes WHERE InvestmentAccount=TableName.InvestmentAccount AND Date<=<ARG1>)", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("AccruedAmountInLocalOnDate(")) {
						// The local variant applies CurrencyRate / Currency2.Divide once to the
						// combined sum rather than row by row.
						strUttr = ReplaceFunctionEx(strUttr, "AccruedAmountInLocalOnDate(", "(SELECT Changes.CurrencyRate/Currency2.Divide*(Val(Mid('0'&Str(Sum(Changes.EstimatedInterest)),2,50))-Val(Mid('0'&Str(Sum(Changes.EstimatedPayment)),2,50))+Val(Mid('0'&Str(Sum(Changes.EstimatedFee)),2,50))) FROM Changes WHERE InvestmentAccount=TableName.InvestmentAccount AND Date<=<ARG1>)", "0", DatabaseHandler.AllowedModules.Money, true);
						BlnLoop = true;
					}

					if (strUttr.Contains("MaxLimitsPercent(") || strUttr.Contains("MinLimitsPercent(") || strUttr.Contains("MaxLimitsDescription(") || strUttr.Contains("MinLimitsDescription(")) {
						// All four limit functions share one builder. It handles one function per
						// call, and the loop returns for any that remain.
						strUttr = ReplaceLimitsFunctions(strUttr, repConst);
						BlnLoop = true;
					}

					// GetTWR waits for a pass where nothing above matched, so its date arguments
					// are already literals.
					if (strUttr.Contains("GetTWR(") && !(BlnLoop)) {
						strUttr = ReplaceTWRFunction(strUttr, repConst);
						BlnLoop = true;
					}

					if (strUttr.Contains("GetEstimatedTWR(") || strUttr.Contains("GetEstimatedNCATWR(")) {
						if (!(BlnLoop)) {
							// Estimated TWR waits for a quiet pass in the same way, and only one
							// call is expanded per pass.
							strUttr = ReplaceEstimatedTWRFunction(strUttr);
							BlnLoop = true;
						}
					}

					if (strUttr.Contains("«CostPriceTransCurrencyWithoutExpences»")) {
						// These tokens expand to fixed Trade column arithmetic, so the statement
						// must include a Trade table or alias.
						strUttr = SQLParser.ReplaceEx(strUttr, "«CostPriceTransCurrencyWithoutExpences»", "(Trade.Number*Trade.RateBuy)");
						BlnLoop = true;
					}

					if (strUttr.Contains("«CostPriceTransCurrencyWithExpences»")) {
						strUttr = SQLParser.ReplaceEx(strUttr, "«CostPriceTransCurrencyWithExpences»", "(Trade.Number*Trade.RateBuy+Trade.Expences)");
						BlnLoop = true;
					}

					if (strUttr.Contains("«MarketValueTransCurrencyWithoutExpences»")) {
						strUttr = SQLParser.ReplaceEx(strUttr, "«MarketValueTransCurrencyWithoutExpences»", "(Trade.Number*SymbolEndRate.Rate)");
						BlnLoop = true;
					}
				}
				// The counter starts at 1 and is raised after every pass. It reaches 1000 after
				// the 999th pass, which sets BlnFunction and stops the loop.
				intInfinite++;
				//Make sure the function does not hang
				if (intInfinite == 1000) {
					BlnFunction = true;
				}
			} //End while

			// When the guard stops the loop, the whole result is replaced by this message instead
			// of partly converted SQL.
			if (BlnFunction) {
				//Report error to screen
				strUttr = "Error: Unresolvable expression. There is most probably missing a '(',')' or a ',' character in expression.\r\nThis will probably cause an error in SQL statement.";
			}
			return strUttr;
		} //End function

		/// <summary>
		/// The NCA form is checked first. Its "2" suffix selects the second set of TWR columns, so
		/// Portfolio becomes TWRPortfolio2. The code reads argument 1 as the grouping level, 2 as
		/// module, 3 as table, and 4 and 5 as period start and end. Argument 7 is treated as the
		/// whole argument text.
		/// </summary>
		private string ReplaceEstimatedTWRFunction(string SQLExpr) {
			string sqlRet = SQLExpr;
			string search, strWeighted;
			if (sqlRet.Contains("GetEstimatedNCATWR(")) {
				search = "GetEstimatedNCATWR(";
				strWeighted = "2";
			} else {
				search = "GetEstimatedTWR(";
				strWeighted = "";
			}
			string strBuffer = SQLParser.FindArgument(sqlRet, search, 7);
			string strPortfolio = SQLParser.FindArgument(sqlRet, search, 1);
			string strMain = SQLParser.FindArgument(sqlRet, search, 2);
			string strTable = SQLParser.FindArgument(sqlRet, search, 3);
			string strPeriodStart = SQLParser.FindArgument(sqlRet, search, 4);
			string strPeriodEnd = SQLParser.FindArgument(sqlRet, search, 5);
			string strInstrument = SQLParser.FindArgument(sqlRet, search, 6);
			string strAdd = "";
			string strTablePortfolio = "";
			// Defaults to the level name, so "Investor" selects column TWRInvestor. The cases
			// below swap in Portfolio, StockCategory or Symbol where they reuse another column.
			string strReplace2 = strPortfolio;
			if (strPortfolio == "Investor") {
				strAdd += " AND Investor=TableName.Investor";
			} else if (strPortfolio == "Portfolio") {
				strAdd += " AND Investor=TableName.Investor AND Portfolio=TableName.Portfolio";
			} else if (strPortfolio == "PortfolioCash") {
				strAdd += " AND Investor=TableName.Investor AND Portfolio=TableName.Portfolio";
				strReplace2 = "Portfolio";
			} else if (strPortfolio == "TotalPortfolio") {
				strAdd += " AND Portfolio=TableName.Portfolio";
				strReplace2 = "Portfolio";
			}

			// Module and ModulePortfolio also filter on Instrument. The Total module excludes
			// BalanceChange rows; any other module name is matched literally, for example
			// [Instrument]='Stocks'.
			if (strPortfolio == "Module") {
				strAdd += " AND Investor=TableName.Investor";
				if (strMain == STR_MODULE_TOTAL) {
					strAdd += " AND [Instrument]<>'BalanceChange'";
				} else {
					strAdd = $"{strAdd} AND [Instrument]='{strMain}'";
				}
				//Hvis ikke er en modulpor,produktef er det bare å unngå Currency-endringer fremover	I modulportefølje er det for å få med Cash som finnes i GiroAccount må vi få med Cashbeholdningene	også
			} else if (strPortfolio == "ModulePortfolio") {
				strAdd += " AND Investor=TableName.Investor AND Portfolio=TableName.Portfolio";
				if (strMain == STR_MODULE_TOTAL) {
					strAdd += " AND [Instrument]<>'BalanceChange'";
				} else {
					strAdd = $"{strAdd} AND [Instrument]='{strMain}'";
				}
				strReplace2 = "Portfolio";
			} else if (strPortfolio == "Symbol") {
				strAdd += " AND Investor=TableName.Investor AND Symbol=TableName.Symbol ";
			} else if (strPortfolio == "Currency") {
				strAdd += " AND Investor=TableName.Investor AND Currency=TableName.CurrencyTrade ";
			} else if (strPortfolio == "StockType") {
				strAdd += " AND Investor=TableName.Investor AND StockType=TableName.StockType ";
			} else if (strPortfolio == "StockCategory") {
				strAdd += " AND Investor=TableName.Investor AND StockCategory=TableName.StockCategory ";
				//Hent TWR for kategori f.eks Fremvoksende markeder
			} else if (strPortfolio == "PortfolioStockCategory") {
				strTablePortfolio = " AND Portfolio=TableName.Portfolio";
				strAdd += $" AND Investor=TableName.Investor{strTablePortfolio} AND StockCategory=TableName.StockCategory ";
				strReplace2 = "StockCategory";
			} else if (strPortfolio == "SymbolPortfolio") {
				strAdd += " AND Investor=TableName.Investor AND Portfolio=TableName.Portfolio AND Symbol=TableName.Symbol ";
				strReplace2 = "Symbol";
			}
			// The non-SQL Server form reads exact ValueDate matches and treats a missing start
			// value as 1. For an end value of 1.08 and a start of 1.02, the result is (1.08 / 1.02
			// - 1) * 100, about 5.88.
			if (!Connection.SQLServer) {
				sqlRet = SQLParser.ReplaceEx(sqlRet, $"{search}{strBuffer})", $"((SELECT Min(TWR{strReplace2 + strWeighted}) FROM DailyPortfolio WHERE ValueDate={strPeriodEnd} AND Instrument<>'BalanceChange'{strAdd})/IIf(IsNull((SELECT Min(TWR{strReplace2 + strWeighted}) FROM DailyPortfolio WHERE ValueDate={strPeriodStart} AND Instrument<>'BalanceChange'{strAdd})),1,(SELECT Min(TWR{strReplace2 + strWeighted}) FROM DailyPortfolio WHERE ValueDate={strPeriodStart} AND Instrument<>'BalanceChange'{strAdd}))-1)*100", 1);
			} else {
				// The SQL Server form takes the latest row on or before each date via TOP 1 …
				// ORDER BY ValueDate DESC, and defaults either side to 1 when missing.
				sqlRet = SQLParser.ReplaceEx(sqlRet, $"{search}{strBuffer})", $"(IsSQLNull((SELECT TOP 1 TWR{strReplace2 + strWeighted} FROM DailyPortfolio WHERE ValueDate<={strPeriodEnd} AND Instrument<>'BalanceChange'{strAdd} ORDER BY ValueDate DESC),1)/IsSQLNull((SELECT TOP 1 TWR{strReplace2 + strWeighted} FROM DailyPortfolio WHERE ValueDate<={strPeriodStart} AND Instrument<>'BalanceChange'{strAdd} ORDER BY ValueDate DESC),1)-1)*100", 1);
			}
			// Applied to the whole expression after the template is inserted, so every TableName.
			// in the text, not only those inside the template, becomes argument 3 with a dot.
			sqlRet = SQLParser.ReplaceEx(sqlRet, "TableName.", $"{strTable}.");
			return sqlRet;
		} //End function

		/// <summary>
		/// The code reads eight arguments: level, module, table, period start, period end,
		/// instrument, simple criteria and calculation method. Argument 9 serves as the whole
		/// argument text for the final replacement.
		/// </summary>
		private string ReplaceTWRFunction(string SQLExpr, IReportSettings repConst) {
			string sqlRet = SQLExpr;
			string strBuffer = SQLParser.FindArgument(sqlRet, "GetTWR(", 9);
			string strPortfolio = SQLParser.FindArgument(sqlRet, "GetTWR(", 1);
			string strMain = SQLParser.FindArgument(sqlRet, "GetTWR(", 2);
			string strTable = SQLParser.FindArgument(sqlRet, "GetTWR(", 3);
			string strPeriodStart = SQLParser.FindArgument(sqlRet, "GetTWR(", 4);
			string strPeriodEnd = SQLParser.FindArgument(sqlRet, "GetTWR(", 5);
			string strInstrument = SQLParser.FindArgument(sqlRet, "GetTWR(", 6);
			string strSimpleCriteria = SQLParser.FindArgument(sqlRet, "GetTWR(", 7);
			string strCalcMethod = SQLParser.FindArgument(sqlRet, "GetTWR(", 8);
			string strAdd = "";
			string strTablePortfolio = "";
			string strReplace2 = strPortfolio;
			if (strPortfolio == "Investor") {
				strAdd += " AND Investor=TableName.Investor";
			} else if (strPortfolio == "Portfolio") {
				strAdd += " AND Investor=TableName.Investor AND Portfolio=TableName.Portfolio";
			} else if (strPortfolio == "PortfolioCash") {
				strAdd += " AND Investor=TableName.Investor AND Portfolio=TableName.Portfolio";
				strReplace2 = "Portfolio";
			} else if (strPortfolio == "TotalPortfolio") {
				strAdd += " AND Portfolio=TableName.Portfolio";
				strReplace2 = "Portfolio";
			} else if (strPortfolio == "Module") {
				strAdd += " AND Investor=TableName.Investor";
				if (strMain == STR_MODULE_TOTAL) {
					strAdd += " AND [Instrument]<>'BalanceChange'";
				} else {
					strAdd = $"{strAdd} AND [Instrument]='{strMain}'";
				}
				//Hvis ikke er en modulpor,produktef er det bare å unngå Currency-endringer fremover	I modulportefølje er det for å få med Cash som finnes i GiroAccount må vi få med Cashbeholdningene	også
			} else if (strPortfolio == "ModulePortfolio") {
				strAdd += " AND Investor=TableName.Investor AND Portfolio=TableName.Portfolio";
				if (strMain == STR_MODULE_TOTAL) {
					strAdd += " AND [Instrument]<>'BalanceChange'";
				} else {
					strAdd = $"{strAdd} AND [Instrument]='{strMain}'";
				}
				strReplace2 = "Portfolio";
			} else if (strPortfolio == "Symbol") {
				strAdd += " AND Investor=TableName.Investor AND Symbol=TableName.Symbol ";
			} else if (strPortfolio == "Currency") {
				strAdd += " AND Investor=TableName.Investor AND Currency=TableName.CurrencyTrade ";
			} else if (strPortfolio == "StockType") {
				strAdd += " AND Investor=TableName.Investor AND StockType=TableName.StockType ";
			} else if (strPortfolio == "StockCategory") {
				strAdd += " AND Investor=TableName.Investor AND StockCategory=TableName.StockCategory ";
				//Hent TWR for kategori f.eks Fremvoksende markeder
			} else if (strPortfolio == "PortfolioStockCategory") {
				strTablePortfolio = " AND Portfolio=TableName.Portfolio";
				strAdd += $" AND Investor=TableName.Investor{strTablePortfolio} AND StockCategory=TableName.StockCategory ";
				strReplace2 = "StockCategory";
			} else if (strPortfolio == "SymbolPortfolio") {
				strAdd += " AND Investor=TableName.Investor AND Portfolio=TableName.Portfolio AND Symbol=TableName.Symbol ";
				strReplace2 = "Symbol";
			}
			//ExtraCriteria on alias, we have to translate to table name
			string sqlInner = "";
			// The report's simple criteria are written against report tables, so qualified names
			// are rewritten to DailyPortfolio's own columns, for example Address.ShortCode to
			// Investor.
			if (strSimpleCriteria.Contains("«SimpleCriteria»")) {
				sqlInner = SQLParser.ReplaceEx(strSimpleCriteria, "«SimpleCriteria»", repConst.SimpleCriteria);
				sqlInner = SQLParser.ReplaceEx(sqlInner, "Address.ShortCode", "Investor");
				sqlInner = SQLParser.ReplaceEx(sqlInner, "Portfolio.Code", "Portfolio");
				sqlInner = SQLParser.ReplaceEx(sqlInner, "Stocks.Symbol", "Symbol");
				sqlInner = SQLParser.ReplaceEx(sqlInner, "Bonds.Symbol", "Symbol");
				sqlInner = SQLParser.ReplaceEx(sqlInner, "Transactions.Symbol", "Symbol");
				// Strips the first five characters when the text begins " AND ",
				// case-insensitively, so " AND Investor='A'" becomes "Investor='A'".
				if (sqlInner.ToUpper().StartsWith(" AND ")) {
					sqlInner = sqlInner[5..];
				}
				// Removes five characters although only "AND " is tested, which also drops the
				// character before AND. "x=1 AND " becomes "x=1".
				if (sqlInner.ToUpper().EndsWith("AND ")) {
					sqlInner = sqlInner[0..^5];
				}
				strSimpleCriteria = sqlInner;
			}
			// Non-empty criteria are wrapped in parentheses so any OR inside stays within this
			// filter.
			if (strSimpleCriteria != "") {
				strAdd += $" AND ({strSimpleCriteria})";
			}

			// Unlike the estimated builder, both forms here read exact ValueDate matches with Min.
			// Missing values default to 1 through IIf(IsNull…) or IsSQLNull.
			if (!Connection.SQLServer) {
				sqlRet = SQLParser.ReplaceEx(sqlRet, "GetTWR(" + strBuffer + ")", $"((SELECT Min(TWR{strReplace2}) FROM DailyPortfolio WHERE ValueDate={strPeriodEnd} AND Instrument<>'BalanceChange'{strAdd})/IIf(IsNull((SELECT Min(TWR{strReplace2}) FROM DailyPortfolio WHERE ValueDate={strPeriodStart} AND Instrument<>'BalanceChange'{strAdd})),1,(SELECT Min(TWR{strReplace2}) FROM DailyPortfolio WHERE ValueDate={strPeriodStart} AND Instrument<>'BalanceChange'{strAdd}))-1)*100");
			} else {
				sqlRet = SQLParser.ReplaceEx(sqlRet, $"GetTWR({strBuffer})", $"(IsSQLNull((SELECT Min(TWR{strReplace2}) FROM DailyPortfolio WHERE ValueDate={strPeriodEnd} AND Instrument<>'BalanceChange'{strAdd}),1)/IsSQLNull((SELECT Min(TWR{strReplace2}) FROM DailyPortfolio WHERE ValueDate={strPeriodStart} AND Instrument<>'BalanceChange'{strAdd}),1)-1)*100");
			}
			sqlRet = SQLParser.ReplaceEx(sqlRet, $"{"TableName."}", $"{strTable}.");
			return sqlRet;
		} //End function

		//Simple function to return abbreviated History.Rate value for given symbol and date
		public string HistoriskKursSQL(string AktSymb, string AktDato) {
			return HistoriskKursSQL(AktSymb, AktDato, "");
		}

		//Simple function to return abbreviated History.Rate value for given symbol and date
		public string HistoriskKursSQL(string AktSymb, string AktDato, string AktCriteria) {
			return HistoriskKursSQL(AktSymb, AktDato, AktCriteria, true);
		}

		//Denne må utvides hvis en skal kunne angi fondsbørs i History
		//Simple function to return abbreviated History.Rate value for given symbol and date
		public string HistoriskKursSQL(string AktSymb, string AktDato, string AktCriteria, bool TOM) {
			if (TOM) {
				return $"(SELECT TOP 1 Rate FROM History WHERE RateDate <= {AktDato} AND Symbol={AktSymb}{AktCriteria} ORDER BY RateDate DESC)";
			}
			return $"(SELECT TOP 1 Rate FROM History WHERE RateDate < {AktDato} AND Symbol={AktSymb}{AktCriteria} ORDER BY RateDate DESC)";
		}

		/// <summary>
		/// Handles one limit function per call. The four checks run in order and later ones
		/// overwrite strSearch, so with MaxLimitsPercent and MinLimitsDescription both present,
		/// MinLimitsDescription is expanded first.
		/// </summary>
		private string ReplaceLimitsFunctions(string SQLExpr, IReportSettings repConst) {
			string strSearch = "";
			string sqlRet = SQLExpr;
			if (sqlRet.Contains("MaxLimitsPercent(")) {
				strSearch = "MaxLimitsPercent(";
			}
			if (sqlRet.Contains("MinLimitsPercent(")) {
				strSearch = "MinLimitsPercent(";
			}
			if (sqlRet.Contains("MaxLimitsDescription(")) {
				strSearch = "MaxLimitsDescription(";
			}
			if (sqlRet.Contains("MinLimitsDescription(")) {
				strSearch = "MinLimitsDescription(";
			}
			string strMyModule = "";
			// The grouping level comes from DetaljertSumFelt. The tests run in sequence and later
			// matches win, so Symbol outranks Issuer, Company and so on. "Stocks.Symbol" contains
			// ".Symbol" and yields Symbol. An empty field with a grand total requested yields
			// Module. DetaljertSumFelt is used without a null check.
			if ((repConst.DetaljertSumFelt.Length == 0) && (repConst.InsertGrandTotal)) {
				strMyModule = "Module";
			}
			if (repConst.DetaljertSumFelt.Contains("ShortCode.Category")) {
				strMyModule = "InvestorCategory";
			}
			if (repConst.DetaljertSumFelt.Contains(".Investor") || repConst.DetaljertSumFelt.Contains(".ShortCode") || repConst.DetaljertSumFelt.Contains(".Creditor") || repConst.DetaljertSumFelt.Contains(".Debtor") || repConst.DetaljertSumFelt.Contains(".Owner") || repConst.DetaljertSumFelt.Contains(".Counterpart")) {
				strMyModule = "Investor";
			}
			if (repConst.DetaljertSumFelt.Contains(".Portfolio") || SQLParser.InStr(repConst.DetaljertSumFelt, "Portfolio.") == 0) {
				strMyModule = "Portfolio";
			}
			if (repConst.DetaljertSumFelt.Contains(".Module")) {
				strMyModule = "Module";
			}
			if (repConst.DetaljertSumFelt.Contains("Stocks.Category2") || repConst.DetaljertSumFelt.Contains("Bonds.Category2") || repConst.DetaljertSumFelt.Contains("Transactions.StockCategory")) {
				strMyModule = "SymbolCategory";
			}
			if (repConst.DetaljertSumFelt.Contains("Stocks.StockType") || repConst.DetaljertSumFelt.Contains("Bonds.BondType") || repConst.DetaljertSumFelt.Contains("Transactions.StockType")) {
				strMyModule = "SymbolType";
			}
			if (repConst.DetaljertSumFelt.Contains(".CurrencyStock") || repConst.DetaljertSumFelt.Contains(".CurrencyBond") || repConst.DetaljertSumFelt.Contains(".CurrencyBuy") || repConst.DetaljertSumFelt.Contains(".CurrencySale") || repConst.DetaljertSumFelt.Contains(".CurrencyTrade")) {
				strMyModule = "CurrencyCode";
			}
			if (repConst.DetaljertSumFelt.Contains("Stocks.CompanyNumber") || repConst.DetaljertSumFelt.Contains("Bonds.CompanyNumber") || repConst.DetaljertSumFelt.Contains("Transactions.CompanyNumber")) {
				strMyModule = "Company";
			}
			if (repConst.DetaljertSumFelt.Contains("Stocks.Issuer") || repConst.DetaljertSumFelt.Contains("Bonds.Issuer") || repConst.DetaljertSumFelt.Contains("Transactions.Issuer")) {
				strMyModule = "Issuer";
			}
			if (repConst.DetaljertSumFelt.Contains(".Symbol")) {
				strMyModule = "Symbol";
			}
			/////////////////////////////////////////////////////////
			//'
			//'The same on Tablefields
			//'
			//'//////////////////////////////////////////////////////
			string strMyModule2 = "";
			// Writes "" back into the settings object when GroupField is null, so the caller sees
			// that default afterwards.
			if (repConst.GroupField == null) {
				repConst.GroupField = "";
			}
			// Mirrors the DetaljertSumFelt rules for the table grouping field, with its own order.
			// Here Module is tested before Portfolio, and the company and issuer tests accept any
			// table prefix.
			if (repConst.GroupField.Contains("ShortCode.Category")) {
				strMyModule2 = "InvestorCategory";
			}
			if (repConst.GroupField.Contains(".Investor") || repConst.GroupField.Contains(".ShortCode") || repConst.GroupField.Contains(".Creditor") || repConst.GroupField.Contains(".Debtor") || repConst.GroupField.Contains(".Owner") || repConst.GroupField.Contains(".Counterpart")) {
				strMyModule2 = "Investor";
			}
			if (repConst.GroupField.Contains(".Module")) {
				strMyModule2 = "Module";
			}
			if (repConst.GroupField.Contains(".Portfolio") || SQLParser.InStr(repConst.GroupField, "Portfolio.") == 0) {
				strMyModule2 = "Portfolio";
			}
			if (repConst.GroupField.Contains("Stocks.Category2") || repConst.GroupField.Contains("Bonds.Category2") || repConst.GroupField.Contains("Transactions.StockCategory")) {
				strMyModule2 = "SymbolCategory";
			}
			if (repConst.GroupField.Contains("Stocks.StockType") || repConst.GroupField.Contains("Bonds.BondType") || repConst.GroupField.Contains("Transactions.StockType")) {
				strMyModule2 = "SymbolType";
			}
			if (repConst.GroupField.Contains(".CurrencyStock") || repConst.GroupField.Contains(".CurrencyBond") || repConst.GroupField.Contains(".CurrencyBuy") || repConst.GroupField.Contains(".CurrencySale") || repConst.GroupField.Contains(".CurrencyTrade")) {
				strMyModule2 = "CurrencyCode";
			}
			if (repConst.GroupField.Contains(".CompanyNumber")) {
				strMyModule2 = "Company";
			}
			if (repConst.GroupField.Contains(".Issuer")) {
				strMyModule2 = "Issuer";
			}
			if (repConst.GroupField.Contains(".Symbol")) {
				strMyModule2 = "Symbol";
			}
			/////////////////////////////////////////////////////////
			//'
			//'We have to build WHERE condition for this SQL string
			//'
			//'//////////////////////////////////////////////////////
			string strAdd = "";
			if (strMyModule.Length > 0) {
				// The code reads nine arguments, covering module, investor category, investor,
				// portfolio, symbol category, symbol type, currency code, issuer and symbol.
				// Argument 10 serves as the whole argument text. Empty arguments add no condition.
				string strGrouping = SQLParser.FindArgument(sqlRet, strSearch, 10);
				string strModule = SQLParser.FindArgument(sqlRet, strSearch, 1);
				string strInvestorCategory = SQLParser.FindArgument(sqlRet, strSearch, 2);
				string strInvestor = SQLParser.FindArgument(sqlRet, strSearch, 3);
				string strPortfolio = SQLParser.FindArgument(sqlRet, strSearch, 4);
				string strSymbolCategory = SQLParser.FindArgument(sqlRet, strSearch, 5);
				string strSymbolType = SQLParser.FindArgument(sqlRet, strSearch, 6);
				string strCurrencyCode = SQLParser.FindArgument(sqlRet, strSearch, 7);
				string strIssuer = SQLParser.FindArgument(sqlRet, strSearch, 8);
				string strSymbol = SQLParser.FindArgument(sqlRet, strSearch, 9);
				strAdd = " WHERE Not IsNull(Limit)";
				if (strModule.Length != 0) {
					// AND binds tighter than OR, so a limit row applies either when the value
					// matches its pattern with Like and is not null, or when the row's column is
					// null, empty or '[ALL]'. Blank limit columns therefore match every value.
					strAdd = $"{strAdd} AND ({strModule} Like Limits.[Module] AND Not IsNull({strModule}) OR IsNull(Limits.[Module]) OR Limits.[Module]='' OR Limits.[Module]='[ALL]')";
				}
				if (strInvestorCategory.Length != 0) {
					strAdd = $"{strAdd} AND ({strInvestorCategory} Like Limits.InvestorCategory AND Not IsNull({strInvestorCategory}) OR IsNull(Limits.InvestorCategory) OR Limits.InvestorCategory='' OR Limits.InvestorCategory='[ALL]')";
				}
				if (strInvestor.Length != 0) {
					strAdd = $"{strAdd} AND ({strInvestor} Like Limits.Investor AND Not IsNull({strInvestor}) OR IsNull(Limits.Investor) OR Limits.Investor='' OR Limits.Investor='[ALL]')";
				}
				if (strPortfolio.Length != 0) {
					strAdd = $"{strAdd} AND ({strPortfolio} Like Limits.Portfolio AND Not IsNull({strPortfolio}) OR IsNull(Limits.Portfolio) OR Limits.Portfolio='' OR Limits.Portfolio='[ALL]')";
				}
				if (strSymbolCategory.Length != 0) {
					strAdd = $"{strAdd} AND ({strSymbolCategory} Like Limits.SymbolCategory AND Not IsNull({strSymbolCategory}) OR IsNull(Limits.SymbolCategory) OR Limits.SymbolCategory='' OR Limits.SymbolCategory='[ALL]')";
				}
				if (strSymbolType.Length != 0) {
					strAdd = $"{strAdd} AND ({strSymbolType} Like Limits.SymbolType AND Not IsNull({strSymbolType}) OR IsNull(Limits.SymbolType) OR Limits.SymbolType='' OR Limits.SymbolType='[ALL]')";
				}
				if (strCurrencyCode.Length != 0) {
					strAdd = $"{strAdd} AND ({strCurrencyCode} Like Limits.CurrencyCode AND Not IsNull({strCurrencyCode}) OR IsNull(Limits.CurrencyCode) OR Limits.CurrencyCode='' OR Limits.CurrencyCode='[ALL]')";
				}
				if (strIssuer.Length != 0) {
					strAdd = $"{strAdd} AND ({strIssuer} Like Limits.Issuer AND Not IsNull({strIssuer}) OR IsNull(Limits.Issuer) OR Limits.Issuer='' OR Limits.Issuer='[ALL]')";
				}
				if (strSymbol.Length != 0) {
					strAdd = $"{strAdd} AND ({strSymbol} Like Limits.Symbol AND Not IsNull({strSymbol}) OR IsNull(Limits.Symbol) OR Limits.Symbol='' OR Limits.Symbol='[ALL]')";
				}
				if (strMyModule.Length != 0) {
					// RelativeTo restricts limits to those defined for the detected grouping
					// level, for example RelativeTo='Symbol'.
					strAdd += " AND (RelativeTo='" + strMyModule + "')";
				}
				if (strMyModule2.Length != 0) {
					// Excludes limit rows whose column named by the table-grouping level is null
					// or empty.
					strAdd = $"{strAdd} AND NOT " + strMyModule2 + " IS NULL AND " + strMyModule2 + "<>''";
				}
				//figure out group by
				if (strSearch == "MaxLimitsPercent(") {
					// Several max limits can apply; Min picks the tightest. A null LimitType
					// counts as a max limit.
					sqlRet = SQLParser.ReplaceEx(sqlRet, $"MaxLimitsPercent({strGrouping})", "(SELECT Min(Limits.Limit) FROM Limits " + strAdd + " AND (LimitType='Max' OR LimitType IS NULL))", 1);
				} else if (strSearch == "MinLimitsPercent(") {
					// Several min limits can apply; Max picks the tightest, and only rows typed
					// 'Min' count.
					sqlRet = SQLParser.ReplaceEx(sqlRet, $"MinLimitsPercent({strGrouping})", "(SELECT Max(Limits.Limit) FROM Limits " + strAdd + " AND LimitType='Min')", 1);
				} else if (strSearch == "MaxLimitsDescription(") {
					// Builds a label such as "Max limit, Investor:…, Symbol:…" from the non-empty
					// limit columns. Min chooses one label when several rows match.
					sqlRet = SQLParser.ReplaceEx(sqlRet, $"MaxLimitsDescription({strGrouping})", "(SELECT Min('Max limit'&IIf(Module<>'' AND NOT IsNull(Module),', Module:'&Module,'')&IIf(InvestorCategory<>'' AND NOT IsNull(InvestorCategory),', InvestorCategory:'&InvestorCategory,'')&IIf(Investor<>'' AND NOT IsNull(Investor),', Investor:'&Investor,'')&IIf(Portfolio<>'' AND NOT IsNull(Portfolio),', Portfolio:'&Portfolio,'')&IIf(SymbolCategory<>'' AND NOT IsNull(SymbolCategory),', SymbolCategory:'&SymbolCategory,'')&IIf(SymbolType<>'' AND NOT IsNull(SymbolType),', SymbolType:'&SymbolType,'')&IIf(CurrencyCode<>'' AND NOT IsNull(CurrencyCode),', CurrencyCode:'&CurrencyCode,'')&IIf(Company<>'' AND NOT IsNull(Company),', Company:'&Company,'')&IIf(Symbol<>'' AND NOT IsNull(Symbol),', Symbol:'&Symbol,'')) FROM Limits " + strAdd + " AND (LimitType='Max' OR LimitType IS NULL))", 1);
				} else if (strSearch == "MinLimitsDescription(") {
					sqlRet = SQLParser.ReplaceEx(sqlRet, $"MinLimitsDescription({strGrouping})", "(SELECT Max('Min limit'&IIf(Module<>'' AND NOT IsNull(Module),', Module:'&Module,'')&IIf(InvestorCategory<>'' AND NOT IsNull(InvestorCategory),', InvestorCategory:'&InvestorCategory,'')&IIf(Investor<>'' AND NOT IsNull(Investor),', Investor:'&Investor,'')&IIf(Portfolio<>'' AND NOT IsNull(Portfolio),', Portfolio:'&Portfolio,'')&IIf(SymbolCategory<>'' AND NOT IsNull(SymbolCategory),', SymbolCategory:'&SymbolCategory,'')&IIf(SymbolType<>'' AND NOT IsNull(SymbolType),', SymbolType:'&SymbolType,'')&IIf(CurrencyCode<>'' AND NOT IsNull(CurrencyCode),', CurrencyCode:'&CurrencyCode,'')&IIf(Company<>'' AND NOT IsNull(Company),', Company:'&Company,'')&IIf(Symbol<>'' AND NOT IsNull(Symbol),', Symbol:'&Symbol,'')) FROM Limits " + strAdd + " AND LimitType='Min')", 1);
				}
			} else {
				// With no grouping level found, the search text is the function name followed
				// directly by ")", the form with no arguments, and it is replaced with 0.
				sqlRet = SQLParser.ReplaceEx(sqlRet, $"{strSearch})", "0", 1);
			} //End if
			return sqlRet;
		} //End function

		//If ReplaceTableName we have to extract argument and insert instead of TableName.
		private string ReplaceFunctionEx(string SQLExpr, string Search, string Replace, string Alternative, bool ReplaceOK, bool ReplaceTableName) {
			string sqlRet = string.Empty;
			string sqlExpr = SQLExpr;
			string strBuffer = SQLParser.FindArgument(sqlExpr, Search, 3);
			string strDate = SQLParser.FindArgument(sqlExpr, Search, 1);
			string strColumn = SQLParser.FindArgument(sqlExpr, Search, 2);
			string strReplace2 = SQLParser.ReplaceEx(Replace, REPL_ARG1, strDate);
			strReplace2 = SQLParser.ReplaceEx(strReplace2, REPL_ARG2, strColumn);
			sqlRet = ReplaceFunction(sqlExpr, $"{Search + strBuffer})", strReplace2, "0", ReplaceOK);
			if (ReplaceTableName) {
				// Replaces TableName. across the whole result with argument 2 and a dot, so
				// BondBuy becomes the prefix of every column the template referred to through
				// TableName.
				sqlRet = SQLParser.ReplaceEx(sqlRet, "TableName.", $"{strColumn}.");
			}
			return sqlRet;
		}

		/// <summary>
		/// With HasArgument, Search arrives as the function name and opening parenthesis, and is
		/// extended with argument 1 and ")". For HistoricStockRateDate(D), the search becomes
		/// "HistoricStockRateDate(D)" and &lt;ARG&gt; becomes D. Without it, Search is used as
		/// given.
		/// </summary>
		private string ReplaceFunction(string BufStr, string Search, string Replace, string Alternative, bool ReplaceOK, bool HasArgument) {
			string strArgument = "";
			if (HasArgument) {
				strArgument = SQLParser.FindArgument(BufStr, Search, 1);
				Search = Search + strArgument + ")";
				if (Replace.Contains(REPL_ARG)) {
					Replace = SQLParser.ReplaceEx(Replace, REPL_ARG, strArgument);
				}
			}
			return ReplaceFunction(BufStr, Search, Replace, Alternative, ReplaceOK);
		}//End function

		/// <summary>
		/// ReplaceOK, typically a module flag, decides whether the real text or the fallback is
		/// substituted for the call.
		/// </summary>
		private string ReplaceFunction(string SQLExpr, string Search, string Replace, string Alternative, bool ReplaceOK) {
			if (ReplaceOK) {
				return SQLParser.ReplaceEx(SQLExpr, Search, Replace, 1);
			}
			return SQLParser.ReplaceEx(SQLExpr, Search, Alternative, 1);
		}

		/// <summary>
		/// True when sSearch occurs as a whole word in sList. "Alias3" is found in "Alias3+1" but
		/// not in "Alias30". sSearch is used as a regex pattern, so its metacharacters act as
		/// pattern syntax.
		/// </summary>
		public bool IsWordInList(String sSearch, String sList) {
			Regex regexEx = new Regex(@$"\b{sSearch}\b");
			Match exactMatch = regexEx.Match(sList);
			return exactMatch.Success;
		}
	}
	//End class
} //End namespace
