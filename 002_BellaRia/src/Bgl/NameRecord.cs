/*
 * Reads an airport name record: a 6-byte header, then the name as ASCII text filling the rest of
 * the record.
 */
using System;
using System.IO;
using System.Text;

namespace BellaRia.Bgl
{
    public class NameRecord
    {
        #region Attributes

        public string name;

        #endregion

        #region Constructors

        public NameRecord(FileStream fsSource)
        {
            byte[] data = new byte[6];  // first 6 bytes is general header
            fsSource.Read(data, 0, 6);
            short type = BitConverter.ToInt16(data, 0);
            int size = BitConverter.ToInt32(data, 2);
            data = new byte[size - 6];    // just the name string follows
            fsSource.Read(data, 0, size - 6);
            // For size 14, the 8 text bytes are decoded and any trailing NUL padding is removed.
            this.name = Encoding.ASCII.GetString(data, 0, size - 6).TrimEnd('\0');
        }

        #endregion
    }
}
