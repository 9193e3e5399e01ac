/*
 * Pairs a PanelOpenOption with per-load state such as the created GameObject, target layer, start
 * position and loaded flag. The read-only properties read the wrapped option on each access.
 */
using System;
using UnityEngine;

public class ResourceLoadOption
{
    public PanelOpenOption openOption;

    public GameObject gameObject;
    
    public string[] closePrefabsWhenAdded;

    public LayerType layer;

    public bool cancelCreateAfterPreloaded;

    public float gettime;

    public bool isLoaded;

    public Vector3 initPosition;

    /// <summary>
    /// openOption should not be null, because every forwarding property below dereferences it.
    /// </summary>
    public ResourceLoadOption(PanelOpenOption openOption)
    {
        this.openOption = openOption;        
    }
    
    //预制加载
    public String prefab { get { return openOption.prefabName; } }
    
    //关闭时是否删除
    public bool destroyWhenClose { get { return openOption.destroyWhenClose; } }

    //预加载资源
    public string[] preloads { get { return openOption.preloads; } }

    //开启特效
    public PanelEffectType openEffect { get { return openOption.openEffect; } }

    //关闭特效
    public PanelEffectType closeEffect { get { return openOption.closeEffect; } }
}
