namespace common
{
	/// <summary>
	/// 资源对象加载完成回调
	/// </summary>
	public delegate void OnAssetLoadComplete(AssetLoaderOption loaderOption, object assetObject);
}
