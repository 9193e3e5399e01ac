/*
 * A protobuf-net message whose tag 1 repeats p_reward_log sub-messages; CMD is 1107.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1107_toc")]
    [System.Serializable]
    public partial class m_1107_toc: IExtensible
    {
        public const int CMD = 1107;
        /// <summary>
        /// Readonly and built up front, so callers can Add to list without null checks; decoding
        /// appends into it because the property has no setter.
        /// </summary>
        private readonly List<p_reward_log> _list = new List<p_reward_log>();

        private IExtension extensionObject;

        public m_1107_toc() {}

        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.Default)]
        public List<p_reward_log> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
