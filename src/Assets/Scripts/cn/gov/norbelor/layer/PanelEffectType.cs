/// <summary>
/// 界面打开/关闭特效
/// </summary>
public enum PanelEffectType
{
    none,
    alphaFadeIn,
    alphaFadeOut,
    scaleUp,
    scaleDown,
    blackFadeInOut,
    blurScale,
    movebottom,
    movetop,
    moveright,
    moveleft,
    slideleft,
    slidetop,
    slidebottom,
    slideright
}

/// <summary>
/// 特效作用于打开还是关闭
/// </summary>
public enum PanelEffectOperation
{
    open,
    close
}

/// <summary>
/// 特效进行到界面显示/隐藏的时刻时调用
/// </summary>
public delegate void PanelDisplayExcutor(ResourceLoadOption option);
