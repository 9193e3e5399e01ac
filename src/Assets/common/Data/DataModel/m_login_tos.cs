using System;


/// <summary>   登录-请求     </summary>
[Serializable]
public class m_login_tos
{
    /// <summary>   账户        </summary>
    public string name;
}
