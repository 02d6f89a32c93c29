/*
 * Describes a share class belonging to a fund code, with two decimal amounts and two related share
 * class codes.
 */
using System;

namespace BusinessBaseCore.Models;

    [Serializable()]
    public class ShareClass
    {
        public string? FundCode {get;set;}
        public string? ShareClassCode {get;set;}
        public string? ShareClassName {get;set;}
        /// <summary>
        /// Both decimal amounts start at zero, so an unset minimum reads as 0.
        /// </summary>
        public decimal MinimumAmount {get;set;} = decimal.Zero;
        public decimal IncludeInvestedAmount {get;set;} = decimal.Zero;
        public string? FallBehindShareClassCode {get;set;}
        public string? ExceedShareClassCode {get;set;}
    }
