/*
 * Wraps the D2XX entry points behind the serial-port interface. Open gets a handle from FT_OpenEx
 * and then calls ApplySettings, which writes baud rate, frame format and timeouts in one pass.
 * Read, Write and Close use that handle, and IsOpen depends only on whether it is non-zero. Each
 * property setter stores its value and calls ApplySettings, which returns at once while no handle
 * exists. Every native status goes through Check, which turns anything but FT_OK into an
 * IOException naming the call. ListAllPorts is static and needs no instance or open port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LorsaRex.SerialPortLayer
{
    /// <summary>
    /// Adapts an FTDI USB adapter to ISerialPortLayer through FTDI's D2XX driver (ftd2xx.dll). The
    /// port name is the device's serial number. Settings made while the port is closed are kept and
    /// applied when Open opens the device; while it is open they are applied at once. A failing
    /// D2XX call throws IOException; a missing driver throws DllNotFoundException.
    /// </summary>
    public class FTDISerialPort : ISerialPortLayer
    {
        /// <summary>
        /// D2XX status for success; Check treats every other value as a failure.
        /// </summary>
        private const uint FT_OK = 0;
        /// <summary>
        /// Tells FT_OpenEx that its string argument is a serial number, the same form ListAllPorts
        /// returns.
        /// </summary>
        private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        /// <summary>
        /// D2XX stop-bit codes that ApplySettings picks from the SerialPortLayerStopBits value.
        /// </summary>
        private const byte FT_STOP_BITS_1 = 0;
        private const byte FT_STOP_BITS_1_5 = 1;
        private const byte FT_STOP_BITS_2 = 2;

        /// <summary>
        /// DllImport binds on first call, so the first call into a missing ftd2xx.dll throws
        /// DllNotFoundException; MainWindow relies on this around ListAllPorts.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        private static extern uint FT_CreateDeviceInfoList(out uint numDevs);
        [DllImport("ftd2xx.dll")]
        private static extern uint FT_GetDeviceInfoDetail(uint index, out uint flags, out uint type, out uint id,
            out uint locId, byte[] serialNumber, byte[] description, out IntPtr handle);
        /// <summary>
        /// With no CharSet given, the serial number string is marshalled as ANSI.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        private static extern uint FT_OpenEx(string serialNumber, uint flags, out IntPtr handle);
        [DllImport("ftd2xx.dll")]
        private static extern uint FT_Close(IntPtr handle);
        [DllImport("ftd2xx.dll")]
        private static extern uint FT_SetBaudRate(IntPtr handle, uint baudRate);
        [DllImport("ftd2xx.dll")]
        private static extern uint FT_SetDataCharacteristics(IntPtr handle, byte wordLength, byte stopBits, byte parity);
        [DllImport("ftd2xx.dll")]
        private static extern uint FT_SetTimeouts(IntPtr handle, uint readTimeout, uint writeTimeout);
        [DllImport("ftd2xx.dll")]
        private static extern uint FT_Read(IntPtr handle, byte[] buffer, uint bytesToRead, out uint bytesReturned);
        [DllImport("ftd2xx.dll")]
        private static extern uint FT_Write(IntPtr handle, byte[] buffer, uint bytesToWrite, out uint bytesWritten);

        /// <summary>
        /// Not checked until Open passes it to FT_OpenEx.
        /// </summary>
        private String _serialNumber;
        /// <summary>
        /// Zero means closed; IsOpen and the early return in ApplySettings go by this value alone.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;
        /// <summary>
        /// Defaults give 9600 baud, 8 data bits, no parity and one stop bit if nothing is set
        /// before Open.
        /// </summary>
        private int _baudRate = 9600;
        private int _dataBits = 8;
        private SerialPortLayerParity _parity = SerialPortLayerParity.None;
        private SerialPortLayerStopBits _stopBits = SerialPortLayerStopBits.One;
        // -1 waits forever, as SerialPort.InfiniteTimeout does.
        private int _readTimeout = -1;
        private int _writeTimeout = -1;

        /// <summary>
        /// Stores the name only; no driver call is made until Open.
        /// </summary>
        public FTDISerialPort(String serialNumber)
        {
            _serialNumber = serialNumber;
        }

        public int BaudRate
        {
            get
            {
                return _baudRate;
            }
            set
            {
                _baudRate = value;
                // Every setter resends the full set of settings, not just the changed one.
                ApplySettings();
            }
        }

        public int DataBits
        {
            get
            {
                return _dataBits;
            }
            set
            {
                _dataBits = value;
                ApplySettings();
            }
        }

        public SerialPortLayerParity Parity
        {
            get
            {
                return _parity;
            }
            set
            {
                _parity = value;
                ApplySettings();
            }
        }

        public SerialPortLayerStopBits StopBits
        {
            get
            {
                return _stopBits;
            }
            set
            {
                _stopBits = value;
                ApplySettings();
            }
        }

        public int ReadTimeout
        {
            get
            {
                return _readTimeout;
            }
            set
            {
                _readTimeout = value;
                ApplySettings();
            }
        }

        public int WriteTimeout
        {
            get
            {
                return _writeTimeout;
            }
            set
            {
                _writeTimeout = value;
                ApplySettings();
            }
        }

        /// <summary>
        /// Returns exactly len bytes. FT_Read gives back fewer bytes when ReadTimeout expires; then a
        /// TimeoutException is thrown and the bytes read so far are lost.
        /// </summary>
        public byte[] Read(int len)
        {
            var buf = new byte[len];
            uint bytesReturned;
            // A non-OK status throws IOException before the byte count is looked at.
            Check(FT_Read(_handle, buf, (uint)len, out bytesReturned), "FT_Read");
            if (bytesReturned < len)
                throw new TimeoutException("The operation has timed out.");
            return buf;
        }

        public int ReadByte()
        {
            // The result is always 0..255, never -1, because a read that returns no byte throws.
            return Read(1)[0];
        }

        public void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            // FT_Write takes the start of an array, so the slice is copied out first; a bad offset
            // or count makes Array.Copy throw before the driver is called.
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            uint bytesWritten;
            Check(FT_Write(_handle, data, (uint)count, out bytesWritten), "FT_Write");
            // A short write means WriteTimeout expired before all bytes were sent.
            if (bytesWritten < count)
                throw new TimeoutException("The operation has timed out.");
        }

        public void Open()
        {
            // FT_OpenEx writes the handle straight into _handle. ApplySettings then sends the
            // stored settings. If one of those calls throws, the handle stays set and IsOpen stays
            // true.
            Check(FT_OpenEx(_serialNumber, FT_OPEN_BY_SERIAL_NUMBER, out _handle), "FT_OpenEx");
            ApplySettings();
        }

        public void Close()
        {
            // The handle is cleared before FT_Close, so IsOpen reads false even when FT_Close
            // throws.
            IntPtr handle = _handle;
            _handle = IntPtr.Zero;
            Check(FT_Close(handle), "FT_Close");
        }

        public bool IsOpen
        {
            get { return _handle != IntPtr.Zero; }
        }

        /// <summary>
        /// Returns the serial numbers of the attached FTDI devices, in the driver's order.
        /// </summary>
        public static List<string> ListAllPorts()
        {
            uint numDevs;
            // FT_CreateDeviceInfoList builds the driver's device list and returns its size.
            // FT_GetDeviceInfoDetail indexes into that list, so this call must come first.
            Check(FT_CreateDeviceInfoList(out numDevs), "FT_CreateDeviceInfoList");
            List<string> ports = new List<string>();
            for (uint i = 0; i < numDevs; i++)
            {
                uint flags, type, id, locId;
                IntPtr handle;
                byte[] serialNumber = new byte[16];
                byte[] description = new byte[64];
                Check(FT_GetDeviceInfoDetail(i, out flags, out type, out id, out locId, serialNumber, description, out handle), "FT_GetDeviceInfoDetail");
                // The buffer is zero-padded, so TrimEnd drops the padding; for example, bytes 'A'
                // '1' followed by 14 zeros give "A1".
                ports.Add(Encoding.ASCII.GetString(serialNumber).TrimEnd('\0'));
            }
            return ports;
        }

        private void ApplySettings()
        {
            // While closed, settings are only stored; Open applies them later.
            if (!IsOpen)
                return;

            // D2XX knows one, one and a half and two stop bits; anything else is sent as one.
            byte stopBits;
            switch (_stopBits)
            {
                case SerialPortLayerStopBits.OnePointFive: stopBits = FT_STOP_BITS_1_5; break;
                case SerialPortLayerStopBits.Two: stopBits = FT_STOP_BITS_2; break;
                // None also lands here and is sent as one stop bit.
                default: stopBits = FT_STOP_BITS_1; break;
            }
            Check(FT_SetBaudRate(_handle, (uint)_baudRate), "FT_SetBaudRate");
            // The parity byte is the enum's ordinal, and the data bits are cast to one byte, so a
            // value of 8 is sent as 8.
            Check(FT_SetDataCharacteristics(_handle, (byte)_dataBits, stopBits, (byte)_parity), "FT_SetDataCharacteristics");
            // A D2XX timeout of 0 waits forever.
            Check(FT_SetTimeouts(_handle, (uint)Math.Max(_readTimeout, 0), (uint)Math.Max(_writeTimeout, 0)), "FT_SetTimeouts");
        }

        /// <summary>
        /// The message carries the call name and the raw number, for example "FT_Write failed with
        /// FT_STATUS 4".
        /// </summary>
        private static void Check(uint status, String call)
        {
            if (status != FT_OK)
                throw new IOException(call + " failed with FT_STATUS " + status);
        }
    }
}
