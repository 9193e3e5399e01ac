/*
 * A protobuf-net message listing p_shop_exchange_log sub-messages under tag 1.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1114_toc")]
    [System.Serializable]
    public partial class m_1114_toc: IExtensible
    {
        /// <summary>
        /// Never null; decoding appends each p_shop_exchange_log in wire order, and an empty list
        /// writes nothing, which a reader decodes back to an empty list.
        /// </summary>
        private readonly List<p_shop_exchange_log> _list = new List<p_shop_exchange_log>();

        private IExtension extensionObject;

        public m_1114_toc() {}

        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.Default)]
        public List<p_shop_exchange_log> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
