/*
 * Stop-bit choices for a port; FTDISerialPort sends None as one.
 */
namespace LorsaRex.SerialPortLayer
{
    public enum SerialPortLayerStopBits
    {
        None,
        One,
        OnePointFive,
        Two
    }
}
