using System;
using System.IO;

namespace common
{
    /// <summary>
    /// 一次资源加载的参数：路径、是否缓存、数据类型和loading代理
    /// </summary>
    public class AssetLoaderOption
    {
        /// <summary>
        /// 网络/文件资源的数据类型
        /// </summary>
        public enum DataType
        {
            texture,
            audio,
            text
        }

        /// <summary>
        /// 加载方式
        /// </summary>
        public enum LoaderType
        {
            asset,          //Resources里的资源(不带扩展名的相对路径)
            assetbundle,    //本地AssetBundle文件
            www,            //网络或本地文件
            wwwBundle       //网络AssetBundle
        }

        private static readonly string[] BUNDLE_EXTENSIONS = { ".assetbundle", ".unity3d", ".ab", ".bundle" };

        public string path;

        public bool useCache = true;

        /// <summary>网络/文件资源的数据类型，不指定时按扩展名判断</summary>
        public DataType? dataType;

        public IAssetLoaderProxy loaderProxy;

        public AssetLoaderOption(string path)
        {
            this.path = path;
        }

        public AssetLoaderOption(string path, bool useCache)
        {
            this.path = path;
            this.useCache = useCache;
        }

        public AssetLoaderOption(string path, DataType dataType)
        {
            this.path = path;
            this.dataType = dataType;
        }

        public LoaderType loaderType
        {
            get { return getLoaderType(path); }
        }

        /// <summary>
        /// 按路径判断加载方式：带协议的是网络资源，绝对路径是本地文件，AssetBundle按扩展名区分，其余为Resources资源
        /// </summary>
        public static LoaderType getLoaderType(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return LoaderType.asset;
            }
            bool isBundle = isBundlePath(path);
            if (path.Contains("://"))
            {
                return isBundle ? LoaderType.wwwBundle : LoaderType.www;
            }
            if (isBundle)
            {
                return LoaderType.assetbundle;
            }
            if (Path.IsPathRooted(path) || (path.Length > 1 && path[1] == ':'))
            {
                return LoaderType.www;
            }
            return LoaderType.asset;
        }

        private static bool isBundlePath(string path)
        {
            string clean = path;
            int query = clean.IndexOf('?');
            if (query >= 0)
            {
                clean = clean.Substring(0, query);
            }
            foreach (string ext in BUNDLE_EXTENSIONS)
            {
                if (clean.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
