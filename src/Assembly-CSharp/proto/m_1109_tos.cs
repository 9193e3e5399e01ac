/*
 * A protobuf-net message with no fields, so it encodes as zero bytes unless unknown fields were
 * kept from decoding.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1109_tos")]
    [System.Serializable]
    public partial class m_1109_tos: IExtensible
    {
        private IExtension extensionObject;

        public m_1109_tos() {}

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
