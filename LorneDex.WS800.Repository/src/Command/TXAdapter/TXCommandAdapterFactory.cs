/*
 * Maps transmitter command types to their adapters. A static dictionary compared through
 * CommandComparer binds ReadAll and FlashTRX. GetAdapter returns the mapped adapter, or the shared
 * GenericTXCommandAdapter when the type is missing or mapped to null. The map and the adapters are
 * static, so every factory instance and every caller receives the same adapter objects.
 */
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.TXAdapter
{
    public class TXCommandAdapterFactory
    {

        public TXCommandAdapterFactory() { }

        private readonly static ICommandAdapter GenericTXCommandAdapter = new GenericTXCommandAdapter();

        private readonly static Dictionary<ICommandType, ICommandAdapter> Adapters = new Dictionary<ICommandType, ICommandAdapter>(new CommandComparer())
        {
            [TXCommandType.ReadAll] = new ReadAllTXCommandAdapter(),
            [TXCommandType.FlashTRX] = new FlashTXCommandAdapter()
        };

        public static TXCommandAdapterFactory Instance { get; } = new TXCommandAdapterFactory();

        public ICommandAdapter GetAdapter(ICommandType type)
        {
            ICommandAdapter adapter;
            // The null check sends a key explicitly mapped to null to the generic fallback as
            // well.
            return Adapters.TryGetValue(type, out adapter) && adapter != null ? adapter : GenericTXCommandAdapter;
        }
    }
}
