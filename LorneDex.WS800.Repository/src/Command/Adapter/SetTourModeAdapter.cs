using System.Collections.Generic;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// One byte per slot, 1 for tour mode on and 0 for off, in slot order; the inverse of
/// GetTourModeAdapter and GetTourModeDayAdapter. Used by both receiver families.
/// </summary>
public class SetTourModeAdapter : GenericCommandAdapter, ICommandAdapter
{
    public object ToCommandData(object model)
    {
        var tourModes = (List<int>)model;
        var data = new byte[tourModes.Count];
        for (var i = 0; i < tourModes.Count; i++)
            data[i] = (byte)tourModes[i];
        return data;
    }
}
