/*
 * Defines a protobuf-net message with no fields, numbered 1098 by CMD; the only content it keeps
 * is unknown fields received on the wire, held in the extension store.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_1098_toc")]
    [Serializable]
    public class m_1098_toc : IExtensible
    {
        public const int CMD = 1098;
        private IExtension extensionObject;

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
