/*
 * Inherits both conversions unchanged from SetOneByteAdapter and adds no behavior of its own.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class GPIOTestDayAdapter : SetOneByteAdapter, ICommandAdapter
    {

    }
}
