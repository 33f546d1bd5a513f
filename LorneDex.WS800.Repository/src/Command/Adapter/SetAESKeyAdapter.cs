using System.Text;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// The key as ASCII, one byte per character; GetAESKeyAdapter reads the whole body back.
/// </summary>
public class SetAESKeyAdapter : GenericCommandAdapter, ICommandAdapter
{
    public object ToCommandData(object model)
    {
        return Encoding.ASCII.GetBytes((string)model);
    }
}
