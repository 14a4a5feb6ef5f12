/*
 * Computes the standard reflected CRC-32 used by zip archives, with polynomial 0xEDB88320, an
 * initial value of 0xFFFFFFFF and a final complement. The constructor precomputes a 256-entry
 * table. GetCrc32AndCopy then reads the input in 8192-byte blocks, updates the CRC one byte at a
 * time and can copy each block to a second stream as it goes. The well-known check value for the
 * ASCII text "123456789" is 0xCBF43926.
 */
namespace ionic.utils.zip
{
    public class CRC32
    {
        private const int BUFFER_SIZE = 8192;

        /// <summary>
        /// Entry n is the CRC contribution of byte value n after eight bit steps, which lets the
        /// update loop process a whole byte per lookup.
        /// </summary>
        private uint[] crc32Table;

        /// <summary>
        /// Reset at the start of each computation, so it reports only the most recent stream.
        /// </summary>
        private int _TotalBytesRead;
        public int TotalBytesRead
        {
            get { return _TotalBytesRead; }
        }

        public uint GetCrc32(System.IO.Stream input)
        {
            return GetCrc32AndCopy(input, null);
        }

        /// <summary>
        /// Reads the input from its current position to the end. When output is non-null, it
        /// receives exactly the bytes that were hashed, in the same order.
        /// </summary>
        public uint GetCrc32AndCopy(System.IO.Stream input, System.IO.Stream output)
        {
            unchecked
            {
                uint crc32Result;
                crc32Result = 0xFFFFFFFF;
                byte[] buffer = new byte[BUFFER_SIZE];
                int readSize = BUFFER_SIZE;

                _TotalBytesRead = 0;
                int count = input.Read(buffer, 0, readSize);
                if (output != null) output.Write(buffer, 0, count);
                _TotalBytesRead += count;
                while (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // The low byte of the running CRC is XORed with the input byte to choose a
                        // table entry, and that entry is XORed into the CRC shifted right by 8.
                        crc32Result = ((crc32Result) >> 8) ^ crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
                    }
                    count = input.Read(buffer, 0, readSize);
                    if (output != null) output.Write(buffer, 0, count);
                    _TotalBytesRead += count;
                }

                // The final complement undoes the all-ones start value. An empty input therefore
                // gives ~0xFFFFFFFF = 0.
                return ~crc32Result;
            }
        }

        public CRC32()
        {
            uint poly = 0xedb88320u;
            crc32Table = new uint[256];

            unchecked
            {
                for (uint i = 0; i < 256; i++)
                {
                    uint temp = i;
                    // Runs eight times, once per bit. For i = 0x80, seven shifts reach 1, and the
                    // last step gives (1 >> 1) ^ poly = 0xEDB88320. For i = 0, the entry stays 0.
                    for (uint j = 8; j > 0; j--)
                    {
                        if ((temp & 1) == 1)
                        {
                            temp = (uint)((temp >> 1) ^ poly);
                        }
                        else
                        {
                            temp >>= 1;
                        }
                    }
                    crc32Table[i] = temp;
                }
            }

        }
    }
}
