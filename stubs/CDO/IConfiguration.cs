// Stand-in for CDO.IConfiguration (CDO COM interop): the message's configuration fields.
using ADODB;

namespace CDO
{
    public interface IConfiguration
    {
        Fields Fields { get; }
    }

    internal class Configuration : IConfiguration
    {
        public Fields Fields { get; } = new Fields();
    }
}
