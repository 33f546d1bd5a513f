/*
 * Turns a reply's body bytes into a string by ASCII decoding; ToCommandData is the throwing base
 * method.
 */
using System.Text;

namespace LorneDex.WS800.Repository.Command.Adapter;

public class GetAESKeyAdapter : GenericCommandAdapter, ICommandAdapter
{
    public object ToModel(object commandData)
    {
        var data = (commandData as Model.Command.Command).Body;
        return Encoding.ASCII.GetString(data);
    }
}
