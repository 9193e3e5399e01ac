using common;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 关心消息的界面基类,Awake时按CareMessages/CareMessageActions订阅消息
/// </summary>
public class ModelMessageCarer : MonoBase, IModelMessageCare
{
    protected ModelMessageObserver messageObserver;

    protected override void Awake()
    {
        base.Awake();
        messageObserver = new ModelMessageObserver(this);
    }

    public virtual string[] CareMessages
    {
        get { return new string[0]; }
    }

    public virtual MessageAction[] CareMessageActions
    {
        get { return null; }
    }

    public virtual void UpdateData(string type)
    {
    }

    public void SetAlpha(float alpha, bool includeInactive = true)
    {
        foreach (CanvasRenderer canvasRenderer in GetComponentsInChildren<CanvasRenderer>(includeInactive))
        {
            canvasRenderer.SetAlpha(alpha);
        }
    }

    public float GetAlpha()
    {
        CanvasRenderer canvasRenderer = GetComponentInChildren<CanvasRenderer>(true);
        return canvasRenderer == null ? 1f : canvasRenderer.GetAlpha();
    }

    public void FadeAlpha(float to, float duration)
    {
        FadeAlpha(GetAlpha(), to, duration);
    }

    public void FadeAlpha(float from, float to, float duration)
    {
        foreach (CanvasRenderer canvasRenderer in GetComponentsInChildren<CanvasRenderer>(false))
        {
            canvasRenderer.SetAlpha(from);
            Graphic graphic = canvasRenderer.GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.CrossFadeAlpha(to, duration, true);
            }
        }
    }
}
