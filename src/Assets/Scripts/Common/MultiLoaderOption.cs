/*
 * Holds one batch load run by MultiLoaderUtils: the asset options in load order, the results
 * collected so far, the caller's callbacks and optional loading proxy, and the real time at which
 * the batch was created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class MultiLoaderOption
    {
        public string name { get; private set; }
        public AssetLoaderOption[] assetOptions { get; private set; }
        /// <summary>
        /// Gains one entry per finished asset, null for a failed one, so its Count is the index of
        /// the next asset to load.
        /// </summary>
        public List<object> assets = new List<object>();
        public OnMultiLoadProgress onMultiLoadProgress;
        public OnMultiLoadComplete onMultiLoadComplete;
        public OnMultiLoadUpdate onMultiLoadUpdate;
        public IMultiLoaderProxy loaderProxy;

        public int currentIndex;

        /// <summary>
        /// Counts real seconds since construction, including time the batch spent queued behind
        /// other batches.
        /// </summary>
        public float duration
        {
            get { return Time.realtimeSinceStartup - startTime; }
        }
        
        private float startTime;

        public MultiLoaderOption(string[] paths, string name)
        {
            this.assetOptions = new AssetLoaderOption[paths.Length];
            this.name = name;
            
            startTime = Time.realtimeSinceStartup;
                
            for (var i = 0; i < paths.Length; i++)
            {
                this.assetOptions[i] = new AssetLoaderOption(paths[i], true);
            }
        }

        public MultiLoaderOption(AssetLoaderOption[] assetOptions, string name)
        {
            this.assetOptions = assetOptions;
            this.name = name;
            startTime = Time.realtimeSinceStartup;
        }
        
    }
}
