/*
 * A command adapter whose two conversions both throw NotSupportedException. Subclasses supply
 * their own ToModel by hiding rather than overriding, and they list ICommandAdapter again so that
 * calls made through the interface reach their versions.
 */
using System;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Repository.Command.Adapter;
using LorneDex.WS800.Repository.RenlatoCommand.Builder;


using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.SystemStatus;
using log4net;

namespace LorneDex.WS800.Repository.RenlatoCommand.Adapter
{
    public class GenericRenlatoCommandAdapter : ICommandAdapter
    {
        public object ToCommandData(object model)
        {
            throw new NotSupportedException();
        }

        public object ToModel(object commandData)
        {
            throw new NotSupportedException();

        }
    }

}
