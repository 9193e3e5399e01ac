/*
 * Relays a GameObject's enable, disable and destroy events through two parallel delegate sets:
 * parameterless Actions, and MonoStateCallback delegates that receive the GameObject. On each
 * event the Action fires first and the callback second, and either may be null. After the destroy
 * notifications, all six delegates are cleared.
 */
using System;
using UnityEngine;

public class NodeVarType
{
    public Var var;
    public Transform node;
    public string varName;
    public Type varType;
}

/// <summary>
/// 监听MonoBehaviour的OnEnable和OnDisable
/// </summary>
public class MonoStateListener : MonoBehaviour
{
    /// <summary>
    /// OnEnable被调用时触发
    /// </summary>
    public Action OnEnableHandle;

    /// <summary>
    /// OnDisable被调用时触发
    /// </summary>
    public Action OnDisableHandle;

    /// <summary>
    /// OnDestroy被调用时触发
    /// </summary>
    public Action OnDestroyHandle;


    /// <summary>
    /// OnEnable被调用时触发
    /// </summary>
    public MonoStateCallback OnEnableCallback;

    /// <summary>
    /// OnDisable被调用时触发
    /// </summary>
    public MonoStateCallback OnDisableCallback;

    /// <summary>
    /// OnDestroy被调用时触发
    /// </summary>
    public MonoStateCallback OnDestroyCallback;

    private void OnEnable()
    {
        OnEnableHandle?.Invoke();
        OnEnableCallback?.Invoke(gameObject);
    }
    private void OnDisable()
    {
        OnDisableHandle?.Invoke();
        OnDisableCallback?.Invoke(gameObject);
    }

    private void OnDestroy()
    {
        OnDestroyHandle?.Invoke();
        OnDestroyCallback?.Invoke(gameObject);

        // Clearing happens only after both destroy delegates have run, so subscribers still get
        // OnDestroy before the component drops its references to them.
        OnEnableHandle = null;
        OnDisableHandle = null;
        OnDestroyHandle = null;

        OnEnableCallback = null;
        OnDisableCallback = null;
        OnDestroyCallback = null;
    }
}
