/*
 * Five pin roles numbered 0 to 4 in declaration order, with unused first.
 */
namespace LorneDex.WS800.Model.GPIO
{
    public enum PinConfigEnum {
        unused, input, output, RS232TX, RS232RX  
    }
}
