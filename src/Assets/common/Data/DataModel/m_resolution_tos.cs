using System;


/// <summary>   设置分辨率-请求    </summary>
[Serializable]
public class m_resolution_tos
{
    /// <summary>   屏幕分辨率      </summary>
    public p_resolution screenSize;

    public string session;
}
