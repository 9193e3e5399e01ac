/*
 * A protobuf-net message describing one entry with a uint id, strings name and icon, and a uint
 * price, all required, at tags 1 to 4; m_1112_toc lists them.
 */
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = @"p_shop_item")]
    [System.Serializable]
    public partial class p_shop_item: IExtensible
    {
        /// <summary>
        /// Tag 1 here is a varint, so an id of 5 takes two bytes with its tag.
        /// </summary>
        private uint _id;
        private string _name;
        private string _icon;
        private uint _price;

        private IExtension extensionObject;

        public p_shop_item() {}

        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.TwosComplement)]
        public uint id
        {
            get { return _id;}
            set {_id = value;}
        }
        [ProtoMember(2, IsRequired = true, Name = @"name", DataFormat = DataFormat.Default)]
        public string name
        {
            get { return _name;}
            set {_name = value;}
        }
        /// <summary>
        /// An icon of "x" takes three bytes: the tag, a length of 1, then the byte.
        /// </summary>
        [ProtoMember(3, IsRequired = true, Name = @"icon", DataFormat = DataFormat.Default)]
        public string icon
        {
            get { return _icon;}
            set {_icon = value;}
        }
        [ProtoMember(4, IsRequired = true, Name = @"price", DataFormat = DataFormat.TwosComplement)]
        public uint price
        {
            get { return _price;}
            set {_price = value;}
        }

        /// <summary>
        /// Returns the holder for fields this class does not declare, creating it only when
        /// createIfMissing is true, so unknown tags survive a decode and re-encode.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
