/*
 * Plain settable record for one country's account code, its descriptive texts and a start and end
 * date.
 */
using System;

namespace BusinessBaseCore.Models;

public class AccountType
    {
        public string Country { get; set; }
        public string AccountCode { get; set; }
        public string AccountDescription { get; set; }
        public string InvestmentCriteria { get; set; }
        public string IllegalTradeMessage { get; set; }
        /// <summary>
        /// Non-nullable, so an unset date reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
