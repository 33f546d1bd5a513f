/*
 * Singleton that picks a frame builder for a command type. It keeps one ordered list for receiver
 * commands and another for TX commands. A lookup returns the first builder in the right list whose
 * IsSupport accepts the type, and falls back to one shared GenericCommandBuilder when none does.
 * List order therefore decides which builder wins when more than one claims the same type.
 */
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.RenlatoCommand.Builder
{
    public class RenlatoCommandBuilderFactory
    {
        public static RenlatoCommandBuilderFactory Instance { get; } = new RenlatoCommandBuilderFactory();

        private readonly List<ICommandBuilder> _commandBuilders;
        private readonly List<ICommandBuilder> _txCommandBuilders;
        /// <summary>
        /// Shared fallback returned by both lookups, so callers always get a non-null builder.
        /// </summary>
        private readonly GenericCommandBuilder _genericCommandBuilder = new GenericCommandBuilder();
       
        private RenlatoCommandBuilderFactory()
        {
            _commandBuilders = new List<ICommandBuilder>
            {
                new GetCommandBuilder(),
                new SetCommandBuilder(),
                new FlashHubCommandBuilder()
            };

            _txCommandBuilders = new List<ICommandBuilder>
            {
                new RenlatoGetIDCommandBuilder(),
                new RenlatoFlashHubCommandBuilder()
            };


        }

        public static ICommandBuilder GetCommandBuilder(ICommandType commandType)
        {
            // List.Find returns the first match in list order, so GetCommandBuilder is asked
            // before the others.
            var cmdBuilder = Instance._commandBuilders.Find(commandBuilder => commandBuilder.IsSupport(commandType));
            return cmdBuilder ?? Instance._genericCommandBuilder;
        }

        /// <summary>
        /// Searches only the TX list, so receiver builders are never chosen for TX types and the
        /// reverse.
        /// </summary>
        public static ICommandBuilder GetTxCommandBuilder(ICommandType txCommandType)
        {
            var cmdBuilder = Instance._txCommandBuilders.Find(commandBuilder => commandBuilder.IsSupport(txCommandType));
            return cmdBuilder ?? Instance._genericCommandBuilder;

        }
    }
}
