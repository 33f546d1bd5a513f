/*
 * Extension methods that route a Command by the runtime type of its Id: CommandType and
 * TXCommandType go to the singleton factories, RenlatoCommandType to the Renlato factories, and
 * any other Id to the Renlato TX factories. Build turns a command into frame bytes, ToModel turns
 * a received command into a model object, and ToCommand fills a command's Body from a model. Build
 * and ToCommand change the passed command itself.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using LorneDex.WS800.Repository.Command.Builder;
using LorneDex.WS800.Repository.Command.RenlatoCommand;
using LorneDex.WS800.Repository.Command.TXAdapter;
using LorneDex.WS800.Repository.RenlatoCommand.Builder;
using LorneDex.WS800.Repository.Threading;

namespace LorneDex.WS800.Repository.Command.Extension;

public static class CommandUtils
{
    public static byte[] Build(this Model.Command.Command command, int deviceID = -1)
    {
        // -1 means use the device ID RenlatoSynchronizeThread currently holds; either value is
        // written into command.Device, so the caller's command keeps it after the call.
        command.Device = (deviceID == -1) ? RenlatoSynchronizeThread.Instance.CurrentReceiverDeviceID : deviceID;

        // The runtime type of the command ID picks the builder family; any ID that is not one of
        // the first three types falls through to the Renlato TX builders.
        switch (command.Id)
        {
            case CommandType _:
                return CommandBuilderFactory.Instance.GetCommandBuilder(command.Id).Build(command);
            case TXCommandType _:
                return CommandBuilderFactory.Instance.GetTxCommandBuilder(command.Id).Build(command);
            case RenlatoCommandType _:
                return RenlatoCommandBuilderFactory.GetCommandBuilder(command.Id).Build(command);
            default:
                return RenlatoCommandBuilderFactory.GetTxCommandBuilder(command.Id).Build(command);
        }
    }

    public static object ToModel(this Model.Command.Command command)
    {
        // Same type dispatch as Build, here to adapters; an adapter that does not declare its own
        // ToModel ends in GenericCommandAdapter's version, which throws NotImplementedException.
        switch (command.Id)
        {
            case CommandType _:
                return CommandAdapterFactory.Instance.GetAdapter(command.Id).ToModel(command);
            case TXCommandType _:
                return TXCommandAdapterFactory.Instance.GetAdapter(command.Id).ToModel(command);
            case RenlatoCommandType _:
                return RenlatoCommandAdapterFactory.GetAdapter(command.Id).ToModel(command);
            default:
                return RenlatoTXCommandAdapterFactory.GetAdapter(command.Id).ToModel(command);
        }
    }

    /// <summary>
    /// ToModel with the result cast to T, e.g. ToModel&lt;string&gt;() for a key.
    /// </summary>
    public static T ToModel<T>(this Model.Command.Command command)
    {
        // A result of another type throws InvalidCastException.
        return (T)command.ToModel();
    }

    public static Model.Command.Command ToCommand(this Model.Command.Command command, object obj)
    {
        // Body is replaced on the passed command and that same instance is returned; an Id of any
        // other type leaves Body as it was and returns null, so callers need to check for null.
        switch (command.Id)
        {
            case CommandType _:
            {
                var commandAdapter = CommandAdapterFactory.Instance.GetAdapter(command.Id);
                command.Body = (byte[])commandAdapter.ToCommandData(obj);
                return command;
            }
            case TXCommandType _:
            {
                var commandAdapter = TXCommandAdapterFactory.Instance.GetAdapter(command.Id);
                command.Body = (byte[])commandAdapter.ToCommandData(obj);
                return command;
            }
            case RenlatoCommandType _:
            {
                var commandAdapter = RenlatoCommandAdapterFactory.GetAdapter(command.Id);
                command.Body = (byte[])commandAdapter.ToCommandData(obj);
                return command;
            }
        }

        return null;
    }
}
