/*
 * Checks that H86ToBin turns hex records into a flat image. Segment and linear address records
 * move the base offset, a start-address record leaves it unchanged, and records after the end
 * record are ignored. A checksum mismatch throws.
 */
using System;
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
                         ":0400000312345678E5\n" +  // start address: the offset stays
                         ":03001000010203E7\n" +
                         ":020000040002F8\n" +  // linear 0x0002: offset 0x20000
                         ":02000800AABB91\n" +
                         ":00000001FF\n" +
                         ":010030007758\n";     // after the end record

            uint maxUsedAddr;
            byte[] bin = HexFileHelper.H86ToBin(Encoding.ASCII.GetBytes(hex), out maxUsedAddr);

            // Segment 0x1000 times 16 gives base 0x10000, and data at 0x0010 fills
            // 0x10010..0x10012. The slice's end is exclusive, so it also checks the untouched
            // bytes on either side.
            Assert.Equal(new byte[] { 0, 1, 2, 3, 0 }, bin[0x1000F..0x10014]);
            // Linear 0x0002 gives base 0x20000, so data at 0x0008 fills 0x20008 and 0x20009.
            Assert.Equal(new byte[] { 0, 0xAA, 0xBB, 0 }, bin[0x20007..0x2000B]);
            Assert.Equal(0, bin[0x20030]);
            // The value is one past the last byte written (0x20009), not the address of that byte.
            Assert.Equal(0x2000Au, maxUsedAddr);
        }

        [Fact]
        public void H86ToBinRejectsALineWhoseChecksumDoesNotFit()
        {
            string hex = ":03001000010303E7\n" +  // data 01 02 03 corrupted to 01 03 03
                         ":00000001FF\n";

            uint maxUsedAddr;
            // Assert.Throws matches System.Exception exactly, so a subclass thrown here would fail
            // the test.
            Assert.Throws<Exception>(() => HexFileHelper.H86ToBin(Encoding.ASCII.GetBytes(hex), out maxUsedAddr));
        }
    }
}
