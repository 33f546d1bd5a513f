/*
 * Reads a firmware zip into a FirmwareInfo. A .bin entry supplies the image bytes and size, and a
 * manifest.json entry supplies the expected CRC. ReadFully copies an entry into memory in 16 KB
 * chunks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato
{
    public class FirmwareUltilities
    {
        public static FirmwareInfo ReadFirmwareFile(string path, string fwFileName)
        {

            FirmwareInfo firmwareINFO = new FirmwareInfo();

            // The three parts are joined as they are, so path needs its own trailing separator;
            // for example "fw/" and "pkg" open "fw/pkg.zip".
            using (var archive = ZipFile.OpenRead(path + fwFileName + ".zip"))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.FullName.EndsWith("manifest.json", StringComparison.OrdinalIgnoreCase))
                    {
                        // Takes the digits after "firmware_crc16": with at most one whitespace
                        // character and a comma following, so "firmware_crc16": 4660, gives 4660;
                        // with no match, FileCRC stays 0.
                        var match = Regex.Match(Encoding.UTF8.GetString(ReadFully(entry)), "\"firmware_crc16\":\\s?(\\d+),");
                        if (match.Success)
                        {
                            string crcManifest = match.Groups[1].Value;
                            firmwareINFO.FileCRC = long.Parse(crcManifest);

                        }
                    }
                    else if (entry.FullName.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
                    {
                        // If several .bin entries exist, the last one in the archive wins, and
                        // FileSize follows it.
                        firmwareINFO.ByteDatos = ReadFully(entry);
                    }

                }
            }

            return firmwareINFO;
        }
        public static byte[] ReadFully(ZipArchiveEntry entry)
        {
            using (var stream = entry.Open())
            {
                byte[] buffer = new byte[16384];
                using (MemoryStream ms = new MemoryStream())
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    return ms.ToArray();

                }
            }
        }
    }
}
