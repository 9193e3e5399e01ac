/*
 * A protobuf-net message listing p_shop_item sub-messages under tag 1.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1112_toc")]
    [System.Serializable]
    public partial class m_1112_toc: IExtensible
    {
        /// <summary>
        /// Readonly and filled in place: protobuf-net has no setter to call, so it appends each
        /// decoded p_shop_item and keeps wire order.
        /// </summary>
        private readonly List<p_shop_item> _list = new List<p_shop_item>();

        private IExtension extensionObject;

        public m_1112_toc() {}

        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.Default)]
        public List<p_shop_item> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
