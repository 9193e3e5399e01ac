/// <summary>
/// 模态层界面：决定模态背景的颜色和透明度，并响应背景点击
/// </summary>
public interface IModalPanel
{
    /// <summary>背景透明度 0~1</summary>
    float modalAlpha { get; }

    /// <summary>背景颜色 0xRRGGBB</summary>
    uint modalColor { get; }

    void onModalClick();
}

/// <summary>
/// 子界面：所属的父界面关闭时一起关闭
/// </summary>
public interface ISubPanel
{
    string[] parentPrefabs { get; }
}

/// <summary>
/// 带模态背景(ModalPanelBg)的界面，点击背景时移除
/// </summary>
public interface IModalView
{
    void removeModal();
}
