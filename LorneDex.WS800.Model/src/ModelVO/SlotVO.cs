namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// A slot choice in the GPIO pin grid.
    /// </summary>
    public class SlotVO
    {
        public string SlotName { get; set; }

        public int SlotNumber { get; set; }
    }
}
