/*
 * Builds the six-byte frame for hub requests that carry no body: start marker, device, slot,
 * command ID, zero length, end marker. The listed types feed the inherited IsSupport, and Build
 * ignores any Body.
 */
using System.Collections.Generic;
using System.Linq;
using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Builder;

public class GetCommandBuilder : GenericCommandBuilder, ICommandBuilder
{
    private readonly byte[] _result;

    public GetCommandBuilder()
    {
        SupportCommands = new List<ICommandType>
        {
            CommandType.ReadStatus, CommandType.GetInit, CommandType.FlashHub, CommandType.GetNames,
            CommandType.GetPresetNames, CommandType.GetTxNames, CommandType.GetRcvrName,
            CommandType.GetEnet, CommandType.ReadGpioConfig, CommandType.GetTourMode, CommandType.GetAesKey
        };
        _result = new byte[6];
        _result[0] = 0xFD;
        _result[4] = 0x00;
        _result[5] = 0xFE;
    }

    public byte[] Build(Model.Command.Command command)
    {
        // ToArray copies the template, so each caller gets its own frame and the template's fixed
        // bytes stay untouched.
        var result = _result.ToArray();
        result[1] = (byte)command.Device;
        result[2] = (byte)command.Slot;
        result[3] = command.Id.GetValue();
        return result;
    }
}
