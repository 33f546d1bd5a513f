using System.Collections.Generic;
using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Builder;

/// <summary>
/// Builds frames that carry exactly one body byte, with the length fixed at 1.
/// </summary>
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
        _result[1] = (byte)command.Device;
        _result[2] = (byte)command.Slot;
        _result[3] = command.Id.GetValue();
        // The body must be non-null with at least one byte, or this throws; any extra bytes are
        // dropped.
        _result[5] = command.Body[0];
        // The internal buffer is returned without a copy, so the next Build call overwrites a
        // frame handed out earlier.
        return _result;
    }
}
