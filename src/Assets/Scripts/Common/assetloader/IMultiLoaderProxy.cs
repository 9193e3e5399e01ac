/*
 * Callbacks for a named batch's loading indicator, with progress, current index and total, plus
 * delay settings.
 */
namespace common
{
    public interface IMultiLoaderProxy
    {
        float delay { get; }

        float completeDelay { get; }

        void showLoading(string name);

        void updateLoading(float progress, int currentIndex, int total, string name);

        void hideLoading(string name);
    }
}
