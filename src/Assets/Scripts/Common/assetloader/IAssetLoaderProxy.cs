/*
 * Callbacks for one asset's loading indicator, from show through progress and timeout to hide,
 * plus delay and timeout settings.
 */
namespace common
{
    public interface IAssetLoaderProxy
    {
        float delay { get; }
        float timeout { get; }

        void showLoading(AssetLoaderOption option);

        void updateLoading(AssetLoaderOption option, float progress);

        void timeoutLoading(AssetLoaderOption option);

        void hideLoading(AssetLoaderOption option);
    }
}
