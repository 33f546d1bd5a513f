/*
 * Turns each body byte, in order, into one flag: zero gives false and any other value true. The
 * list therefore matches the body length, and an empty body gives an empty list.
 */
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    public class GetTourModeAdapter : GenericCommandAdapter,ICommandAdapter
    {
        public object ToModel(object commandData)
        {
            var body = (commandData as Model.Command.Command).Body;
            var tourModes = new List<bool>();
            for (var i = 0; i < body.Length; i++)
            {
                bool status = body[i] == 0 ? false : true;
                tourModes.Add(status);
            }
            return tourModes;
        }
    }
}
