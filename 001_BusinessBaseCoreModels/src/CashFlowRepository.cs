/*
 * Loads, builds, saves and prices a bond's event schedule (BondsEvent rows) and its payment plan,
 * keeping the working data in the CashFlow, PaymentPlan and CurrentBond properties. The dated
 * GetCashFlow overload turns stored events into a schedule scaled to a holding, with interest,
 * instalment, balance and payment on each row, while GenerateCashFlowTableFromInstrument builds
 * one from the bond's terms alone. GetYield, PV, GetDurationAndConvexity and NextTerm then read
 * whatever CashFlow holds, so a schedule and CurrentBond must be loaded first, and the yield and
 * duration methods load one only when CashFlow is empty. CurrentBond is cached per symbol and
 * reloaded when another symbol is asked for. Day counts come from FindNumberOfDays and
 * GetDaysInYear.
 */
using System;
using System.Data;
using System.Linq;
using Dapper.Contrib.Extensions;
using Dapper;
using CommonUtilsCore;
using DatabaseDefinitionCore;
using System.Collections.Generic;


namespace BusinessBaseCore.Models
{
    public class CashFlowRepository : BaseRepository, ICashFlowRepository
    {
        #region Variables
        /// <summary>
        /// Static, so every instance shares it and each constructor call replaces it.
        /// </summary>
        private static IInstrumentsRepository instRep;

