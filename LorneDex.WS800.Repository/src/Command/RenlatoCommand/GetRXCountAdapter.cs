/*
 * Decodes a reply by returning its first body byte, boxed as a byte rather than an int, so callers
 * must unbox it as byte; encoding a request throws NotSupportedException.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Repository.Command.Adapter;
using System;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class GetRXCountAdapter : ICommandAdapter
    {
        public object ToCommandData(object model)
        {
            throw new NotSupportedException();
        }

        public object ToModel(object commandData)
        {
            Byte[] data = (commandData as LorneDex.WS800.Model.Command.Command).Body;
            return data[0]; 
        }
    }
}
