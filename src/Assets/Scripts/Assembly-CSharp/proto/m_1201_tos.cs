/*
 * Defines a protobuf-net message of five required uint fields: type, start, num, up_or_down and
 * date, at tags 1 to 5 in that order. Each one is written as a plain varint on every
 * serialization, zeros included.
 */
using System;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_1201_tos")]
    [Serializable]
    public class m_1201_tos : IExtensible
    {
        private uint _type;

        /// <summary>
        /// With start at 0, the field still goes out as the key 0x10 (tag 2, varint wire type)
        /// followed by the value 0x00.
        /// </summary>
        private uint _start;

        private uint _num;

        private uint _up_or_down;

        /// <summary>
        /// A uint varint needs one to five bytes: values up to 127 take one byte, and the largest
        /// value, 4294967295, takes five.
        /// </summary>
        private uint _date;

        private IExtension extensionObject;

        [ProtoMember(1, IsRequired = true, Name = "type", DataFormat = DataFormat.TwosComplement)]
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

        [ProtoMember(2, IsRequired = true, Name = "start", DataFormat = DataFormat.TwosComplement)]
        public uint start
        {
            get
            {
                return this._start;
            }

            set
            {
                this._start = value;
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

        /// <summary>
        /// Kept as a plain uint. Any value from 0 to 4294967295 serializes, and nothing here checks
        /// that it belongs to a fixed set.
        /// </summary>
        [ProtoMember(4, IsRequired = true, Name = "up_or_down", DataFormat = DataFormat.TwosComplement)]
        public uint up_or_down
        {
            get
            {
                return this._up_or_down;
            }

            set
            {
                this._up_or_down = value;
            }
        }

        [ProtoMember(5, IsRequired = true, Name = "date", DataFormat = DataFormat.TwosComplement)]
        public uint date
        {
            get
            {
                return this._date;
            }

            set
            {
                this._date = value;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
