/*
 * Encodes an int model as a single body byte holding its low eight bits, so 256 becomes 0;
 * decoding a reply throws NotSupportedException.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using System;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class FactoryResetAdapter : ICommandAdapter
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
