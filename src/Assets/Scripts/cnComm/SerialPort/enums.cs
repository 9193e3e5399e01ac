/*
 * Enums for serial-port configuration, covering parity, flow control and stop bits.
 */
namespace cnComm
{
    /// <summary>
    /// SerialPort的校验常量.
    /// </summary>
    public enum Parity
    {
        /// <summary>
        /// Each value is set explicitly, so an integer cast maps straight onto a member, and 0 is
        /// None in all three enums.
        /// </summary>
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4,
    }

    /// <summary>
    /// SerialPort的数据流控制常量.
    /// </summary>
    public enum Handshake
    {
        None = 0,
        XOnXOff = 1,
        RequestToSend = 2,
        RequestToSendXOnXOff = 3,
    }

    /// <summary>
    /// SerialPort的停止位常量.
    /// </summary>
    public enum StopBits
    {
        None = 0,
        One = 1,
        Two = 2,
        OnePointFive = 3,
    }
}
