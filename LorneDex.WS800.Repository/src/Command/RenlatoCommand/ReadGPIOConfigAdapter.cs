/*
 * Reads the first four body bytes as flags, where exactly 1 means true and any other value, such
 * as 0 or 2, means false. SetGPIOConfigAdapter writes the same layout.
 */
using System;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class ReadGPIOConfigAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new NotImplementedException();
        }

        public object ToModel(object commandData)
        {
            var bytes = (commandData as Model.Command.Command).Body;
            return new[] { bytes[0] == 1, bytes[1] == 1, bytes[2] == 1, bytes[3] == 1 };
        }
        #endregion
    }
}
