using System.Threading.Tasks;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using ReceiverStandIn;
using Xunit;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// The factory windows' device calls, as their view models make them.
    /// </summary>
    public class FactoryJobTests : DeviceJobTest
    {
        [Fact]
        public async Task ProgramRXSN_SerialIsWrittenAndReadBackByGetInit()
        {
            Start(Family.Dialog20);

            // ProgramRXSNVM: the number typed, most significant byte first.
            var serial = 305419896u;
            var receiver = new Receiver
            {
                Serial = new SerialModel { MSB = (byte)(serial >> 24), MID = (byte)(serial >> 16), MID2 = (byte)(serial >> 8), LS = (byte)serial }
            };
            await Ask(RenlatoCommandType.SetSN, model: receiver);

            var init = await Read<Receiver>(RenlatoCommandType.GetInit);

            Assert.Equal(serial.ToString(), init.Serial.ToString(true));
            Assert.StartsWith(serial + "-", init.DaySN);
        }
    }
}
