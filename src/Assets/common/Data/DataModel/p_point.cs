using System;


/// <summary>   坐标     </summary>
[Serializable]
public class p_point
{
    /// <summary>   坐标x    </summary>
    public float x;
    /// <summary>   坐标y    </summary>
    public float y;
}
