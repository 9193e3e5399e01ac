using System;


/// <summary>   心跳-响应     </summary>
[Serializable]
public class m_heartbeat_toc
{
    public string session;          // 校验文本
}
