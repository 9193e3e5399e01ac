/*
 * A protobuf-net message listing m_charge sub-messages under tag 1.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1110_toc")]
    [System.Serializable]
    public partial class m_1110_toc: IExtensible
    {
        /// <summary>
        /// Created at construction and exposed without a setter, so decoding adds items here, and
        /// an empty list is written as nothing.
        /// </summary>
        private readonly List<m_charge> _list = new List<m_charge>();

        private IExtension extensionObject;

        public m_1110_toc() {}

        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.Default)]
        public List<m_charge> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
