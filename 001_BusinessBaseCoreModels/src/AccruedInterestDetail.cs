/*
 * Record of one accrual step for a symbol on a date, adding balance, rate, day-count and
 * accrued-amount fields to what BaseRecord supplies.
 */
using CommonUtilsCore;
using Dapper.Contrib.Extensions;
using System;

namespace BusinessBaseCore.Models;

public class AccruedInterestDetail : BaseRecord
    {
        public string Symbol { get; set; }
        public DateTime AccruedDate { get; set; }
        public decimal Balance { get; set; }
        public decimal BalanceChange { get; set; }
        public decimal InterestRate { get; set; }
        public int DaysInYear { get; set; }
        public int DaysFromLast { get; set; }
        public decimal AccruedFromLast { get; set; }

        
    }
