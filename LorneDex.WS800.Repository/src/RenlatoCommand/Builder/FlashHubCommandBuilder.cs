/*
 * Answers the FlashHub command with a fixed four-byte frame (0xFD, the FlashHub value, 0x00,
 * 0xFE), ignoring the command's contents, and claims only types whose value equals FlashHub's.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.RenlatoCommand.Builder
{
    internal class FlashHubCommandBuilder : ICommandBuilder
    {
        private readonly byte[] result = new byte[] {0xFD, RenlatoCommandType.FlashHub.GetValue(), 0x00, 0xFE};

        public byte[] Build(LorneDex.WS800.Model.Command.Command command)
        {
            // The same array instance is returned on every call.
            return result;
        }

        public bool IsSupport(ICommandType command)
        {
            return command.GetValue() == RenlatoCommandType.FlashHub.GetValue();
        }
    }
}
