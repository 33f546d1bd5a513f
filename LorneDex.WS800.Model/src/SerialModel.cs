namespace LorneDex.WS800.Model
{
    /// <summary>
    /// Serial number bytes, most significant first. WS800 receivers use MSB, MID and LS;
    /// Dialog receivers add MID2 between MID and LS.
    /// </summary>
    public class SerialModel
    {
        public byte MSB { get; set; }

        public byte MID { get; set; }

        public byte MID2 { get; set; }

        public byte LS { get; set; }

        /// <summary>
        /// true gives the four-byte Dialog form (MSB, MID, MID2, LS as one big-endian number, at
        /// least four digits, as in the Dialog serial strings); false gives the three-byte form
        /// (MSB, MID, LS), e.g. 0x01 0x02 0x03 gives 66051.
        /// </summary>
        public string ToString(bool withMid2)
        {
            if (withMid2)
                return $"{((long)MSB << 24) + (MID << 16) + (MID2 << 8) + LS:0000}";
            return $"{(MSB << 16) + (MID << 8) + LS}";
        }
    }
}
