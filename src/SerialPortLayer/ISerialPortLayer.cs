namespace LorsaRex.SerialPortLayer
{
    /// <summary>
    /// A serial link to the module, over a COM port (StandardSerialPort) or an FTDI USB adapter
    /// (FTDISerialPort). Read(len) returns exactly len bytes or throws TimeoutException.
    /// </summary>
    public interface ISerialPortLayer
    {
        int BaudRate { get; set; }
        int DataBits { get; set; }
        SerialPortLayerParity Parity { get; set; }
        SerialPortLayerStopBits StopBits { get; set; }
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }

        byte[] Read(int len);
        int ReadByte();
        void Write(byte[] buffer);
        void Write(byte[] buffer, int offset, int count);

        void Open();
        void Close();
        bool IsOpen { get; }
    }
}
