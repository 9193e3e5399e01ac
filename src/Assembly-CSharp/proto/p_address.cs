using ProtoBuf;

namespace proto
{
    /// <summary>
    /// 奖品收货地址(m_1115_tos.info),字段由服务端定义,未知字段随扩展对象原样保留
    /// </summary>
    [ProtoContract(Name = @"p_address")]
    [System.Serializable]
    public partial class p_address: IExtensible
    {
        private IExtension extensionObject;

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
