/*
 * Defines the protobuf-net record for one p_rank_info entry, as listed in m_1201_toc.list. Tags 1
 * to 8 (num, id, role_id, name, icon, vip, sign, value1) are required and always written. value2
 * to value5, at tags 9 to 12, are optional with a default of 0 and are left out when zero.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "p_rank_info")]
    [Serializable]
    public class p_rank_info : IExtensible
    {
        private uint _num;

        private uint _id;

        private uint _role_id;

        private string _name;

        private string _icon;

        private uint _vip;

        private string _sign;

        private uint _value1;

        /// <summary>
        /// The backing fields for value2 to value5 start at 0, matching their DefaultValue, so a
        /// missing tag and a fresh instance agree.
        /// </summary>
        private uint _value2;

        private uint _value3;

        private uint _value4;

        private uint _value5;

        private IExtension extensionObject;

        /// <summary>
        /// num at tag 1 encodes with the key 0x08. A row of all zeros still writes its required
        /// numeric fields; for example, num = 0 goes out as 0x08 0x00.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = "num", DataFormat = DataFormat.TwosComplement)]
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

        [ProtoMember(2, IsRequired = true, Name = "id", DataFormat = DataFormat.TwosComplement)]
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

        [ProtoMember(3, IsRequired = true, Name = "role_id", DataFormat = DataFormat.TwosComplement)]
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

        [ProtoMember(4, IsRequired = true, Name = "name", DataFormat = DataFormat.Default)]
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

        [ProtoMember(6, IsRequired = true, Name = "vip", DataFormat = DataFormat.TwosComplement)]
        public uint vip
        {
            get
            {
                return this._vip;
            }

            set
            {
                this._vip = value;
            }
        }

        [ProtoMember(7, IsRequired = true, Name = "sign", DataFormat = DataFormat.Default)]
        public string sign
        {
            get
            {
                return this._sign;
            }

            set
            {
                this._sign = value;
            }
        }

        /// <summary>
        /// value1 is the only one of the five value fields that the serializer always writes; the
        /// other four share one optional rule.
        /// </summary>
        [ProtoMember(8, IsRequired = true, Name = "value1", DataFormat = DataFormat.TwosComplement)]
        public uint value1
        {
            get
            {
                return this._value1;
            }

            set
            {
                this._value1 = value;
            }
        }

        /// <summary>
        /// The field is skipped when 0 and read back as 0 when absent, so a row that sends value2 =
        /// 0 looks the same as one that never set it. A value2 of 3 writes the key 0x48 followed by
        /// 0x03.
        /// </summary>
        [ProtoMember(9, IsRequired = false, Name = "value2", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(0L)]
        public uint value2
        {
            get
            {
                return this._value2;
            }

            set
            {
                this._value2 = value;
            }
        }

        /// <summary>
        /// Follows the same optional rule: value3 = 5 writes 0x50 0x05, while 0 writes nothing.
        /// </summary>
        [ProtoMember(10, IsRequired = false, Name = "value3", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(0L)]
        public uint value3
        {
            get
            {
                return this._value3;
            }

            set
            {
                this._value3 = value;
            }
        }

        /// <summary>
        /// Follows the same rule at tag 11, whose key is 0x58.
        /// </summary>
        [ProtoMember(11, IsRequired = false, Name = "value4", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(0L)]
        public uint value4
        {
            get
            {
                return this._value4;
            }

            set
            {
                this._value4 = value;
            }
        }

        /// <summary>
        /// Follows the same rule at tag 12, whose key is 0x60; if all four optional values are 0,
        /// they add no bytes to the row.
        /// </summary>
        [ProtoMember(12, IsRequired = false, Name = "value5", DataFormat = DataFormat.TwosComplement)]
        [DefaultValue(0L)]
        public uint value5
        {
            get
            {
                return this._value5;
            }

            set
            {
                this._value5 = value;
            }
        }

        /// <summary>
        /// Unknown tags, such as a field 13, are stored here instead of being discarded, so
        /// re-serializing keeps them.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
