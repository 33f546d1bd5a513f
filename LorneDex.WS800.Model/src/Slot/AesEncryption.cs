/*
 * AES on/off switch where each member carries a Description key string and Off is 0.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum AesEncryption
    {
        [Description("AES_OFF")]
        Off,
        [Description("AES_ON")]
        On
    }
}
