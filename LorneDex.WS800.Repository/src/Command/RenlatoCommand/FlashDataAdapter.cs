/*
 * Takes a boxed int model and returns a one-byte body with its low eight bits (300 becomes 44);
 * decoding a reply throws NotSupportedException.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using System;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class FlashDataAdapter : ICommandAdapter
    {
        public object ToCommandData(object model)
        {
            int value = (int)model;
            return new byte[] { (byte)value };
        }

        public object ToModel(object commandData)
        {
            throw new NotSupportedException();
        }

      
    }
}
