/*
 * Flashes firmware into a target over a serial link with a fixed bootloader sequence. The steps
 * are a handshake byte, uploading two embedded images, checking manufacturer and device IDs,
 * clearing flash, writing 128-byte blocks from 0xC00000, and reading every block back to compare.
 * Update runs the steps in that order. Each step throws on an unexpected reply, which skips the
 * rest, and the finally block closes the port either way. OnLog subscribers see progress from 0 to
 * 50 while writing and from 50 to 100 while verifying.
 */
using LorsaRex.SerialPortLayer;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace LorsaRex
{
  public class ZENLELIX6300SafeUCUpdater
  {
    private LogHandler _onLog;
    private ISerialPortLayer _serialPort;

    public event LogHandler OnLog
    {
      add { _onLog += value; }
      remove { _onLog -= value; }
    }

    public ZENLELIX6300SafeUCUpdater(ISerialPortLayer serialPort)
    {
      _serialPort = serialPort;
      // Set serial port to 19200, 8N2
      _serialPort.BaudRate = 19200;
      _serialPort.DataBits = 8;
      _serialPort.Parity = SerialPortLayerParity.None;
      _serialPort.StopBits = SerialPortLayerStopBits.Two;
      _serialPort.ReadTimeout = 1000;

    }
    /// <summary>
    /// Enter bootloader (send a zero byte, expect 213)
    /// </summary>
    private void StartBootloader()
    {
      byte[] sendArray = new byte[1];

      _serialPort.Write(sendArray, 0, 1);

      int retVal = _serialPort.ReadByte();
      if (retVal == 0xD5)
      {
        Log("Enter bootloader: OK");
      }
      else
      {
        Log("Enter bootloader: Failed");
        throw new Exception("Bootloader not OK");
      }
    }
    private void SaveUrladerXE167()
    {
      _serialPort.Write(EmbeddedTools.URLDXE16);
      Thread.Sleep(100);
      Log("Upload bootstrap XE167: OK");
    }
    private void SaveFlashXE167()
    {
      byte[] buffer = new byte[1024];

      // The image is zero-padded to exactly 1024 bytes. An embedded image longer than that makes
      // Array.Copy throw.
      Array.Copy(EmbeddedTools.FL_XE167, buffer, EmbeddedTools.FL_XE167.Length);

      _serialPort.Write(buffer);
      Thread.Sleep(100);
      int retVal = _serialPort.ReadByte();
      if (retVal == 0xA5)
      {

        Log("Upload FL_XE167: OK");
      }
      else
      {
        Log("Upload FL_XE167: Failed");
        throw new Exception("FL_XE167 Not OK");
      }
    }
    private void ManDevID_XE167()
    {
      byte[] sendArray = new byte[1] { 122 };

      _serialPort.Write(sendArray);
      Thread.Sleep(50);
      // Reply layout: two manufacturer ID bytes, then two device ID bytes.
      byte[] readArray = _serialPort.Read(4);
      // The {0,2:X} format pads with a space, not a zero, so bytes 0x01 and 0x38 log as " 138".
      Log(string.Format("Manufacture id : {0,2:X}{1,2:X}", readArray[0], readArray[1]));
      if (readArray[0] == 0x20 && readArray[1] == 0x18)
      {
        Log("Check manufacture id: OK");
      }
      else
      {
        Log("Check manufacture id: Failed");
        throw new Exception("Manufacture ID Not OK");
      }

      Log(string.Format("Device id: {0,2:X}{1,2:X}", readArray[2], readArray[3]));
      // Exactly two device IDs are accepted: 0x0138 and 0x0100.
      if ((readArray[2] == 0x01 && readArray[3] == 0x38) || (readArray[2] == 0x01 && readArray[3] == 0x00))
      {
        Log("Check device id: OK");
      }
      else
      {
        Log("Check device id: Failed");
        throw new Exception("Device id not OK");
      }
      Thread.Sleep(100);
    }
    private void ClearFlashXE167()
    {
      byte[] sendArray = new byte[1] { 92 };
      _serialPort.Write(sendArray);

      int retVal = _serialPort.ReadByte();

      if (retVal == 0xAA)
      {
        Log("Clear flash: OK");
      }
      else
      {
        Log("Clear flash: Failed");
        throw new Exception("Fail, Flash NOT cleared");
      }
      Thread.Sleep(100);
    }
    private void SaveDataXE167(byte[] bin, UInt32 maxUsedAddr)
    {
      UInt32 startAddr = 0xC00000;

      // The block count for the log is rounded up: maxUsedAddr 0xC00180 gives 384 bytes, so 3
      // blocks.
      UInt32 totalblocks = (UInt32)Math.Ceiling((maxUsedAddr - startAddr) / 128.0);

      UInt32 blockNr = 0;

      Log("");

      // The last block may run past maxUsedAddr. Those extra bytes come from the zero-filled image
      // H86ToBin returns.
      for (UInt32 ixaddr = startAddr; ixaddr < maxUsedAddr; ixaddr += 128)
      {
        blockNr++;
        if (WriteDataBlockXE167(ixaddr, bin))
        {
          // Progress uses integer math over 0 to 50: with 3 blocks it reports 16, 33, then 50.
          UpdateLog("Sending block " + blockNr + " of " + totalblocks + ": OK", (int)(blockNr * 50 / totalblocks));
        }
        else
        {
          UpdateLog("Sending block " + blockNr + " of " + totalblocks + ": Failed", 0);
          throw new Exception("Failed to send block " + blockNr);
        }
      }
    }
    private void readBack(byte[] bin, UInt32 maxUsedAddr)
    {
      UInt32 startAddr = 0xC00000;

      UInt32 totalblocks = (UInt32)Math.Ceiling((maxUsedAddr - startAddr) / 128.0);

      UInt32 blockNr = 0;

      // The verify phase opens at 50, where the write phase ended.
      Log("", 50);

      for (UInt32 ixaddr = startAddr; ixaddr < maxUsedAddr; ixaddr += 128)
      {
        blockNr++;
        byte[] read = ReadDataBlockXE167(ixaddr);
        for (int i = 0; i < 128; i++)
        {
          // Every byte read back must equal the image byte at the same address. The first mismatch
          // logs progress 0 and aborts the update.
          if (read[i] != bin[ixaddr + i])
          {
            UpdateLog("Verifying block " + blockNr + " of " + totalblocks + ": Failed", 0);
            throw new Exception("Verifying block " + blockNr + ": Failed");
          }
        }

        UpdateLog("Verifying block " + blockNr + " of " + totalblocks + ": OK", (int)(blockNr * 50 / totalblocks) + 50);
      }
    }
    private bool WriteDataBlockXE167(UInt32 address, byte[] bin)
    {
      UInt32 offsetAddr = 0xC00000;
      Byte[] dataArray = new byte[132];
      UInt16 chksum = 0;

      // The frame is two offset bytes relative to 0xC00000, 128 data bytes, then two checksum
      // bytes. The offset uses BitConverter's byte order, low byte first on little-endian hosts,
      // and only its low 16 bits are sent.
      Array.Copy(BitConverter.GetBytes(address - offsetAddr), 0, dataArray, 0, 2);
      for (int i = 0; i < 128; i += 2)
      {
        dataArray[i + 2] = bin[address + i];
        dataArray[i + 1 + 2] = bin[address + i + 1];

        int tmp = bin[address + i + 1] << 8;
        tmp |= bin[address + i];

        // The checksum is the sum of little-endian 16-bit words, wrapping at 65536. Example: bytes
        // 01 02 03 04 add 0x0201 and 0x0403 to give 0x0604.
        chksum += (UInt16)tmp;
      }
      Array.Copy(BitConverter.GetBytes(chksum), 0, dataArray, 130, 2);

      byte[] send = { 0x3E };      //Send block data code
      _serialPort.Write(send);
      Thread.Sleep(2);
      _serialPort.Write(dataArray);

      // Only 0xAA counts as success. Any other byte returns false, and SaveDataXE167 then logs and
      // throws.
      int res = _serialPort.ReadByte();
      return (res == 0xAA);

    }
    private byte[] ReadDataBlockXE167(UInt32 address)
    {
      byte[] buffer;
      byte[] chks;

      byte[] sendData = { 0x7D }; //Read block data code
      byte[] addrArray = new byte[4];

      _serialPort.Write(sendData);
      Thread.Sleep(2);

      // Unlike the write frame, the read request sends the full absolute address as four bytes,
      // low 16-bit word first.
      Array.Copy(BitConverter.GetBytes((UInt16)(address)), 0, addrArray, 0, 2);
      Array.Copy(BitConverter.GetBytes((UInt16)(address >> 16)), 0, addrArray, 2, 2);

      _serialPort.Write(addrArray);

      buffer = _serialPort.Read(128);
      chks = _serialPort.Read(2);

      UInt16 chksOut = BitConverter.ToUInt16(chks, 0);
      UInt16 chksIn = 0;
      // This recomputes the word sum WriteDataBlockXE167 uses and compares it with the two
      // trailing bytes. A transfer error therefore throws here, before readBack compares contents.
      for (int i = 0; i < buffer.Length; i += 2)
      {
        int tmp = (buffer[i + 1] << 8);
        tmp |= buffer[i];
        chksIn += (UInt16)tmp;
      }

      if (chksOut != chksIn)
      {
        Log("Checksum failure");
        throw new Exception("Checksum failure");
      }

      return buffer;
    }
    public void Update(byte[] firmware)
    {

      try
      {
        Log("Begin update Safe-µC");

        // The port is opened before the hex conversion, so a bad firmware file still reaches the
        // finally block that closes it.
        _serialPort.Open();

        UInt32 maximumAddr = 0;
        byte[] safeucbin = HexFileHelper.H86ToBin(firmware, out maximumAddr);

        // Any exception skips the remaining steps. The flash is cleared before the block writes,
        // and the read-back runs last over the same address range.
        StartBootloader();
        SaveUrladerXE167();
        SaveFlashXE167();
        ManDevID_XE167();
        ClearFlashXE167();
        SaveDataXE167(safeucbin, maximumAddr);
        readBack(safeucbin, maximumAddr);
        Log("Update Safe-µC done", 100);
      }
      finally
      {
        if (_serialPort.IsOpen)
          _serialPort.Close();
      }
    }
    /// <summary>
    /// Log and UpdateLog differ only in the third argument, false here and true there. The
    /// subscriber decides what it means. Progress defaults to 0.
    /// </summary>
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
  }
}
