/*
 * Holds Ethernet settings as strings plus a DHCP flag, with no check on format.
 */
namespace LorneDex.WS800.Model
{
    public class EthernetModel
    {
        public bool EnableDHCP { get; set; }

        public string IdAddress { get; set; }

        public string SubnetMask { get; set; }

        public string Gateway { get; set; }

        public string MacAddress { get; set; }
    }
}
