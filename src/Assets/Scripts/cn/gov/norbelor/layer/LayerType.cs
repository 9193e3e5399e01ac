/// <summary>
/// 界面层级,声明顺序即画布顺序
/// </summary>
public enum LayerType
{
    LAYER_BASE,
    LAYER_SECOND,
    LAYER_MODAL,
    LAYER_TIP
}
