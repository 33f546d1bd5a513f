/*
 * Implements ICommandAdapter with two conversion methods that each throw NotImplementedException,
 * so any caller reaching this adapter in either direction gets that exception.
 */
using System;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class GetPLinkAddressAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new NotImplementedException();
        }

        public object ToModel(object commandData)
        {

            throw new NotImplementedException();
        }
        #endregion


    }
}
