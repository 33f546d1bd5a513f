using System.Management;
using System.Security.Principal;

namespace LorneDex.WS800.GUI.Utilities
{
    /// <summary>
    /// One Windows service (by name), read and driven through WMI Win32_Service: start mode
    /// ("Auto", "Manual", "Disabled"), running state, start and stop.
    /// </summary>
    public class WindowService
    {
        private readonly ManagementObject _service;

        public WindowService(string serviceName)
        {
            ServiceName = serviceName;
            _service = new ManagementObject($"Win32_Service.Name='{serviceName}'");
        }

        public string ServiceName { get; }

        public static bool HasAdminPrivilege()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public string GetStartMode()
        {
            return _service["StartMode"]?.ToString();
        }

        /// <summary>
        /// WMI reports "Auto" but ChangeStartMode wants "Automatic", so a mode read back can be set
        /// again.
        /// </summary>
        public void SetStartMode(string startMode)
        {
            _service.InvokeMethod("ChangeStartMode", new object[] { startMode == "Auto" ? "Automatic" : startMode });
        }

        public bool IsStarted()
        {
            return "Running".Equals(_service["State"]?.ToString());
        }

        public bool IsStopped()
        {
            return "Stopped".Equals(_service["State"]?.ToString());
        }

        public void Start()
        {
            _service.InvokeMethod("StartService", null);
        }

        public void Stop()
        {
            _service.InvokeMethod("StopService", null);
        }

        /// <summary>
        /// Reads the service's properties again, after a change.
        /// </summary>
        public void Reload()
        {
            _service.Get();
        }
    }
}
