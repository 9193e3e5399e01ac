using System;


/// <summary>   设置分辨率-响应     </summary>
[Serializable]
public class m_resolution_toc
{
    /// <summary>   成功1 失败0    </summary>
    public int result;
}
