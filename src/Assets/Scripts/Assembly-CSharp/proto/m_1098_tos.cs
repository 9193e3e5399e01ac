/*
 * Defines a field-less protobuf-net message that serializes to zero bytes unless its extension
 * store holds unknown fields.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_1098_tos")]
    [Serializable]
    public class m_1098_tos : IExtensible
    {
        private IExtension extensionObject;

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
