/*
 * Defines the protobuf-net record for a p_role_info, carried as m_1002_toc.info. It has required
 * uints and strings at tags 1 to 6 and 8, a repeated p_fish_info list at tag 7, and an optional
 * url string at tag 9. The list and url are initialized in their declarations, so a fresh instance
 * has an empty list and an empty url rather than null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "p_role_info")]
    [Serializable]
    public class p_role_info : IExtensible
    {
        private uint _role_id;

        private string _nick_name;

        private string _icon;

        private uint _gold;

        private uint _diamond;

        private string _openid;

        private uint _free_fish_num;

        private IExtension extensionObject;

        /// <summary>
        /// The get-only list is backed by this readonly field, so callers fill it with Add rather
        /// than replacing it. The serializer adds decoded p_fish_info entries to it in wire order,
        /// and an empty list writes no bytes.
        /// </summary>
        private readonly List<p_fish_info> _list = new List<p_fish_info>();

        /// <summary>
        /// Initialized to "" to match DefaultValue(""): a message without tag 9 leaves url as "",
        /// and a url of "" is left off the wire.
        /// </summary>
        private string _url = "";

        [ProtoMember(1, IsRequired = true, Name = "role_id", DataFormat = DataFormat.TwosComplement)]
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

        [ProtoMember(2, IsRequired = true, Name = "nick_name", DataFormat = DataFormat.Default)]
        public string nick_name
        {
            get
            {
                return this._nick_name;
            }

            set
            {
                this._nick_name = value;
            }
        }

        [ProtoMember(3, IsRequired = true, Name = "icon", DataFormat = DataFormat.Default)]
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

        [ProtoMember(4, IsRequired = true, Name = "gold", DataFormat = DataFormat.TwosComplement)]
        public uint gold
        {
            get
            {
                return this._gold;
            }

            set
            {
                this._gold = value;
            }
        }

        [ProtoMember(5, IsRequired = true, Name = "diamond", DataFormat = DataFormat.TwosComplement)]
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

        [ProtoMember(6, IsRequired = true, Name = "openid", DataFormat = DataFormat.Default)]
        public string openid
        {
            get
            {
                return this._openid;
            }

            set
            {
                this._openid = value;
            }
        }

        /// <summary>
        /// Not marked required. Each entry is written as its own tag 7 field holding a
        /// length-prefixed p_fish_info, each starting with the key 0x3A, so three fish produce
        /// three tag 7 fields.
        /// </summary>
        [ProtoMember(7, Name = "list", DataFormat = DataFormat.Default)]
        public List<p_fish_info> list
        {
            get
            {
                return this._list;
            }
        }

        /// <summary>
        /// Required, so a free_fish_num of 0 is still sent as 0x40 0x00.
        /// </summary>
        [ProtoMember(8, IsRequired = true, Name = "free_fish_num", DataFormat = DataFormat.TwosComplement)]
        public uint free_fish_num
        {
            get
            {
                return this._free_fish_num;
            }

            set
            {
                this._free_fish_num = value;
            }
        }

        [ProtoMember(9, IsRequired = false, Name = "url", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string url
        {
            get
            {
                return this._url;
            }

            set
            {
                this._url = value;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
