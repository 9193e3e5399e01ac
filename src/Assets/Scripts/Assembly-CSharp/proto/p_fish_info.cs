/*
 * Defines the protobuf-net record for one p_fish_info entry, as listed in p_role_info.list. It has
 * eight required fields that are always written and two optional uints, is_item and diamond, that
 * are left out when zero. Strings use length-prefixed UTF-8 and every number is a plain varint;
 * unknown tags go to the extension store.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "p_fish_info")]
    [Serializable]
    public class p_fish_info : IExtensible
    {
        private uint _id;

        private uint _type;

        private uint _num;

        private uint _role_id;

        private string _icon;

        private string _name;

        private uint _time;

        /// <summary>
        /// Backing field for tag 8. Its C# default of 0 matches the DefaultValue below, so an
        /// instance built without setting it holds the same value as one decoded from a message
        /// that lacks tag 8.
        /// </summary>
        private uint _is_item;

        private uint _all_time;

        private uint _diamond;

        private IExtension extensionObject;

        [ProtoMember(1, IsRequired = true, Name = "id", DataFormat = DataFormat.TwosComplement)]
        public uint id
        {
            get
            {
                return this._id;
            }

            set
            {
                this._id = value;
            }
        }

        [ProtoMember(2, IsRequired = true, Name = "type", DataFormat = DataFormat.TwosComplement)]
        public uint type
        {
            get
            {
                return this._type;
            }

            set
            {
                this._type = value;
            }
        }

        [ProtoMember(3, IsRequired = true, Name = "num", DataFormat = DataFormat.TwosComplement)]
        public uint num
        {
            get
            {
                return this._num;
            }

            set
            {
                this._num = value;
            }
        }

        [ProtoMember(4, IsRequired = true, Name = "role_id", DataFormat = DataFormat.TwosComplement)]
        public uint role_id
        {
            get
            {
                return this._role_id;
            }

            set
            {
                this._role_id = value;
            }
        }

        [ProtoMember(5, IsRequired = true, Name = "icon", DataFormat = DataFormat.Default)]
        public string icon
        {
            get
            {
                return this._icon;
            }

            set
            {
                this._icon = value;
            }
        }

        [ProtoMember(6, IsRequired = true, Name = "name", DataFormat = DataFormat.Default)]
        public string name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;
            }
        }

        [ProtoMember(7, IsRequired = true, Name = "time", DataFormat = DataFormat.TwosComplement)]
        public uint time
        {
            get
            {
                return this._time;
            }

            set
            {
                this._time = value;
            }
        }

        /// <summary>
        /// Optional with DefaultValue 0: the serializer skips the field when it is 0, and a message
        /// without tag 8 reads back as 0, so a field sent as 0 cannot be told apart from one never
        /// sent. With is_item = 1 the field costs two bytes, 0x40 0x01.
        /// </summary>
        [ProtoMember(8, IsRequired = false, Name = "is_item", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(0L)]
        public uint is_item
        {
            get
            {
                return this._is_item;
            }

            set
            {
                this._is_item = value;
            }
        }

        /// <summary>
        /// Required, so unlike is_item it is written even when 0; tag 9 still fits a one-byte key,
        /// 0x48.
        /// </summary>
        [ProtoMember(9, IsRequired = true, Name = "all_time", DataFormat = DataFormat.TwosComplement)]
        public uint all_time
        {
            get
            {
                return this._all_time;
            }

            set
            {
                this._all_time = value;
            }
        }

        /// <summary>
        /// Follows the same optional rule as is_item: a 0 is omitted, and diamond = 200 is written
        /// as the key 0x50 followed by the varint 0xC8 0x01.
        /// </summary>
        [ProtoMember(10, IsRequired = false, Name = "diamond", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(0L)]
        public uint diamond
        {
            get
            {
                return this._diamond;
            }

            set
            {
                this._diamond = value;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
