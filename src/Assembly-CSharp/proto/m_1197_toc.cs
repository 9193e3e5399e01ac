using ProtoBuf;

namespace proto
{
    /// <summary>
    /// 客户端错误日志(CLIENT_ERROR_LOG)返回
    /// </summary>
    [ProtoContract(Name = @"m_1197_toc")]
    [System.Serializable]
    public partial class m_1197_toc: IExtensible
    {
        public const int CMD = 1197;
        private IExtension extensionObject;

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

}
