// Stand-in for ADODB.Field (ADO COM interop): one named value.
namespace ADODB
{
    public class Field
    {
        public object Value { get; set; }
    }
}
