/*
 * Two channel modes, Wide 0 and Narrow 1, with no Description attributes.
 */
namespace LorneDex.WS800.Model.Slot
{
    public enum RenlatoChannelMode
    {
        Wide,
        Narrow
    }
}
