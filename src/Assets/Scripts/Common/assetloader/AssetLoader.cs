/*
 * Loads one asset described by loaderOption. Resources assets and local AssetBundles load
 * synchronously, other local paths are read from disk, and remote URLs go through UnityWebRequest.
 * loadAsync only starts the work and stores any immediate result; every callback fires from
 * update, so even instant results are reported on the next update. update also polls the web
 * request and reports approximate progress. finish runs once, calling onAssetLoadComplete for a
 * non-null result without an error and onAssetLoadError otherwise, while dispose drops the
 * callbacks and aborts an unfinished request.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace common
{
    public delegate void OnAssetLoadProgress(AssetLoaderOption loaderOption, float progress);

    /// <summary>
    /// 出错信息回调
    /// </summary>
    public delegate void OnAssetLoadError(AssetLoaderOption loaderOption, string error);

    /// <summary>
    /// 单个资源的加载器：loadAsync开始加载，由AssetLoaderUtils定时调用update推进，完成或出错时回调
    /// </summary>
    public class AssetLoader
    {
        /// <summary>
        /// Shared by all loaders; each constructor increments it, so ids start at 1 and keep cached
        /// bundle file names apart.
        /// </summary>
        private static int lastId;

        public int id { get; private set; }

        public AssetLoaderOption loaderOption { get; private set; }

        public OnAssetLoadComplete onAssetLoadComplete;

        public OnAssetLoadProgress onAssetLoadProgress;

        public OnAssetLoadError onAssetLoadError;

        /// <summary>已加载的时间(秒)</summary>
        public float loadDuration { get; private set; }

        /// <summary>加载进度 0~1</summary>
        public float progress { get; private set; }

        /// <summary>最近一次update中进度是否有变化</summary>
        public bool progressUpdated { get; private set; }

        /// <summary>
        /// Starts at -1 so the first setProgress, even with 0, counts as a change and fires
        /// onAssetLoadProgress.
        /// </summary>
        private float reportedProgress = -1f;
        private bool started;
        private bool finished;
        private bool disposed;

        //同步取得的结果，在下一次update时回调
        private object syncResult;
        private string syncError;
        private bool syncDone;

        private UnityWebRequest request;
        private UnityWebRequestAsyncOperation operation;

        public AssetLoader(AssetLoaderOption option)
        {
            id = ++lastId;
            loaderOption = option;
        }

        public void loadAsync()
        {
            // A loader starts at most once; a repeat call or a call after dispose does nothing.
            if (started || disposed)
            {
                return;
            }
            started = true;
            string path = loaderOption.path;
            try
            {
                switch (loaderOption.loaderType)
                {
                    // A missing Resources asset becomes an error, which is reported at the next
                    // update.
                    case AssetLoaderOption.LoaderType.asset:
                        syncResult = loadResource(path);
                        if (syncResult == null)
                        {
                            syncError = "资源不存在：" + path;
                        }
                        syncDone = true;
                        break;
                    case AssetLoaderOption.LoaderType.assetbundle:
                        syncResult = AssetBundle.LoadFromFile(path);
                        if (syncResult == null)
                        {
                            syncError = "AssetBundle加载失败：" + path;
                        }
                        syncDone = true;
                        break;
                    default:
                        if (isRemote(path))
                        {
                            request = UnityWebRequest.Get(path);
                            operation = request.SendWebRequest();
                        }
                        else
                        {
                            string file = localFile(path);
                            if (!File.Exists(file))
                            {
                                syncError = "文件不存在：" + path;
                            }
                            else
                            {
                                syncResult = convert(File.ReadAllBytes(file));
                            }
                            syncDone = true;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception becomes an error reported at the next update, so loadAsync does
                // not throw on a failed load.
                syncResult = null;
                syncError = e.Message;
                syncDone = true;
            }
        }

        public void update(float dt)
        {
            // Reset on every call, so progressUpdated reflects only this update.
            progressUpdated = false;
            // Loaders that are not started, already finished or disposed neither count time nor
            // report.
            if (!started || finished || disposed)
            {
                return;
            }
            loadDuration += dt;

            // Synchronous results, including errors, finish on the first update after loadAsync.
            if (syncDone)
            {
                finish(syncResult, syncError);
                return;
            }

            if (operation != null)
            {
                if (operation.isDone)
                {
                    // A failed transfer reports the request's error text, or a generic message if
                    // it has none.
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        finish(null, request.error ?? ("加载失败：" + loaderOption.path));
                    }
                    else
                    {
                        object result = null;
                        string error = null;
                        try
                        {
                            result = convert(request.downloadHandler.data);
                        }
                        catch (Exception e)
                        {
                            error = e.Message;
                        }
                        // A successful download whose conversion yields null, such as an
                        // undecodable image, is turned into an error.
                        if (result == null && error == null)
                        {
                            error = "资源解析失败：" + loaderOption.path;
                        }
                        finish(result, error);
                    }
                }
                else
                {
                    //不知道总长度，按已下载字节数逼近
                    ulong bytes = request.downloadedBytes;
                    // The value approaches but never reaches 1 before completion: 65536 bytes give
                    // 0.5, 196608 give 0.75, and it is capped at 0.99.
                    setProgress(bytes == 0 ? 0f : Math.Min(0.99f, bytes / (bytes + 65536f)));
                }
            }
        }

        private void finish(object result, string error)
        {
            // finished is set first, so update never finishes twice, even if a callback throws.
            finished = true;
            if (error == null && result != null)
            {
                setProgress(1f);
                if (onAssetLoadComplete != null)
                {
                    onAssetLoadComplete(loaderOption, result);
                }
            }
            else
            {
                if (onAssetLoadError != null)
                {
                    // A null result without an error still reaches onAssetLoadError, with a
                    // generic message.
                    onAssetLoadError(loaderOption, error ?? ("加载失败：" + loaderOption.path));
                }
            }
        }

        private void setProgress(float value)
        {
            progress = value;
            // Listeners are called only when the value differs from the last one reported.
            if (value != reportedProgress)
            {
                reportedProgress = value;
                progressUpdated = true;
                if (onAssetLoadProgress != null)
                {
                    onAssetLoadProgress(loaderOption, value);
                }
            }
        }

        private object loadResource(string path)
        {
            // When dataType is neither texture nor audio, including when it is unset, the untyped
            // Resources.Load is used.
            if (loaderOption.dataType == AssetLoaderOption.DataType.texture)
            {
                return nullIfMissing(Resources.Load<Texture2D>(path));
            }
            if (loaderOption.dataType == AssetLoaderOption.DataType.audio)
            {
                return nullIfMissing(Resources.Load<AudioClip>(path));
            }
            return nullIfMissing(Resources.Load(path));
        }

        private static object nullIfMissing(UnityEngine.Object asset)
        {
            // Unity's overloaded equality treats a missing or destroyed asset as null, so it is
            // turned into a real null before it is stored as object.
            return asset == null ? null : asset;
        }

        private object convert(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            AssetLoaderOption.LoaderType loaderType = loaderOption.loaderType;
            if (loaderType == AssetLoaderOption.LoaderType.wwwBundle)
            {
                //下载的AssetBundle先落地再打开
                string file = Path.Combine(Application.temporaryCachePath, "assetloader", id + "_" + Path.GetFileName(new Uri(loaderOption.path).AbsolutePath));
                // The name joins the loader id with the URL's file name, dropping the query via
                // AbsolutePath; for example, loader 7 fetching .../ui.bundle?v=2 writes
                // 7_ui.bundle.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, data);
                return AssetBundle.LoadFromFile(file);
            }
            // An explicit dataType wins; otherwise the path's extension decides, and an unknown
            // extension returns the raw bytes.
            AssetLoaderOption.DataType? dataType = loaderOption.dataType ?? guessDataType(loaderOption.path);
            if (dataType == AssetLoaderOption.DataType.texture)
            {
                // LoadImage replaces the initial 2x2 size with the image's size and returns false
                // for data it cannot decode.
                Texture2D texture = new Texture2D(2, 2);
                if (!texture.LoadImage(data))
                {
                    return null;
                }
                texture.name = Path.GetFileNameWithoutExtension(loaderOption.path);
                return texture;
            }
            if (dataType == AssetLoaderOption.DataType.text)
            {
                return Encoding.UTF8.GetString(data);
            }
            // Audio from a file or URL always fails here; the exception is caught in loadAsync or
            // update and turned into an error callback.
            if (dataType == AssetLoaderOption.DataType.audio)
            {
                //引擎没有从字节创建AudioClip的接口，音频只从Resources或AssetBundle取得
                throw new NotSupportedException("不能从文件或网络数据创建音频：" + loaderOption.path);
            }
            return data;
        }

        private static AssetLoaderOption.DataType? guessDataType(string path)
        {
            // The query is cut off before the extension is taken, so icon.PNG?x=1 counts as .png.
            string ext = Path.GetExtension(path.Split('?')[0]).ToLowerInvariant();
            switch (ext)
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                    return AssetLoaderOption.DataType.texture;
                case ".wav":
                case ".ogg":
                case ".mp3":
                    return AssetLoaderOption.DataType.audio;
                case ".txt":
                case ".json":
                case ".xml":
                case ".csv":
                    return AssetLoaderOption.DataType.text;
            }
            return null;
        }

        private static bool isRemote(string path)
        {
            return path.Contains("://") && !path.StartsWith("file://", StringComparison.OrdinalIgnoreCase);
        }

        private static string localFile(string path)
        {
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(path).LocalPath;
            }
            return path;
        }

        public void dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            // Clearing the callbacks guarantees that nothing fires after dispose and releases
            // their targets.
            onAssetLoadComplete = null;
            onAssetLoadProgress = null;
            onAssetLoadError = null;
            if (request != null)
            {
                // Only an unfinished request is aborted; a finished one is just disposed.
                if (operation != null && !operation.isDone)
                {
                    request.Abort();
                }
                request.Dispose();
                request = null;
                operation = null;
            }
            syncResult = null;
        }
    }
}
