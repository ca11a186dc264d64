using System.Text;
using Xunit;

namespace LorsaRex.Tests
{
    public class HexFileHelperTests
    {
        [Fact]
        public void H86ToBinPlacesDataAtSegmentAndLinearOffsetsUntilTheEndRecord()
        {
            string hex = ":020000021000EC\n" +  // segment 0x1000: offset 0x10000
                         ":03001000010203E7\n" +
                         ":020000040002F8\n" +  // linear 0x0002: offset 0x20000
                         ":02000800AABB91\n" +
                         ":00000001FF\n" +
                         ":010030007758\n";     // after the end record

            uint maxUsedAddr;
            byte[] bin = HexFileHelper.H86ToBin(Encoding.ASCII.GetBytes(hex), out maxUsedAddr);

            Assert.Equal(new byte[] { 0, 1, 2, 3, 0 }, bin[0x1000F..0x10014]);
            Assert.Equal(new byte[] { 0, 0xAA, 0xBB, 0 }, bin[0x20007..0x2000B]);
            Assert.Equal(0, bin[0x20030]);
            Assert.Equal(0x2000Au, maxUsedAddr);
        }
    }
}
