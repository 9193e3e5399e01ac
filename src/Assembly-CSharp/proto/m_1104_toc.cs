/*
 * A protobuf-net message whose only field, tag 1, repeats p_fish_info sub-messages; CMD is 1104.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1104_toc")]
    [System.Serializable]
    public partial class m_1104_toc: IExtensible
    {
        public const int CMD = 1104;
        /// <summary>
        /// There is no setter, so protobuf-net adds decoded items to this same list in wire order,
        /// and merging into one instance again appends more.
        /// </summary>
        private readonly List<p_fish_info> _info = new List<p_fish_info>();

        private IExtension extensionObject;

        public m_1104_toc() {}

        [ProtoMember(1, Name = @"info", DataFormat = DataFormat.Default)]
        public List<p_fish_info> info
        {
            get { return _info;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