        /// <summary>
        /// Working schedule that the load and generate methods replace; the dated GetCashFlow also
        /// rewrites its rows in place.
        /// </summary>
        public IList<CashFlowItem> CashFlow { get; set; }
        public IList<PaymentPlanItem> PaymentPlan { get; set; }
        /// <summary>
        /// Cached instrument; most methods reload it only when its Symbol differs from the one
        /// asked for.
        /// </summary>
        public Instruments CurrentBond { get; set; }
        /// <summary>
        /// Set only by SaveCashFlow, which clears it on each call.
        /// </summary>
        public string ErrorMessage { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// PaymentPlan stays null until GetPaymentPlan runs; SavePaymentPlan treats null as nothing
        /// to save.
        /// </summary>
        public CashFlowRepository()
        {
            CashFlow = new List<CashFlowItem>();
            instRep = new InstrumentsRepository();
        }
        #endregion

        #region GetAndSaveDataMethods
        /// <summary>
        /// Returns every stored event of the symbol in date order. If none falls on the bond's open
        /// date, an unsaved opening row with that date and the original interest is put first, and
        /// OriginalInterest must then have a value.
        /// </summary>
        public IEnumerable<CashFlowItem> GetCashFlow(string symbol)
        {
            if (symbol is null) return null;
            string crit = "Instruments.Symbol=@Symbol";
            using (IDbConnection cnMaster = CreateConnection())
            {
                CashFlow = (IList<CashFlowItem>)cnMaster.Query<CashFlowItem>("SELECT BondsEvent.*,Instruments.SymbolName FROM BondsEvent INNER JOIN Instruments ON BondsEvent.Symbol=Instruments.Symbol WHERE " + crit + " ORDER BY BondsEvent.Symbol,BondsEvent.EventDate", new { Symbol = symbol });
                if (CashFlow is null) return Enumerable.Empty<CashFlowItem>();

                // Reuses the cached bond when it already matches the symbol.
                if (CurrentBond is null || CurrentBond.Symbol != symbol) CurrentBond = instRep.GetInstrument(symbol);
                // With a null OpenDate no row can equal it, so the opening row is always added and
                // dated today.
                if (CashFlow is not null && CurrentBond is not null && CashFlow.FirstOrDefault(c => c.EventDate == CurrentBond.OpenDate) is null)
                {
                    CashFlowItem cf = new()
                    {
                        EventDate = CurrentBond.OpenDate ?? DateTime.Now.Date,
                        InterestRate = (decimal)CurrentBond.OriginalInterest.Value
                    };
                    // Put at index 0 so the opening row leads the date-ordered list.
                    CashFlow.Insert(0, cf);
                }
                return CashFlow;
            }
        }
        /// <summary>
        /// Reads events between fromDate and endDate, both inclusive, and reworks them for a
        /// holding of nominalAmount, with 1000 used when zero is given. Each row gets the days
        /// since the last row, the rate applied, accrued interest, scaled instalment, balance and
        /// payment. A null symbol returns null.
        /// </summary>
        public IEnumerable<CashFlowItem> GetCashFlow(DateTime fromDate, DateTime endDate, string symbol, decimal nominalAmount = decimal.Zero)
        {
            if (symbol == null) return null;
            string crit = "";
            crit += "BondsEvent.EventDate>=" + Parse.ParseToDatabaseDate(fromDate);
            crit += " AND BondsEvent.EventDate<=" + Parse.ParseToDatabaseDate(endDate);
            // An empty symbol adds no symbol filter, so the parameter is passed but not referenced
            // by the query.
            if (symbol != "")  crit += " AND Instruments.Symbol=@Symbol";

            using (IDbConnection cnMaster = CreateConnection())
            {
                CashFlow = (IList<CashFlowItem>)cnMaster.Query<CashFlowItem>("SELECT BondsEvent.*,Instruments.SymbolName FROM BondsEvent INNER JOIN Instruments ON BondsEvent.Symbol=Instruments.Symbol WHERE " + crit + " ORDER BY BondsEvent.Symbol,BondsEvent.EventDate", new { Symbol = symbol });
                if (CashFlow is null) return Enumerable.Empty<CashFlowItem>();
            }
            // Without a symbol the events of every bond in the window are the answer; the schedule
            // below is one bond's.
            if (symbol == "") return CashFlow;

            CashFlowItem cfi = null;
            if (symbol != "")
            {
                // Reloads the bond every time, unlike the cached lookups elsewhere.
                CurrentBond = instRep.GetInstrument(symbol);
                // Latest interest-paying event on or before fromDate; its date starts the first
                // accrual period.
                cfi = GetCashFlowItem(symbol, fromDate);
            }

            // Instalments below are scaled from the bond's nominal to this amount, so 0 means a
            // holding of 1000.
            if (nominalAmount == decimal.Zero) nominalAmount = 1000;

            // Takes the rate in force at the last interest payment on or before fromDate. Without
            // such a payment, the rate comes from the bond's original interest and the period
            // starts at the open date, whether or not the opening row is stored.
            decimal interestRate = 0; ;
            if (cfi is not null)
                interestRate = GetCurrentInterest(symbol, cfi.EventDate, true);
            else if (CashFlow is not null && CurrentBond is not null)
            {
                cfi = new CashFlowItem();
                cfi.EventDate = CurrentBond.OpenDate ?? DateTime.Now.Date;
                interestRate = (decimal)CurrentBond.OriginalInterest.Value;
                cfi.InterestRate = interestRate;
            }
            DateTime lastInterestDate = cfi.EventDate;

            decimal currentInterest = 0;
            decimal closingBalance = nominalAmount;
            foreach (CashFlowItem cf in CashFlow)
            {
                // The first row counts from the period start; each later row counts from the row
                // before it.
                decimal days = (decimal)FindNumberOfDays(lastInterestDate, cf.EventDate, CurrentBond.InterestCalculateMonthDays.ToString());
                cf.DaysFromLast = (int)days;
                // The stored rate is kept because the row's InterestRate is overwritten with the
                // rate actually applied.
                decimal storedRate = cf.InterestRate;
                cf.InterestRate = interestRate;

                // A 366-day year selects a fixed coupon per term regardless of days: balance 1000
                // at 5% with TermOfInterest 2 adds 25 per row. Otherwise interest follows days, so
                // 1000 at 5% over 182 days of a 365-day year adds 24.93. A year of 0 days adds
                // nothing.
                if (CurrentBond.InterestCalculateYearDays == 366)
                    currentInterest += (closingBalance * interestRate / 100) / (CurrentBond.TermOfInterest ?? 1);
                else if (CurrentBond.InterestCalculateYearDays != 0)
                    currentInterest += closingBalance * interestRate / 100 * days / CurrentBond.InterestCalculateYearDays;

                // Stored instalments are per the bond's nominal: 100 of a 1000 nominal becomes 50
                // for a holding of 500.
                if (CurrentBond.NominalAmount != 0) cf.Instalment = (cf.Instalment * nominalAmount) / (decimal)CurrentBond.NominalAmount;
                else cf.Instalment = decimal.Zero;

                // Interest for this row was already computed on the balance before the instalment
                // is taken off.
                closingBalance -= cf.Instalment;
                // Interest accrues over rows without InterestPay and is paid in full on the next
                // paying row, which resets the accrual.
                if (cf.InterestPay)
                {
                    cf.Interest = currentInterest;
                    currentInterest = decimal.Zero;
                }
                // A new rate applies from the next period on. A zero rate, or the unknown rate −1,
                // leaves the old rate in use and flags the row as unknown.
                if (cf.NewInterest)
                {
                    if (storedRate > decimal.Zero) interestRate = storedRate;
                    else cf.UnknownInterest = true;
                }
                cf.Balance = closingBalance;
                // On rows that pay no interest, Interest keeps the value read from the database.
                cf.ActPayment = cf.Interest + cf.Instalment;
                lastInterestDate = cf.EventDate;
            }

            // Instalments stored after endDate are scaled and added to the last row, so the window
            // repays the holding. With bond nominal 1000, holding 1000 and 600 still due later,
            // the last row gains 600 in both Instalment and payment.
            if (CashFlow.Count > 0)
            {
                decimal RestInstalment = Parse.ParseDecimal(GetFieldValue(Modules.Total, "SELECT Sum(Instalment) RestInstalment FROM BondsEvent WHERE Symbol='" + symbol.Replace("'", "''") + "' AND EventDate>" + Parse.ParseToDatabaseDate(endDate), "RestInstalment"));
                decimal diffInstalment = CurrentBond.NominalAmount != 0 ? (nominalAmount * RestInstalment) / (decimal)CurrentBond.NominalAmount : decimal.Zero;
                CashFlow[CashFlow.Count - 1].Instalment += diffInstalment;
                CashFlow[CashFlow.Count - 1].ActPayment += diffInstalment;
            }

            // For this yield method, rows dated after endDate get a fixed rate of MarginPercent
            // minus Spread on a base of 1000 instead. For example, 1.5 minus 0.5 over 91 of 365
            // days pays 2.49, and those rows carry no instalment. Days are counted again from the
            // open date.
            if (CurrentBond.YieldDurationCalc == YieldDurationCalculations.InvestorJoinFloater)
            {
                decimal actInterest = (decimal)(CurrentBond.MarginPercent - CurrentBond.Spread) / (decimal)100 * 1000;
                lastInterestDate = CurrentBond.OpenDate ?? DateTime.Now.Date;
                foreach (CashFlowItem cf in CashFlow)
                {
                    if (cf.EventDate > endDate)
                    {
                        decimal days = (decimal)FindNumberOfDays(lastInterestDate, cf.EventDate, CurrentBond.InterestCalculateMonthDays.ToString());
                        cf.Interest = cf.ActPayment = actInterest * days / CurrentBond.InterestCalculateYearDays;
                        cf.Instalment = 0;
                    }
                    lastInterestDate = cf.EventDate;
                }
            }
            return CashFlow;
        }
        /// <summary>
        /// Fails with a message when nothing is loaded. Otherwise updates the existing rows and
        /// adds the new ones.
        /// </summary>
        public bool SaveCashFlow()
        {
            ErrorMessage = "";

            if (CashFlow.Count == 0)
            {
                ErrorMessage = "No Cash Flow items to save!";
                return false;
            }

            // Symbol and EventDate are the key columns used to match rows already stored.
            List<string> saveKeys = new List<string>();
            saveKeys.Add("Symbol");
            saveKeys.Add("EventDate");
            // Success means the update call reported more than zero rows.
            return DatabaseHandler.Databases.TotalBase.UpdateListToDatabase(CashFlow, saveKeys, "BondsEvent") > 0;
        }
        /// <summary>
        /// Replaces PaymentPlan with the symbol's plan rows ordered by PaymentDate; BondsEvent here
        /// is only a table alias.
        /// </summary>
        public IList<PaymentPlanItem> GetPaymentPlan(string symbol)
        {
            if (symbol is null) return null;
            PaymentPlan = new List<PaymentPlanItem>();
            string crit = "Symbol=@Symbol";
            using (IDbConnection cnMaster = CreateConnection())
            {
                PaymentPlan = (IList<PaymentPlanItem>)cnMaster.Query<PaymentPlanItem>("SELECT * FROM PaymentPlan BondsEvent WHERE " + crit + " ORDER BY Symbol,PaymentDate", new { Symbol = symbol });
                return PaymentPlan;
            }
        }
        /// <summary>
        /// By default finds the latest interest-paying event on or before beforeDate; the
        /// descending sort with TOP 1 picks the nearest one. findNextAfterBeforeDate turns this
        /// into the earliest event strictly after the date. isNewInterest keeps only rate-change
        /// rows whose rate is known, meaning neither -1 nor null. Returns null for a null symbol or
        /// when nothing matches.
        /// </summary>
        public CashFlowItem GetCashFlowItem(string symbol, DateTime beforeDate, bool isInterestPay = true, bool isNewInterest = false, bool findNextAfterBeforeDate = false)
        {
            if (symbol is null) return null;
            string crit = "Symbol=@Symbol";
            if (!findNextAfterBeforeDate) crit += " AND EventDate<=" + Parse.ParseToDatabaseDate(beforeDate);
            else crit += " AND EventDate>" + Parse.ParseToDatabaseDate(beforeDate);
            if (isInterestPay) crit += " AND InterestPay<>0";
            if (isNewInterest) crit += " AND NewInterest<>0 AND NOT NewInterest IS NULL AND InterestRate<>-1 AND NOT InterestRate IS NULL";
            using (IDbConnection cnMaster = CreateConnection())
            {
                return cnMaster.QueryFirstOrDefault<CashFlowItem>("SELECT TOP 1 * FROM BondsEvent WHERE " + crit + " ORDER BY Symbol,EventDate" + (!findNextAfterBeforeDate ? " DESC" : ""), new { Symbol = symbol });
            }
        }
        /// <summary>
        /// Searches events of any kind, not only interest payments, on or before rateDate. With
        /// useLastKnownInterest it takes the latest rate change with a known rate. A found row
        /// whose rate is -1 yields -1. With no row, the bond's OriginalInterest is used, or 0 if
        /// the bond or value is missing.
        /// </summary>
        public decimal GetCurrentInterest(string symbol, DateTime rateDate, bool useLastKnownInterest = false)
        {
            decimal interest = -1;
            CashFlowItem cfi = GetCashFlowItem(symbol, rateDate, false, useLastKnownInterest);
            if (cfi is not null)
            {
                if (cfi.InterestRate != -1) interest = cfi.InterestRate;
            }
            else
            {
                using (IDbConnection cnMaster = CreateConnection())
                {
                    interest = (decimal)(cnMaster.QueryFirstOrDefault<Instruments>("SELECT TOP 1 OriginalInterest FROM Instruments WHERE Symbol=@Symbol", new { Symbol = symbol })?.OriginalInterest ?? 0);
                }
            }
            return interest;
        }

        /// <summary>
        /// Replaces the stored plans of every symbol present in PaymentPlan in one transaction: old
        /// rows are deleted, then the list is inserted. The commit is reached only after both
        /// statements ran. An empty or null list counts as success.
        /// </summary>
        public bool SavePaymentPlan()
        {
            if (PaymentPlan is null || PaymentPlan.Count == 0) return true;
            List<string> saveKeys = new List<string>();
            using (IDbConnection cnMaster = CreateConnection())
            {
                // BeginTransaction needs an open connection.
                cnMaster.Open();
                using (IDbTransaction transaction = cnMaster.BeginTransaction())
                {
                    cnMaster.Execute("DELETE FROM PaymentPlan WHERE Symbol IN @Symbols", new { Symbols = PaymentPlan.Select(p => p.Symbol).Distinct().ToList() }, transaction);
                    var result = cnMaster.Insert(PaymentPlan, transaction);
                    transaction.Commit();
                    return result > 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds CashFlow from the bond's terms: an opening row at OpenDate with the original interest, one row per
        /// interest term up to expiry, and a final row at expiry if the terms do not land on it. It
        /// then fills interest and instalments for serial, annuity, bullet or deposit accounts. It
        /// saves nothing and always returns an empty string.
        /// </summary>
        public string GenerateCashFlowTableFromInstrument(Instruments bond)
        {
            CashFlow = new List<CashFlowItem>();
            CashFlowItem cf = new CashFlowItem { Symbol = bond.Symbol };
            cf.EventDate = (DateTime)(bond.OpenDate ?? DateTime.Now.Date);
            cf.Interest = decimal.Zero;
            cf.Instalment = decimal.Zero;
            cf.InterestRate = (decimal)bond.OriginalInterest.GetValueOrDefault();
            var openingItem = cf;
            CashFlow.Add(openingItem);
            // Missing first interest or instalment dates fall back to a fixed default date.
            DateTime fromInterest = bond.FirstInterest ?? new DateTime(2020, 1, 1);
            DateTime fromInstalment = bond.FirstInstalment ?? new DateTime(2020, 1, 1);
            decimal nominal = (decimal)bond.NominalAmount;
            // A nominal below 1 is computed as 1000. The cent correction further down still
            // compares against bond.NominalAmount.
            if (nominal < 1) nominal = 1000;
            DateTime tmpDate = fromInterest;
            DateTime endDate = bond.ExpiryDate ?? DateTime.Now.Date;
            DateTime additionDate = new DateTime();
            bool additionDateIsSet = false;
            // Steps in months of 12 / TermOfInterest, truncated to an integer, so 4 terms give 3
            // months and 5 terms give 2. The loop runs while the adjusted date is not past expiry.
            while (tmpDate <= endDate)
            {
                cf = new CashFlowItem();
                cf.Symbol = bond.Symbol;
                cf.EventDate = tmpDate;
                CashFlow.Add(cf);
                // When the IMM or workday adjustment moved the previous date, the next step starts
                // from the unadjusted date, so shifts do not build up. A term landing on a
                // Saturday is paid on Monday, but the following term is counted from the Saturday.
                if (additionDateIsSet) tmpDate = additionDate;
                // AddMonths clamps to month end, so a 31st stepped into a 30-day month becomes the
                // 30th, and later steps start from there.
                tmpDate = CalculateDate(tmpDate, 0, (int)(12 / bond.TermOfInterest).Value, 0);
                additionDate = tmpDate;
                additionDateIsSet = false;
                if (bond.IMMBond ?? false) tmpDate = IMMDate(tmpDate);
                if (bond.PaymentOnWorkDays ?? false) tmpDate = WorkDate(tmpDate);
                if (tmpDate != additionDate) additionDateIsSet = true;
            }
            int lastElement = CashFlow.Count() - 1;
            // Adds a closing row at expiry when the terms stop short of it. This also happens when
            // FirstInterest lies after expiry and only the opening row exists.
            if (CashFlow[lastElement].EventDate < endDate)
            {
                cf = new CashFlowItem();
                cf.Symbol = bond.Symbol;
                cf.EventDate = endDate;
                CashFlow.Add(cf);
                lastElement++;
            }

            // Counts rows after the opening row that fall on or after the first instalment date;
            // serial loans split the nominal over these.
            int numRec = 0, instalRecNum = 0;
            for (numRec = 1; numRec <= lastElement; numRec++)
            {
                if (CashFlow[numRec].EventDate >= fromInstalment) instalRecNum++;
            }

            decimal equalIns = decimal.Zero;
            // For example, nominal 1000 over 4 instalment rows gives 250 each.
            if (bond.TypeAccount == TypeAccounts.SerialLoan && instalRecNum > 0) equalIns = nominal / instalRecNum;
            // Level payment from the annuity factor at OriginalInterest / TermOfBalance per
            // period, over every row after the opening one, ignoring FirstInstalment. At 6% with
            // TermOfBalance 2 and two rows, this is 3% per period and 522.61 per 1000.
            if (bond.TypeAccount == TypeAccounts.AnnuityLoan) equalIns = nominal * (decimal)Annuity(bond.OriginalInterest.GetValueOrDefault() / (bond.TermOfBalance ?? 1), lastElement);

            decimal balance = nominal;
            double interestRate = bond.OriginalInterest.GetValueOrDefault();
            DateTime lastInterestDate = bond.OpenDate ?? DateTime.Now.Date;

            for (numRec = 1; numRec <= lastElement; numRec++)
            {
                // Days run from the previous row; the first term counts from OpenDate.
                int days = FindNumberOfDays(lastInterestDate, CashFlow[numRec].EventDate, bond.InterestCalculateMonthDays);
                CashFlow[numRec].InterestRate = (decimal)interestRate;
                if (bond.TypeAccount == TypeAccounts.SerialLoan)
                {
                    // Interest is on the balance before this row's instalment: 1000 at 5% for 180
                    // of 360 days gives 25.
                    CashFlow[numRec].Interest = balance * (decimal)bond.OriginalInterest / 100 * ((decimal)days / bond.InterestCalculateYearDays);
                    if (CashFlow[numRec].EventDate >= fromInstalment) CashFlow[numRec].Instalment = equalIns;
                    balance -= CashFlow[numRec].Instalment;
                }
                else if (bond.TypeAccount == TypeAccounts.AnnuityLoan)
                {
                    CashFlow[numRec].Interest = balance * ((decimal)bond.OriginalInterest / 100) * ((decimal)days / bond.InterestCalculateYearDays);
                    // The instalment is the level payment minus interest; because interest follows
                    // actual days, instalments are not exactly even.
                    CashFlow[numRec].Instalment = equalIns - CashFlow[numRec].Interest;
                    balance -= CashFlow[numRec].Instalment;
                }
                else if (bond.TypeAccount == TypeAccounts.BulletLoan || bond.TypeAccount == TypeAccounts.DepositAccount)
                {
                    CashFlow[numRec].Interest = balance * ((decimal)bond.OriginalInterest / 100) * ((decimal)days / bond.InterestCalculateYearDays);
                    // Bullet and deposit accounts never reduce the balance and repay all of it on
                    // the last row.
                    if (numRec == lastElement) CashFlow[numRec].Instalment = balance;
                }
                // Rows whose interest rounds below one cent are not interest payments.
                CashFlow[numRec].InterestPay = Math.Abs((double)CashFlow[numRec].Interest) >= 0.01;
                if (bond.InterestChangeAll ?? false)
                {
                    // Every row is marked as a rate change with the unknown rate -1. Once saved
                    // and read back by the dated GetCashFlow, such a row keeps the previous rate
                    // and is flagged UnknownInterest.
                    CashFlow[numRec].InterestRate = -1;
                    CashFlow[numRec].NewInterest = true;
                }
                lastInterestDate = CashFlow[numRec].EventDate;
            }

            balance = 0;
            for (numRec = 1; numRec <= lastElement; numRec++)
            {
                // Instalments are rounded to cents first, so the remainder found below is a whole
                // number of cents.
                CashFlow[numRec].Instalment = Math.Round(CashFlow[numRec].Instalment, 2);
                balance += CashFlow[numRec].Instalment;
            }
            balance = (decimal)bond.NominalAmount - balance;
            // Spreads the rounding remainder one cent per row over rows with a nonzero instalment,
            // in a single pass. For example, three rows of 333.33 against a nominal of 1000 leave
            // 0.01, and the first row becomes 333.34.
            for (numRec = 1; numRec <= lastElement; numRec++)
            {
                if (balance > new decimal(0.005) && CashFlow[numRec].Instalment > new decimal(0.001))
                {
                    CashFlow[numRec].Instalment = CashFlow[numRec].Instalment + new decimal(0.01);
                    balance -= new decimal(0.01);
                }
                if (balance < new decimal(-0.005) && CashFlow[numRec].Instalment > new decimal(0.001))
                {
                    CashFlow[numRec].Instalment = CashFlow[numRec].Instalment - new decimal(0.01);
                    balance += new decimal(0.01);
                }
            }
            return "";
        }

        /// <summary>
        /// Adds years, then months, then days, skipping any zero part.
        /// </summary>
        private DateTime CalculateDate(DateTime fromDate, int fYears, int fMonths, int fDays)
        {
            DateTime result = fromDate;
            if (fYears != 0) result = result.AddYears(fYears);
            if (fMonths != 0) result = result.AddMonths(fMonths);
            if (fDays != 0) result = result.AddDays(fDays);
            return result;
        }
        /// <summary>
        /// Weekends are checked before the holiday lookup, so both Saturday and Sunday move to
        /// Monday without a database query; a holiday moves one day forward.
        /// </summary>
        private DateTime WorkDate(DateTime inDate)
        {
            if (inDate.DayOfWeek == DayOfWeek.Saturday) return inDate.AddDays(2);
            if (inDate.DayOfWeek == DayOfWeek.Sunday) return inDate.AddDays(1);
            if (IsHoliday(inDate)) return inDate.AddDays(1);
            return inDate;
        }
        /// <summary>
        /// An empty country falls back to the base country in the general settings. Single quotes
        /// are doubled before the country is put into the SQL text.
        /// </summary>
        private bool IsHoliday(DateTime inDate, string inCountry = "")
        {
            if (inCountry == "") inCountry = SettingsRepository.GeneralSetup.BaseCountry;
            using (CreateConnection(Modules.Service))
            {
                return int.Parse(GetFieldValue(Modules.Total, "SELECT Count(*) TotRec FROM PublicHolidays WHERE Country='" + (inCountry ?? "").Replace("'", "''") + "' AND HolidaysDate=" + Parse.ParseToDatabaseDate(inDate), "TotRec")) > 0;
            }
        }
        /// <summary>
        /// The first Wednesday on or after the 15th falls between the 15th and 21st, which is the
        /// month's third Wednesday.
        /// </summary>
        private DateTime IMMDate(DateTime inDate)
        {
            DateTime retDate = new DateTime(inDate.Year, inDate.Month, 15);
            while (retDate.DayOfWeek != DayOfWeek.Wednesday)
                retDate = retDate.AddDays(1);
            return retDate;
        }
        /// <summary>
        /// Returns the earliest event on or after inDate that has a put or call price, or a rate
        /// change with a rate of zero or less or a null rate; AND binds tighter than OR in that
        /// criterion. With no such event it returns the bond's expiry, or today. A null symbol
        /// returns a fixed far-off date.
        /// </summary>
        public DateTime GetNextIPCDate(string symbol, DateTime inDate)
        {
            DateTime retDate = new DateTime(2099, 12, 31);
            if (symbol is null) return retDate;
            string crit = "Symbol=@Symbol";
            crit += " AND EventDate>=" + Parse.ParseToDatabaseDate(inDate);
            crit += " AND (PutPrice>0 OR CallPrice>0 OR NewInterest<>0 AND NOT NewInterest IS NULL AND (InterestRate<=0 OR InterestRate IS NULL))";
            using (IDbConnection cnMaster = CreateConnection())
            {
                CashFlowItem cfi = cnMaster.QueryFirstOrDefault<CashFlowItem>("SELECT TOP 1 EventDate FROM BondsEvent WHERE " + crit + " ORDER BY Symbol,EventDate", new { Symbol = symbol });
                if (cfi is not null) return cfi.EventDate;
                if (CurrentBond is null || CurrentBond.Symbol != symbol) CurrentBond = instRep.GetInstrument(symbol);
                return CurrentBond?.ExpiryDate ?? DateTime.Now.Date;
            }
        }
        /// <summary>
        /// Relies on CashFlow being in date order. Because &amp;&amp; binds tighter than ||, a row
        /// on fromDate counts only with includeFromDate. Past the last row it returns the last
        /// row's date, so CashFlow must not be empty.
        /// </summary>
        public DateTime NextTerm(DateTime fromDate, bool includeFromDate = false)
        {
            CashFlowItem cfItem = CashFlow.Where(c => c.EventDate > fromDate || c.EventDate == fromDate && includeFromDate).FirstOrDefault();
            if (cfItem is not null) return cfItem.EventDate;
            return CashFlow[CashFlow.Count - 1].EventDate;
        }

        /// <summary>
        /// Payment per unit of principal, r(1+r)^n / ((1+r)^n − 1), with the rate given in percent.
        /// A zero rate or zero periods gives 0, so a zero-interest annuity gets no level payment.
        /// </summary>
        private double Annuity(double rate, int periods)
        {
            if (rate == 0 || periods == 0) return 0;
            return (rate / 100) * ((double)Math.Pow(1 + rate / 100, periods) / ((double)Math.Pow(1 + rate / 100, periods) - 1));
        }

        //***************************************
        //* FUNCTIONS FOR CALCULATION RATES
        //**************************************
        private int GetDaysInYear(DateTime calcDate, string interestCalculate)
        {
            // Only the last three characters, the year part of "F30/360", are read as the base.
            // 360 is returned as it is. Any other base gives 366 when February of calcDate's year
            // has 29 days, else 365. An empty setting gives 365.
            if ((interestCalculate ?? "") == "") return 365;
            int days = 28;
            int baseDays = int.Parse(CommonUtilsCore.Parse.Right(interestCalculate, 3));
            DateTime fromDate = new DateTime(calcDate.Year, 3, 1);
            fromDate = fromDate.Subtract(new TimeSpan(1, 0, 0, 0));
            fromDate = fromDate.Date;
            days = fromDate.Day;
            if (baseDays == 360) return baseDays;
            if (days == 29) return 366;
            return 365;
        }
        /// <summary>
        /// Only Days360 uses 30/360, where a 31st on either end counts as the 30th. From the 31st
        /// of one month to the 15th of the next gives 15 − 30 + 30 = 15. Every other setting
        /// returns actual days, which are negative when endDate is earlier.
        /// </summary>
        public int FindNumberOfDays(DateTime startDate, DateTime endDate, string daysMonth)
        {
            DateTime fromDate = startDate;
            DateTime toDate = endDate;
            int toDays = 0;
            if (daysMonth.Trim() == DaysMonth.Days360)
            {
                if (fromDate.Day == 31) fromDate = new DateTime(fromDate.Year, fromDate.Month, 30);
                if (toDate.Day == 31) toDate = new DateTime(toDate.Year, toDate.Month, 30);
                toDays = toDate.Day - fromDate.Day + 30 * (toDate.Month - fromDate.Month) + 360 * (toDate.Year - fromDate.Year);
                // A real gap of one day counts as 1. From the 28th of a 28-day February to the 1st
                // of March, 30/360 would give 3.
                if ((toDate - fromDate).TotalDays == 1) toDays = 1;
                return toDays;
            }
            return (int)(toDate - fromDate).TotalDays;
        }
        /// <summary>
        /// Accrued interest for a unit balance: the rate from the last known rate change, over days
        /// since the last interest payment on or before toDate, or since OpenDate. For example, 5%
        /// for 90 of 360 days gives 0.0125. An empty or unknown symbol gives 0.
        /// </summary>
        public decimal GetAccruedInterestPerShare(string symbol, DateTime toDate, bool calculateBuySaleInterest)
        {
            if ((symbol ?? "") == "") return decimal.Zero;
            AccruedInterestDetail acd = new AccruedInterestDetail();
            if (CurrentBond is null || CurrentBond.Symbol != symbol) CurrentBond = instRep.GetInstrument(symbol);
            if (CurrentBond is null) return decimal.Zero;

            acd.Symbol = CurrentBond.Symbol;
            acd.Balance = decimal.One;
            acd.BalanceChange = decimal.Zero;
            acd.AccruedDate = toDate;
            CashFlowItem cfi = GetCashFlowItem(CurrentBond.Symbol, acd.AccruedDate);
            acd.InterestRate = GetCurrentInterest(symbol, toDate, true);
            DateTime fromDate = CurrentBond.OpenDate ?? DateTime.Now.Date;
            if (cfi is not null) fromDate = cfi.EventDate;
            acd.DaysInYear = GetDaysInYear(toDate, calculateBuySaleInterest ? CurrentBond.BuyInterestCalculate : CurrentBond.InterestCalculate);
            acd.DaysFromLast = FindNumberOfDays(fromDate, toDate, calculateBuySaleInterest ? CurrentBond.BuyInterestCalculateMonthDays : CurrentBond.InterestCalculateMonthDays);
            acd.AccruedFromLast = (acd.Balance * acd.InterestRate / 100) * acd.DaysFromLast / acd.DaysInYear;
            // For buy/sale pricing, when the next interest payment is at most DaysInterestPay days
            // away, accrual turns negative for the days still to run. At 5% with 5 of 365 days
            // left this gives −0.000685.
            cfi = GetCashFlowItem(CurrentBond.Symbol, acd.AccruedDate, true, false, true);
            if (cfi is not null)
            {
                int daysToNext = FindNumberOfDays(toDate, cfi.EventDate, calculateBuySaleInterest ? CurrentBond.BuyInterestCalculateMonthDays : CurrentBond.InterestCalculateMonthDays);
                int buffInt = (int)CurrentBond.DaysInterestPay;
                // A payment on the expiry date has no ex-interest window.
                if (cfi.EventDate == CurrentBond.ExpiryDate) buffInt = 0;
                if (calculateBuySaleInterest && daysToNext <= buffInt)
                    acd.AccruedFromLast = ((-acd.Balance * acd.InterestRate) / 100) * daysToNext / acd.DaysInYear;
            }
            return acd.AccruedFromLast;
        }
        /// <summary>
        /// Finds by bisection the rate at which PV of CashFlow equals initialValue. PV falls as the
        /// rate rises, so a value above PV means the rate is too high. A value above PV at 0%, or a
        /// negative PV at 0%, returns -1, and DontCalculate returns the bond's constant yield.
        /// </summary>
        public decimal GetYield(string symbol, DateTime fromDate, decimal initialValue, out decimal presentValue)
        {
            presentValue = decimal.Zero;
            if (CurrentBond is null || CurrentBond.Symbol != symbol) CurrentBond = instRep.GetInstrument(symbol);
            if (CurrentBond is null) return decimal.Zero;
            // An empty CashFlow is loaded for a hundred years from fromDate at the default holding
            // of 1000. A schedule already loaded is used as it is.
            if (CashFlow is null || CashFlow.Count == 0) GetCashFlow(fromDate, fromDate.AddYears(100), symbol);
            if (CurrentBond.DontCalculate ?? false) return Parse.ParseDecimal(CurrentBond.ConstantYield.ToString());
            if (CashFlow is null || CashFlow.Count == 0) return decimal.Zero;

            decimal lowRate = decimal.Zero;
            decimal highRate = 10;
            decimal pv = PV(fromDate, lowRate);
            if (initialValue > pv) return -1;
            decimal npv = PV(fromDate, highRate);
            if (pv < 0) return -1;
            // Doubles the upper rate from 10 until its PV no longer exceeds initialValue. Past
            // 99900 the bisection below is skipped and 0 is returned.
            while (initialValue < npv && highRate < 99900)
            {
                lowRate = highRate;
                highRate *= 2;
                npv = PV(fromDate, highRate);
            }
            decimal irr = decimal.Zero;
            do
            {
                if (highRate > 99900) break;
                irr = (lowRate + highRate) / 2;
                presentValue = PV(fromDate, irr);
                if (initialValue > presentValue)
                    highRate = irr;
                else
                    lowRate = irr;
            } while (Math.Abs(initialValue - presentValue) > new decimal(0.0001));
            return irr;
        }
        /// <summary>
        /// Sums each nonzero ActPayment discounted at (1 + rate/100) raised to the time in years. A
        /// payment of 1050 one 365-day year away at 5% adds 1000. Rows before fromDate are not
        /// skipped, and their negative time compounds them up instead.
        /// </summary>
        public decimal PV(DateTime fromDate, decimal initialInterestRate)
        {
            DateTime nextSecond = fromDate;
            decimal years;
            decimal retval = decimal.Zero;
            decimal pv = decimal.Zero;
            decimal days = decimal.Zero;
            double interestRate = (double)initialInterestRate / 100 + 1;
            // For DaysF30 the time is actual days to the next term over 365, plus 30/360 days from
            // there to the payment over 360.
            if (CurrentBond.InterestCalculateMonthDays == DaysMonth.DaysF30) nextSecond = NextTerm(fromDate, true);
            foreach (CashFlowItem cf in CashFlow)
            {
                if (cf.ActPayment != decimal.Zero)
                {
                    if (CurrentBond.InterestCalculateMonthDays == DaysMonth.DaysF30)
                    {
                        years = (decimal)FindNumberOfDays(fromDate, nextSecond, DaysMonth.Days365) / 365;
                        years += (decimal)FindNumberOfDays(nextSecond, cf.EventDate, DaysMonth.Days360) / 360;
                        pv = (decimal)((double)cf.ActPayment / Math.Pow(interestRate, (double)years));
                    }
                    else
                    {
                        days = (decimal)FindNumberOfDays(fromDate, cf.EventDate, CurrentBond.InterestCalculateMonthDays);
                        decimal calcInterest = (decimal)Math.Pow(interestRate, (double)days / (double)CurrentBond.InterestCalculateYearDays);
                        if (Math.Abs(calcInterest) > new decimal(0.001)) pv = cf.ActPayment / calcInterest;
                    }
                    retval += pv;
                }
            }
            return retval;
        }
        /// <summary>
        /// Returns Macaulay duration, the PV-weighted mean time in years: a single payment one year
        /// away gives 1. It uses the same discounting and loading rules as PV and GetYield, and
        /// returns 0 when total PV is zero.
        /// </summary>
        public decimal GetDurationAndConvexity(string symbol, DateTime fromDate, decimal yield, out decimal convexity)
        {
            decimal vdmukls, vdtpv, tpv, pv, pvdt;

            vdmukls = decimal.Zero;
            vdtpv = decimal.Zero;
            tpv = decimal.Zero;
            pv = decimal.Zero;
            pvdt = decimal.Zero;
            DateTime nextSecond = fromDate;
            convexity = pvdt;
            if (CurrentBond is null || CurrentBond.Symbol != symbol) CurrentBond = instRep.GetInstrument(symbol);
            if (CurrentBond is null) return decimal.Zero;
            if (CashFlow is null || CashFlow.Count == 0) GetCashFlow(fromDate, fromDate.AddYears(100), symbol);
            if (CurrentBond.DontCalculate ?? false) return Parse.ParseDecimal(CurrentBond.ConstantDuration.ToString());
            if (CashFlow is null || CashFlow.Count == 0) return decimal.Zero;
            decimal years;
            double interestRate = (double)yield / 100 + 1;
            if (CurrentBond.InterestCalculateMonthDays == DaysMonth.DaysF30) nextSecond = NextTerm(fromDate, true);

            int days = 0;
            foreach (CashFlowItem cf in CashFlow)
            {
                if (cf.ActPayment != decimal.Zero)
                {
                    if (CurrentBond.InterestCalculateMonthDays == DaysMonth.DaysF30)
                    {
                        days = FindNumberOfDays(fromDate, cf.EventDate, CurrentBond.InterestCalculateMonthDays);
                        years = (decimal)FindNumberOfDays(fromDate, nextSecond, DaysMonth.Days365) / 365;
                        years += (decimal)FindNumberOfDays(nextSecond, cf.EventDate, DaysMonth.Days360) / 360;
                        pv = (decimal)((double)cf.ActPayment / Math.Pow(interestRate, (double)years));
                        vdmukls += (pv * years);
                    }
                    else
                    {
                        days = FindNumberOfDays(fromDate, cf.EventDate, CurrentBond.InterestCalculateMonthDays);
                        pv = cf.ActPayment / (decimal)Math.Pow(interestRate, (double)days / (double)CurrentBond.InterestCalculateYearDays);
                        vdmukls += (pv * ((decimal)days / CurrentBond.InterestCalculateYearDays));
                    }
                    tpv += pv;
                    // The convexity term is t(t+1)·payment / (1+y)^(t+2) with t from days over the
                    // year days. In the DaysF30 branch those days are actual days.
                    pvdt = (decimal)days / CurrentBond.InterestCalculateYearDays * ((decimal)days / CurrentBond.InterestCalculateYearDays + 1) * cf.ActPayment / (decimal)Math.Pow(interestRate, (double)days / (double)CurrentBond.InterestCalculateYearDays + 2);
                    vdtpv += pvdt;
                }
            }
            // Convexity is the raw sum, not divided by total present value.
            convexity = vdtpv;
            if (tpv == decimal.Zero) return decimal.Zero;
            return vdmukls / tpv;
        }
    }
}
