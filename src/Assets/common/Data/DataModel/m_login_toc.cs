using System;


/// <summary>   登录-响应     </summary>
[Serializable]
public class m_login_toc
{
    public string session;          // 校验文本
}
