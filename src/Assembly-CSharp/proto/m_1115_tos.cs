/*
 * A protobuf-net message wrapping one required p_address sub-message, info, at tag 1.
 */
using ProtoBuf;

namespace proto
{

    [ProtoContract(Name = @"m_1115_tos")]
    [System.Serializable]
    public partial class m_1115_tos: IExtensible
    {
        /// <summary>
        /// Null until assigned or decoded; once set, the whole p_address is written nested under
        /// tag 1 with a length prefix.
        /// </summary>
        private p_address _info;

        private IExtension extensionObject;

        public m_1115_tos() {}

        [ProtoMember(1, IsRequired = true, Name = @"info", DataFormat = DataFormat.Default)]
        public p_address info
        {
            get { return _info;}
            set {_info = value;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
