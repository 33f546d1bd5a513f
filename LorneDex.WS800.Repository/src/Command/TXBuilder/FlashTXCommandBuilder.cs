/*
 * Returns one shared seven-byte FlashTRX frame with zeroed device, slot, length and value bytes,
 * ignoring the command; IsSupport matches types by ID value.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.Command.TXBuilder;

internal class FlashTXCommandBuilder : ICommandBuilder
{
    private readonly byte[] _result = { 0xFD, 0x00, 0x00, TXCommandType.FlashTRX.GetValue(), 0x00, 0x00, 0xFE };

    public byte[] Build(Model.Command.Command command)
    {
        return _result;
    }

    public bool IsSupport(ICommandType command)
    {
        return command.GetValue() == TXCommandType.FlashTRX.GetValue();
    }
}
