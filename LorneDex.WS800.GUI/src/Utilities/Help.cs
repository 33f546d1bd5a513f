using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.GUI.Properties;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.ViewModel.HelpMenu;
using LorneDex.WS800.UpdateFirmware;
using Microsoft.Win32;

namespace LorneDex.WS800.GUI.Utilities
{
    /// <summary>
    /// Helpers every window uses: texts, user settings, help pop-ups, ports and restarting. The
    /// searches for a receiver or transmitter are in Help.Find.cs.
    /// </summary>
    public static partial class Help
    {
        /// <summary>
        /// Folder of the firmware files, version.set and the other data files (the firmware
        /// updates' folder); ends with a separator, so a file name is simply appended.
        /// </summary>
        public static readonly string CommonApplicationData = UpdateFirmwareService.CommonApplicationData;

        public static bool IsWindows7
        {
            get { return Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1; }
        }

        /// <summary>
        /// The text of a resource key in the current language, with {0}-style places filled from
        /// param; a text that is not a key is given back as it is.
        /// </summary>
        public static string GetUIString(this string key, params object[] param)
        {
            return ConverterHelper.GetUIString(key, param);
        }

        /// <summary>
        /// A key that is not a setting throws.
        /// </summary>
        public static object LoadSetting(this string key)
        {
            return Settings.Default[key];
        }

        public static void UpdateSetting(this string key, object value)
        {
            Settings.Default[key] = value;
            Settings.Default.Save();
        }

        /// <summary>
        /// True, and the window brought to the front, when a window of type T is already open.
        /// </summary>
        public static bool CheckWindowExistence<T>() where T : Window
        {
            var window = Application.Current.Windows.OfType<T>().FirstOrDefault();
            if (window == null)
            {
                return false;
            }
            window.Activate();
            return true;
        }

        /// <summary>
        /// Runs the view model's command of that name from a view's code-behind; like the bindings,
        /// the view knows its view model only by the names of its members.
        /// </summary>
        public static void Execute(this FrameworkElement view, string command, object parameter)
        {
            if (view.DataContext != null)
            {
                (TypeDescriptor.GetProperties(view.DataContext)[command]?.GetValue(view.DataContext) as ICommand)?.Execute(parameter);
            }
        }

        public static void ShowHelp(Window owner, string titleKey, string contentKey)
        {
            ShowReleaseNote(owner, titleKey, GetUIString(contentKey));
        }

        /// <summary>
        /// Shows a text (already read, e.g. from a release-note file) under a localized title.
        /// </summary>
        public static void ShowReleaseNote(Window owner, string titleKey, string content)
        {
            var view = new HelpPopup
            {
                Owner = owner,
                DataContext = new HelpVM { Tilte = GetUIString(titleKey), Content = content }
            };
            view.ShowDialog();
        }

        public static string[] GetPortNames()
        {
            return SerialPort.GetPortNames().OrderBy(p => p).ToArray();
        }

        /// <summary>
        /// The present COM ports of the USB devices listed under a registry key such as
        /// SYSTEM\CurrentControlSet\Enum\USB\VID_10C4&amp;PID_EA70&amp;MI_00; empty when there is none.
        /// </summary>
        public static List<string> FindCOMPort(string root)
        {
            var found = new List<string>();
            var comPorts = SerialPort.GetPortNames();
            using (var key = Registry.LocalMachine.OpenSubKey(root, false))
            {
                if (key == null)
                {
                    return found;
                }
                foreach (var device in key.GetSubKeyNames())
                {
                    using (var parameters = key.OpenSubKey(device + "\\Device Parameters", false))
                    {
                        var portName = parameters?.GetValue("PortName")?.ToString();
                        if (comPorts.Contains(portName) && !found.Contains(portName))
                        {
                            found.Add(portName);
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Starts the program anew and ends this instance.
        /// </summary>
        public static void Restart()
        {
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
            Application.Current.Shutdown();
        }
    }
}
