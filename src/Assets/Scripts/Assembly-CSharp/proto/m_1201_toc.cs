/*
 * Defines a protobuf-net message with a repeated list of p_rank_info at tag 2 and two required
 * uints, num and value, at tags 3 and 4. No member uses tag 1, so a field 1 arriving on the wire
 * goes to the extension store.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace proto
{
    [ProtoContract(Name = "m_1201_toc")]
    [Serializable]
    public class m_1201_toc : IExtensible
    {
        private uint _num;

        private uint _value;

        private IExtension extensionObject;

        /// <summary>
        /// The field is readonly and created here, so the get-only list property is never null. The
        /// serializer adds decoded entries to this instance, and an empty list writes nothing.
        /// </summary>
        private readonly List<p_rank_info> _list = new List<p_rank_info>();

        [ProtoMember(2, Name = "list", DataFormat = DataFormat.Default)]
        public List<p_rank_info> list
        {
            get
            {
                return this._list;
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

        [ProtoMember(4, IsRequired = true, Name = "value", DataFormat = DataFormat.TwosComplement)]
        public uint value
        {
            get
            {
                return this._value;
            }

            set
            {
                // Inside the setter, value is the setter's implicit parameter, not this property,
                // so the assignment stores the incoming number.
                this._value = value;
            }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
}
