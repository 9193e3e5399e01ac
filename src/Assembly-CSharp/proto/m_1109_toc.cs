/*
 * A protobuf-net message listing m_gift sub-messages under tag 1; CMD is 1109.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1109_toc")]
    [System.Serializable]
    public partial class m_1109_toc: IExtensible
    {
        public const int CMD = 1109;
        /// <summary>
        /// Never null and never swapped out; protobuf-net appends decoded m_gift items here in the
        /// order they arrive on the wire.
        /// </summary>
        private readonly List<m_gift> _list = new List<m_gift>();

        private IExtension extensionObject;

        public m_1109_toc() {}

        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.Default)]
        public List<m_gift> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
