/*
 * Decodes a GPIO configuration reply. Every body byte except the last becomes one pin entry, read
 * from bit fields: bits 0 to 1 give the pin config, bits 2 to 4 the slot, bits 5 to 6 the signal
 * and bit 7 the state. The final byte sets IsRS232 when it is zero. The body must hold at least
 * one byte, because that last byte is always read.
 */
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.GPIO;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    public class GetGPIOConfigAdapter : GenericCommandAdapter,ICommandAdapter
    {
        private const int PINCONFIG = 3;
        private const int PINCONFIG2 = 2;
        private const int SLOT_ASSIGNMENT = 0b00011100;
        private const int SIGNAL_ASSIGNMENT = 0b01100000;
        private const int GPIO_STATE = 0b10000000;
        
        public object ToModel(object commandData)
        {
            GPIOModel model = new GPIOModel();
            var types =new List<GPIOType>();
            var body = (commandData as Model.Command.Command).Body;
            // The bound of Length - 1 leaves the trailing RS-232 byte out of the pin list.
            for (int i = 0; i < body.Length-1; i++)
            {
                GPIOType type = new GPIOType();
                var pinConfig = (body[i] & PINCONFIG) >> AdapterUtils.Shift(PINCONFIG);
                // A field value of 3 is clamped to 2, so every value of 2 or more maps to the same
                // PinConfigEnum member.
                type.PinConfig = (PinConfigEnum)(pinConfig<PINCONFIG2?pinConfig:PINCONFIG2);
                type.SlotAssignment = (body[i] & SLOT_ASSIGNMENT) >> AdapterUtils.Shift(SLOT_ASSIGNMENT);
                type.SignalAssignment =
                    (SignalAssignmentEnum)((body[i] & SIGNAL_ASSIGNMENT) >> AdapterUtils.Shift(SIGNAL_ASSIGNMENT));
                type.GPIOState = (GPIOStateEnum)((body[i] & GPIO_STATE) >> AdapterUtils.Shift(GPIO_STATE));
                types.Add(type);
            }

            model.Pins = types;
            model.IsRS232 = body[body.Length-1]==0x00;
            return model;
        }
    }
}
