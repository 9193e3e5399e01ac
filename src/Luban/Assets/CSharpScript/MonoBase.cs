/*
 * Base Unity component that runs an overridable UI-listener hook once, during Awake.
 */
using UnityEngine;

public class MonoBase : MonoBehaviour
{

    protected virtual void Awake()
    {
        AddUIListener();
    }

    #region 视图组件

    protected virtual void AddUIListener() { }

    protected virtual void RemoveUIListener() { }

    #endregion
}
