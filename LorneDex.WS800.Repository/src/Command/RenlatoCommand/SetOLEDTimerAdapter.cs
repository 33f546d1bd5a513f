/*
 * Encodes an OLEDModel into one byte using the layout GetInitAdapter decodes: the mode goes in the
 * top two bits (0x00, 0x40 or 0x80) and DimAfter in the low six. DimAfter must stay within 0 to
 * 63, or it spills into the mode bits.
 */
using System;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class SetOLEDTimerAdapter : ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            var oledTimer = model as OLEDModel;
            var data = new byte[1];
            // Example: AlwayBright with DimAfter 5 gives 0x85. A mode other than the three tested
            // leaves the byte at 0.
            if (oledTimer.OledMode == OLEDModeEnum.BrightIfAnyTxOnline)
                data[0] = (byte)oledTimer.DimAfter;

            if (oledTimer.OledMode == OLEDModeEnum.BrightAtSyncing)
                data[0] = (byte)(0x40 + oledTimer.DimAfter);

            if (oledTimer.OledMode == OLEDModeEnum.AlwayBright)
                data[0] = (byte)(0x80 + oledTimer.DimAfter);
            return data;
        }

        public object ToModel(object commandData)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
