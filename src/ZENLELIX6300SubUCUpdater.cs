/*
 * Updates a second microcontroller through a serial bootloader driven by single-byte commands,
 * most of which are acknowledged with a carriage return. Update converts the hex firmware to an
 * image, then configures and opens the port. It checks the bootloader identifier and hardware
 * revision, enters programming mode, writes the image in blocks of the size the bootloader
 * reports, reads the same blocks back to compare, and leaves programming mode. A failing step
 * logs, rethrows and skips the rest, and the finally block closes the port. Progress runs from 10
 * to 55 while writing and from 55 to 100 while verifying.
 */
using LorsaRex.SerialPortLayer;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace LorsaRex
{
  public class ZENLELIX6300SubUCUpdater
  {
    ISerialPortLayer _port;
    
    private LogHandler _onLog;
    public event LogHandler OnLog
    {
      add { _onLog += value; }
      remove { _onLog -= value; }
    }

    public ZENLELIX6300SubUCUpdater(ISerialPortLayer serialPort)
    {
      _port = serialPort;
    }



    public void Update(byte[] firmware)
    {
      Log("Begin update Sub-µC");

      UInt32 maxUsedAddr = 0;
      byte[] subucbin = null;

      try
      {
        // Conversion happens before the port is configured or opened, so a bad hex file fails
        // without touching the port.
        subucbin = HexFileHelper.H86ToBin(firmware, out maxUsedAddr);
      }
      catch
      {
        Log("Error while opening firmware file");
        throw;
      }

      _port.BaudRate = 57600;
      _port.DataBits = 8;
      _port.Parity = SerialPortLayerParity.None;
      _port.StopBits = SerialPortLayerStopBits.One;
      // 57600 baud, 8 data bits, no parity, one stop bit, and a read timeout of 10000 ms.
      _port.ReadTimeout = (1000 * 10);

      _port.Open();

      try
      {
        try
        {
          // The identifier is exactly seven bytes read as ASCII, and it must equal AVRBOOT.
          string softwareIdentifier = ReturnSoftwareIdentifier();
          Log("Bootloader software id: " + softwareIdentifier);
          if (softwareIdentifier == "AVRBOOT")
          {
            Log("Check bootloader software id:  OK");
          }
          else
          {
            Log("Check bootloader software id:  Failed");
            throw new Exception("Check bootloader software id:  Failed");
          }
        }
        catch (TimeoutException) // When you reupdate the subuc and forgot to remove the jumper X2
        {
          Log("Check bootloader software id:  Failed");
          throw new Exception("Unable to communicate with bootloader, please check your jumper settings.");
        }

        // If the expected revision is nonzero, the device must match it exactly. If it is zero, a
        // device reporting 0 or 63 passes.
        if (ZENLELIX6300ResourceWrapper.VersionInfo.HardwareRevision != 0)
        {
          byte hardwarerev = ReturnHardwareRevision();
          // The revision byte is logged as a single ASCII character.
          Log("Hardware revision: " + Encoding.ASCII.GetString(new byte[] { hardwarerev }, 0, 1));
          if (hardwarerev == ZENLELIX6300ResourceWrapper.VersionInfo.HardwareRevision)
          {
            Log("Check hardware revision: OK");
          }
          else
          {
            Log("Check hardware revision: Failed");
            throw new Exception("Check hardware revision:  Failed");
          }
        }
        else
        {
          byte hardwarerev = ReturnHardwareRevision();
          Log("Hardware revision: " + Encoding.ASCII.GetString(new byte[] { hardwarerev }, 0, 1));
          if (hardwarerev == ZENLELIX6300ResourceWrapper.VersionInfo.HardwareRevision || hardwarerev == 63)
          {
            Log("Check hardware revision: OK");
          }
          else
          {
            Log("Check hardware revision: Failed");
            throw new Exception("Check hardware revision:  Failed");
          }
        }

        try
        {
          EnterProgrammingMode();
          Log("Enter programming mode: OK", 10);
        }
        catch
        {
          Log("Enter programming mode: Failed", 10);
          throw;
        }

        try
        {
          // The reply gives the block size in bytes. A size of 0 means the first reply byte was
          // not 'Y' or 'y', and the update stops before writing anything.
          UInt16 blockSupport = CheckBlockSupport();

          if (blockSupport == 0)
          {
            throw new Exception("Missing block support");
          }
          long blockAddr = 0;
          Log("", 10);
          // maxUsedAddr is exclusive, so an image with no data records writes no blocks.
          while (blockAddr < maxUsedAddr)
          {

            byte[] block = new byte[blockSupport];

            for (int i = 0; i < block.Length; i++)
            {
              // Filling with 0xFF first pads a short last block with 0xFF instead of the image's
              // zeros. Example: with maxUsedAddr 300 and 128-byte blocks, the block at 256 copies
              // 44 image bytes and pads the other 84.
              block[i] = 0xff;
            }

            Array.Copy(subucbin, blockAddr, block, 0, Math.Min(blockSupport, maxUsedAddr - blockAddr));

            // The byte address is halved for SetAddress, so byte 256 is sent as 128. The cast
            // keeps only 16 bits.
            SetAddress((ushort)(blockAddr / 2));
            StartBlockFlashLoad(block);

            blockAddr += block.Length;
            // Example with maxUsedAddr 300 and 128-byte blocks: after the first block, percent is
            // 128*100/300 = 42 and progress is 42*45/100+10 = 28.
            int percent = (int)((blockAddr * 100) / maxUsedAddr);
            int progress = percent * 45 / 100 + 10;
            UpdateLog("Writing flash: " + percent + "%", progress);
          }

          UpdateLog("Writing flash: Done", 55);
        }
        catch
        {
          UpdateLog("Writing flash: Failed");
          throw;
        }

        try
        {
          // The block size is queried again for the verify pass, with the same check for 0.
          UInt16 blockSupport = CheckBlockSupport();

          if (blockSupport == 0)
          {
            throw new Exception("Missing block support");
          }
          long blockAddr = 0;
          Log("", 55);
          while (blockAddr < maxUsedAddr)
          {
            byte[] block = new byte[blockSupport];
            for (int i = 0; i < block.Length; i++)
            {
              block[i] = 0xff;
            }

            // The expected block is built exactly as in the write pass, 0xFF padding included, so
            // the padded tail is compared too.
            Array.Copy(subucbin, blockAddr, block, 0, Math.Min(blockSupport, maxUsedAddr - blockAddr));

            SetAddress((ushort)(blockAddr / 2));
            // This reads back as many bytes as were written. The block read has no carriage-return
            // acknowledgement.
            byte[] readBlock = StartBlockFlashRead((UInt16)block.Length);

            // Percent is taken before blockAddr advances, so it reports the start of the block; 100
            // comes only from the final "Done".
            int percent = (int)((blockAddr * 100) / maxUsedAddr);
            int progress = percent * 45 / 100 + 55;

            for (int i = 0; i < block.Length; i++)
            {
              if (block[i] != readBlock[i])
              {
                // This is thrown inside the try, so the catch below logs the failure and rethrows
                // it.
                throw new Exception("Verifying flash: Failed");
              }

            }
            UpdateLog("Verifying flash: " + percent + "%", progress);
            blockAddr += block.Length;
          }
          UpdateLog("Verifying flash: Done", 100);

        }
        catch
        {
          UpdateLog("Verifying flash: Failed");
          throw;
        }

        try
        {
          // Programming mode is left only after the whole image has been verified.
          LeaveProgrammingMode();
          Log("Leave programming mode: OK", 100);
        }
        catch
        {
          Log("Leave programming mode: Failed");
          throw;
        }

        Log("Update Sub-µC done", 100);
      }
      finally
      {
        if (_port.IsOpen)
        {
          _port.Close();
        }
      }

    }
    private void Log(string str, int progress = 0)
    {
      if (_onLog != null)
      {
        _onLog(str, progress, false);
      }
    }
    private void UpdateLog(string str, int progress = 0)
    {
      if (_onLog != null)
      {
        _onLog(str, progress, true);
      }
    }

    /// <summary>
    /// These are the command bytes sent first in each request. 0x42 is shared by WRITE_DATA_MEMORY
    /// and both block loads, and 0x67 by both block reads. The block commands are told apart by a
    /// trailing 'F' or 'E'.
    /// </summary>
    public const byte ENTER_PROGRAMMING_MODE = 0x50;
    public const byte AUTO_INCREMENT_ADDRESS = 0x61;
    public const byte SET_ADDRESS = 0x41;
    public const byte WRITE_PROGRAM_MEMORY_LOW_BYTE = 0x63;
    public const byte WRITE_PROGRAM_MEMORY_HIGH_BYTE = 0x43;
    public const byte ISSUE_PAGE_WRITE = 0x6D;
    public const byte READ_LOCK_BITS = 0x72;
    public const byte READ_PROGRAM_MEMORY = 0x52;
    public const byte READ_DATA_MEMORY = 0x64;
    public const byte WRITE_DATA_MEMORY = 0x42;
    public const byte CHIP_ERASE = 0x65;
    public const byte WRITE_LOCK_BITS = 0x6C;
    public const byte READ_FUSE_BITS = 0x46;
    public const byte READ_HIGH_FUSE_BITS = 0x4e;
    public const byte READ_EXTENDED_FUSE_BITS = 0x51;
    public const byte LEAVE_PROGRAMMING_MODE = 0x4C;
    public const byte SELECT_DEVICE_TYPE = 0x54;
    public const byte READ_SIGNATURE_BYTES = 0x73;
    public const byte RETURN_SUPPORTED_DEVICE_CODES = 0x74;
    public const byte RETURN_SOFTWARE_IDENTIFIER = 0x53;
    public const byte RETURN_SOFTWARE_VERSION = 0x56;
    public const byte RETURN_PROGRAMMER_TYPE = 0x70;
    public const byte SET_LED = 0x78;
    public const byte CLEAR_LED = 0x79;
    public const byte EXIT_BOOTLOADER = 0x45;
    public const byte CHECK_BLOCK_SUPPORT = 0x62;
    public const byte START_BLOCK_FLASH_LOAD = 0x42;
    public const byte START_BLOCK_EEPROM_LOAD = 0x42;
    public const byte START_BLOCK_FLASH_READ = 0x67;
    public const byte START_BLOCK_EEPROM_READ = 0x67;
    public const byte RETURN_HARDWARE_REVISION = 0x68;

    private void EnterProgrammingMode()
    {
      // The reply must be a single '\r'. Any other byte throws an Exception with no message, which
      // Update logs as a failure and rethrows.
      _port.Write(new byte[] { ENTER_PROGRAMMING_MODE });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private bool AutoIncrementAddress()
    {
      _port.Write(new byte[] { AUTO_INCREMENT_ADDRESS });
      // Returns true only for the reply 'Y'.
      byte[] readdata = _port.Read(1);
      if (readdata[0] == 'Y')
      {
        return true;
      }
      return false;
    }

    private void SetAddress(UInt16 address)
    {
      // The address goes out high byte first: 0x0180 is sent as 0x41 0x01 0x80.
      _port.Write(new byte[] { SET_ADDRESS, (byte)(address >> 8), (byte)(address & 0xff) });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private void WriteProgramMemory(byte hb, byte lb)
    {
      // The low and high bytes are sent as two separate commands, each with its own '\r' check.
      _port.Write(new byte[] { WRITE_PROGRAM_MEMORY_LOW_BYTE, lb });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
      _port.Write(new byte[] { WRITE_PROGRAM_MEMORY_HIGH_BYTE, hb });
      readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }


    }
    private void IssuePageWrite()
    {
      _port.Write(new byte[] { ISSUE_PAGE_WRITE });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private byte ReadLockBits()
    {
      _port.Write(new byte[] { READ_LOCK_BITS });
      byte[] readdata = _port.Read(1);
      return readdata[0];
    }

    private byte[] ReadProgramMemory()
    {
      _port.Write(new byte[] { READ_PROGRAM_MEMORY });
      // Returns both reply bytes in the order received, without interpreting them.
      byte[] readdata = _port.Read(2);
      return readdata;
    }

    private byte ReadDataMemory()
    {
      _port.Write(new byte[] { READ_DATA_MEMORY });
      byte[] readdata = _port.Read(1);
      return readdata[0];
    }

    private void WriteDataMemory(byte data)
    {
      _port.Write(new byte[] { WRITE_DATA_MEMORY, data });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }
    private void ChipErase()
    {
      _port.Write(new byte[] { CHIP_ERASE });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }
    private void WriteLockBits(byte lockbits)
    {
      _port.Write(new byte[] { WRITE_LOCK_BITS, lockbits });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }
    private byte ReadFuseBits()
    {
      _port.Write(new byte[] { READ_FUSE_BITS });
      byte[] readdata = _port.Read(1);
      return readdata[0];
    }

    private byte ReadHighFuseBits()
    {
      _port.Write(new byte[] { READ_HIGH_FUSE_BITS });
      byte[] readdata = _port.Read(1);

      return readdata[0];
    }

    private byte ReadExtendedFuseBits()
    {
      _port.Write(new byte[] { READ_EXTENDED_FUSE_BITS });
      byte[] readdata = _port.Read(1);
      return readdata[0];
    }

    private void LeaveProgrammingMode()
    {
      _port.Write(new byte[] { LEAVE_PROGRAMMING_MODE });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private void SelectDeviceType(byte type)
    {
      _port.Write(new byte[] { SELECT_DEVICE_TYPE, type });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private byte[] ReadSignatureBytes()
    {
      _port.Write(new byte[] { READ_SIGNATURE_BYTES });
      byte[] readdata = _port.Read(3);
      return readdata;
    }

    private byte[] ReturnSupportedDeviceCodes()
    {
      _port.Write(new byte[] { RETURN_SUPPORTED_DEVICE_CODES });
      List<byte> res = new List<byte>();
      byte[] c;

      do
      {
        // Reads one byte at a time until a zero byte arrives. The zero is included in the returned
        // array.
        c = _port.Read(1);
        res.Add(c[0]);
      }
      while (c[0] != 0x0);

      return res.ToArray();
    }

    private string ReturnSoftwareIdentifier()
    {
      _port.Write(new byte[] { RETURN_SOFTWARE_IDENTIFIER });
      byte[] readdata = _port.Read(7);
      return Encoding.ASCII.GetString(readdata); // byte[] to string
    }

    private string ReturnSoftwareVersion()
    {
      _port.Write(new byte[] { RETURN_SOFTWARE_VERSION });
      byte[] readdata = _port.Read(2);
      // Two ASCII characters joined by a dot: bytes '1' and '5' give "1.5".
      return Encoding.ASCII.GetString(readdata, 0, 1) + "." + Encoding.ASCII.GetString(readdata, 1, 1); // byte[] to string
    }

    private byte ReturnProgrammerType()
    {
      _port.Write(new byte[] { RETURN_PROGRAMMER_TYPE });
      byte[] readdata = _port.Read(1);
      return readdata[0];
    }

    private void SetLED(byte param)
    {
      _port.Write(new byte[] { SET_LED, param });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private void ClearLED(byte param)
    {
      _port.Write(new byte[] { CLEAR_LED, param });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private void ExitBootloader()
    {
      _port.Write(new byte[] { EXIT_BOOTLOADER });
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private UInt16 CheckBlockSupport()
    {
      _port.Write(new byte[] { CHECK_BLOCK_SUPPORT });
      byte[] readdata = _port.Read(3);
      // The size is big-endian. Example: the reply 'Y', 0x00, 0x80 gives 128, and any other first
      // byte gives 0.
      if (readdata[0] == 'Y' || readdata[0] == 'y')
      {
        return (UInt16)((readdata[1] << 8) | readdata[2]);
      }
      return 0;
    }

    private void StartBlockFlashLoad(byte[] data)
    {
      // The header is the command, the length high byte, the length low byte, then 'F'. The data
      // follows in a second write, and one '\r' acknowledges the whole block.
      _port.Write(new byte[] { START_BLOCK_FLASH_LOAD, (byte)((data.Length >> 8) & 0xff), (byte)(data.Length & 0xff), (byte)'F' });
      _port.Write(data);
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private void StartBlockEEPROMLoad(byte[] data)
    {
      // Same framing as the flash load, but marked with 'E'.
      _port.Write(new byte[] { START_BLOCK_EEPROM_LOAD, (byte)((data.Length >> 8) & 0xff), (byte)(data.Length & 0xff), (byte)'E' });
      _port.Write(data);
      byte[] readdata = _port.Read(1);
      if (readdata[0] != '\r')
      {
        throw new Exception();
      }
    }

    private byte[] StartBlockFlashRead(UInt16 len)
    {
      _port.Write(new byte[] { START_BLOCK_FLASH_READ, (byte)((len >> 8) & 0xff), (byte)(len & 0xff), (byte)'F' });
      // The reply is exactly len data bytes, with no acknowledgement byte after them.
      byte[] readdata = _port.Read(len);

      return readdata;
    }

    private byte[] StartBlockEEPROMRead(UInt16 len)
    {
      _port.Write(new byte[] { START_BLOCK_EEPROM_READ, (byte)((len >> 8) & 0xff), (byte)(len & 0xff), (byte)'E' });
      byte[] readdata = _port.Read(len);
      return readdata;
    }
    private byte ReturnHardwareRevision()
    {
      _port.Write(new byte[] { RETURN_HARDWARE_REVISION });
      // The raw byte is returned unchanged, and Update compares it against the expected revision.
      byte[] readdata = _port.Read(1);

      return readdata[0];
    }
  }
}
