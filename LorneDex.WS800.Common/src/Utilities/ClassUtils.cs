using System.IO;
using System.Runtime.Serialization;

namespace LorneDex.WS800.Common.Utilities
{
    public static class ClassUtils
    {
        // read object from memory and return deep copied object
        public static T DeepCopy<T>(this T obj)
        {
            // save object stream in memory
            using (MemoryStream ms = new MemoryStream())
            {
                // Serializing by the runtime type keeps members of derived classes; a null object
                // falls back to the declared type.
                DataContractSerializer serializer = new DataContractSerializer(obj == null ? typeof(T) : obj.GetType());
                serializer.WriteObject(ms, obj);
                // Rewind so ReadObject reads from the start of the written data.
                ms.Position = 0;

                // read saved object from memory
                return (T)serializer.ReadObject(ms);
            }
        }
    }
}
