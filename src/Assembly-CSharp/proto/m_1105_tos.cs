/*
 * A protobuf-net message with a single required uint named type at tag 1.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1105_tos")]
    [System.Serializable]
    public partial class m_1105_tos: IExtensible
    {
        private uint _type;

        private IExtension extensionObject;

        public m_1105_tos() {}

        /// <summary>
        /// Written even when 0 because it is required; the varint form keeps values from 0 to 127
        /// at one byte.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        public uint type
        {
            get { return _type;}
            set {_type = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
