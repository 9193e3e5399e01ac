/*
 * A protobuf-net message pairing an e_item_type type at tag 1 with a uint num at tag 2; m_1101_toc
 * carries a list of them.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"p_assets")]
    [System.Serializable]
    public partial class p_assets: IExtensible
    {
        private e_item_type _type;
        private uint _num;

        private IExtension extensionObject;

        public p_assets() {}

        /// <summary>
        /// The enum goes on the wire as its underlying integer in varint form, and because it is
        /// required even a zero value is written.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        public e_item_type type
        {
            get { return _type;}
            set {_type = value;}
        }
        [ProtoMember(2, IsRequired = true, Name = @"num", DataFormat = DataFormat.TwosComplement)]
        public uint num
        {
            get { return _num;}
            set {_num = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
