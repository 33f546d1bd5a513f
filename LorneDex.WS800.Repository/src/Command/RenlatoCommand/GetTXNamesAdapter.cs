/*
 * Inherits GetNamesAdapter's conversions unchanged and passes 17 to its constructor, where the
 * preset names pass 10.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class GetTXNamesAdapter : GetNamesAdapter, ICommandAdapter
    {
        public GetTXNamesAdapter() : base(17)
        {
        }
    }
}
