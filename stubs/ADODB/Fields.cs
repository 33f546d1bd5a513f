// Stand-in for ADODB.Fields (ADO COM interop): named fields, each created on first use.
using System.Collections.Generic;

namespace ADODB
{
    public class Fields
    {
        private readonly Dictionary<string, Field> _fields = new Dictionary<string, Field>();

        public Field this[string name]
        {
            get
            {
                Field field;
                if (!_fields.TryGetValue(name, out field))
                {
                    field = new Field();
                    _fields[name] = field;
                }
                return field;
            }
        }

        // The values are held as they are set, so there is nothing further to write back.
        public void Update()
        {
        }
    }
}
