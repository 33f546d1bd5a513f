/*
 * Encodes a Preset as an 11-byte body, with the preset number in byte 0 and the ASCII name in
 * bytes 1 to 10; decoding is unsupported.
 */
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using System;
using System.Text;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class SavePresetDayAdapter : ICommandAdapter
    {
        public object ToCommandData(object model)
        {
            Preset preset = model as Preset;
            Byte[] data = new byte[11];
            Byte[] presetName = System.Text.Encoding.ASCII.GetBytes(preset.Name);
            data[0] = (byte)preset.PresetNumber;
            for(int i = 1; i < 11; i++)
            {
                // Name bytes fill from index 1 and spaces pad the rest. "Stage" fills bytes 1 to 5
                // and bytes 6 to 10 become spaces, while a name longer than ten bytes is cut after
                // ten.
                data[i] = (i < presetName.Length + 1) ? presetName[i-1] : (byte)32; //32 is ASCII for a space " " char
            }
            
            return data;
        }       

        public object ToModel(object commandData)
        {
            throw new NotSupportedException();
        }
    }
}
