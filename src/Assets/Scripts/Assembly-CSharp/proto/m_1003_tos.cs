/*
 * Defines a protobuf-net contract with two uint fields, role_id at tag 1 and id at tag 2, plus an
 * extension store for unknown fields.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_1003_tos")]
    [Serializable]
    public class m_1003_tos : IExtensible
    {
        private uint _role_id;

        private uint _id;

        private IExtension extensionObject;

        /// <summary>
        /// TwosComplement writes the uint as a plain varint, seven bits per byte, so 300 becomes
        /// the two bytes 0xAC 0x02 and 0 becomes a single 0x00.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = "role_id", DataFormat = DataFormat.TwosComplement)]
        public uint role_id
        {
            get
            {
                return this._role_id;
            }

            set
            {
                this._role_id = value;
            }
        }

        [ProtoMember(2, IsRequired = true, Name = "id", DataFormat = DataFormat.TwosComplement)]
        public uint id
        {
            get
            {
                return this._id;
            }

            set
            {
                this._id = value;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
