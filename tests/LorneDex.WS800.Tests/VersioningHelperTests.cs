using LorneDex.WS800.CommandVersioning;
using LorneDex.WS800.Model.Command;
using Xunit;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// The Dialog20/Dialog10 connect sequence of the main windows sends the bootloader, Mondo and
    /// receiver-count reads only to firmware that answers them; an unanswered read would fail the
    /// whole connect.
    /// </summary>
    public class VersioningHelperTests
    {
        [Theory]
        [InlineData("1.10.0", "1.4.3", true)]
        [InlineData("1.7.0", "1.7.9", false)]
        [InlineData("1.7.9", "1.4.2", false)]
        [InlineData(null, "1.7.9", false)]
        public void Optional_read_goes_only_to_firmware_of_both_cards_that_answers_it(string master, string slave, bool sent)
        {
            Assert.Equal(sent, VersioningHelper.IsSupport(RenlatoCommandType.BootloaderVersion, master, slave));
        }

        [Fact]
        public void A_read_every_firmware_answers_is_always_sent()
        {
            Assert.True(VersioningHelper.IsSupport(RenlatoCommandType.GetInit, "1.0.0", null));
        }
    }
}
