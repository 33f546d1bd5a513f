using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Builder;

/// <summary>
/// Turns a command into the bytes sent on the wire; IsSupport tells the factory which commands
/// this builder frames.
/// </summary>
public interface ICommandBuilder
{
    byte[] Build(Model.Command.Command command);

    bool IsSupport(ICommandType command);
}
