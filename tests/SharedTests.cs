using System.Text;
using Shared;
using Xunit;

namespace Tests
{
    public class SharedTests
    {
        [Fact]
        public void ChecksumsGiveTheStandardCheckValues()
        {
            byte[] check = Encoding.ASCII.GetBytes("x123456789");
            Assert.Equal(0x31C3, new crc16ccit(InitialCrcValue.Zeros).ComputeChecksum(check, 1, 9));
            Assert.Equal(0x29B1, new crc16ccit(InitialCrcValue.NonZero1).ComputeChecksum(check, 1, 9));
            var tool = new CRCTool();
            tool.Init(CRCTool.CRCCode.CRC32);
            Assert.Equal(0xCBF43926UL, tool.crcbitbybitfast(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
