/*
 * Holds one memo or task note with a code, text and title, memo and end dates and times, up to
 * three responsible people and a receiver, a Done value, a linked file and program, a type, and a
 * quantity with unit.
 */
namespace BusinessBaseCore.Models
{
    public class Memo
    {
        /// <summary>
        /// Marked as the Dapper.Contrib key, so Insert omits it and the database assigns it; being
        /// nullable, an unsaved memo can hold null.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public long? AutoID { get; set; }

        public string? Code { get; set; }

        public DateTime MemoDate { get; set; }

        public string? MemoText { get; set; }

        public string? Responsible1 { get; set; }

        public string? Responsible2 { get; set; }

        public string? Responsible3 { get; set; }

        public string? Receiver { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// Done is a long, not a bool, so callers compare it numerically.
        /// </summary>
        public long Done { get; set; }

        public string? LinkFile { get; set; }

        public string? LinkProgram { get; set; }

        public DateTime MemoTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime RecordDate { get; set; }

        public DateTime ChangeDate { get; set; }

        public string? MemoType { get; set; }

        public decimal Quantity { get; set; }

        public string? Unit { get; set; }

        public string? Title { get; set; }

    }
}
