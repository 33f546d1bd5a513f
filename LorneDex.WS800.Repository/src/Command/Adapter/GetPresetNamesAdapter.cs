/*
 * Splits a preset-name reply into four ten-character ASCII names and numbers them consecutively
 * from the command's Slot. The body must hold at least 40 bytes. Because the class lists
 * ICommandAdapter again, calls through that interface reach this ToModel, not the base one. Unlike
 * the base, it neither trims the names nor remaps their characters.
 */
using System.Collections.Generic;
using System.Text;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    class GetPresetNamesAdapter: GetNamesAdapter,ICommandAdapter
    {
        private const int CharPerSlot = 10;
        public GetPresetNamesAdapter() : base(CharPerSlot) 
        {
        }

        public object ToModel(object command)
        {
            var presets = new List<Preset>();

            var body = Encoding.ASCII.GetString((command as Model.Command.Command).Body);
             
            var names = new List<string>
            {
                body.Substring(0*CharPerSlot, CharPerSlot),
                body.Substring(1*CharPerSlot, CharPerSlot),
                body.Substring(2*CharPerSlot, CharPerSlot),
                body.Substring(3*CharPerSlot, CharPerSlot)
            };
            // Preset numbers start at the command's Slot; Slot 4 gives presets 4 to 7.
            var slot = (command as Model.Command.Command).Slot;
            var index = 0;
            names.ForEach((p) =>
            {
                presets.Add(new Preset
                {
                    PresetNumber = index + slot,
                    Name = p
                });
                index++;
            });
             

            return presets;
        }

    }
}
