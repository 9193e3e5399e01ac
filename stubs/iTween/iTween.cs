// Stands in for the project's fork of iTween (global iTween : MonoBehaviour): Hash, MoveTo, ScaleTo, ValueTo, Stop, EaseType, iTweenCallBack.
using System;
using System.Collections;
using UnityEngine;

// 每个 tween 是加在目标上的一个组件：在自己的 Update 中推进，结束时移除自己
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInBack,
        easeInCubic,
        easeInOutCubic,
        easeOutBack,
        easeOutCubic,
        linear
    }

    // onupdate / oncomplete 的回调：目标对象与当前值（ValueTo 为 float 或 Vector3，MoveTo 为位置，ScaleTo 为 localScale）
    public delegate void iTweenCallBack(GameObject go, object param);

    private enum Kind
    {
        Move,
        Scale,
        Value
    }

    private Kind kind;
    private float time;
    private EaseType easeType;
    private bool isLocal;
    private bool isFloat;
    private Vector3 from;
    private Vector3 to;
    private iTweenCallBack onUpdate;
    private iTweenCallBack onComplete;
    private float elapsed;
    private bool started;
    private bool stopped;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("iTween Error: Hash requires an even number of arguments!");
            return hash;
        }
        for (int i = 0; i < args.Length; i += 2)
        {
            hash.Add(args[i], args[i + 1]);
        }
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Move);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Scale);
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Value);
    }

    // 移除目标上的所有 tween，不调用 oncomplete
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (iTween tween in target.GetComponentsInChildren<iTween>(true))
        {
            if (tween.gameObject == target) tween.Dispose();
        }
    }

    private static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        if (target == null || args == null) return;
        // 键不分大小写（如 "isLocal"），数值可为 int / double / float
        Hashtable lowerArgs = new Hashtable();
        foreach (DictionaryEntry entry in args)
        {
            lowerArgs[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
        }
        EaseType easeType = EaseType.easeOutCubic;
        if (lowerArgs["easetype"] is EaseType givenEase)
        {
            easeType = givenEase;
        }
        else if (lowerArgs["easetype"] is string easeName && Enum.TryParse(easeName, true, out EaseType namedEase))
        {
            easeType = namedEase;
        }
        Vector3 from = Vector3.zero;
        Vector3 to;
        bool isFloat = false;
        switch (kind)
        {
            case Kind.Move:
                to = (Vector3)lowerArgs["position"];
                break;
            case Kind.Scale:
                to = (Vector3)lowerArgs["scale"];
                break;
            default:
                isFloat = !(lowerArgs["to"] is Vector3);
                from = ToVector(lowerArgs["from"]);
                to = ToVector(lowerArgs["to"]);
                break;
        }
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.time = lowerArgs.ContainsKey("time") ? Convert.ToSingle(lowerArgs["time"]) : 1f;
        tween.easeType = easeType;
        tween.isLocal = lowerArgs.ContainsKey("islocal") && Convert.ToBoolean(lowerArgs["islocal"]);
        tween.isFloat = isFloat;
        tween.from = from;
        tween.to = to;
        tween.onUpdate = lowerArgs["onupdate"] as iTweenCallBack;
        tween.onComplete = lowerArgs["oncomplete"] as iTweenCallBack;
    }

    private static Vector3 ToVector(object value)
    {
        return value is Vector3 v ? v : new Vector3(Convert.ToSingle(value), 0, 0);
    }

    private void Update()
    {
        if (stopped) return;
        if (!started)
        {
            // 起始值在开始时读取；同一对象上同类的、正在进行的 tween 被新的取代
            started = true;
            if (kind != Kind.Value)
            {
                from = Current();
                foreach (iTween other in GetComponentsInChildren<iTween>(true))
                {
                    if (other != this && other.gameObject == gameObject && other.kind == kind && other.started) other.Dispose();
                }
            }
        }
        elapsed += Time.deltaTime;
        float t = time > 0 ? Math.Min(1f, elapsed / time) : 1f;
        float k = Evaluate(easeType, t);
        Vector3 value = new Vector3(from.x + (to.x - from.x) * k, from.y + (to.y - from.y) * k, from.z + (to.z - from.z) * k);
        object param = Apply(value);
        if (onUpdate != null) onUpdate(gameObject, param);
        if (t >= 1f && !stopped)
        {
            Dispose();
            if (onComplete != null) onComplete(gameObject, param);
        }
    }

    private Vector3 Current()
    {
        if (kind == Kind.Scale) return transform.localScale;
        return isLocal ? transform.localPosition : transform.position;
    }

    private object Apply(Vector3 value)
    {
        switch (kind)
        {
            case Kind.Move:
                if (isLocal) transform.localPosition = value;
                else transform.position = value;
                return value;
            case Kind.Scale:
                transform.localScale = value;
                return value;
            default:
                return isFloat ? (object)value.x : value;
        }
    }

    private void Dispose()
    {
        stopped = true;
        Destroy(this);
    }

    // 缓动曲线：t ∈ [0,1] 映射到进度（Back 类会越过 0 或 1）
    private static float Evaluate(EaseType ease, float t)
    {
        const float s = 1.70158f;
        switch (ease)
        {
            case EaseType.easeInBack:
                return t * t * ((s + 1f) * t - s);
            case EaseType.easeOutBack:
                t -= 1f;
                return t * t * ((s + 1f) * t + s) + 1f;
            case EaseType.easeInCubic:
                return t * t * t;
            case EaseType.easeOutCubic:
                t -= 1f;
                return t * t * t + 1f;
            case EaseType.easeInOutCubic:
                if (t < 0.5f) return 4f * t * t * t;
                t = 2f * t - 2f;
                return 0.5f * t * t * t + 1f;
            default:
                return t;
        }
    }
}
