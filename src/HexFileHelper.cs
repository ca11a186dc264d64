/*
 * Turns Intel HEX text into a flat 16 MiB byte image, one record per line. Each record's checksum
 * is verified, and data records are placed at the current base offset plus the record's 16-bit
 * address. Extended segment and extended linear address records change that base for the records
 * after them. Parsing stops at the end-of-file record, at any unknown record type, or at the end
 * of the text. maxUsedAddr returns one past the highest byte written.
 */
using System;
using System.IO;
using System.Text;

namespace LorsaRex
{
  public class HexFileHelper
  {
    public static byte[] H86ToBin(byte[] hex, out UInt32 maxUsedAddr)
    {
      maxUsedAddr = 0;

      // The image starts zero-filled, so gaps between records read as 0x00. A record that reaches
      // past 16 MiB makes Array.Copy throw.
      byte[] bin = new byte[1024 * 1024 * 16];

      MemoryStream ms = new MemoryStream(hex);
      StreamReader reader = new StreamReader(ms, Encoding.ASCII);

      UInt32 offsetAddr = 0;

      bool cont = true;
      while (reader.Peek() >= 0 && cont)
      {
        string line = reader.ReadLine();

        // Data length
        byte numOfBytes = Convert.ToByte(line.Substring(1, 2), 16);

        // Memory address
        UInt16 memoryAddr = Convert.ToUInt16(line.Substring(3, 4), 16);

        // Type
        Byte type = Convert.ToByte(line.Substring(7, 2), 16);

        // Character 0 is the start code and is not checked. Each data byte takes two hex digits.
        string datastr = line.Substring(9, numOfBytes * 2);

        // chksum: all bytes of the record, the checksum included, add up to 0 (mod 256).
        Byte checksum = Convert.ToByte(line.Substring(9 + (numOfBytes * 2), 2), 16);
        // Only the low byte survives the cast, so adding the whole address after its high byte
        // adds just its low byte.
        Byte sum = (Byte)(numOfBytes + (memoryAddr >> 8) + memoryAddr + type + checksum);

        byte[] dataArray = new byte[numOfBytes];

        for (int i = 0; i < numOfBytes; i++)
        {
          dataArray[i] = Convert.ToByte(datastr.Substring(i * 2, 2), 16);
          sum += dataArray[i];
        }

        if (sum != 0)
        {
          throw new Exception("Checksum error in hex line: " + line);
        }

        switch (type)
        {
          case 0x00:
            {
              Array.Copy(dataArray, 0, bin, offsetAddr + memoryAddr, numOfBytes);
              if (offsetAddr + memoryAddr + numOfBytes > maxUsedAddr)
              {
                // Example: after a type 04 record holding 0001 the offset is 0x10000, so a 16-byte
                // record at 0x0010 sets maxUsedAddr to 0x10020.
                maxUsedAddr = offsetAddr + memoryAddr + numOfBytes;
              }
              break;
            }
          case 0x01:
            {
              cont = false;
              break;
            }
          case 0x02:
            {
              // Segment base: a value of 0x1000 shifted left by 4 gives 0x10000.
              offsetAddr = (UInt32)Convert.ToUInt16(line.Substring(9, 4), 16) << 4;
              break;
            }
          case 0x03:
            {
              // Start segment address (CS:IP) is where execution begins, not a load offset, so
              // the offset stays as it is.
              break;
            }
          case 0x04:
            {
              offsetAddr = (UInt32)Convert.ToUInt16(line.Substring(9, 4), 16) << 16;
              break;
            }
          default:
            {
              cont = false;
              break;
            }
        }
      }
      return bin;
    }
  }
}
