using System;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// Bit and version helpers shared by the adapters.
/// </summary>
public static class AdapterUtils
{
    /// <summary>
    /// The index of the lowest set bit of the mask, i.e. how far a masked field must be shifted
    /// down: Shift(0b01100000) is 5. A zero mask gives 0.
    /// </summary>
    public static int Shift(int mask)
    {
        var shift = 0;
        while (mask != 0 && (mask & 1) == 0)
        {
            mask >>= 1;
            shift++;
        }

        return shift;
    }

    /// <summary>
    /// A version byte counts tenths: 39 is 3.9 and 87 is 8.7 (GetInitAdapter shows tour mode from
    /// byte 87 on).
    /// </summary>
    public static double ByteToVersion(byte value)
    {
        return value / 10.0;
    }

    /// <summary>
    /// The PCB revision byte uses the same tenths: 3 is 0.3 (a red PCB, below 0.4) and 11 is 1.1.
    /// </summary>
    public static double ByteToPCB(byte value)
    {
        return ByteToVersion(value);
    }

    /// <summary>
    /// The inverse of ByteToVersion: 3.9 gives 39.
    /// </summary>
    public static byte VersionToByte(double version)
    {
        return (byte)Math.Round(version * 10);
    }
}
