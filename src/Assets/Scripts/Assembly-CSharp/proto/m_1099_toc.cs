/*
 * Defines a protobuf-net message, numbered 1099 by CMD, that carries a single required uint
 * error_code at tag 1.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_1099_toc")]
    [Serializable]
    public class m_1099_toc : IExtensible
    {
        public const int CMD = 1099;
        private uint _error_code;

        private IExtension extensionObject;

        /// <summary>
        /// Because the field is required, the code is written even when it is 0, so the bytes 0x08
        /// 0x00 encode a zero code rather than an empty message.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = "error_code", DataFormat = DataFormat.TwosComplement)]
        public uint error_code
        {
            get
            {
                return this._error_code;
            }

            set
            {
                this._error_code = value;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
