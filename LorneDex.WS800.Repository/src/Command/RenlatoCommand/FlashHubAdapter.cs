/*
 * Turns a boxed int model into a one-byte command body, keeping only its low eight bits, so 258
 * becomes 2; decoding any reply throws NotSupportedException.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Repository.Command.Adapter;
using System;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class FlashHubAdapter : ICommandAdapter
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
