/*
 * Selects antenna A (0) or B (1), with Description attributes holding text keys.
 */
using System.ComponentModel;

namespace LorneDex.WS800.Model.Slot
{
    public enum Diversity
    {
        [Description("DIVERSITY_ANTENNAA")]
        AntenaA = 0,
        [Description("DIVERSITY_ANTENNAB")]
        AntenaB = 1
    }
}
