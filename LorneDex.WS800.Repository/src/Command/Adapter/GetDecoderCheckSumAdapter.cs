/*
 * Builds a body of the device ID followed by four fixed bytes, and reads a reply's first byte as a
 * version string, e.g. 7 gives "1.7".
 */
namespace LorneDex.WS800.Repository.Command.Adapter;

internal class GetDecoderCheckSumAdapter : ICommandAdapter
{
    public object ToCommandData(object model)
    {
        var deviceId = (int)model;
        return new byte[] { (byte)deviceId, 0x4A, 0x17, 0xf9, 0x08 };
    }

    public object ToModel(object commandData)
    {
        var data = (commandData as Model.Command.Command).Body;
        return $"1.{data[0]}";
    }
}
