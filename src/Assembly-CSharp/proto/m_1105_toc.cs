/*
 * A protobuf-net message with one required string, info, at tag 1; CMD is 1105.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1105_toc")]
    [System.Serializable]
    public partial class m_1105_toc: IExtensible
    {
        public const int CMD = 1105;
        /// <summary>
        /// Null until set or decoded; on the wire the string is UTF-8 prefixed by its byte length,
        /// so "ab" takes four bytes with its tag.
        /// </summary>
        private string _info;

        private IExtension extensionObject;

        public m_1105_toc() {}

        [ProtoMember(1, IsRequired = true, Name = @"info", DataFormat = DataFormat.Default)]
        public string info
        {
            get { return _info;}
            set {_info = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
