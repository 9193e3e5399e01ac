/*
 * A protobuf-net message whose tag 1 repeats p_exchange_log sub-messages; CMD is 1108.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1108_toc")]
    [System.Serializable]
    public partial class m_1108_toc: IExtensible
    {
        public const int CMD = 1108;
        private readonly List<p_exchange_log> _list = new List<p_exchange_log>();

        private IExtension extensionObject;

        public m_1108_toc() {}

        /// <summary>
        /// DataFormat.Default here means each p_exchange_log is nested as a length-prefixed
        /// message; no elements means no bytes for this field.
        /// </summary>
        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.Default)]
        public List<p_exchange_log> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
