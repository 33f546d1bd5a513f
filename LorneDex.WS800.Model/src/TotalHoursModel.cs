namespace LorneDex.WS800.Model
{
    /// <summary>
    /// Operating hours as three bytes, most significant first.
    /// </summary>
    public class TotalHoursModel
    {
        public byte MSB { get; set; }

        public byte MID { get; set; }

        public byte LS { get; set; }

        public int TotalHours => (MSB << 16) + (MID << 8) + LS;

        public override string ToString()
        {
            return TotalHours.ToString();
        }
    }
}
