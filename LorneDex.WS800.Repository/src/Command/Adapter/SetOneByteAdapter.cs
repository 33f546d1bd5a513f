namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// A one-byte body: the int model (or an int-based enum) is sent as its low byte, and a reply
/// is read back as body byte 0, boxed as a byte.
/// </summary>
public class SetOneByteAdapter : ICommandAdapter
{
    public object ToCommandData(object model)
    {
        var value = (int)model;
        return new[] { (byte)value };
    }

    public object ToModel(object commandData)
    {
        return (commandData as Model.Command.Command).Body[0];
    }
}
