using System.Collections.Generic;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// The model is [limiter flag, fixed attenuation in dB (0 to -20)]. The body is the flag
/// followed by the raw attenuator byte that GetAttenAdapter reads: 0 with the limiter on (read
/// back as +1), otherwise the lowest raw value of that dB step (0 dB is 229, -5 dB is 148).
/// </summary>
public class SetAttenAdapter : GenericCommandAdapter, ICommandAdapter
{
    // Indexed by -dB: the lower bound of each step in GetAttenAdapter.
    private static readonly byte[] RawByStep =
    {
        229, 180, 170, 160, 153, 148, 143, 138, 132, 123, 118, 112, 100, 90, 83, 60, 45, 40, 30, 20, 10
    };

    public object ToCommandData(object model)
    {
        var args = (List<int>)model;
        var limiter = args[0] == 1;
        return new[] { (byte)args[0], limiter ? (byte)0 : RawByStep[-args[1]] };
    }
}
