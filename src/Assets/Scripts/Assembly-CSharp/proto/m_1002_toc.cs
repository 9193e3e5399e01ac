/*
 * Defines the protobuf-net contract for message 1002. Field 1 carries a nested p_role_info and
 * field 2 a uint id, and both are read and written through the properties below. Fields the
 * contract does not know are held in the extension store, so a received copy can be re-serialized
 * without losing them.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_1002_toc")]
    [Serializable]
    public class m_1002_toc : IExtensible
    {
        public const int CMD = 1002;
        private p_role_info _info;

        private uint _id;

        private IExtension extensionObject;

        [ProtoMember(1, IsRequired = true, Name = "info", DataFormat = DataFormat.Default)]
        public p_role_info info
        {
            get
            {
                return this._info;
            }

            set
            {
                this._info = value;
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
