namespace DatabaseDefinitionCore
{
    using System;

    /// <summary>
    /// Thrown when SplittOppSQL can't create a temporary view; ErrorMessage carries the text handed back.
    /// </summary>
    public class TempViewException : Exception
    {
        public TempViewException(int errorNumber, string errorMessage) : base(errorMessage)
        {
            ErrorNumber = errorNumber;
            ErrorMessage = errorMessage;
        }

        public int ErrorNumber { get; }

        public string ErrorMessage { get; }
    }
}
