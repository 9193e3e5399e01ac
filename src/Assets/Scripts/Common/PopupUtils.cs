/*
 * Keeps one shared list of popups, keyed by asset name plus an optional sub-asset, so each popup's
 * prefab is loaded and instantiated once and then only shown or hidden. open adds the entry before
 * any loading starts. A synchronous load that returns an object finishes at once; otherwise
 * loadAsync is called, and the entry waits with a null gameObject until assetLoadComplete or
 * onAssetLoadError runs. open, close and isPopup all read a null gameObject as "still loading".
 * getInstance hands out the static instance that holds this list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class PopupUtils
    {
        /// <summary>
        /// Registry record for one popup; gameObject stays null until its asset has loaded and been
        /// instantiated.
        /// </summary>
        private class PopupOption
        {
            public string name;
            public string subAsset;

            /// <summary>
            /// True when a loader proxy was supplied, which skips the synchronous load attempt in
            /// open.
            /// </summary>
            public bool async;
            public LayerType layerType;

            public GameObject gameObject;
        }

        public static PopupUtils getInstance()
        {
            return instance;
        }

        public PopupUtils()
        {
            
        }

        private static PopupUtils instance = new PopupUtils();

        private List<PopupOption> popupList = new List<PopupOption>();

        /// <summary>
        /// Linear scan returning the first entry whose name and subAsset both match exactly, so a
        /// null subAsset matches only a null subAsset; returns null when nothing matches.
        /// </summary>
        private PopupOption getPopupOption(string name, string subAsset)
        {
            PopupOption options = null;
            foreach (var item in popupList)
            {
                if (item.name == name && item.subAsset == subAsset)
                {
                    return item;
                }
            }
            return options;
        }

        public void open(string name, string subAsset = null, LayerType layerType = LayerType.LAYER_BASE, IAssetLoaderProxy loaderProxy = null)
        {
            PopupOption options = getPopupOption(name, subAsset);
            if (options != null)
            {
                // An existing entry with an instance is simply reactivated, while an entry still
                // loading makes open return without issuing a second load request.
                if (options.gameObject != null)
                {
                    if (!options.gameObject.activeSelf)
                    {
                        options.gameObject.SetActive(true);
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                options = new PopupOption();
                options.name = name;
                options.subAsset = subAsset;
                options.async = loaderProxy != null;
                options.layerType = layerType;
                // Registered before loading starts, so a repeated open during an asynchronous load
                // finds this pending entry instead of loading again.
                popupList.Add(options);

                if (!options.async)
                {
                    // Synchronous attempt; a null result falls through to the asynchronous load
                    // below.
                    var assetObject = AssetLoaderUtils.getInstance().load(name);
                    if (assetObject != null)
                    {
                        assetLoadComplete(name, assetObject);
                        return;
                    }
                }
            
                AssetLoaderUtils.getInstance().loadAsync(name,
                    onAssetLoadComplete, null, onAssetLoadError, loaderProxy);
            }
        }

        /// <summary>
        /// Rescans from the start after each removal until no entry carries the failed path, so
        /// every popup sharing that asset is dropped, whatever its subAsset.
        /// </summary>
        private void onAssetLoadError(AssetLoaderOption loaderOption, string error)
        {
            while (true)
            {
                PopupOption options = null;
                foreach (var item in popupList)
                {
                    if (item.name == loaderOption.path)
                    {
                        options = item;
                        break;
                    }
                }
                if (options == null) break;
                popupList.Remove(options);
            }
            Debug.Log(error);
        }

        private void onAssetLoadComplete(AssetLoaderOption loaderOption, object assetObject)
        {
            assetLoadComplete(loaderOption.path, assetObject);
        }

        /// <summary>
        /// Serves every pending entry with this name, since several sub-assets of one bundle may be
        /// waiting on the same load; fromIndex lets each scan resume just after the entry handled
        /// last.
        /// </summary>
        private void assetLoadComplete(string name, object assetObject)
        {
            int fromIndex = 0;
            while (true)
            {
                PopupOption options = null;
                for (int i = fromIndex; i < popupList.Count; i++)
                {
                    var item = popupList[i];
                    if (item.name == name && item.gameObject == null)
                    {
                        options = item;
                        fromIndex = i + 1;
                        break;
                    }
                }
                if (options == null) break;
                object assetTarget = null;
                if (assetObject is AssetBundle)
                {
                    var ab = assetObject as AssetBundle;
                    // With no subAsset the bundle's main asset is used; otherwise the named
                    // GameObject is loaded from the bundle.
                    if (options.subAsset == null)
                    {
                        assetTarget = ab.mainAsset;
                    }
                    else
                    {
                        assetTarget = ab.LoadAsset<GameObject>(options.subAsset);
                    }
                }
                else
                {
                    assetTarget = assetObject;
                }

                if (assetTarget != null)
                {
                    var go = GameObject.Instantiate(assetTarget as GameObject, Vector3.zero, Quaternion.identity);
                    options.gameObject = go;
                    // Parents the new instance under the layer chosen when open was called.
                    LayerManager.getInstance().addChild(go.transform, options.layerType);
                }
                else
                {
                    popupList.Remove(options);
                    // Removing shifts later entries down one slot, so the scan index steps back.
                    // For example, a match at index 2 sets fromIndex to 3; after removal the next
                    // entry sits at index 2, and fromIndex returns to 2.
                    fromIndex--;
                }
            }
        }

        /// <summary>
        /// Hides the instance by default. With destroy, or while the entry is still loading, the
        /// entry is removed and any instance destroyed, so a later load completion finds no pending
        /// entry to fill.
        /// </summary>
        public void close(string name, string subAsset = null, bool destroy = false)
        {
            var options = getPopupOption(name, subAsset);
            if (options != null)
            {
                if (destroy || options.gameObject == null)
                {
                    popupList.Remove(options);
                    if (options.gameObject != null)
                    {
                        GameObject.Destroy(options.gameObject);
                    }
                }
                else
                {
                    if (options.gameObject != null && options.gameObject.activeSelf)
                    {
                        options.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// An entry still loading counts as open only when includeLoading is true; a loaded entry
        /// counts as open only while its instance is active.
        /// </summary>
        public bool isPopup(string name, string subAsset = null, bool includeLoading = true)
        {
            var options = getPopupOption(name, subAsset);
            if (options != null)
            {
                if (options.gameObject == null)
                {
                    if (includeLoading)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return options.gameObject != null && options.gameObject.activeSelf;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
