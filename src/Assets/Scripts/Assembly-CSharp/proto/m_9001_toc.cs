/*
 * Defines a protobuf-net message, numbered 9001 by CMD, that holds a result code, raw error bytes,
 * a nickname, a client type and a repeated list of p_player entries. Tags 1 to 4 are required and
 * always written. player_list at tag 5 is not marked required and writes one length-prefixed
 * p_player per item.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_9001_toc")]
    [Serializable]
    public class m_9001_toc : IExtensible
    {
        public const int CMD = 9001;
        private uint _result;

        /// <summary>
        /// These bytes are carried as they are, length-prefixed, with no text decoding. The getter
        /// hands out the same array, so changing its contents changes the message.
        /// </summary>
        private byte[] _error_info;

        private string _search_nick;

        private uint _client_type;

        private IExtension extensionObject;

        /// <summary>
        /// The field is readonly and allocated up front, so player_list is never null; decoding
        /// adds p_player entries in wire order.
        /// </summary>
        private readonly List<p_player> _player_list = new List<p_player>();

        [ProtoMember(1, IsRequired = true, Name = "result", DataFormat = DataFormat.TwosComplement)]
        public uint result
        {
            get
            {
                return this._result;
            }

            set
            {
                this._result = value;
            }
        }

        [ProtoMember(2, IsRequired = true, Name = "error_info", DataFormat = DataFormat.Default)]
        public byte[] error_info
        {
            get
            {
                return this._error_info;
            }

            set
            {
                this._error_info = value;
            }
        }

        [ProtoMember(3, IsRequired = true, Name = "search_nick", DataFormat = DataFormat.Default)]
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

        [ProtoMember(4, IsRequired = true, Name = "client_type", DataFormat = DataFormat.TwosComplement)]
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

        [ProtoMember(5, Name = "player_list", DataFormat = DataFormat.Default)]
        public List<p_player> player_list
        {
            get
            {
                return this._player_list;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
