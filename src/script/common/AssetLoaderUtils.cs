/*
 * Queues and runs asynchronous asset loads through AssetLoader objects, running at most
 * MAX_NUM_LOADING at once, and caches results and failure counts by path. A request first checks
 * the cache and the running and waiting loaders, then creates a loader that either starts at once
 * or waits. A single shared timer ticks the running loaders every 0.04 seconds, collects the
 * finished ones from completeOrErrorList, disposes them and starts waiting loaders in request
 * order. At most one loader with an IAssetLoaderProxy drives a loading display at a time, and load
 * offers a synchronous path for local asset bundles and resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class AssetLoaderUtils
    {
        /// <summary>
        /// Upper bound on loaders in loadingList; requests beyond it go to waitingList. It is
        /// public and writable, so a change affects only later admissions and promotions.
        /// </summary>
        public static int MAX_NUM_LOADING = 2;
        /// <summary>
        /// Number of recorded failures for a cached path after which requests for that path are
        /// refused with -1 instead of being retried.
        /// </summary>
        public static int MAX_TIMES_ERROR = 3;
        private static AssetLoaderUtils instance = new AssetLoaderUtils();
        /// <summary>
        /// Running loaders; they are ticked by timerUpdateHandler and are the only loaders the
        /// internal handlers and checkLoaderProxy look at.
        /// </summary>
        private List<AssetLoader> loadingList = new List<AssetLoader>();
        /// <summary>
        /// Loaders not yet started; they are promoted from the front when a running loader
        /// finishes.
        /// </summary>
        private List<AssetLoader> waitingList = new List<AssetLoader>();
        /// <summary>
        /// Records queued by the internal handlers; loaders leave loadingList and are disposed only
        /// when timerUpdateHandler drains this list, so loadingList isn't changed while it is being
        /// walked.
        /// </summary>
        private List<AssetResouce> completeOrErrorList = new List<AssetResouce>();
        /// <summary>
        /// Per-path cache: an entry holds either a loaded object with errorTimes 0 or a failure
        /// record with errorTimes above 0, and addCache keeps to these rules.
        /// </summary>
        private Dictionary<string, AssetResouce> assetCaches = new Dictionary<string, AssetResouce>();
        /// <summary>
        /// This field and currentProxyLoader are set and cleared together, so loaderProxy is
        /// non-null whenever currentProxyLoader is.
        /// </summary>
        private IAssetLoaderProxy loaderProxy;
        private AssetLoader currentProxyLoader;
        /// <summary>
        /// Id of the shared tick timer; 0 means none is running.
        /// </summary>
        private int timerId;
        /// <summary>
        /// Fixed step passed to every loader's update on each tick, whatever real time has elapsed.
        /// </summary>
        private const float deltaTime = 0.04f;

        /// <summary>
        /// Serves both as cache entry and as completion record; loader links the record to its
        /// loader until timerUpdateHandler disposes the loader and clears the field.
        /// </summary>
        private class AssetResouce
        {
            public object assetObject;
            public string path;
            public float loadTime;
            public float useTime;
            public AssetLoader loader;
            public int errorTimes;
        }

        public static AssetLoaderUtils getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Returns a cached object immediately and refreshes its useTime; otherwise starts or joins
        /// an async load and returns null, so the object arrives only through the callback. A
        /// failure record or an entry with a null object counts as a miss.
        /// </summary>
        public object getAssetObject(string path, OnAssetLoadComplete onAssetLoadComplete = null)
        {
            if (assetCaches.ContainsKey(path))
            {
                AssetResouce resource = assetCaches[path];
                if (resource.assetObject != null)
                {
                    resource.useTime = Time.time;
                    return resource.assetObject;
                }
            }
            loadAsync(path, onAssetLoadComplete);
            return null;
        }

        /// <summary>
        /// True only for an entry holding a non-null object; failure records don't count.
        /// </summary>
        public bool hasAssetObject(string path)
        {
            if (assetCaches.ContainsKey(path))
            {
                AssetResouce resource = assetCaches[path];
                if (resource.assetObject != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops loaded objects and failure counts alike, so paths that reached MAX_TIMES_ERROR can
        /// be requested again; loaders still running add their entries again when they finish.
        /// </summary>
        public void clearCache()
        {
            assetCaches.Clear();
        }

        public void removeCache(string path)
        {
            if (assetCaches.ContainsKey(path))
            {
                assetCaches.Remove(path);
            }
        }

        /// <summary>
        /// Wraps loadAsync with an option typed as texture; loadAudio and loadText below differ
        /// only in the data type.
        /// </summary>
        public int loadImage(string path, OnAssetLoadComplete onAssetLoadComplete, OnAssetLoadProgress onAssetLoadProgress = null, OnAssetLoadError onAssetLoadError = null, IAssetLoaderProxy loaderProxy = null)
        {
            AssetLoaderOption option = new AssetLoaderOption(path, AssetLoaderOption.DataType.texture);
            option.loaderProxy = loaderProxy;
            return loadAsync(option, onAssetLoadComplete, onAssetLoadProgress, onAssetLoadError);
        }

        public int loadAudio(string path, OnAssetLoadComplete onAssetLoadComplete, OnAssetLoadProgress onAssetLoadProgress = null, OnAssetLoadError onAssetLoadError = null, IAssetLoaderProxy loaderProxy = null)
        {
            AssetLoaderOption option = new AssetLoaderOption(path, AssetLoaderOption.DataType.audio);
            option.loaderProxy = loaderProxy;
            return loadAsync(option, onAssetLoadComplete, onAssetLoadProgress, onAssetLoadError);
        }

        public int loadText(string path, OnAssetLoadComplete onAssetLoadComplete, OnAssetLoadProgress onAssetLoadProgress = null, OnAssetLoadError onAssetLoadError = null, IAssetLoaderProxy loaderProxy = null)
        {
            AssetLoaderOption option = new AssetLoaderOption(path, AssetLoaderOption.DataType.text);
            option.loaderProxy = loaderProxy;
            return loadAsync(option, onAssetLoadComplete, onAssetLoadProgress, onAssetLoadError);
        }

        /// <summary>
        /// Builds an option from the path alone, leaving the data type to AssetLoaderOption's
        /// constructor.
        /// </summary>
        public int loadAsync(string path, OnAssetLoadComplete onAssetLoadComplete, OnAssetLoadProgress onAssetLoadProgress = null, OnAssetLoadError onAssetLoadError = null, IAssetLoaderProxy loaderProxy = null)
        {
            AssetLoaderOption option = new AssetLoaderOption(path);
            option.loaderProxy = loaderProxy;
            return loadAsync(option, onAssetLoadComplete, onAssetLoadProgress, onAssetLoadError);
        }

        /// <summary>
        /// Returns -1 when the path has failed too often, -2 when a cached result was delivered
        /// synchronously, the id of an existing loader when the request was merged into it, or the
        /// id of a new loader.
        /// </summary>
        public int loadAsync(AssetLoaderOption option, OnAssetLoadComplete onAssetLoadComplete, OnAssetLoadProgress onAssetLoadProgress = null, OnAssetLoadError onAssetLoadError = null)
        {
            if (option.useCache)
            {
                int code = checkCache(option, onAssetLoadComplete, onAssetLoadProgress, onAssetLoadError);
                // 0 means nothing usable was found, including a failure record below the limit, so
                // a fresh load starts.
                if (code != 0)
                {
                    return code;
                }
            }

            AssetLoader loader = new AssetLoader(option);
            // The internal handlers are subscribed before the caller's, so when the loader fires,
            // completeOrErrorList and (with useCache) the cache are updated before the caller's
            // callback runs; a callback that calls getAssetObject for the same path then gets a
            // hit.
            loader.onAssetLoadComplete += assetLoadCompleteHandler;
            loader.onAssetLoadError += assetLoadErrorHandler;
            if (onAssetLoadComplete != null)
            {
                loader.onAssetLoadComplete += onAssetLoadComplete;
            }
            if (onAssetLoadProgress != null)
            {
                loader.onAssetLoadProgress += onAssetLoadProgress;
            }
            if (onAssetLoadError != null)
            {
                loader.onAssetLoadError += onAssetLoadError;
            }

            // Example with MAX_NUM_LOADING 2: the first two requests start at once, and a third
            // waits until a tick drains a finished loader.
            if (loadingList.Count < MAX_NUM_LOADING)
            {
                loadingList.Add(loader);
                loader.loadAsync();
            }
            else
            {
                waitingList.Add(loader);
            }

            // Repeated calls start no second timer while timerId is set.
            addTimer();

            // A new loader may carry a proxy that takes over the loading display if none is
            // active.
            checkLoaderProxy();
            return loader.id;
        }

        /// <summary>
        /// Reports the same codes as checkCache without calling any callback: -1 for too many
        /// failures, 0 for a failure below the limit or an unknown path, -2 for a cached result,
        /// otherwise the id of the running or waiting loader for the path.
        /// </summary>
        public int getLoaderId(string path)
        {
            if (assetCaches.ContainsKey(path))
            {
                AssetResouce resouce = assetCaches[path];
                if (resouce.errorTimes > 0)
                {
                    if (resouce.errorTimes >= MAX_TIMES_ERROR)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return -2;
                }
            }
            if (loadingList.Count > 0)
            {
                foreach (var loader in loadingList)
                {
                    if (loader.loaderOption.path == path)
                    {
                        return loader.id;
                    }
                }
            }
            if (waitingList.Count > 0)
            {
                foreach (var loader in waitingList)
                {
                    if (loader.loaderOption.path == path)
                    {
                        return loader.id;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Detaches caller callbacks from a running or waiting loader by resetting each delegate to
        /// the internal handler alone, so the load still finishes and fills the cache. Merged
        /// requests share one loader, so this drops the callbacks of every caller that joined it.
        /// Ids of 0 or below, which are the status codes, are ignored.
        /// </summary>
        public void removeLoaderCallback(int loaderId)
        {
            if (loaderId <= 0)
            {
                return;
            }
            if (loadingList.Count > 0)
            {
                foreach (var loader in loadingList)
                {
                    if (loader.id == loaderId)
                    {
                        if (loader.onAssetLoadComplete != null)
                        {
                            loader.onAssetLoadComplete = assetLoadCompleteHandler;
                        }
                        if (loader.onAssetLoadProgress != null)
                        {
                            // Progress has no internal handler, so it is simply cleared.
                            loader.onAssetLoadProgress = null;
                        }
                        if (loader.onAssetLoadError != null)
                        {
                            loader.onAssetLoadError = assetLoadErrorHandler;
                        }
                        return;
                    }
                }
            }
            if (waitingList.Count > 0)
            {
                foreach (var loader in waitingList)
                {
                    if (loader.id == loaderId)
                    {
                        if (loader.onAssetLoadComplete != null)
                        {
                            loader.onAssetLoadComplete = assetLoadCompleteHandler;
                        }
                        if (loader.onAssetLoadProgress != null)
                        {
                            loader.onAssetLoadProgress = null;
                        }
                        if (loader.onAssetLoadError != null)
                        {
                            loader.onAssetLoadError = assetLoadErrorHandler;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous lookup: a cache hit is returned directly, asset bundles are read with
        /// AssetBundle.LoadFromFile and resource paths with Resources.Load, and the result is
        /// cached. For www and wwwBundle paths an async load without callbacks starts and null is
        /// returned, so the caller has to ask again later. Any other loader type returns null.
        /// </summary>
        public object load(string path)
        {
            if (assetCaches.ContainsKey(path))
            {
                AssetResouce resource = assetCaches[path];
                if (resource.assetObject != null)
                {
                    resource.useTime = Time.time;
                    return resource.assetObject;
                }
            }

            AssetLoaderOption.LoaderType loaderType = AssetLoaderOption.getLoaderType(path);
            object assetObject = null;
            if (loaderType == AssetLoaderOption.LoaderType.assetbundle)
            {
                assetObject = AssetBundle.LoadFromFile(path);
            }
            else if (loaderType == AssetLoaderOption.LoaderType.asset)
            {
                assetObject = Resources.Load(path);
            }
            else if (loaderType == AssetLoaderOption.LoaderType.www || loaderType == AssetLoaderOption.LoaderType.wwwBundle)
            {
                loadAsync(path, null);
                return null;
            }

            // A failed synchronous load leaves no failure record, unlike an async error.
            if (assetObject != null)
            {
                AssetResouce resource = new AssetResouce();
                resource.assetObject = assetObject;
                resource.path = path;
                resource.loadTime = resource.useTime = Time.time;
                addCache(resource);
            }
            return assetObject;
        }

        /// <summary>
        /// Decides whether a request can be answered without a new loader. Example with
        /// MAX_TIMES_ERROR 3: after three failures the error callback gets a message and -1 is
        /// returned, while after one failure 0 is returned and a retry follows. A successful entry
        /// calls the complete callback at once, or reports progress 1 when only a progress callback
        /// is given, and returns -2.
        /// </summary>
        private int checkCache(AssetLoaderOption option, OnAssetLoadComplete onAssetLoadComplete, OnAssetLoadProgress onAssetLoadProgress, OnAssetLoadError onAssetLoadError)
        {
            if (assetCaches.ContainsKey(option.path))
            {
                AssetResouce resource = assetCaches[option.path];
                if (resource.errorTimes > 0)
                {
                    if (resource.errorTimes >= MAX_TIMES_ERROR)
                    {
                        if (onAssetLoadError != null)
                        {
                            onAssetLoadError(option, string.Format("{0}累计加载错误达到{1}次，忽略后续的加载请求", resource.path, MAX_TIMES_ERROR));
                        }
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    resource.useTime = Time.time;
                    if (onAssetLoadComplete != null)
                    {
                        onAssetLoadComplete(option, resource.assetObject);
                    }
                    else if (onAssetLoadProgress != null)
                    {
                        onAssetLoadProgress(option, 1);
                    }
                    return -2;
                }
            }
            // A path that is already running or waiting is shared: the caller's callbacks are
            // attached to that loader and its id is returned.
            if (loadingList.Count > 0)
            {
                foreach (var loader in loadingList)
                {
                    if (loader.loaderOption.path == option.path)
                    {
                        checkDelegate(loader, onAssetLoadComplete, onAssetLoadProgress, onAssetLoadError);
                        return loader.id;
                    }
                }
            }
            if (waitingList.Count > 0)
            {
                foreach (var loader in waitingList)
                {
                    if (loader.loaderOption.path == option.path)
                    {
                        checkDelegate(loader, onAssetLoadComplete, onAssetLoadProgress, onAssetLoadError);
                        return loader.id;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds each non-null callback only if it isn't already in the loader's invocation list, so
        /// repeating a request with the same handler doesn't make it fire twice.
        /// </summary>
        private void checkDelegate(AssetLoader loader, OnAssetLoadComplete onAssetLoadComplete, OnAssetLoadProgress onAssetLoadProgress, OnAssetLoadError onAssetLoadError)
        {
            if (onAssetLoadComplete != null)
            {
                if (loader.onAssetLoadComplete == null || Array.IndexOf(loader.onAssetLoadComplete.GetInvocationList(), onAssetLoadComplete) == -1)
                {
                    loader.onAssetLoadComplete += onAssetLoadComplete;
                }
            }
            if (onAssetLoadProgress != null)
            {
                if (loader.onAssetLoadProgress == null || Array.IndexOf(loader.onAssetLoadProgress.GetInvocationList(), onAssetLoadProgress) == -1)
                {
                    loader.onAssetLoadProgress += onAssetLoadProgress;
                }
            }
            if (onAssetLoadError != null)
            {
                if (loader.onAssetLoadError == null || Array.IndexOf(loader.onAssetLoadError.GetInvocationList(), onAssetLoadError) == -1)
                {
                    loader.onAssetLoadError += onAssetLoadError;
                }
            }
        }

        /// <summary>
        /// Merge rules: a new failure for a failed path increments the stored count instead of
        /// replacing it, e.g. three failure records leave errorTimes 3. A success replaces any
        /// entry, and a failure never overwrites a loaded object.
        /// </summary>
        private void addCache(AssetResouce resource)
        {
            if (assetCaches.ContainsKey(resource.path))
            {
                AssetResouce old = assetCaches[resource.path];
                if (old.errorTimes > 0)
                {
                    if (resource.errorTimes > 0)
                    {
                        old.errorTimes += 1;
                    }
                    else
                    {
                        assetCaches[resource.path] = resource;
                    }
                }
                else
                {
                    if (resource.errorTimes == 0)
                    {
                        assetCaches.Remove(resource.path);
                        assetCaches.Add(resource.path, resource);
                    }
                }
            }
            else
            {
                assetCaches.Add(resource.path, resource);
            }
        }

        /// <summary>
        /// Records a failure with errorTimes 1 for the matching running loader; a loader that is no
        /// longer in loadingList is ignored.
        /// </summary>
        private void assetLoadErrorHandler(AssetLoaderOption loaderOption, string error)
        {
            foreach (var loader in loadingList)
            {
                if (loader.loaderOption == loaderOption)
                {
                    AssetResouce resouce = new AssetResouce();
                    resouce.path = loaderOption.path;
                    resouce.loader = loader;
                    resouce.errorTimes += 1;
                    completeOrErrorList.Add(resouce);
                    if (loaderOption.useCache)
                    {
                        addCache(resouce);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Wraps the result in a record with load and use times set to now and queues it; when
        /// useCache is set, the cache entry is that same object.
        /// </summary>
        private void assetLoadCompleteHandler(AssetLoaderOption loaderOption, object assetObject)
        {
            foreach (var loader in loadingList)
            {
                if (loader.loaderOption == loaderOption)
                {
                    AssetResouce resouce = new AssetResouce();
                    resouce.assetObject = assetObject;
                    resouce.path = loaderOption.path;
                    resouce.useTime = resouce.loadTime = Time.time;
                    resouce.loader = loader;
                    completeOrErrorList.Add(resouce);
                    if (loaderOption.useCache)
                    {
                        addCache(resouce);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Starts one repeating tick: a countdown of float.MaxValue with no completion callback,
        /// updating every 0.04 seconds, kept until removeTimer clears timerId.
        /// </summary>
        private void addTimer()
        {
            if (timerId == 0)
            {
                timerId = TimerUtils.getInstance().setCountdown(float.MaxValue, null, timerUpdateHandler, deltaTime);
            }
        }

        private void removeTimer()
        {
            if (timerId > 0)
            {
                TimerUtils.getInstance().removeTimer(timerId);
                timerId = 0;
            }
        }

        /// <summary>
        /// Each tick advances the running loaders, updates or times out the proxy display, then
        /// drains finished loaders, refills from waitingList, stops the timer when nothing is
        /// running and picks a new proxy.
        /// </summary>
        private void timerUpdateHandler(float remainSeconds)
        {
            // count is taken once, so a loader added during the loop, e.g. by a caller's callback
            // starting another load, is first updated on the next tick.
            int count = loadingList.Count;
            // Whether the display was already past its delay before this tick's updates; it lets
            // one update go out on the tick that crosses the delay.
            bool showedBefore = false;
            if (currentProxyLoader != null)
            {
                showedBefore = currentProxyLoader.loadDuration >= loaderProxy.delay;
            }
            for (int i = 0; i < count; i++)
            {
                loadingList[i].update(deltaTime);
            }
            if (currentProxyLoader != null)
            {
                // Example with delay 0.5: if loadDuration is 0.48 before the updates and 0.52
                // after, updateLoading runs even without new progress; later ticks call it only
                // when progressUpdated is set.
                if (currentProxyLoader.progressUpdated || !showedBefore)
                {
                    if (currentProxyLoader.loadDuration >= loaderProxy.delay)
                    {
                        loaderProxy.updateLoading(currentProxyLoader.loaderOption, currentProxyLoader.progress);
                    }
                }
                // A timeout of 0 or less disables this check.
                if (loaderProxy.timeout > 0 && currentProxyLoader.loadDuration >= loaderProxy.timeout)
                {
                    //按出错结束：回调调用者，并在下面与完成的加载器一起释放、补上等待的加载器
                    currentProxyLoader.onAssetLoadError(currentProxyLoader.loaderOption, "加载超时：" + currentProxyLoader.loaderOption.path);
                    // The error callback above runs while the loader is still in loadingList,
                    // which the internal handler needs to find it. The proxy fields are cleared
                    // here, so the drain below disposes the loader without calling hideLoading,
                    // and timeoutLoading takes its place.
                    if (loadingList.Contains(currentProxyLoader))
                    {
                        loadingList.Remove(currentProxyLoader);
                    }
                    loaderProxy.timeoutLoading(currentProxyLoader.loaderOption);
                    currentProxyLoader = null;
                    loaderProxy = null;
                }
            }
            // Finished loaders leave loadingList only here, after all updates of the tick.
            if (completeOrErrorList.Count > 0)
            {
                while (completeOrErrorList.Count > 0)
                {
                    AssetResouce res = completeOrErrorList[0];
                    AssetLoaderOption opt = res.loader.loaderOption;
                    loadingList.Remove(res.loader);
                    completeOrErrorList.RemoveAt(0);
                    // The display ends with its loader, and the checkLoaderProxy call below may
                    // choose another one.
                    if (currentProxyLoader != null && currentProxyLoader == res.loader)
                    {
                        loaderProxy.hideLoading(opt);
                        loaderProxy = null;
                        currentProxyLoader = null;
                    }
                    if (res.loader != null)
                    {
                        res.loader.dispose();
                        res.loader = null;
                    }
                }
                // Waiting loaders start in request order until the running limit is reached again.
                while (loadingList.Count < MAX_NUM_LOADING && waitingList.Count > 0)
                {
                    AssetLoader loader = waitingList[0];
                    waitingList.RemoveAt(0);
                    loadingList.Add(loader);
                    loader.loadAsync();
                }
                // The timer stops only here, after a drain; while loaders are still running it
                // keeps ticking.
                if (loadingList.Count == 0)
                {
                    removeTimer();
                }
                checkLoaderProxy();
            }
        }

        /// <summary>
        /// Chooses the first running loader whose option has a proxy, and only when no proxy is
        /// active; waiting loaders are not considered. showLoading is called here only if that
        /// loader is already past the proxy's delay; otherwise timerUpdateHandler sends the first
        /// updateLoading once the delay is reached.
        /// </summary>
        private void checkLoaderProxy()
        {
            if (loaderProxy != null)
            {
                return;
            }
            int count = loadingList.Count;
            if (count == 0)
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                AssetLoader loader = loadingList[i];
                AssetLoaderOption option = loader.loaderOption;
                if (option.loaderProxy != null)
                {
                    loaderProxy = option.loaderProxy;
                    currentProxyLoader = loader;
                    break;
                }
            }
            if (loaderProxy == null)
            {
                return;
            }
            if (currentProxyLoader.loadDuration >= loaderProxy.delay)
            {
                loaderProxy.showLoading(currentProxyLoader.loaderOption);
            }
        }
    }
}
