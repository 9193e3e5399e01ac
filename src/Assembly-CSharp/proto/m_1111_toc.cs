/*
 * A protobuf-net message holding a repeated string field, list, at tag 1.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1111_toc")]
    [System.Serializable]
    public partial class m_1111_toc: IExtensible
    {
        private readonly List<string> _list = new List<string>();

        private IExtension extensionObject;

        public m_1111_toc() {}

        /// <summary>
        /// Each string goes out as its own tagged, length-prefixed entry, so the two strings "a"
        /// and "b" take six bytes in all.
        /// </summary>
        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.Default)]
        public List<string> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
