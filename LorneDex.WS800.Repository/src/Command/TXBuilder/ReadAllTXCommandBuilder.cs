/*
 * Returns one shared four-byte frame, 0xFD, the ReadAll ID, 0x00, 0xFE, ignoring the command;
 * re-listing ICommandBuilder makes interface calls use its own Build and IsSupport.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.Command.TXBuilder;

internal class ReadAllTXCommandBuilder : GenericCommandBuilder, ICommandBuilder
{
    private readonly byte[] _result = { 0xFD, TXCommandType.ReadAll.GetValue(), 0x00, 0xFE };

    public byte[] Build(Model.Command.Command command)
    {
        return _result;
    }


    public bool IsSupport(ICommandType command)
    {
        return TXCommandType.ReadAll.GetValue() == command.GetValue();
    }
}
