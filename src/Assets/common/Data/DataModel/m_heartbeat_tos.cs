using System;


/// <summary>   心跳-请求     </summary>
[Serializable]
public class m_heartbeat_tos
{
    public string session;          // 校验文本
}
