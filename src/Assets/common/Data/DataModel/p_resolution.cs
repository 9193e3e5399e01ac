using System;


/// <summary>   分辨率结构     </summary>
[Serializable]
public class p_resolution
{
    public int width;
    public int height;
}
