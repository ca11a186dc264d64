/*
 * Adapts System.IO.Ports.SerialPort to the ISerialPortLayer interface, so the wizard can build
 * either this port or an FTDISerialPort and hand both to the same protocol and updater code. Baud
 * rate, data bits and timeouts pass straight through to the wrapped port. Parity and stop bits are
 * translated case by case between the two enum families in both directions. Open must be called
 * before any Read or Write, and Read blocks until the full requested count has arrived.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace LorsaRex.SerialPortLayer
{
    public class StandardSerialPort : ISerialPortLayer
    {
        /// <summary>
        /// The wrapped port. It is created once in the constructor and never replaced, so every
        /// member acts on the same instance.
        /// </summary>
        private SerialPort stdPort;

        public StandardSerialPort(String portName)
        {
            stdPort = new SerialPort(portName);
            stdPort.ReceivedBytesThreshold = 1;
        }

        public int BaudRate
        {
            get
            {
                return stdPort.BaudRate;
            }
            set
            {
                stdPort.BaudRate = value;
            }
        }

        public int DataBits
        {
            get
            {
                return stdPort.DataBits;
            }
            set
            {
                stdPort.DataBits = value;
            }
        }

        public SerialPortLayerParity Parity
        {
            get
            {
                // Each System.IO.Ports value maps to the layer value of the same name; anything
                // outside the five cases reads back as None.
                switch (stdPort.Parity)
                {
                    case System.IO.Ports.Parity.Even: return SerialPortLayerParity.Even;
                    case System.IO.Ports.Parity.Mark: return SerialPortLayerParity.Mark;
                    case System.IO.Ports.Parity.None: return SerialPortLayerParity.None;
                    case System.IO.Ports.Parity.Odd: return SerialPortLayerParity.Odd;
                    case System.IO.Ports.Parity.Space: return SerialPortLayerParity.Space;
                    default: return SerialPortLayerParity.None;
                }

            }
            set
            {
                // An unrecognised layer value hits the default branch and leaves the port's parity
                // unchanged without raising an error.
                switch (value)
                {
                    case SerialPortLayerParity.Even: stdPort.Parity = System.IO.Ports.Parity.Even; break;
                    case SerialPortLayerParity.Mark: stdPort.Parity = System.IO.Ports.Parity.Mark; break;
                    case SerialPortLayerParity.None: stdPort.Parity = System.IO.Ports.Parity.None; break;
                    case SerialPortLayerParity.Odd: stdPort.Parity = System.IO.Ports.Parity.Odd; break;
                    case SerialPortLayerParity.Space: stdPort.Parity = System.IO.Ports.Parity.Space; break;
                    default: break;
                }
            }
        }

        public SerialPortLayerStopBits StopBits
        {
            get
            {
                // Same name-for-name mapping as Parity; an unknown port value reads back as None.
                switch (stdPort.StopBits)
                {
                    case System.IO.Ports.StopBits.None: return SerialPortLayerStopBits.None;
                    case System.IO.Ports.StopBits.One: return SerialPortLayerStopBits.One;
                    case System.IO.Ports.StopBits.OnePointFive: return SerialPortLayerStopBits.OnePointFive;
                    case System.IO.Ports.StopBits.Two: return SerialPortLayerStopBits.Two;
                    default: return SerialPortLayerStopBits.None;
                }
            }
            set
            {
                // An unrecognised layer value is ignored, and the port keeps its current stop
                // bits.
                switch (value)
                {
                    case SerialPortLayerStopBits.None: stdPort.StopBits = System.IO.Ports.StopBits.None; break;
                    case SerialPortLayerStopBits.One: stdPort.StopBits = System.IO.Ports.StopBits.One; break;
                    case SerialPortLayerStopBits.OnePointFive: stdPort.StopBits = System.IO.Ports.StopBits.OnePointFive; break;
                    case SerialPortLayerStopBits.Two: stdPort.StopBits = System.IO.Ports.StopBits.Two; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Value is in milliseconds and applies to Read and ReadByte; SerialPort throws
        /// TimeoutException when a read waits longer.
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                return stdPort.ReadTimeout;
            }
            set
            {
                stdPort.ReadTimeout = value;
            }
        }

        public int WriteTimeout
        {
            get
            {
                return stdPort.WriteTimeout;
            }
            set
            {
                stdPort.WriteTimeout = value;
            }
        }

        /// <summary>
        /// SerialPort.Read may return fewer bytes than asked, so the loop keeps reading into the
        /// rest of the buffer. For example, with len 10 a first call returning 4 moves offset to 4,
        /// and the next call asks for 6. Every call is bounded by ReadTimeout, so a stalled device
        /// ends in TimeoutException instead of a partly filled buffer. With len 0 the loop never
        /// runs and an empty array comes back.
        /// </summary>
        public byte[] Read(int len)
        {
            var buf = new byte[len];
            int offset = 0;
            while (offset < len)
                offset += stdPort.Read(buf, offset, buf.Length - offset);
            return buf;
        }

        public int ReadByte()
        {
            return stdPort.ReadByte();
        }

        /// <summary>
        /// Sends the whole array, from index 0 through buffer.Length.
        /// </summary>
        public void Write(byte[] buffer)
        {
            stdPort.Write(buffer, 0, buffer.Length);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            stdPort.Write(buffer, offset, count);
        }

        public void Open()
        {
            stdPort.Open();
        }

        public void Close()
        {
            stdPort.Close();
        }

        public bool IsOpen
        {
            get { return stdPort.IsOpen; }
        }

        /// <summary>
        /// Returns the names in GetPortNames order, unsorted.
        /// </summary>
        public static List<string> ListAllPorts()
        {
            // The system is queried again and a new list is built on every call, so ports added or
            // removed since the last call are reflected.
            return SerialPort.GetPortNames().ToList();
        }
    }
}
