/*
 * Audio pad switch whose explicit values put Off at 1 and On at 0.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum AudioPad
    {
        [Description("AUDIOPAD_OFF")]
        Off = 1,
        [Description("AUDIOPAD_ON")]
        On = 0
    }
}
