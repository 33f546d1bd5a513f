using LorneDex.WS800.Model.GPIO;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// The inverse of GetGPIOConfigAdapter: one byte per pin, pin config in bits 1-0, slot in bits
/// 4-2, signal in bits 6-5 and state in bit 7, then one last byte that is 0 for RS232 mode and 1
/// otherwise.
/// </summary>
public class SetGPIOConfigAdapter : GenericCommandAdapter, ICommandAdapter
{
    public object ToCommandData(object model)
    {
        var gpio = (GPIOModel)model;
        var data = new byte[gpio.Pins.Count + 1];
        for (var i = 0; i < gpio.Pins.Count; i++)
        {
            var pin = gpio.Pins[i];
            data[i] = (byte)(((int)pin.PinConfig & 0b00000011) |
                             ((pin.SlotAssignment << 2) & 0b00011100) |
                             (((int)pin.SignalAssignment << 5) & 0b01100000) |
                             (((int)pin.GPIOState << 7) & 0b10000000));
        }

        data[gpio.Pins.Count] = (byte)(gpio.IsRS232 ? 0 : 1);
        return data;
    }
}
