/*
 * Records one fee entry for a fund on a date under a fee code: the total amount, the amount per
 * unit, the number of units and a change code. It extends BaseRecord and is marked serializable.
 */
using CommonUtilsCore;
using System;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    [Serializable]
    public class DailyFee : BaseRecord
    {
        public string FundCode { get; set; }
        public DateTime FeeDate { get; set; }
        public string FeeCode { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountPerUnit { get; set; }
        public decimal NumberOfUnits { get; set; }
        public string ChangeCode { get; set; }

    }

}
