/// <summary>
/// 界面特效处理器
/// </summary>
public interface IPanelEffectHandler
{
    PanelDisplayExcutor displayExcutor { get; set; }

    PanelEffectOperation effectOperation { get; set; }

    ResourceLoadOption option { get; set; }

    void open();

    void close();
}
