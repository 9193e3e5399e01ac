/*
 * Resizes a UI element so its content covers the parent rect at the content's aspect ratio. Start
 * picks the content size by Type, UniformScaleUp computes the display size against the parent's
 * size, and the element's RectTransform is set to that size once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class BgUniformFill : MonoBehaviour
{
    public enum SizeType
    {
        none,
        image,
        rawImage,
    }
    /// <summary>
    /// Chooses where Start reads the content size: the sprite's texture rect, the raw texture's
    /// size, or ContentWidth and ContentHeight for none.
    /// </summary>
    public SizeType Type = SizeType.image;
    
    public int ContentWidth;    // 背景的宽
    public int ContentHeight;    // 背景的高

    void Start()
    {
        RectTransform parent = transform.parent as RectTransform;
        RectTransform tran = transform as RectTransform;

        Vector2 content_size;
        if (Type == SizeType.image)
        {
            content_size = GetComponent<Image>().sprite.textureRect.size;
        }
        else if (Type == SizeType.rawImage)
        {
            RawImage image = GetComponent<RawImage>();
            content_size = new Vector2(image.texture.width, image.texture.height);
        }
        else
        {
            content_size = new Vector2(ContentWidth, ContentHeight);
        }

        float displayWidth;
        float displayHeight;

        // All four sizes are cast to int, so fractional content and parent sizes are truncated
        // before scaling.
        UniformScaleUp((int)content_size.x, (int)content_size.y, (int)parent.rect.width, (int)parent.rect.height, out displayWidth, out displayHeight);

        // Each axis is resized only when it differs from the computed size, and the current
        // anchors are kept.
        if (tran.rect.width != displayWidth)
        {
            tran.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Round(displayWidth));
        }

        if (tran.rect.height != displayHeight)
        {
            tran.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Round(displayHeight));
        }
    }

    // 等比缩放
    public void UniformScaleUp(float contentWidth, float contentHeight, float minWidth, float minHeight, out float displayWidth, out float displayHeight)
    {
        // Scales up only when either side is below the minimum, and the smaller ratio decides
        // which side is pinned; for example, content 100x200 in a 400x400 parent gives 0.25 < 0.5,
        // so the width is 400 and the height is ceil(200/0.25) = 800.
        if (contentWidth < minWidth || contentHeight < minHeight) // 小
        {
            if (contentWidth / minWidth < contentHeight / minHeight) // 更窄
            {
                displayWidth = minWidth;
                displayHeight = Mathf.CeilToInt(contentHeight / (contentWidth / minWidth));
            }
            else // 更矮
            {
                displayHeight = minHeight;
                displayWidth = Mathf.CeilToInt(contentWidth / (contentHeight / minHeight));
            }
        }
        else
        {
            // Content at least as large as the minimum on both axes keeps its native size and is
            // never shrunk.
            displayHeight = contentHeight;
            displayWidth = contentWidth;
        }
    }
}
