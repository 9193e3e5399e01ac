/*
 * A protobuf-net message with a single required uint, id, at tag 1.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1113_toc")]
    [System.Serializable]
    public partial class m_1113_toc: IExtensible
    {
        private uint _id;

        private IExtension extensionObject;

        public m_1113_toc() {}

        /// <summary>
        /// Required, so id is sent even when 0, as two bytes; an id of 200 needs three bytes with
        /// its tag.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = DataFormat.TwosComplement)]
        public uint id
        {
            get { return _id;}
            set {_id = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
