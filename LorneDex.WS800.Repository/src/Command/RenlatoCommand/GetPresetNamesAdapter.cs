/*
 * Turns a preset-names reply into Preset objects, with the command's Slot value used as the first
 * preset number. The base is constructed with 10.
 */
using System.Collections.Generic;
using System.Text;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class GetPresetNamesAdapter : GetNamesAdapter, ICommandAdapter
    {
        public GetPresetNamesAdapter() : base(10)
        {
        }

        #region Implementation of ICommandAdapter
        /// <summary>
        /// The class lists ICommandAdapter again in its bases, so interface calls map to this new
        /// ToModel rather than to the hidden base method.
        /// </summary>
        public new object ToModel(object commandData)
        {
            List<Preset> presets = new List<Preset>();
            var name = Encoding.ASCII.GetString((commandData as Model.Command.Command).Body);
            int slot = (commandData as Model.Command.Command).Slot;
            // The body must hold at least 40 ASCII bytes, or Substring throws. Names keep their
            // padding, and bytes above 0x7F decode as '?'.
            var bytes = new List<string> { name.Substring(0, 10), name.Substring(10, 10), name.Substring(20, 10), name.Substring(30, 10) };
            // Starting at preset 7, 8 or 9 keeps only the names up to preset 9. For example, slot
            // 8 keeps two names, numbered 8 and 9.
            if(slot == 7)
            {
                bytes.RemoveRange(3, 1);
            }
            if (slot == 8)
            {
                bytes.RemoveRange(2, 2);
            }
            if (slot == 9)
            {
                bytes.RemoveRange(1, 3);
            }
            int index = 0;
            bytes.ForEach(p =>
            {
                // Presets are numbered from slot onward: slot 4 yields presets 4, 5, 6 and 7.
                presets.Add(new Preset { PresetNumber = index + slot, Name = p });
                index++;
            });
            return presets;
        }
        #endregion
    }
}
