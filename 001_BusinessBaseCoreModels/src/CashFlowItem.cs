/*
 * Maps one BondsEvent row, keyed by Symbol and EventDate together, holding an event's instalment,
 * interest rate, put and call prices and interest cap and floor. Several members are kept out of
 * writes and exist for in-memory values only.
 */
using System;
using CommonUtilsCore;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models;
    [Table("BondsEvent")]
    public class CashFlowItem
    {
        /// <summary>
        /// The two ExplicitKey members form a composite key, so two events for one symbol need
        /// different dates.
        /// </summary>
        [ExplicitKey] public string Symbol { get; set; }

        /// <summary>
        /// Write(false) keeps this and the other flagged members out of Dapper.Contrib inserts and
        /// updates, so changing them never alters the stored row through Dapper.Contrib.
        /// </summary>
        [Write(false)]
        [AttributeDontSave]
        public string SymbolName { get; set; }
        [ExplicitKey] public DateTime EventDate { get; set; }
        public decimal Instalment { get; set; }
        [Write(false)]
        [AttributeDontSave]
        public decimal Interest { get; set; }
        [Write(false)]
        [AttributeDontSave]
        public decimal Balance { get; set; }
        public bool NewInterest { get; set; }
        public decimal InterestRate { get; set; }
        public decimal PutPrice { get; set; }
        public decimal CallPrice { get; set; }
        public bool InterestPay { get; set; }
        public decimal InterestCap { get; set; }
        public decimal InterestFloor { get; set; }
        [Write(false)]
        [AttributeDontSave]
        public bool UnknownInterest { get; set; }
        [Write(false)]
        [AttributeDontSave]
        public decimal ActPayment { get; set; }
        [Write(false)]
        [AttributeDontSave]
        public int DaysFromLast { get; set; }
    }
