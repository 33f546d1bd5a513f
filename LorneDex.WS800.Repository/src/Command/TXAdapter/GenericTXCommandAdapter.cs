/*
 * The fallback that TXCommandAdapterFactory returns for unmapped command types. Both of its
 * conversions throw NotImplementedException.
 */
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.TXAdapter
{
    class GenericTXCommandAdapter : ICommandAdapter
    {

        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            throw new System.NotImplementedException();
        }

        public object ToModel(object commandData)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
