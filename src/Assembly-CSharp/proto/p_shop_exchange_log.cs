/*
 * A protobuf-net message with two required strings, name and icon, and two required uints, price
 * and time, at tags 1 to 4; m_1114_toc lists them.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"p_shop_exchange_log")]
    [System.Serializable]
    public partial class p_shop_exchange_log: IExtensible
    {
        /// <summary>
        /// The strings stay null until set or decoded; on the wire each is a length prefix followed
        /// by UTF-8 bytes.
        /// </summary>
        private string _name;
        private string _icon;
        private uint _price;
        private uint _time;

        private IExtension extensionObject;

        public p_shop_exchange_log() {}

        [ProtoMember(1, IsRequired = true, Name = @"name", DataFormat = DataFormat.Default)]
        public string name
        {
            get { return _name;}
            set {_name = value;}
        }
        [ProtoMember(2, IsRequired = true, Name = @"icon", DataFormat = DataFormat.Default)]
        public string icon
        {
            get { return _icon;}
            set {_icon = value;}
        }
        [ProtoMember(3, IsRequired = true, Name = @"price", DataFormat = DataFormat.TwosComplement)]
        public uint price
        {
            get { return _price;}
            set {_price = value;}
        }
        /// <summary>
        /// Formats are mixed: tags 1 and 2 are length-delimited strings and tags 3 and 4 are
        /// varints, and only the tag numbers decide which value goes where.
        /// </summary>
        [ProtoMember(4, IsRequired = true, Name = @"time", DataFormat = DataFormat.TwosComplement)]
        public uint time
        {
            get { return _time;}
            set {_time = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
