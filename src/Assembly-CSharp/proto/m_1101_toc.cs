/*
 * A protobuf-net message holding one repeated field of p_assets records at tag 1, with CMD set to
 * 1101.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1101_toc")]
    [System.Serializable]
    public partial class m_1101_toc: IExtensible
    {
        public const int CMD = 1101;
        /// <summary>
        /// Created once and never replaced, so list is never null; decoding appends to it, and an
        /// empty list writes no bytes.
        /// </summary>
        private readonly List<p_assets> _list = new List<p_assets>();

        private IExtension extensionObject;

        public m_1101_toc() {}

        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.Default)]
        public List<p_assets> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
