/*
 * Packs a bool array into a fixed eight-byte payload of 1s and 0s, and ReadGPIOConfigAdapter reads
 * back the first four bytes. ToModel throws NotImplementedException.
 */
using System;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class SetGPIOConfigAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            var data = new byte[8];
            var param = (bool[])model;
            // {true,false,true,true} gives 1,0,1,1,0,0,0,0, with unused bytes left at zero. More
            // than eight flags throws IndexOutOfRangeException.
            for (var cnt = 0; cnt < param.Length; cnt++)
            {
                data[cnt] = (byte)(param[cnt] ? 1 : 0);
            }
            return data;
        }

        public object ToModel(object commandData)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
