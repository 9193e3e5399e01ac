/*
 * A protobuf-net message with two required uint fields, fish_type at tag 1 and num at tag 2, both
 * written as varints.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1102_tos")]
    [System.Serializable]
    public partial class m_1102_tos: IExtensible
    {
        private uint _fish_type;
        private uint _num;

        private IExtension extensionObject;

        public m_1102_tos() {}

        /// <summary>
        /// IsRequired makes protobuf-net write the field even when it is 0; TwosComplement on a
        /// uint is a plain varint, so 300 takes two bytes.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"fish_type", DataFormat = DataFormat.TwosComplement)]
        public uint fish_type
        {
            get { return _fish_type;}
            set {_fish_type = value;}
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
