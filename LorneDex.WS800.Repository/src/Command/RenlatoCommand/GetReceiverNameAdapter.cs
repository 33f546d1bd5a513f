/*
 * Returns the entire reply body decoded as ASCII, untrimmed, so any padding bytes stay in the
 * name. ToCommandData throws NotImplementedException.
 */
using System;
using System.Text;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class GetReceiverNameAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new NotImplementedException();
        }

        public object ToModel(object commandData)
        {
            var bytes = (commandData as Model.Command.Command).Body;
            return Encoding.ASCII.GetString(bytes);
        }
        #endregion
    }
}
