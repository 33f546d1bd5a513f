/*
 * Lists two audio connector kinds, XLR at 0 and Euroblock at 1.
 */
namespace LorneDex.WS800.Model
{
    public enum AudioConnectorType
    {
        XLR,
        Euroblock
}
}
