namespace LorneDex.WS800.Model
{
    /// <summary>
    /// One address in the connection window's Ethernet list and whether to connect to it.
    /// </summary>
    public class IpAddressModel
    {
        public string Address { get; set; }

        public bool Connect { get; set; }
    }
}
