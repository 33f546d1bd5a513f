/*
 * Adds no logic; every conversion comes from SetNameAdapter, whose constructor receives 26.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class SetReceiverNameAdapter : SetNameAdapter, ICommandAdapter
    {
        public SetReceiverNameAdapter() : base(26)
        {
        }
    }
}
