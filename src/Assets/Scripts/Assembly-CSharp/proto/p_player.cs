/*
 * Defines the protobuf-net record for one player entry, as carried in m_9001_toc.player_list. It
 * has thirteen fields at tags 1 to 13, mixing uints, strings and one raw byte array. Every field
 * is marked required, so the serializer writes each one on every message; unknown tags land in the
 * extension store.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "p_player")]
    [Serializable]
    public class p_player : IExtensible
    {
        /// <summary>
        /// The seven uint fields alone cost at least 14 bytes even when all are zero. Every tag
        /// here is below 16, so each has a one-byte key followed by a 0x00 value.
        /// </summary>
        private uint _area_id;

        /// <summary>
        /// Strings here are length-prefixed UTF-8, so the byte count, not the character count, goes
        /// on the wire: two three-byte characters take six bytes plus the length prefix.
        /// </summary>
        private string _game_nick;

        private uint _rank;

        private uint _tier;

        private string _rank_title;

        /// <summary>
        /// Kept as a string and not parsed, so whatever text arrives is stored unchanged.
        /// </summary>
        private string _uuid;

        private uint _gender;

        private uint _age;

        private string _sns_nick;

        private uint _logo_timestamp;

        private string _logo_url;

        private uint _icon_id;

        /// <summary>
        /// Raw bytes, length-prefixed, with no text decoding. The getter returns this same array,
        /// so altering its contents alters the message and any later serialization of it.
        /// </summary>
        private byte[] _gametoken;

        private IExtension extensionObject;

        [ProtoMember(1, IsRequired = true, Name = "area_id", DataFormat = DataFormat.TwosComplement)]
        public uint area_id
        {
            get
            {
                return this._area_id;
            }

            set
            {
                this._area_id = value;
            }
        }

        [ProtoMember(2, IsRequired = true, Name = "game_nick", DataFormat = DataFormat.Default)]
        public string game_nick
        {
            get
            {
                return this._game_nick;
            }

            set
            {
                this._game_nick = value;
            }
        }

        [ProtoMember(3, IsRequired = true, Name = "rank", DataFormat = DataFormat.TwosComplement)]
        public uint rank
        {
            get
            {
                return this._rank;
            }

            set
            {
                this._rank = value;
            }
        }

        [ProtoMember(4, IsRequired = true, Name = "tier", DataFormat = DataFormat.TwosComplement)]
        public uint tier
        {
            get
            {
                return this._tier;
            }

            set
            {
                this._tier = value;
            }
        }

        [ProtoMember(5, IsRequired = true, Name = "rank_title", DataFormat = DataFormat.Default)]
        public string rank_title
        {
            get
            {
                return this._rank_title;
            }

            set
            {
                this._rank_title = value;
            }
        }

        [ProtoMember(6, IsRequired = true, Name = "uuid", DataFormat = DataFormat.Default)]
        public string uuid
        {
            get
            {
                return this._uuid;
            }

            set
            {
                this._uuid = value;
            }
        }

        /// <summary>
        /// A plain uint with no range check, written as a varint like the other numbers, so any
        /// value from 0 upward is accepted.
        /// </summary>
        [ProtoMember(7, IsRequired = true, Name = "gender", DataFormat = DataFormat.TwosComplement)]
        public uint gender
        {
            get
            {
                return this._gender;
            }

            set
            {
                this._gender = value;
            }
        }

        [ProtoMember(8, IsRequired = true, Name = "age", DataFormat = DataFormat.TwosComplement)]
        public uint age
        {
            get
            {
                return this._age;
            }

            set
            {
                this._age = value;
            }
        }

        [ProtoMember(9, IsRequired = true, Name = "sns_nick", DataFormat = DataFormat.Default)]
        public string sns_nick
        {
            get
            {
                return this._sns_nick;
            }

            set
            {
                this._sns_nick = value;
            }
        }

        [ProtoMember(10, IsRequired = true, Name = "logo_timestamp", DataFormat = DataFormat.TwosComplement)]
        public uint logo_timestamp
        {
            get
            {
                return this._logo_timestamp;
            }

            set
            {
                this._logo_timestamp = value;
            }
        }

        [ProtoMember(11, IsRequired = true, Name = "logo_url", DataFormat = DataFormat.Default)]
        public string logo_url
        {
            get
            {
                return this._logo_url;
            }

            set
            {
                this._logo_url = value;
            }
        }

        [ProtoMember(12, IsRequired = true, Name = "icon_id", DataFormat = DataFormat.TwosComplement)]
        public uint icon_id
        {
            get
            {
                return this._icon_id;
            }

            set
            {
                this._icon_id = value;
            }
        }

        [ProtoMember(13, IsRequired = true, Name = "gametoken", DataFormat = DataFormat.Default)]
        public byte[] gametoken
        {
            get
            {
                return this._gametoken;
            }

            set
            {
                this._gametoken = value;
            }
        }

        /// <summary>
        /// Delegates to protobuf-net's helper, which creates the extension store on first need when
        /// createIfMissing is true. The store keeps unrecognized fields, so re-serializing a
        /// received player does not drop them.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
