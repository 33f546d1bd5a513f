// Stand-in for a receiver taking firmware over serial, started by hand: prints the port to open in the program.
using System;

namespace FirmwareDeviceStandIn
{
    /// <summary>
    /// dotnet run --project stubs/FirmwareDeviceStandIn [-- decoderImageLength]
    /// Opens a pseudo-terminal, prints its /dev/pts/N name (the COM port to give the program) and
    /// serves it until Enter is pressed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var device = new FirmwareDevice())
            {
                device.DecoderImageLength = args.Length > 0 ? int.Parse(args[0]) : 0x10000;
                Console.WriteLine("Firmware device on " + device.PortName + " (Enter ends)");
                Console.ReadLine();
                Console.WriteLine($"decoder: {device.DecoderMemory.Count} bytes, DFU: {device.DfuImage.Length} bytes (stopped: {device.DfuStopped}), Mondo: {device.MondoReceived.Count} of {device.MondoSize} bytes");
            }
        }
    }
}
