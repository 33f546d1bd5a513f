/*
 * Decodes a fixed-width name from the first CharsPerSlot bytes of a command body and trims the
 * padding from the result. While decoding, '[' and zero bytes become spaces, and bytes above 'Z'
 * (0x5A) are shifted down by 44.
 */
using System;
using System.Text;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.RenlatoCommand.Adapter
{
   public class GetNamesRenlatoAdapter : GenericRenlatoCommandAdapter, ICommandAdapter
    {
        /// <summary>
        /// Number of body bytes read per name; the body must hold at least this many, or indexing
        /// throws.
        /// </summary>
        public readonly int CharsPerSlot;

        public GetNamesRenlatoAdapter(int charsPerSlot)
        {
            CharsPerSlot = charsPerSlot;
        }
        /// <summary>
        /// These members use 'new' rather than override, so a call made through a
        /// GenericRenlatoCommandAdapter reference still throws.
        /// </summary>
        public new object ToCommandData(object model)
        {
            throw new NotSupportedException();
        }

        public new object ToModel(object commandData)
        {
            var byteArray = (commandData as LorneDex.WS800.Model.Command.Command).Body;
            var stringBuilder = new StringBuilder();
            for (var i = 0; i < CharsPerSlot; i++)
            {
                // For example, 0x61 is above 0x5A and becomes 0x61 - 44 = 0x35, which is '5'.
                // Bytes at or below 0x5A pass through unchanged.
                var charCode = byteArray[i];

                
                //improperly scrubbed value
                if (charCode == '[' || charCode == 0)
                    charCode = (byte) ' ';

                else if (charCode > 0x5A)
                    charCode = (byte) (charCode - 44);

                stringBuilder.Append((char) charCode);
            }
            // Trim strips the spaces left by zero and '[' bytes at both ends, so a slot of all
            // zeros yields an empty string.
            return stringBuilder.ToString().Trim();

        }
    }
}
