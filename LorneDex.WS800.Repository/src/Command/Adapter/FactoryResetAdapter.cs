/*
 * Turns an int device ID, passed as object, into a one-byte command body.
 */
namespace LorneDex.WS800.Repository.Command.Adapter;

internal class FactoryResetAdapter : GenericCommandAdapter, ICommandAdapter
{
    public object ToCommandData(object model)
    {
        var deviceId = (int)model;
        return new byte[] { (byte)deviceId };
    }
}
