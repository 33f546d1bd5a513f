/*
 * Builds the EEProg frame from start marker, command ID, Slot split into high and low bytes
 * (0x0123 gives 0x01, 0x23), the body, then 0x00 rather than 0xFE. IsSupport compares with ==
 * instead of by ID value.
 */
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.Command.TXBuilder;

internal class EEProgCommandBuilder : ICommandBuilder
{
    private readonly byte[] buffer = new byte[16];

    public byte[] Build(Model.Command.Command command)
    {
        var result = new List<byte> { 0xFD, command.Id.GetValue(), (byte)(command.Slot >> 8), (byte)(command.Slot & 0xFF) };
        if (command.Body != null) result.AddRange(command.Body);
        result.Add(0x00);
        return result.ToArray();
    }

    public bool IsSupport(ICommandType command)
    {
        return command == TXCommandType.EEProg;
    }
}
