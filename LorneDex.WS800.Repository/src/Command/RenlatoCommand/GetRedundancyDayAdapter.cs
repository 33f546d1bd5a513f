/*
 * Decodes a three-byte reply into a RedundancySetting holding the enable flag and one LED mode per
 * slot; encoding is unsupported.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Repository.Command.Adapter;
using System;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class GetRedundancyDayAdapter : ICommandAdapter
    {
        public object ToCommandData(object model)
        {
            throw new NotSupportedException();
        }

        public object ToModel(object commandData)
        {
            RedundancySetting redun = new RedundancySetting();
            Byte[] data = (commandData as LorneDex.WS800.Model.Command.Command).Body;

            // Only the value 1 counts as enabled, so 0, 2 or 0xFF all read as disabled. The LED
            // bytes are cast straight to LEDMode, so an undefined byte yields an unnamed enum
            // value.
            redun.Enabled = data[0] == 1;
            redun.Slot1LEDMode = (LEDMode) data[1];
            redun.Slot2LEDMode = (LEDMode) data[2];

            return redun;
        }                       
    }
}
