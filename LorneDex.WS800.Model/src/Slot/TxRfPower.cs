/*
 * Transmitter RF power steps, where the values 0 to 3 are indices and not the milliwatt amounts in
 * the names.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum TxRfPower
    {
        [Description("TXRF_1MW")]
        mw1 = 0,
        [Description("TXRF_10MW")]
        mw10 = 1,
        [Description("TXRF_25MW")]
        mw25 = 2,
        [Description("TXRF_50MW")]
        mw50 = 3
    }
}
