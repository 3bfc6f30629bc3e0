/*
 * Reads a name record: a 6-byte header followed by ASCII text.
 */
using System;
using System.IO;
using System.Text;

namespace BellaRia.Bgl
{
    // http://www.fsdeveloper.com/wiki/index.php?title=BGL_file_format#Name_Records
    public class NameRecord
    {
        public string name;

        public NameRecord(FileStream fsSource)
        {
            byte[] buff = new byte[6];
            int bytesRead = fsSource.Read(buff, 0, 6);
            Int16 recordType = BitConverter.ToInt16(buff, 0);
            Int32 recordSize = BitConverter.ToInt32(buff, 2);

            // The text fills the rest of the record; a recordSize of 14, for example, gives 8
            // bytes, and trailing NUL padding is trimmed.
            buff = new byte[recordSize - 6];
            bytesRead = fsSource.Read(buff, 0, recordSize - 6);
            name = Encoding.ASCII.GetString(buff, 0, recordSize - 6).TrimEnd('\0');
        }
    }
}
