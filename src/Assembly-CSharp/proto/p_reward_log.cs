/*
 * A protobuf-net message of four required uints, reward_time, exhange_num, type and machine_id, at
 * tags 1 to 4; m_1107_toc lists them.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"p_reward_log")]
    [System.Serializable]
    public partial class p_reward_log: IExtensible
    {
        /// <summary>
        /// Stored as a raw uint; this class does no time conversion.
        /// </summary>
        private uint _reward_time;
        private uint _exhange_num;
        private uint _type;
        private uint _machine_id;

        private IExtension extensionObject;

        public p_reward_log() {}

        [ProtoMember(1, IsRequired = true, Name = @"reward_time", DataFormat = DataFormat.TwosComplement)]
        public uint reward_time
        {
            get { return _reward_time;}
            set {_reward_time = value;}
        }
        /// <summary>
        /// Only tag number 2 matters on the binary wire; the Name string exhange_num is what
        /// protobuf-net uses when it exports a schema.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = @"exhange_num", DataFormat = DataFormat.TwosComplement)]
        public uint exhange_num
        {
            get { return _exhange_num;}
            set {_exhange_num = value;}
        }
        [ProtoMember(3, IsRequired = true, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        public uint type
        {
            get { return _type;}
            set {_type = value;}
        }
        /// <summary>
        /// Required with the rest, so a record with every field at 0 still encodes as eight bytes.
        /// </summary>
        [ProtoMember(4, IsRequired = true, Name = @"machine_id", DataFormat = DataFormat.TwosComplement)]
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
