using UnityEngine ;

/// <summary>
/// 处理背景透明问题:必须在渲染所有元素之后进行处理;
/// </summary>
public class TransparencyCamera : MonoBehaviour
{
    /// <summary>
    /// 透明处理所使用的shader;
    /// </summary>
    [SerializeField]
    private Material m_Material;

    void Start ()
	{
	}

    /// <summary>
    /// 回调函数,在摄像头渲染完图像后被调用,这样处理的话,只能使用fill和stretch背景,但摄像头不能挂载在canvas下面;
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    void OnRenderImage(RenderTexture from, RenderTexture to)
    {
        // Runs after this camera has rendered everything, so the material works on the finished
        // frame written to the target.
        Graphics.Blit(from, to, m_Material);
    }
}
