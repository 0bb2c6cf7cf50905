using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Cometan
{
    /// <summary>
    /// Reads and writes the older version's settings ("&lt;exe&gt;.cfg") as a BinaryFormatter graph of
    /// Status, as Cometan2.FileEdit does for SaveStatus.
    /// </summary>
    public class FileEdit
    {
        /// <summary>
        /// A missing or unreadable file gives the defaults.
        /// </summary>
        public Status ReadStatus(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    return (Status)new BinaryFormatter().Deserialize(fs);
                }
            }
            catch
            {
                return new Status();
            }
        }

        public void WriteStatus(string filename, Status st)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    new BinaryFormatter().Serialize(fs, st);
                }
            }
            catch
            {
            }
        }
    }
}
