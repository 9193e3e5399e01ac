using System;


/// <summary>   点击请求-响应     </summary>
[Serializable]
public class m_hit_toc
{
    /// <summary>   被映射相机(-1为无效)      </summary>
    public int camera;

    /// <summary>   按键按下坐标     </summary>
    public p_point[] points;
}
