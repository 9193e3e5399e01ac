/*
 * A protobuf-net message holding a repeated field of m_buy_fish sub-messages at tag 1; CMD is
 * 1106.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1106_toc")]
    [System.Serializable]
    public partial class m_1106_toc: IExtensible
    {
        public const int CMD = 1106;
        private readonly List<m_buy_fish> _list = new List<m_buy_fish>();

        private IExtension extensionObject;

        public m_1106_toc() {}

        /// <summary>
        /// Each element is written as its own length-prefixed entry under tag 1, so three items
        /// give three tagged blocks; an empty list writes nothing.
        /// </summary>
        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.Default)]
        public List<m_buy_fish> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
