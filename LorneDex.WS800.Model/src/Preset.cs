/*
 * A stored preset's number, names and load flag; Visible starts as true.
 */
namespace LorneDex.WS800.Model
{
    public class Preset
    {
        public int PresetNumber { get; set; }

        public string Name { get; set; }

        public string GuiName { get; set; }

        public bool IsLoad { get; set; }

        public bool Visible { get; set; } = true;
    }
}
