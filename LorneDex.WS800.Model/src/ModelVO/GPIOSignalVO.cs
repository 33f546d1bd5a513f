using LorneDex.WS800.Model.GPIO;

namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// A pin signal choice with its display text.
    /// </summary>
    public class GPIOSignalVO
    {
        public SignalAssignmentEnum Value { get; set; }

        public string DisplayValue { get; set; }
    }
}
