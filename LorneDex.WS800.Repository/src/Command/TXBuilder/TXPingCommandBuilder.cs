/*
 * Returns one shared three-byte frame of start marker, TxPing ID and end marker for any command;
 * IsSupport matches by ID value.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.Command.TXBuilder;

internal class TXPingCommandBuilder : ICommandBuilder
{
    private readonly byte[] _result = { 0xFD, TXCommandType.TxPing.GetValue(), 0xFE };

    public byte[] Build(Model.Command.Command command)
    {
        return _result;
    }

    public bool IsSupport(ICommandType command)
    {
        return command.GetValue() == TXCommandType.TxPing.GetValue();
    }
}
