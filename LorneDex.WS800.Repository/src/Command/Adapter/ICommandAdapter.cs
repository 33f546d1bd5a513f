namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// Converts between a model object and a command body: ToCommandData gives the request body
/// (a byte[]), ToModel reads a reply Command.
/// </summary>
public interface ICommandAdapter
{
    object ToCommandData(object model);

    object ToModel(object commandData);
}
