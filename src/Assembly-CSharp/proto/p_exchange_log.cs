/*
 * A protobuf-net message of three required uints, exchange_time, item_type and machine_id, at tags
 * 1 to 3; m_1108_toc lists them.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"p_exchange_log")]
    [System.Serializable]
    public partial class p_exchange_log: IExtensible
    {
        /// <summary>
        /// Held as a plain uint; this class does no time conversion, so callers interpret the
        /// number themselves.
        /// </summary>
        private uint _exchange_time;
        private uint _item_type;
        private uint _machine_id;

        private IExtension extensionObject;

        public p_exchange_log() {}

        /// <summary>
        /// A uint varint takes up to five bytes, so a value such as 1,000,000,000 costs five bytes
        /// plus the tag.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"exchange_time", DataFormat = DataFormat.TwosComplement)]
        public uint exchange_time
        {
            get { return _exchange_time;}
            set {_exchange_time = value;}
        }
        [ProtoMember(2, IsRequired = true, Name = @"item_type", DataFormat = DataFormat.TwosComplement)]
        public uint item_type
        {
            get { return _item_type;}
            set {_item_type = value;}
        }
        /// <summary>
        /// Required, so machine_id is written even at 0.
        /// </summary>
        [ProtoMember(3, IsRequired = true, Name = @"machine_id", DataFormat = DataFormat.TwosComplement)]
        public uint machine_id
        {
            get { return _machine_id;}
            set {_machine_id = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
