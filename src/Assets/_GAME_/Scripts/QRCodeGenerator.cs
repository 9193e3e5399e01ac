/*
 * Encodes a string as a 256×256 QR code with a one-module margin through ZXing and shows it as the
 * texture of this object's RawImage, adding one in Awake if none exists. Start generates from the
 * inspector value only if no texture exists yet, so an earlier Generate call is kept.
 */
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.QrCode;
using ZXing.Common;

public class QRCodeGenerator : MonoBehaviour
{
    private RawImage img;
    private Texture2D texture;
    public string value;
    void Awake()
    {
        img = GetComponent<RawImage>();
        if (img == null)
        {
            img = gameObject.AddComponent<RawImage>();
        }
    }
    void Start()
    {
        if (!string.IsNullOrEmpty(value) && texture == null)
        {
            Generate(value);
        }
    }
    public void Generate(string value)
    {
        // Null or empty input leaves the current texture as it is.
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        var width = 256;
        var height = 256;
        BarcodeWriter barcodeWriter = new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Width = width,
                Height = height,
                Margin = 1
            }
        };
        // Write returns one Color32 per pixel, width times height, which SetPixels32 copies into a
        // fresh texture.
        var pixels = barcodeWriter.Write(value);
        texture = new Texture2D(width, height);
        texture.SetPixels32(pixels);
        texture.Apply();
        GetComponent<RawImage>().texture = texture; // 帮助层首次显示时先于本组件的Awake调用
    }

}
