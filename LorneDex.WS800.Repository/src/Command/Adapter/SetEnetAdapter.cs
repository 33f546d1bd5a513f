using System;
using LorneDex.WS800.Model;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// 19 bytes, the layout GetEnetAdapter reads: IP, mask and gateway (four bytes each, from the
/// dotted text), the MAC (six bytes, from "XX-XX-XX-XX-XX-XX"; left zero when unknown) and the
/// DHCP flag (1 on).
/// </summary>
public class SetEnetAdapter : GenericCommandAdapter, ICommandAdapter
{
    public object ToCommandData(object model)
    {
        var ethernet = (EthernetModel)model;
        var data = new byte[19];
        PutAddress(data, 0, ethernet.IdAddress);
        PutAddress(data, 4, ethernet.SubnetMask);
        PutAddress(data, 8, ethernet.Gateway);
        if (ethernet.MacAddress != null)
        {
            var mac = ethernet.MacAddress.Split('-');
            for (var i = 0; i < 6; i++)
                data[12 + i] = Convert.ToByte(mac[i], 16);
        }

        data[18] = (byte)(ethernet.EnableDHCP ? 1 : 0);
        return data;
    }

    private static void PutAddress(byte[] data, int offset, string address)
    {
        var parts = address.Split('.');
        for (var i = 0; i < 4; i++)
            data[offset + i] = byte.Parse(parts[i]);
    }
}
