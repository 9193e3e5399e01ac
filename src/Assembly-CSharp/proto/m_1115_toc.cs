/*
 * A protobuf-net message with no fields; it encodes to zero bytes unless it carries unknown fields
 * kept from an earlier decode.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1115_toc")]
    [System.Serializable]
    public partial class m_1115_toc: IExtensible
    {
        private IExtension extensionObject;

        public m_1115_toc() {}

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
