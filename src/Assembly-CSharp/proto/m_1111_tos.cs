/*
 * A protobuf-net message holding a repeated uint field, list, at tag 1.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace proto
{

    [ProtoContract(Name = @"m_1111_tos")]
    [System.Serializable]
    public partial class m_1111_tos: IExtensible
    {
        private readonly List<uint> _list = new List<uint>();

        private IExtension extensionObject;

        public m_1111_tos() {}

        /// <summary>
        /// Not packed, so each uint gets its own tag byte: {1, 300} takes five bytes, the tag and
        /// 1, then the tag and the two-byte varint for 300.
        /// </summary>
        [ProtoMember(1, Name = @"list", DataFormat = DataFormat.TwosComplement)]
        public List<uint> list
        {
            get { return _list;}
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
