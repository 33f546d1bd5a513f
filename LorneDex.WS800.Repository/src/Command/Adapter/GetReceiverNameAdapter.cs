/*
 * Decodes the whole body as ASCII and trims the whitespace around it to give the receiver name
 * string.
 */
using System.Text;
using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    public class GetReceiverNameAdapter : GenericCommandAdapter, ICommandAdapter
    {
        public object ToModel(object commandData)
        {
            var body = (commandData as Model.Command.Command).Body;
            return Encoding.ASCII.GetString(body).Trim();
        }
    }
}
