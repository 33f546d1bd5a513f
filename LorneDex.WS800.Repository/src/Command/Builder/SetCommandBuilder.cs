/*
 * Builds the seven-byte frame for hub commands carrying one value byte: start marker, device,
 * slot, command ID, length 1, the value, end marker. The listed types feed the inherited
 * IsSupport; the constructor fixes the marker and length bytes once.
 */
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Builder;

public class SetCommandBuilder : GenericCommandBuilder, ICommandBuilder
{
    private readonly byte[] _result;

    public SetCommandBuilder()
    {
        SupportCommands = new List<ICommandType>
        {
            CommandType.SetChannel, CommandType.SetMainVolume, CommandType.SetMainMute, CommandType.FlashReceiver,
            CommandType.SetHpVolume, CommandType.ScanChannel, CommandType.LoadPreset, CommandType.FactoryReset,
            CommandType.SetI2Mode
        };
        _result = new byte[7];
        _result[0] = 0xFD;
        _result[4] = 0x01;
        _result[6] = 0xFE;
    }

    public byte[] Build(Model.Command.Command command)
    {
        var result = (byte[])_result.Clone();
        result[1] = (byte)command.Device;
        result[2] = (byte)command.Slot;
        result[3] = command.Id.GetValue();
        // Only the first body byte is sent and the length stays 1; a null Body or an empty one
        // throws here.
        result[5] = command.Body[0];
        // Each call fills and returns its own copy of the template frame, so frames handed out
        // earlier are not overwritten.
        return result;
    }
}
