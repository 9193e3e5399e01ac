using common;
using UnityEngine;

public class AssetLoaderProxy : IAssetLoaderProxy {
    /// <summary>
    /// 单例模式
    /// </summary>
	private static AssetLoaderProxy instance;
    /// <summary>
    /// 延迟多久开始显示loading界面
    /// </summary>
    public float delay
    {
        get {
            return LoaderProxyView.getInstance().delay;
        }
    }

    /// <summary>
    /// 超时时间，超过这个时间说明网络可能出了问题
    /// </summary>
    public float timeout
    {
        get {
            return LoaderProxyView.getInstance().timeout;
        }
    }

	public void showLoading(AssetLoaderOption option)
	{

	}

    /// <summary>
    /// 更新loading状态
    /// </summary>
    /// <param name="option"></param>
    /// <param name="progress"></param>
	public void updateLoading(AssetLoaderOption option,float progress)
	{
		LoaderProxyView.getInstance().updateLoading(option, progress);
	}

    /// <summary>
    /// 超时提示
    /// </summary>
    /// <param name="option"></param>
    public void timeoutLoading(AssetLoaderOption option)
    {
        LoaderProxyView.getInstance().timeoutLoading(option);
    }

    /// <summary>
    /// 关闭loading
    /// </summary>
    /// <param name="option"></param>
	public void hideLoading(AssetLoaderOption option)
	{
		LoaderProxyView.getInstance().hideLoading(option);
	}

    /// <summary>
    /// 返回实例对象，onLaunch里调用CommonController.setAssetLoaderProxy(AssetLoaderProxy.getInstance())注册实例。
    /// </summary>
    /// <returns></returns>
	public static AssetLoaderProxy getInstance()
	{
		if (instance == null) {
			instance = new AssetLoaderProxy ();
		}
		return instance;
	}

}
