/*
 * Returns one shared six-byte FlashHub frame with zero device, slot and length, ignoring the
 * command; re-listing ICommandBuilder makes interface calls use these methods, not inherited ones.
 */
using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Builder;

internal class FlashHubCommandBuilder : GenericCommandBuilder, ICommandBuilder
{
    private readonly byte[] result = { 0xFD, 0x00, 0x00, CommandType.FlashHub.GetValue(), 0x00, 0xFE };

    public byte[] Build(Model.Command.Command command)
    {
        return result;
    }

    public bool IsSupport(ICommandType command)
    {
        return command.GetValue() == CommandType.FlashHub.GetValue();
    }
}
