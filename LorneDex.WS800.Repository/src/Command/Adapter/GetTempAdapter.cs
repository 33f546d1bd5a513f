using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    public class GetTempAdapter : GenericCommandAdapter, ICommandAdapter
    {
        public object ToModel(object commandData)
        {
            var body = (commandData as Model.Command.Command).Body;
            // Byte 1 is integer-divided by 4 as Celsius, then turned into Fahrenheit: 100 gives
            // 25, which gives 77.0.
            return ((body[1] / 4) * 9.0 / 5.0) + 32.0;
        }
    }
}
