/*
 * Defines a protobuf-net contract that pairs a string code at tag 1 with a uint machine_id at tag
 * 2. Both are marked required, so the serializer emits both keys even for an empty string or a
 * zero.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_1004_tos")]
    [Serializable]
    public class m_1004_tos : IExtensible
    {
        private string _code;

        private uint _machine_id;

        private IExtension extensionObject;

        [ProtoMember(1, IsRequired = true, Name = "code", DataFormat = DataFormat.Default)]
        public string code
        {
            get
            {
                return this._code;
            }

            set
            {
                this._code = value;
            }
        }

        /// <summary>
        /// A machine_id of 0 still costs two bytes on the wire: the key 0x10 for tag 2, then the
        /// value 0x00.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = "machine_id", DataFormat = DataFormat.TwosComplement)]
        public uint machine_id
        {
            get
            {
                return this._machine_id;
            }

            set
            {
                this._machine_id = value;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
