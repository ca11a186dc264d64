namespace LorsaRex.SerialPortLayer
{
    /// <summary>
    /// The members stand in the order of the D2XX parity codes 0-4, so FTDISerialPort hands the
    /// value on as it is.
    /// </summary>
    public enum SerialPortLayerParity
    {
        None,
        Odd,
        Even,
        Mark,
        Space
    }
}
