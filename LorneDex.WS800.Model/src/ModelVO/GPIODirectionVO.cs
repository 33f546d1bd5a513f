using LorneDex.WS800.Model.GPIO;

namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// A pin direction choice with its display text.
    /// </summary>
    public class GPIODirectionVO
    {
        public PinConfigEnum Value { get; set; }

        public string ValueDisplay { get; set; }
    }
}
