/*
 * Loads assets from one AssetBundle read from StreamingAssets under Application.dataPath and holds
 * the asset paths used with it. The bundle is opened lazily on the first request and cached in a
 * static field for all later lookups. Loaders call loadAssetBundle before reading that field. A
 * load failure is shown through TipView and leaves the field null, so the next request tries
 * again. The gray number sheet is sliced into sprites once and cached.
 */
using System;
using UnityEngine;

public enum AssetType
{
    ASSET_RES,
    ASSET_STREAM,
}

public class ResourceUtils
{
    #region 资源加载
    //目前使用一个大资源文件集
    private static AssetBundle assets;

    private const string ASSET_BUNDLE = "assetbundle/dynamics.assetbundle";

    private const string ASSET_BUNDLE_CARD = "assetbundle/card.assetbundle";
    #endregion

    public static SceneTipParams SCENE_TIP_SHUTDOWN = new SceneTipParams("Assets/resource/dynamics/scenetip/label_shutdown.png", 100, -1f);



    //灰色数字精灵表
    public const string SHEET_GRAY = "Assets/resource/dynamics/spritesheets/number_gray.png";
    private static Sprite[] _sheet_gray;

    //10个灰色数字
    public static Sprite[] sheet_gray
    {
        get
        {
            if (_sheet_gray == null)
            {
                _sheet_gray = ResourceUtils.getSprites(SHEET_GRAY);
            }
            return _sheet_gray;
        }
    }

    public const string HEAD_PATH = "Assets/resource/dynamics/head/{0}.jpg";

    public const string RANDOM_FIRST_NAME = "Assets/resource/dynamics/text/firstname.txt";

    public const string RANDOM_LAST_NAME = "Assets/resource/dynamics/text/lastname.txt";

    public const string AUDIO_BG_PATH = "Assets/resource/dynamics/audio/{0}";

    public const string AUDIO_SOUND_PATH = "Assets/resource/dynamics/audio/sound/{0}";

    public const string BG_MUSIC_LOGIN = "login.ogg";

    public const string BG_MUSIC_HALL = "hall.ogg";

    public const string BG_MUSIC_SCENE = "scene.ogg";



    /// <summary>
    /// 取得某个资源
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public static T getResource<T>(string path) where T : UnityEngine.Object
    {
        loadAssetBundle();
        return assets.LoadAsset<T>(path);
    }

    /// <summary>
    /// Returns the asset as object, with typeof(T) as the type filter; either AssetType value loads
    /// from the shared bundle.
    /// </summary>
    public static object getResource<T>(string path, AssetType type)
    {
        AssetBundle asset = null;
        if (type == AssetType.ASSET_RES || type == AssetType.ASSET_STREAM)
        {
            asset = assets;
            if (asset == null)
            {
                loadAssetBundle();
                asset = assets;
            }
        }
        return asset.LoadAsset(path, typeof(T));
    }

    /// <summary>
    /// 一整个 asset bundle 里面有多个 texture，用于取得其中的某一个
    /// </summary>
    public static Sprite[] getSprites(string path)
    {
        loadAssetBundle();
        // The first returned object is dropped and the rest are cast to Sprite, so eleven objects
        // give ten sprites. An entry that is not a Sprite becomes null.
        UnityEngine.Object[] result = assets.LoadAssetWithSubAssets(path, typeof(UnityEngine.Object));
        int zeroOffset = 1;
        Sprite[] results = new Sprite[result.Length - zeroOffset];
        for (int i = zeroOffset; i < result.Length; i++)
        {
            results[i - zeroOffset] = result[i] as Sprite;
        }

        return results;
    }

    private static void loadAssetBundle()
    {
        if (assets == null)
        {
            var path = ResourceUtils.assetbundlePath;
            
            try
            {
                assets = AssetBundle.LoadFromFile(path);
            }
            catch (Exception e)
            {
                TipView.open(e.Message, 2);
            }
        }
    }

    /// <summary>
    /// 全路径，用于 LoadFromFile 加载引用用户可写资源
    /// </summary>
    public static string assetbundlePath
    {
        get
        {
            return wrapAssetBundlePath(ASSET_BUNDLE);
        }
    }

    /// <summary>
    /// 全路径，用于 LoadFromFile 加载引用用户可写资源
    /// </summary>
    public static string assetpath_card
    {
        get
        {
            return wrapAssetBundlePath(ASSET_BUNDLE_CARD);
        }
    }

    public static string wrapAssetBundlePath(string path)
    {
        // Example: ASSET_BUNDLE resolves to Application.dataPath +
        // "/StreamingAssets/assetbundle/dynamics.assetbundle".
        return Application.dataPath + "/StreamingAssets/" + path;
    }

    #region 获取公共资源

    public static Sprite getHeadIcon(uint icon)
    {
        // Icon id 12 formats to "Assets/resource/dynamics/head/12.jpg", looked up inside the
        // shared bundle.
        return getResource<Sprite>(string.Format(HEAD_PATH, icon));
    }


    #endregion

    public static void save()
    {
        
    }
    
}
