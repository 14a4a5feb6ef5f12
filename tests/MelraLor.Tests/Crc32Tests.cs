using System.IO;
using System.Text;
using ionic.utils.zip;
using Xunit;

namespace MelraLor.Tests
{
    public class Crc32Tests
    {
        [Fact]
        public void ChecksAndCopiesWhatItReads()
        {
            // Over one 8192-byte chunk, so the copy and the sum go on past the first read.
            byte[] data = new byte[10000];
            new System.Random(7).NextBytes(data);
            MemoryStream copy = new MemoryStream();
            CRC32 crc = new CRC32();

            uint sum = crc.GetCrc32AndCopy(new MemoryStream(data), copy);

            Assert.Equal(data, copy.ToArray());
            Assert.Equal(10000, crc.TotalBytesRead);
            // The copying sum must equal the plain sum over the same bytes.
            Assert.Equal(crc.GetCrc32(new MemoryStream(data)), sum);
            // 0xCBF43926 is the standard CRC-32 check value for "123456789".
            Assert.Equal(0xCBF43926u, crc.GetCrc32(new MemoryStream(Encoding.ASCII.GetBytes("123456789"))));
            // An empty stream sums to 0.
            Assert.Equal(0u, crc.GetCrc32(new MemoryStream()));
        }
    }
}
