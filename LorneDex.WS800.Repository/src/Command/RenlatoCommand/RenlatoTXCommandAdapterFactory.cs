/*
 * Uses the same lookup scheme as the main Renlato factory, but for transmitter commands. Only
 * GetID has a dedicated adapter; every other type, or a null entry, falls back to the shared
 * GenericRenlatoCommandAdapter.
 */
using System.Collections.Generic;

using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using LorneDex.WS800.Repository.RenlatoCommand.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    public class RenlatoTXCommandAdapterFactory
    {
        public static RenlatoTXCommandAdapterFactory Instance { get; } = new RenlatoTXCommandAdapterFactory();

        private static readonly ICommandAdapter GenericCommandAdapter = new GenericRenlatoCommandAdapter();

        /// <summary>
        /// Keys are matched with CommandComparer, and a duplicate key here would throw when the
        /// class initializes.
        /// </summary>
        private static readonly Dictionary<ICommandType, ICommandAdapter> Adapters = new Dictionary<ICommandType, ICommandAdapter>(new CommandComparer())
        {
            { RenlatoTXCommandType.GetID, new RenlatoTXGetIDAdapter () },
        };

        public static ICommandAdapter GetAdapter (ICommandType type)
        {
            ICommandAdapter adapter;
            return Adapters.TryGetValue(type, out adapter) && adapter != null ? adapter : GenericCommandAdapter;
        }
    }
}
