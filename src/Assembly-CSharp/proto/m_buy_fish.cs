/*
 * A protobuf-net message of three required uints, type, price and gift_id, at tags 1 to 3, carried
 * in m_1106_toc's list.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_buy_fish")]
    [System.Serializable]
    public partial class m_buy_fish: IExtensible
    {
        private uint _type;
        private uint _price;
        private uint _gift_id;

        private IExtension extensionObject;

        public m_buy_fish() {}

        /// <summary>
        /// Tag numbers, not property order, define the wire layout, so renumbering breaks
        /// compatibility with data already encoded.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        public uint type
        {
            get { return _type;}
            set {_type = value;}
        }
        [ProtoMember(2, IsRequired = true, Name = @"price", DataFormat = DataFormat.TwosComplement)]
        public uint price
        {
            get { return _price;}
            set {_price = value;}
        }
        /// <summary>
        /// Required like the others, so a gift_id of 0 is still written as two bytes.
        /// </summary>
        [ProtoMember(3, IsRequired = true, Name = @"gift_id", DataFormat = DataFormat.TwosComplement)]
        public uint gift_id
        {
            get { return _gift_id;}
            set {_gift_id = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
