using System.Reflection;

namespace LorneDex.WS800.GUI.Utilities
{
    /// <summary>
    /// Facts about the running program shared by the windows.
    /// </summary>
    public static class Module
    {
        /// <summary>
        /// Version of the program, written into settings files and compared with the released one.
        /// </summary>
        public static string AppVersion
        {
            get { return Assembly.GetEntryAssembly()?.GetName().Version?.ToString(); }
        }

        /// <summary>
        /// True once a main window works on a connected receiver.
        /// </summary>
        public static bool IsOnline { get; set; }
    }
}
