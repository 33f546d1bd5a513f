/*
 * Turns the first reply byte into a Fahrenheit temperature. ToCommandData throws
 * NotImplementedException.
 */
using System;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using log4net;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class GetTempAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new NotImplementedException();
        }

        public object ToModel(object commandData)
        {
            // Byte/4 uses integer division before the floating-point steps, so 100 and 103 both
            // give 25 and then 77.0.
            return (commandData as Model.Command.Command).Body[0] / 4 * 9.0 / 5.0 + 32.0; // Convert Celsius to Fahrenheit
        }
        #endregion
    }
}
