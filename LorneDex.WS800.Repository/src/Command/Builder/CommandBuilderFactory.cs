/*
 * Singleton that picks the frame builder for a command type from two fixed lists, one for hub
 * commands and one for TX commands. Each lookup asks the list's builders in order through
 * IsSupport and falls back to a shared GenericCommandBuilder, which writes the length-prefixed
 * frame, when none claims the type.
 */
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.TXBuilder;

namespace LorneDex.WS800.Repository.Command.Builder;

public class CommandBuilderFactory
{
    private readonly List<ICommandBuilder> _commandBuilders;
    private readonly GenericCommandBuilder _genericCommandBuilder = new GenericCommandBuilder();
    private readonly List<ICommandBuilder> _txCommandBuilders;

    private CommandBuilderFactory()
    {
        _commandBuilders = new List<ICommandBuilder>
        {
            new GetCommandBuilder(),
            new SetCommandBuilder(),
            new FlashHubCommandBuilder()
        };

        _txCommandBuilders = new List<ICommandBuilder>
        {
            new ReadAllTXCommandBuilder(),
            new FlashTXCommandBuilder(),
            new TXPingCommandBuilder(),
            new EEProgInitCommandBuilder(),
            new EEProgCommandBuilder() 
        };
    }

    public static CommandBuilderFactory Instance { get; } = new CommandBuilderFactory();

    public ICommandBuilder GetCommandBuilder(ICommandType command)
    {
        // Find returns the first match, so list order decides between builders claiming the same
        // type; GetCommandBuilder's list also names FlashHub and sits ahead of
        // FlashHubCommandBuilder.
        var builder = _commandBuilders.Find(commandBuilder => commandBuilder.IsSupport(command));
        return builder ?? _genericCommandBuilder;
    }

    public ICommandBuilder GetTxCommandBuilder(ICommandType txCommand)
    {
        var builder = _txCommandBuilders.Find(commandBuilder => commandBuilder.IsSupport(txCommand));
        return builder ?? _genericCommandBuilder;
    }
}
