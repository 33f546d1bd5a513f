/*
 * Decodes a 19-byte reply body into an EthernetModel; ToCommandData is the throwing base method.
 */
using LorneDex.WS800.Common.Exceptions;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Model;

namespace LorneDex.WS800.Repository.Command.Adapter;

public class GetEnetAdapter : GenericCommandAdapter, ICommandAdapter
{
    public object ToModel(object commandData)
    {
        var data = (commandData as Model.Command.Command).Body;
        // Bytes 0-3, 4-7 and 8-11 become dotted decimal addresses, bytes 12-17 a hyphenated MAC of
        // uppercase two-digit hex (10 gives "0A"), and byte 18 turns DHCP on only when it equals
        // 1.
        var ethernet = new EthernetModel
        {
            IdAddress = data[0] + "." + data[1] + "." + data[2] + "." + data[3],
            SubnetMask = data[4] + "." + data[5] + "." + data[6] + "." + data[7],
            Gateway = data[8] + "." + data[9] + "." + data[10] + "." + data[11],
            MacAddress = data[12].ToString("X2") + "-" +
                         data[13].ToString("X2") + "-" +
                         data[14].ToString("X2") + "-" +
                         data[15].ToString("X2") + "-" +
                         data[16].ToString("X2") + "-" +
                         data[17].ToString("X2"),
            EnableDHCP = data[18] == 0x01
        };
        return ethernet;
    }
}
