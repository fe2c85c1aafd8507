using System.IO;
using System.Text;

namespace MelviRix.BlockFile
{
    /// <summary>
    /// Walks a WDF file (layout in README): "%WDF", 28 reserved bytes, the device name in 32
    /// bytes, then named blocks of a 4-character name, an Int32 data length and the data.
    /// </summary>
    public class WDFBlockFile
    {
        public const int HeaderSize = 64;

        /// <summary>
        /// Checks "%WDF" and leaves the reader at the first block.
        /// </summary>
        public bool ReadHeader(BinaryReader br)
        {
            byte[] header = br.ReadBytes(HeaderSize);
            return header.Length == HeaderSize && Encoding.ASCII.GetString(header, 0, 4) == "%WDF";
        }

        /// <summary>
        /// Reads on from the reader's place to the first block of that name; false when the file
        /// ends first.
        /// </summary>
        public bool ReadBlock(BinaryReader br, string blockName, out byte[] data)
        {
            data = null;
            while (br.BaseStream.Length - br.BaseStream.Position >= 8)
            {
                string name = Encoding.ASCII.GetString(br.ReadBytes(4));
                int length = br.ReadInt32();
                if (name == blockName)
                {
                    data = br.ReadBytes(length);
                    return data.Length == length;
                }
                br.BaseStream.Seek(length, SeekOrigin.Current);
            }
            return false;
        }
    }
}
