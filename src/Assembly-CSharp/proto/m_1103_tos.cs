/*
 * A protobuf-net message carrying just one required uint, fish_id, at tag 1.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1103_tos")]
    [System.Serializable]
    public partial class m_1103_tos: IExtensible
    {
        private uint _fish_id;

        private IExtension extensionObject;

        public m_1103_tos() {}

        /// <summary>
        /// Required, so even a fish_id of 0 is written; a uint above 2^28 - 1 needs five varint
        /// bytes.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"fish_id", DataFormat = DataFormat.TwosComplement)]
        public uint fish_id
        {
            get { return _fish_id;}
            set {_fish_id = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
