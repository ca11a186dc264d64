/*
 * Each Write appends bytes to _in and then runs the handler chosen by BaudRate in a loop. The loop
 * stops when the input is empty or its head is incomplete. Answers are queued in _out, and Read
 * drains them in order. The Safe-µC side moves through _safeState; the Sub-µC side keeps a byte
 * address in _subAddress that each block write or read advances. Open and Close only flip IsOpen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorsaRex.SerialPortLayer;

namespace LorsaRex.Tests
{
    /// <summary>
    /// The module at the other end of the link. At 57600 baud the Sub-µC's bootloader answers,
    /// at any other rate the Safe-µC's bootstrap loader. It answers from what was written to it; a
    /// read with nothing to answer throws TimeoutException, as a real port does. The public fields
    /// make it answer wrong for the error tests.
    /// </summary>
    class SimulatedModule : ISerialPortLayer
    {
        /// <summary>
        /// The read command subtracts this from its address to index SafeUCFlash; UpdaterTests
        /// compare the image from this offset.
        /// </summary>
        public const int SafeUCStart = 0xC00000;

        public byte[] SubUCFlash = new byte[0x20000];
        public byte[] SafeUCFlash = new byte[0x10000];
        /// <summary>
        /// Set only by the erase command '\\'.
        /// </summary>
        public bool SafeUCErased;

        /// <summary>
        /// When true, written bytes pile up unanswered and every Read times out.
        /// </summary>
        public bool Silent;
        public string SoftwareId = "AVRBOOT";
        public byte HardwareRevision = 0;
        public int BlockSize = 256;
        /// <summary>
        /// -1 matches no address, so no byte is flipped by default.
        /// </summary>
        public int CorruptReadAt = -1;
        /// <summary>
        /// Answer to the first byte whatever it is; tests set 0x00 to get "Bootloader not OK".
        /// </summary>
        public byte BootloaderAnswer = 0xD5;
        /// <summary>
        /// Returned for 'z'; tests change the second or fourth byte to trigger the manufacturer or
        /// device failure.
        /// </summary>
        public byte[] ManDevId = { 0x20, 0x18, 0x01, 0x38 };
        /// <summary>
        /// Added to the sum of every block read back from the Safe-µC.
        /// </summary>
        public int ReadSumError = 0;

        private List<byte> _in = new List<byte>();
        private Queue<byte> _out = new Queue<byte>();
        // Safe-µC: 0 waits for the zero byte, 1 for URLDXE16, 2 for the FL_XE167 frame, 3 runs
        // commands, -1 hangs after a wrong upload.
        private int _safeState;
        private int _subAddress;

        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public SerialPortLayerParity Parity { get; set; }
        public SerialPortLayerStopBits StopBits { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public bool IsOpen { get; private set; }

        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; }

        public byte[] Read(int len)
        {
            // A short queue throws before anything is dequeued, so the answer bytes stay queued.
            if (!IsOpen || _out.Count < len)
                throw new TimeoutException();
            return Enumerable.Range(0, len).Select(i => _out.Dequeue()).ToArray();
        }

        public int ReadByte()
        {
            return Read(1)[0];
        }

        public void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!IsOpen)
                throw new InvalidOperationException("The port is closed.");
            _in.AddRange(buffer.Skip(offset).Take(count));
            // A handler returns false to wait for more bytes, so a command may arrive over several
            // Writes.
            while (!Silent && _in.Count > 0 && (BaudRate == 57600 ? SubUCCommand() : SafeUCCommand()))
            {
            }
        }

        /// <summary>
        /// Runs the command at the head of the input and returns true, or false while it is incomplete.
        /// </summary>
        private bool SubUCCommand()
        {
            // Bytes 1 and 2 form a big-endian size; 0x01 0x00 gives 256. Only 'A', 'B' and 'g' use
            // it.
            int size = _in.Count >= 3 ? (_in[1] << 8) | _in[2] : 0;
            switch ((char)_in[0])
            {
                case 'S': Answer(1, Encoding.ASCII.GetBytes(SoftwareId)); return true;
                case 'h': Answer(1, HardwareRevision); return true;
                case 'P':
                case 'L': Answer(1, (byte)'\r'); return true;
                case 'b': Answer(1, (byte)'Y', (byte)(BlockSize >> 8), (byte)BlockSize); return true;
                case 'A':
                    if (_in.Count < 3) return false;
                    // The size field holds a word address, so 0x0080 sets byte address 0x100.
                    _subAddress = size * 2;
                    Answer(3, (byte)'\r');
                    return true;
                case 'B':
                    // Layout: 'B', size high, size low, one byte that is not looked at, then size
                    // data bytes.
                    if (_in.Count < 4 + size) return false;
                    _in.CopyTo(4, SubUCFlash, _subAddress, size);
                    _subAddress += size;
                    Answer(4 + size, (byte)'\r');
                    return true;
                case 'g':
                    if (_in.Count < 4) return false;
                    byte[] block = SubUCFlash.Skip(_subAddress).Take(size).ToArray();
                    // With 256-byte blocks and CorruptReadAt 260, the second block (256..511) is
                    // returned with byte 4 inverted.
                    if (CorruptReadAt >= _subAddress && CorruptReadAt < _subAddress + size)
                        block[CorruptReadAt - _subAddress] ^= 0xFF;
                    _subAddress += size;
                    Answer(4, block);
                    return true;
                // Any unknown byte is consumed alone and answered with '?'.
                default: Answer(1, (byte)'?'); return true;
            }
        }

        private bool SafeUCCommand()
        {
            switch (_safeState)
            {
                // After a wrong upload all input is dropped and nothing is answered, so reads time
                // out.
                case -1: _in.Clear(); return false;
                case 0:
                    // Only a first byte of 0x00 leads on; anything else hangs, but
                    // BootloaderAnswer is sent either way.
                    _safeState = _in[0] == 0x00 ? 1 : -1;
                    Answer(1, BootloaderAnswer);
                    return true;
                case 1: return Upload(EmbeddedTools.URLDXE16, 2);
                case 2:
                    // FL_XE167 padded with zeros to 1024 bytes must arrive in full; once it is
                    // accepted, an extra 0xA5 follows.
                    byte[] frame = new byte[1024];
                    EmbeddedTools.FL_XE167.CopyTo(frame, 0);
                    if (!Upload(frame, 3)) return false;
                    _out.Enqueue(0xA5);
                    return true;
            }
            switch (_in[0])
            {
                case (byte)'z': Answer(1, ManDevId); return true;
                case (byte)'\\':
                    SafeUCFlash = Enumerable.Repeat((byte)0xFF, SafeUCFlash.Length).ToArray();
                    SafeUCErased = true;
                    Answer(1, 0xAA);
                    return true;
                case 0x3E:
                    // 133 bytes: command, 16-bit little-endian offset, 128 data bytes, 16-bit sum
                    // low byte first. Data is stored only if the sum matches, and the answer is
                    // 0xAA on a match or 0x55 otherwise.
                    if (_in.Count < 133) return false;
                    byte[] data = _in.Skip(3).Take(128).ToArray();
                    bool sumOk = WordSum(data) == (_in[131] | (_in[132] << 8));
                    if (sumOk)
                        data.CopyTo(SafeUCFlash, _in[1] | (_in[2] << 8));
                    Answer(133, (byte)(sumOk ? 0xAA : 0x55));
                    return true;
                case 0x7D:
                    if (_in.Count < 5) return false;
                    // 32-bit little-endian address; 0xC00080 reads SafeUCFlash from 0x80. The
                    // reply is 128 bytes plus the sum, low byte first.
                    int address = (_in[1] | (_in[2] << 8) | (_in[3] << 16) | (_in[4] << 24)) - SafeUCStart;
                    byte[] block = SafeUCFlash.Skip(address).Take(128).ToArray();
                    int sum = WordSum(block) + ReadSumError;
                    Answer(5, block.Concat(new[] { (byte)sum, (byte)(sum >> 8) }).ToArray());
                    return true;
                // Unknown bytes are consumed one at a time with no answer.
                default: Answer(1); return true;
            }
        }

        /// <summary>
        /// Takes an upload of the loader; anything other than the expected bytes hangs the chip.
        /// </summary>
        private bool Upload(byte[] expected, int nextState)
        {
            if (_in.Count < expected.Length) return false;
            // A mismatch sets -1; the bytes are still removed, and the next Write hits the hang
            // state.
            _safeState = _in.Take(expected.Length).SequenceEqual(expected) ? nextState : -1;
            Answer(expected.Length);
            return _safeState != -1;
        }

        /// <summary>
        /// Sums little-endian 16-bit words modulo 0x10000; bytes 01 02 03 04 give 0x0201 + 0x0403 =
        /// 0x0604.
        /// </summary>
        private static int WordSum(byte[] data)
        {
            int sum = 0;
            for (int i = 0; i < data.Length; i += 2)
                sum += data[i] | (data[i + 1] << 8);
            return sum & 0xFFFF;
        }

        /// <summary>
        /// Drops the first taken input bytes, then queues the reply.
        /// </summary>
        private void Answer(int taken, params byte[] answer)
        {
            _in.RemoveRange(0, taken);
            foreach (byte b in answer)
                _out.Enqueue(b);
        }
    }
}
