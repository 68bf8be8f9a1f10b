using System.Text;
using Xunit;

namespace MacMBoxExport.Tests
{
    public class ArchiveTests
    {
        // The OLM archive (a ZIP container) records a CRC-32 for each entry; a reader rejects an entry whose CRC differs.
        [Fact]
        public void Crc32OfKnownInputMatchesZipChecksum()
        {
            // This is the well-known CRC-32 check value of "123456789". Another polynomial or bit
            // order gives a different value.
            Assert.Equal(0xCBF43926u, Crc32.CountCrc(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
