namespace module.serialport
{
    /// <summary>
    /// 维码器串口指令号:盒子发来 0x0X,主机应答 0x8X
    /// </summary>
    public class SerialPortConstants
    {
        /// <summary>联网状态</summary>
        public const byte CMD0x00 = 0x00;
        /// <summary>远程参数命令</summary>
        public const byte CMD0x04 = 0x04;
        /// <summary>支付事件上报</summary>
        public const byte CMD0x05 = 0x05;
        /// <summary>按键/座位事件</summary>
        public const byte CMD0x09 = 0x09;
        public const byte CMD0x80 = 0x80;
        public const byte CMD0x84 = 0x84;
        public const byte CMD0x85 = 0x85;
        public const byte CMD0x89 = 0x89;
    }
}
