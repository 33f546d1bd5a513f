/*
 * Answers the TX FlashHub command with a fixed four-byte frame (0xFD, the TX FlashHub value, 0x00,
 * 0xFE), ignoring the command passed in. The same array instance is returned on every call.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.RenlatoCommand.Builder
{
    internal class RenlatoFlashHubCommandBuilder : ICommandBuilder
    {
        private readonly byte[] _result = new byte[] {0xFD, RenlatoTXCommandType.FlashHub.GetValue(), 0x00, 0xFE};

        public byte[] Build(LorneDex.WS800.Model.Command.Command command)
        {

            return _result;
        }

        public bool IsSupport(ICommandType command)
        {
            return command.GetValue() == RenlatoTXCommandType.FlashHub.Value;
        }
    }
}
