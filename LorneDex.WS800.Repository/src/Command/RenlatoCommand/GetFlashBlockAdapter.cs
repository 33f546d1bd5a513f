/*
 * Both directions throw NotSupportedException, so a GetFlashBlock conversion fails here rather
 * than falling back to the factory's generic adapter.
 */
using System;

using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class GetFlashBlockAdapter : ICommandAdapter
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
