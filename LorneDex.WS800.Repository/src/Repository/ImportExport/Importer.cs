/*
 * Reads a Receiver from an XML file with XmlSerializer and hands it back through the out
 * parameter. A null or nonexistent path raises FileNotFoundException before any reading.
 * Deserialization errors are rethrown unchanged, keeping their stack trace.
 */
using LorneDex.WS800.Model;
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using log4net;

namespace LorneDex.WS800.Repository.Repository.ImportExport
{
    public class Importer
    {
        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void Load(out Receiver receiver, String filePath = null)
        {
            if (filePath == null || !File.Exists(filePath))
            {
                // With a null path the message reads "Cannot find ''", since null concatenates as
                // empty.
                throw new FileNotFoundException("Cannot find '" + filePath + "'");
            }
            try
            {
                var serializer = new XmlSerializer(typeof(Receiver));
                // The using block closes the reader even when Deserialize throws.
                using (TextReader reader = new StreamReader(filePath))
                {
                    var rec = serializer.Deserialize(reader);
                    receiver = (Receiver)rec;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
