/*
 * Encodes a bool as 1 or 0 and hands that int to SetOneByteAdapter; re-listing ICommandAdapter
 * routes interface calls to this method.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class SetRedundancyDayAdapter : SetOneByteAdapter,ICommandAdapter
    {

        public object ToCommandData(object model)
        {
            int m = ((bool)model) ? 1 : 0;
            return base.ToCommandData(m);
        }
    }
}
