/*
 * A protobuf-net message of three required uints, type, value and send_value, at tags 1 to 3,
 * listed by m_1110_toc.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_charge")]
    [System.Serializable]
    public partial class m_charge: IExtensible
    {
        private uint _type;
        private uint _value;
        private uint _send_value;

        private IExtension extensionObject;

        public m_charge() {}

        [ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        public uint type
        {
            get { return _type;}
            set {_type = value;}
        }
        [ProtoMember(2, IsRequired = true, Name = @"value", DataFormat = DataFormat.TwosComplement)]
        public uint value
        {
            get { return _value;}
            // Inside this setter, value is the incoming argument, not the property itself, so the
            // assignment stores what the caller passed.
            set {_value = value;}
        }
        /// <summary>
        /// Required and sent even at 0, so with all three fields at 0 the message is still six
        /// bytes.
        /// </summary>
        [ProtoMember(3, IsRequired = true, Name = @"send_value", DataFormat = DataFormat.TwosComplement)]
        public uint send_value
        {
            get { return _send_value;}
            set {_send_value = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
