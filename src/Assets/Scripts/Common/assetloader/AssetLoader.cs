namespace common
{
    public delegate void OnAssetLoadProgress(AssetLoaderOption loaderOption, float progress);

    /// <summary>
    /// 出错信息回调
    /// </summary>
    public delegate void OnAssetLoadError(AssetLoaderOption loaderOption, string error);
}
