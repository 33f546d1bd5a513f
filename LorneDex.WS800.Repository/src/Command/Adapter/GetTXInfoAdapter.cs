using System.Collections.Generic;
using System.Linq;
using LorneDex.WS800.Model.ModelVO;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// The SendTxInfo reply: one 13-byte transmitter record per slot, starting at the command's slot
/// (0 or 4), each laid out and decoded as the Dialog GetTXInfo reply (RenlatoCommand
/// GetTXInfoAdapter). A record with hub bytes 0 gives HubFirmwareVersion "0.0", meaning no
/// transmitter.
/// </summary>
public class GetTXInfoAdapter : GenericCommandAdapter, ICommandAdapter
{
    private const int BytesPerTransmitter = 13;
    private static readonly ICommandAdapter Record = new RenlatoCommand.GetTXInfoAdapter();

    public object ToModel(object commandData)
    {
        var body = (commandData as Model.Command.Command).Body;
        var transmitters = new List<TransmitterVO>();
        for (var index = 0; index + BytesPerTransmitter <= body.Length; index += BytesPerTransmitter)
        {
            var record = new Model.Command.Command { Body = body.Skip(index).Take(BytesPerTransmitter).ToArray() };
            transmitters.Add((TransmitterVO)Record.ToModel(record));
        }

        return transmitters;
    }
}
