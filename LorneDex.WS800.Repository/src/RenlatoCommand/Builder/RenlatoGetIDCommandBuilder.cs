/*
 * Answers the TX GetID command with a fixed four-byte frame (0xFD, the GetID value, 0x00, 0xFE)
 * that ignores the command, and claims only types whose value equals GetID's.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.RenlatoCommand.Builder
{
    internal class RenlatoGetIDCommandBuilder : ICommandBuilder
    {
        private readonly byte[] _result = new byte[] {0xFD, RenlatoTXCommandType.GetID.Value, 0x00, 0xFE};

        public byte[] Build(LorneDex.WS800.Model.Command.Command command)
        {
            return _result;
        }

        public bool IsSupport(ICommandType command)
        {
            return command.GetValue() == RenlatoTXCommandType.GetID.Value;
        }
    }
}
