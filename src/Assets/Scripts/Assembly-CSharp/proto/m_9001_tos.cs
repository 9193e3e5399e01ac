/*
 * Defines a protobuf-net message with a string search_nick at tag 1 and a uint client_type at tag
 * 2. These are the same two fields that m_9001_toc carries at tags 3 and 4.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_9001_tos")]
    [Serializable]
    public class m_9001_tos : IExtensible
    {
        private string _search_nick;

        private uint _client_type;

        private IExtension extensionObject;

        [ProtoMember(1, IsRequired = true, Name = "search_nick", DataFormat = DataFormat.Default)]
        public string search_nick
        {
            get
            {
                return this._search_nick;
            }

            set
            {
                this._search_nick = value;
            }
        }

        /// <summary>
        /// TwosComplement on a uint is a plain varint, so a client_type of 1 is written as the key
        /// 0x10 followed by 0x01.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = "client_type", DataFormat = DataFormat.TwosComplement)]
        public uint client_type
        {
            get
            {
                return this._client_type;
            }

            set
            {
                this._client_type = value;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
