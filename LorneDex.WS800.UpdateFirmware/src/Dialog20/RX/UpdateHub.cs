/*
 * UpdateHub keeps the port it must reach through and the port to update, and treats itself as the
 * master when the two names match.
 */
using System;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.SystemStatus;
using log4net;

namespace LorneDex.WS800.UpdateFirmware.Dialog20.RX
{
    public class UpdateHub : UpdateDialog20Firmware
    {
        private bool _isMaster = false;
        private string _masterPort;
        private string _updatePort;

        public UpdateHub(string masterPort, string updatePort)
        {
            _masterPort = masterPort;
            _updatePort = updatePort;
            // String == is an ordinal, case-sensitive match, so "COM3" and "com3" do not count as
            // the same port and _isMaster stays false.
            _isMaster = masterPort == updatePort;
        }

        public override byte[] GetInitCommand()
        {
            throw new NotImplementedException();
        }

        public override string GetUpdateFile()
        {
            throw new NotImplementedException();
        }

        protected override System.Collections.Generic.List<byte> CreateStartPacket(Model.Update.FirmwareInfo firmware)
        {
            throw new NotImplementedException();
        }

        public override void Update()
        {
            throw new NotImplementedException();
        }
    }
}
