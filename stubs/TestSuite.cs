// Stand-in for the TestSuite library (TestSuite.Devices.*), which can't be had here. It holds only
// what step 7 calls: a protocol port that asks the module for its device id and serial number. The
// frame is this stand-in's own: STX (0x02), the length of the body, the body, and the low byte of
// the sum of length and body. A module that does not answer within 1 s throws TimeoutException.
using System;
using System.IO;
using System.Text;
using LorsaRex.SerialPortLayer;
using TestSuite.Devices.MMS.GeneralCmd;

namespace TestSuite.Devices.MMS.Protokoll2_0
{
    public class ProtokollPort_2_0
    {
        public enum PortTypeEmun
        {
            rs232
        }

        private const byte STX = 0x02;
        private ISerialPortLayer _port;

        public ProtokollPort_2_0(ISerialPortLayer port, PortTypeEmun portType)
        {
            _port = port;
        }

        /// <summary>
        /// Opens the port, sends the command, reads and checks the reply, and closes the port again.
        /// </summary>
        public T execGroupV1<T>(GetDeviceIdCmd cmd) where T : GetDeviceIdData, new()
        {
            _port.ReadTimeout = 1000;
            _port.Open();
            try
            {
                byte[] frame = new byte[cmd.Body.Length + 3];
                frame[0] = STX;
                frame[1] = (byte)cmd.Body.Length;
                Array.Copy(cmd.Body, 0, frame, 2, cmd.Body.Length);
                frame[frame.Length - 1] = Checksum(cmd.Body);
                _port.Write(frame);

                byte[] head = _port.Read(2);
                byte[] body = _port.Read(head[1]);
                byte checksum = _port.Read(1)[0];
                if (head[0] != STX || checksum != Checksum(body) || body.Length == 0 || body[0] != cmd.Body[0])
                {
                    throw new IOException("Invalid reply from the module");
                }
                T data = new T();
                data.SetBody(body);
                return data;
            }
            finally
            {
                if (_port.IsOpen)
                    _port.Close();
            }
        }

        private static byte Checksum(byte[] body)
        {
            int sum = body.Length;
            foreach (byte b in body)
                sum += b;
            return (byte)sum;
        }
    }
}

namespace TestSuite.Devices.MMS.GeneralCmd
{
    public class GetDeviceIdCmd
    {
        public const byte CMD_GET_DEVICE_ID = 0x01;

        public GetDeviceIdCmd(byte address, byte channel)
        {
            Body = new byte[] { CMD_GET_DEVICE_ID, address, channel };
        }

        public byte[] Body { get; private set; }
    }

    /// <summary>
    /// The reply body: the command byte, then the serial number in ASCII.
    /// </summary>
    public class GetDeviceIdData
    {
        public string SerialNumber { get; private set; }

        internal void SetBody(byte[] body)
        {
            SerialNumber = Encoding.ASCII.GetString(body, 1, body.Length - 1);
        }
    }
}
