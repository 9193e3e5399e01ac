/*
 * Defines a protobuf-net contract with two string fields, machine_code at tag 1 and machine_num at
 * tag 2, each written as length-prefixed UTF-8. Unlike m_1002_toc, it declares no CMD constant.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_1002_tos")]
    [Serializable]
    public class m_1002_tos : IExtensible
    {
        private string _machine_code;

        private string _machine_num;

        private IExtension extensionObject;

        /// <summary>
        /// IsRequired tells the serializer to write this field even when it holds the default, so
        /// the key is present on every message.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = "machine_code", DataFormat = DataFormat.Default)]
        public string machine_code
        {
            get
            {
                return this._machine_code;
            }

            set
            {
                this._machine_code = value;
            }
        }

        [ProtoMember(2, IsRequired = true, Name = "machine_num", DataFormat = DataFormat.Default)]
        public string machine_num
        {
            get
            {
                return this._machine_num;
            }

            set
            {
                this._machine_num = value;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
