using LorneDex.WS800.Model;
using System;

namespace LorneDex.WS800.Repository.Repository
{
    /// <summary>
    /// Extension methods on Preset; Save always reports success and Load leaves the preset
    /// unchanged, whatever the path.
    /// </summary>
    public static class FileRepository
    {
        public static bool Save(this Preset preset, String filePath)
        {
            //Does nothing at the moment.

            return true;
        }

        public static void Load(this Preset preset, String filePath)
        {
            //Does nothing at the moment.
        }

    }
}
