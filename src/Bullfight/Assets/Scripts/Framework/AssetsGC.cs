/*
 * Tears down assets when the GAME_GC model message arrives. AddGcAsset and AddGcAssets collect
 * GameObjects into a shared list. On the message, Gc unloads any held sprite and audio arrays
 * through Resources.UnloadAsset, destroys every non-null collected GameObject immediately, and
 * then drops the list. When the component itself is destroyed, it also unloads unused assets and
 * forces a managed collection.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetsGC : ModelMessageCarer
{
    private List<GameObject> ExtralGcAssetsList = new List<GameObject>();
    private Sprite[] LoadedSprites;
    private AudioClip[] LoadedAudios;
    private void Start()
    {
    }
    
    public void AddGcAsset(GameObject asset, params GameObject[] more)
    {
        // Once Gc has run, the list is null, so any later additions are silently ignored.
        if (ExtralGcAssetsList == null)
        {
            return;
        }

        ExtralGcAssetsList.Add(asset);

        // A null or empty params array adds nothing beyond the first asset. The first asset is
        // added even when it is null, and Gc skips nulls later.
        if (more != null && more.Length > 0)
        {
            ExtralGcAssetsList.AddRange(more);
        }
    }

    public void AddGcAssets(GameObject[] assets)
    {
        if (ExtralGcAssetsList == null)
        {
            return;
        }

        ExtralGcAssetsList.AddRange(assets);
    }

    /// <summary>
    /// Lists GAME_GC as the only message type this component handles.
    /// </summary>
    public override string[] CareMessages
    {
        get
        {
            return new string[] { ModelMessageType.GAME_GC };
        }
    }

    public override void UpdateData(string type)
    {
        if (type == ModelMessageType.GAME_GC)
        {
            Gc();
        }
    }

    private void Gc()
    {
        if (LoadedSprites != null)
        {
            for (int j = 0, jmax = LoadedSprites.Length; j < jmax; j++)
            {
                if (LoadedSprites[j] != null)
                {
                    Resources.UnloadAsset(LoadedSprites[j]);
                }
            }

            LoadedSprites = null;
        }

        if (LoadedAudios != null)
        {
            for (int j = 0, jmax = LoadedAudios.Length; j < jmax; j++)
            {
                if (LoadedAudios[j] != null)
                {
                    Resources.UnloadAsset(LoadedAudios[j]);
                }
            }

            LoadedAudios = null;
        }

        if (ExtralGcAssetsList != null)
        {
            for (int i = 0, imax = ExtralGcAssetsList.Count; i < imax; i++)
            {
                if (ExtralGcAssetsList[i] != null)
                {
                    // DestroyImmediate removes each object within this call rather than at the end
                    // of the frame.
                    GameObject.DestroyImmediate(ExtralGcAssetsList[i]);
                }
            }

            ExtralGcAssetsList.Clear();
            ExtralGcAssetsList = null;
        }
    }

    protected void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}
