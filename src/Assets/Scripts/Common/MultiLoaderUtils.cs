/*
 * Runs batch asset loads one batch at a time. Each loadMulti call wraps its assets in a
 * MultiLoaderOption and appends it to a queue, and checkNextOption starts the head of the queue
 * only when no batch is current. Within a batch, assets load one after another through
 * AssetLoaderUtils.loadAsync. Each completion or error appends to the batch's assets and starts
 * the next load, until every asset has a result and onMultiLoadComplete receives the list. An
 * optional IMultiLoaderProxy shows loading UI once its delay has passed, using a TimerUtils
 * countdown when needed, and hides it at completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class MultiLoaderUtils
    {
        private static MultiLoaderUtils instance;
        
        /// <summary>
        /// First-in, first-out queue of waiting batches; the running batch is taken out of it and
        /// held in currentOption.
        /// </summary>
        private List<MultiLoaderOption> options = new List<MultiLoaderOption>();

        /// <summary>
        /// Null when idle; the asset callbacks read it, relying on only the current batch having a
        /// load in flight.
        /// </summary>
        private MultiLoaderOption currentOption;

        /// <summary>
        /// Zero means no pending show-loading timer; TimerUtils ids start at 1, so zero is never a
        /// real id.
        /// </summary>
        private int delayShowLoadingTimerId = 0;

        public static MultiLoaderUtils getInstance()
        {
            if (instance == null)
            {
                instance = new MultiLoaderUtils();
            }
            return instance;
        }

        /// <summary>
        /// If a batch with the same name and the same paths in any order is running or queued, the
        /// new callbacks are merged into it and nothing loads twice; otherwise a new batch is
        /// queued and started if the loader is idle.
        /// </summary>
        public void loadMulti(string[] paths, string name,
            OnMultiLoadComplete onMultiLoadComplete,
            OnMultiLoadUpdate onMultiLoadUpdate = null,
            OnMultiLoadProgress onMultiLoadProgress = null)
        {
            if (paths == null || paths.Length == 0)
            {
                throw new System.Exception("加载的资源列表不能为空");
            }

            var multiOption = checkOptionExist(paths, name);
            if (multiOption!=null)
            {
                checkDelegate(multiOption, onMultiLoadComplete, onMultiLoadUpdate, onMultiLoadProgress, null);
            }
            else
            {
                multiOption = new MultiLoaderOption(paths, name);
                if (onMultiLoadComplete!=null)
                {
                    multiOption.onMultiLoadComplete += onMultiLoadComplete;
                }
                if (onMultiLoadProgress!=null)
                {
                    multiOption.onMultiLoadProgress += onMultiLoadProgress;
                }
                if (onMultiLoadUpdate!=null)
                {
                    multiOption.onMultiLoadUpdate += onMultiLoadUpdate;
                }
                options.Add(multiOption);
                
                checkNextOption();
            }
        }

        /// <summary>
        /// Deduplicates like the path overload; an existing batch keeps its proxy if it already has
        /// one.
        /// </summary>
        public void loadMulti(string[] paths, string name, OnMultiLoadComplete onMultiLoadComplete, IMultiLoaderProxy loaderProxy)
        {
            if (paths == null || paths.Length == 0)
            {
                throw new System.Exception("加载的资源列表不能为空");
            }
            
            var multiOption = checkOptionExist(paths, name);
            if (multiOption != null)
            {
                Debug.Log("资源加载重复执行：" + name);
                checkDelegate(multiOption, onMultiLoadComplete, null, null, loaderProxy);
            }
            else
            {
                multiOption = new MultiLoaderOption(paths, name);
                if (onMultiLoadComplete != null)
                {
                    multiOption.onMultiLoadComplete += onMultiLoadComplete;
                }
                if (loaderProxy != null)
                {
                    multiOption.loaderProxy = loaderProxy;
                }
                options.Add(multiOption);
                
                checkNextOption();
            }
        }

        /// <summary>
        /// Has no duplicate check, so a batch with identical content is always queued and loaded
        /// separately.
        /// </summary>
        public void loadMulti(AssetLoaderOption[] assetOptions, string name,
            OnMultiLoadComplete onMultiLoadComplete,
            OnMultiLoadUpdate onMultiLoadUpdate = null,
            OnMultiLoadProgress onMultiLoadProgress = null)
        {
            if (assetOptions == null || assetOptions.Length == 0)
            {
                throw new System.Exception("加载的资源列表不能为空");
            }
            
            var multiOption = new MultiLoaderOption(assetOptions, name);
            if (onMultiLoadComplete!=null)
            {
                multiOption.onMultiLoadComplete += onMultiLoadComplete;
            }
            if (onMultiLoadProgress!=null)
            {
                multiOption.onMultiLoadProgress += onMultiLoadProgress;
            }
            if (onMultiLoadUpdate!=null)
            {
                multiOption.onMultiLoadUpdate += onMultiLoadUpdate;
            }
            
            options.Add(multiOption);
            
            checkNextOption();
        }

        /// <summary>
        /// Returns while a batch is running; currentOptionComplete calls it again, so batches run
        /// in the order they were queued.
        /// </summary>
        private void checkNextOption()
        {
            if (currentOption!=null) return;

            if (options.Count > 0)
            {
                this.currentOption = options[0];
                options.RemoveAt(0);

                // The proxy check runs before the first load starts; because duration counts from
                // construction, a batch that waited in the queue longer than delay shows loading
                // at once.
                checkCurrentLoaderProxyDelay();
                this.checkNextLoader(currentOption);
            }
        }

        /// <summary>
        /// Replaces any pending timer so at most one exists; the null update handler means only
        /// timerDelayComplete fires.
        /// </summary>
        private void addDelayShowLoadingTimer(float countdown)
        {
            if (delayShowLoadingTimerId!=0)
            {
                removeDelayShowLoadingTimer();
            }
            delayShowLoadingTimerId = TimerUtils.getInstance().setCountdown(countdown, timerDelayComplete,null,1,1);
        }

        private void removeDelayShowLoadingTimer()
        {
            if (delayShowLoadingTimerId!=0)
            {
                TimerUtils.getInstance().removeTimer(delayShowLoadingTimerId);
                delayShowLoadingTimerId = 0;
            }
        }

        /// <summary>
        /// Clears the id first because TimerUtils has already destroyed the fired timer; if
        /// duration still falls short of delay, the recheck sets another timer for the remainder.
        /// </summary>
        private void timerDelayComplete()
        {
            delayShowLoadingTimerId = 0;
            checkCurrentLoaderProxyDelay();
        }
        /// <summary>
        /// For example, with delay 0.5 and duration 0.2, a 0.3-second timer is set; at duration
        /// 0.6, showLoading is called immediately.
        /// </summary>
        private void checkCurrentLoaderProxyDelay()
        {
            if (currentOption.loaderProxy != null)
            {
                if (currentOption.duration>=currentOption.loaderProxy.delay)
                {
                    currentOption.loaderProxy.showLoading(currentOption.name);
                }
                else
                {
                    addDelayShowLoadingTimer(currentOption.loaderProxy.delay-currentOption.duration);
                }
            }
        }
        private void checkNextLoader(MultiLoaderOption option)
        {
            // The index comes from the number of collected results, so success and error both
            // advance it; with 3 options and 2 results, index 2 loads next, and with 3 results the
            // batch completes.
            option.currentIndex = option.assets.Count;
            if (option.currentIndex >= option.assetOptions.Length)
            {
                checkCurrentOptionCompleteDelay();
                return;
            }

            var assetOption = option.assetOptions[option.currentIndex];
            // Per-asset progress is requested only when a progress callback or a proxy will
            // consume it.
            if (option.onMultiLoadProgress != null ||
                option.loaderProxy != null)
            {
                AssetLoaderUtils.getInstance().loadAsync(assetOption,
                    onAssetLoadComplete, onAssetLoadProgress, onAssetLoadError);
            }
            else
            {
                AssetLoaderUtils.getInstance().loadAsync(assetOption,
                    onAssetLoadComplete, null, onAssetLoadError);
            }
        }

        /// <summary>
        /// Completion waits for completeDelay only when the loading UI has been shown, meaning
        /// duration is at least delay; this countdown's id is not stored, so
        /// removeDelayShowLoadingTimer does not cancel it.
        /// </summary>
        private void checkCurrentOptionCompleteDelay()
        {
            if (currentOption.loaderProxy!=null && currentOption.loaderProxy.completeDelay>0 
                && currentOption.duration >= currentOption.loaderProxy.delay)
            {
                TimerUtils.getInstance().setCountdown(currentOption.loaderProxy.completeDelay,
                    currentOptionComplete, null, 1, 1);
            }
            else
            {
                currentOptionComplete();
            }
        }

        /// <summary>
        /// currentOption is cleared before onMultiLoadComplete runs. A loadMulti call made from
        /// inside that callback therefore starts a new batch rather than merging into the finished
        /// one, and the checkNextOption below then returns.
        /// </summary>
        private void currentOptionComplete()
        {
            var _currentOption = currentOption;
            var _currentList = _currentOption.assets;
            if (_currentOption.loaderProxy != null && currentOption.duration >= currentOption.loaderProxy.delay)
            {
                _currentOption.loaderProxy.hideLoading(_currentOption.name);
            }

            // The batch drops its list, but the callback still receives it through _currentList.
            currentOption.assets = null;
            currentOption = null;
            
            if (_currentOption.onMultiLoadComplete != null)
            {
                _currentOption.onMultiLoadComplete(_currentList, _currentOption.name);
            }

            // Cancels a show-loading timer that is still pending, so it cannot fire against the
            // next batch.
            removeDelayShowLoadingTimer();
            checkNextOption();
        }

        private void onAssetLoadError(AssetLoaderOption loaderOption, string error)
        {
            // A failed asset leaves null at its position, so result indexes keep matching
            // assetOptions.
            currentOption.assets.Add(null);
            checkNextLoader(currentOption);
        }

        /// <summary>
        /// currentIndex is the asset now loading, and progress refers to that single asset rather
        /// than to the whole batch.
        /// </summary>
        private void onAssetLoadProgress(AssetLoaderOption loaderOption, float progress)
        {
            if (currentOption.onMultiLoadProgress != null)
            {
                currentOption.onMultiLoadProgress(progress, currentOption.currentIndex, 
                    currentOption.assetOptions.Length, currentOption.name);
            }

            if (currentOption.loaderProxy != null)
            {
                currentOption.loaderProxy.updateLoading(progress, currentOption.currentIndex, 
                    currentOption.assetOptions.Length, currentOption.name);
            }
        }

        private void onAssetLoadComplete(AssetLoaderOption loaderOption, object assetObject)
        {
            currentOption.assets.Add(assetObject);
            if (currentOption.onMultiLoadUpdate != null)
            {
                currentOption.onMultiLoadUpdate(assetObject, currentOption.currentIndex, currentOption.name);
            }

            checkNextLoader(currentOption);
        }

        /// <summary>
        /// Checks the running batch first, then the queue in order, and returns the first match on
        /// both name and path set.
        /// </summary>
        private MultiLoaderOption checkOptionExist(string[] paths, string name)
        {
            if (currentOption==null)
            {
                return null;
            }
            if (currentOption.name==name && checkPathsEqual(paths,currentOption.assetOptions))
            {
                return currentOption;
            }
            
            if (options.Count>0)
            {
                for (int i = 0; i < options.Count; i++)
                {
                    if (options[i].name==name && checkPathsEqual(paths,options[i].assetOptions))
                    {
                        return options[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Compares as unordered lists with duplicates counted: each matched path is blanked in a
        /// copy so it cannot match twice. For example, paths a,a against options a,b fails when b
        /// is not found.
        /// </summary>
        private bool checkPathsEqual(string[] paths, AssetLoaderOption[] assetOptions)
        {
            if (paths.Length!=assetOptions.Length)
            {
                return false;
            }
            var length = paths.Length;
            string[] copyPaths = new string[length];
            paths.CopyTo(copyPaths,0);
            for (int i = 0; i < length; i++)
            {
                var copyPathIndex = Array.IndexOf(copyPaths, assetOptions[i].path);
                if (copyPathIndex==-1)
                {
                    return false;
                }
                else
                {
                    copyPaths[copyPathIndex] = null;
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// Adds each non-null delegate only if it is not already in the invocation list, so
        /// repeating an identical request notifies each callback once.
        /// </summary>
        private void checkDelegate(MultiLoaderOption multiOption, OnMultiLoadComplete onMultiLoadComplete, OnMultiLoadUpdate onMultiLoadUpdate, OnMultiLoadProgress onMultiLoadProgress, IMultiLoaderProxy loaderProxy)
        {
            if (onMultiLoadComplete!=null)
            {
                if (multiOption.onMultiLoadComplete==null || Array.IndexOf(multiOption.onMultiLoadComplete.GetInvocationList(),onMultiLoadComplete)==-1)
                {
                    multiOption.onMultiLoadComplete += onMultiLoadComplete;
                }
            }
            
            if (onMultiLoadProgress!=null)
            {
                if (multiOption.onMultiLoadProgress==null || Array.IndexOf(multiOption.onMultiLoadProgress.GetInvocationList(),onMultiLoadProgress)==-1)
                {
                    multiOption.onMultiLoadProgress += onMultiLoadProgress;
                }
            }
            
            if (onMultiLoadUpdate!=null)
            {
                if (multiOption.onMultiLoadUpdate==null || Array.IndexOf(multiOption.onMultiLoadUpdate.GetInvocationList(),onMultiLoadUpdate)==-1)
                {
                    multiOption.onMultiLoadUpdate += onMultiLoadUpdate;
                }
            }

            // The first proxy attached to a batch is kept, and later ones are ignored.
            if (loaderProxy != null && multiOption.loaderProxy==null)
            {
                multiOption.loaderProxy = loaderProxy;
            }
        }
        
    }
}
