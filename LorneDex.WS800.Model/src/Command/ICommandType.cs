/*
 * Any command type reports its identity as one byte through GetValue.
 */
namespace LorneDex.WS800.Model.Command
{
    public interface ICommandType
    {
        byte GetValue();
    }
}
