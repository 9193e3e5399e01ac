/// <summary>
/// Holds the settings for opening a panel: a prefab name, optional preload resource names, whether
/// to destroy the panel on close, and open and close effects. By default preloads is null,
/// destroyWhenClose is true, and both effects are none.
/// </summary>
public class PanelOpenOption
{
	//预制加载
	public string prefabName;

	//预加载资源
	public string[] preloads;
	
    //关闭时是否删除
    public bool destroyWhenClose;

    //开启特效
    public PanelEffectType openEffect;

    //关闭特效
    public PanelEffectType closeEffect;

    public PanelOpenOption(string prefabName, string[] preloads = null, bool destroyWhenClose = true, PanelEffectType openEffect = PanelEffectType.none, PanelEffectType closeEffect = PanelEffectType.none)
    {
        this.prefabName = prefabName;
        this.preloads = preloads;
        this.destroyWhenClose = destroyWhenClose;
        this.openEffect = openEffect;
        this.closeEffect = closeEffect;
    }
}
