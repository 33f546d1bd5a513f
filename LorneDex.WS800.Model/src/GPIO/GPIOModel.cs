using System.Collections.Generic;

namespace LorneDex.WS800.Model.GPIO
{
    /// <summary>
    /// The GPIO pins of a receiver, in pin order, and whether pins 2 and 3 serve as RS232.
    /// </summary>
    public class GPIOModel
    {
        public bool IsRS232 { get; set; }

        public List<GPIOType> Pins { get; set; }
    }
}
