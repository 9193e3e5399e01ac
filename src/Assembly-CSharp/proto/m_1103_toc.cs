/*
 * A protobuf-net message pairing fish_id at tag 1 with diamond at tag 2, both required uints; CMD
 * is 1103.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1103_toc")]
    [System.Serializable]
    public partial class m_1103_toc: IExtensible
    {
        public const int CMD = 1103;
        private uint _fish_id;
        private uint _diamond;

        private IExtension extensionObject;

        public m_1103_toc() {}

        [ProtoMember(1, IsRequired = true, Name = @"fish_id", DataFormat = DataFormat.TwosComplement)]
        public uint fish_id
        {
            get { return _fish_id;}
            set {_fish_id = value;}
        }
        /// <summary>
        /// Being required, diamond is written even at 0, costing two bytes (the tag, then a zero
        /// varint); values up to 127 fit in one varint byte.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = @"diamond", DataFormat = DataFormat.TwosComplement)]
        public uint diamond
        {
            get { return _diamond;}
            set {_diamond = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
