using System.Threading.Tasks;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Extension;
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

        [Fact]
        public async Task Diagnostics_ButtonGpioAndPLinkTestsReadNoButtonAndNoCable()
        {
            Start(Family.Dialog20);

            // RenlatoDiagnosticsVM: SendOLEDTest(led), SendGPIOTest(0) then (3), SendPlinkTest.
            var buttons = (byte)~(byte)(await Ask(RenlatoCommandType.OLEDTest, model: 5)).ToModel();
            var high = (byte)(await Ask(RenlatoCommandType.GPIOTest, model: 0)).ToModel();
            var low = (byte)(await Ask(RenlatoCommandType.GPIOTest, model: 3)).ToModel();
            var pLink = (await Ask(RenlatoCommandType.PLinkTest)).Body[0];

            // The window: no button latched, GPIO and PLink failed (no cable is fitted).
            Assert.Equal(0, buttons);
            Assert.False((high & 3) == 3 && (low & 3) == 0);
            Assert.Equal(0, pLink);
        }
    }
}
