/*
 * A protobuf-net message with no fields of its own, so it serializes to zero bytes unless it kept
 * unknown fields; CMD is 1102.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1102_toc")]
    [System.Serializable]
    public partial class m_1102_toc: IExtensible
    {
        public const int CMD = 1102;
        private IExtension extensionObject;

        public m_1102_toc() {}

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
