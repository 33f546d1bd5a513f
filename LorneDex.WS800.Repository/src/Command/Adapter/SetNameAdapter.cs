using System.Text;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// Writes a name as a fixed-width ASCII field of CharCount bytes: longer names are cut, shorter
/// ones are padded with spaces, and non-ASCII characters become '?'. Reading is left to the
/// GetNames adapters, so ToModel throws.
/// </summary>
public class SetNameAdapter : GenericCommandAdapter, ICommandAdapter
{
    public readonly int CharCount;

    public SetNameAdapter(int charCount)
    {
        CharCount = charCount;
    }

    public object ToCommandData(object model)
    {
        var name = Encoding.ASCII.GetBytes((string)model);
        var data = new byte[CharCount];
        for (var i = 0; i < CharCount; i++)
            data[i] = i < name.Length ? name[i] : (byte)0x20;
        return data;
    }
}

/// <summary>
/// A slot name: 12 characters, the width GetSlotNamesAdapter reads.
/// </summary>
internal class SetSlotNameAdapter : SetNameAdapter, ICommandAdapter
{
    public SetSlotNameAdapter() : base(12)
    {
    }
}
