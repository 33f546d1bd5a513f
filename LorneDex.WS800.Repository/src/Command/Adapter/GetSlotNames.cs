/*
 * Turns a names reply into a list of fixed-width strings. GetSlotNamesAdapter fixes the width at
 * 12 characters. GetNamesAdapter cuts the body into blocks of that width, remaps the device's
 * character bytes and trims each name.
 */
using System.Collections.Generic;
using System.Text;
using LorneDex.WS800.Model.Command;
using log4net;
using log4net.Config;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    public class GetSlotNamesAdapter : GetNamesAdapter, ICommandAdapter
    {
        private const int CharPerSlot = 12;
        
        public GetSlotNamesAdapter():base(CharPerSlot)
        {
        }
    }

    public class GetNamesAdapter : GenericCommandAdapter,ICommandAdapter
    {
        public readonly int CharsPerSlot;

        public GetNamesAdapter(int charsPerSlot)
        {
            this.CharsPerSlot = charsPerSlot;
        }

        public object ToModel(object commandData)
        {
            var command = commandData as Model.Command.Command;
            var body = command.Body;

            var receiverNames = new List<string>();

            // Integer division drops any trailing partial block; a 30-byte body at width 12 yields
            // two names.
            for (var i = 0; i < command.Body.Length/ CharsPerSlot; i++)
            {
                var name = new StringBuilder();
                for (var j = 0; j < CharsPerSlot; j++)
                {
                    var chr = body[CharsPerSlot * i + j];
                    // Bytes 0x5B and 0 become spaces, and bytes above 90 are moved down by 44, so
                    // 92 to 101 become the digits '0' to '9'. Other bytes pass through as they
                    // are.
                    if (chr == 0x5b || chr == 0x00)
                        chr = 0x20;
                    else if (chr > 90)
                        chr -= 44;


                    name.Append((char)chr);
                }

                receiverNames.Add(name.ToString().Trim());
            }

            return receiverNames;
        }
    }
}
