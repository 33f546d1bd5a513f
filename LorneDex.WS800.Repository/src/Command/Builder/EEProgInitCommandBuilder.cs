/*
 * Returns one shared three-byte array, start marker 0xFD, the EEProgInit ID and end marker 0xFE,
 * whatever the command; IsSupport matches by ID value.
 */
using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Builder;

internal class EEProgInitCommandBuilder : ICommandBuilder
{
    private readonly byte[] _result = { 0xFD, TXCommandType.EEProgInit.GetValue(), 0xFE };

    public byte[] Build(Model.Command.Command command)
    {
        return _result;
    }

    public bool IsSupport(ICommandType command)
    {
        return command.GetValue() == TXCommandType.EEProgInit.GetValue();
    }
}
