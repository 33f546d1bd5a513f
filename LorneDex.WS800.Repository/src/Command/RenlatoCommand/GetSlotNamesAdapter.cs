/*
 * Declares no members of its own. All conversion behaviour comes from GetNamesRenlatoAdapter,
 * whose constructor receives 10.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using LorneDex.WS800.Repository.RenlatoCommand.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class GetSlotNamesAdapter : GetNamesRenlatoAdapter, ICommandAdapter
    {
        public GetSlotNamesAdapter() : base(10)
        {
        }
    }
}
