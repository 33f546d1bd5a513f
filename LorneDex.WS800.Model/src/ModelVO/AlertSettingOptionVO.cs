namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// A mail server security choice: its display name, the value stored (NONE, SSL or TLS) and
    /// the port that goes with it.
    /// </summary>
    public class AlertSettingOptionVO
    {
        public string OptionName { get; set; }

        public string OptionValue { get; set; }

        public string PortNumber { get; set; }

        /// <summary>
        /// The same choice whatever its port, so the option read from the settings file selects
        /// its listed one.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is AlertSettingOptionVO other && other.OptionValue == OptionValue;
        }

        public override int GetHashCode()
        {
            return OptionValue?.GetHashCode() ?? 0;
        }
    }
}
