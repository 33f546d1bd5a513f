/*
 * Encodes through SetOneByteAdapter; re-listing ICommandAdapter makes interface calls reach this
 * ToModel, which returns the first body byte boxed as a byte.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using System;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class OLEDTestDayAdapter : SetOneByteAdapter, ICommandAdapter
    {
        public object ToModel(object commandData)
        {
            Byte[] data = (commandData as LorneDex.WS800.Model.Command.Command).Body;

            return data[0];
        }
    }
}
