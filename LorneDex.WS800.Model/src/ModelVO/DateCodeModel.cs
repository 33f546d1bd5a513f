namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// A card's date code as the card stores it: Year and Month are nibbles (year 5, month 11 is
    /// written as 0x5B), so this is not a DateTime.
    /// </summary>
    public class DateCodeModel
    {
        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }
    }
}
