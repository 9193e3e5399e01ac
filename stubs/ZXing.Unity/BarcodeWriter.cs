// Stands in for ZXing's Unity build (zxing.unity.dll): ZXing.BarcodeWriter whose Write gives Color32[]; the encoding is ZXing.Net's.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    // ZXing.Net 的 net5.0+ / netstandard 版本只有泛型 BarcodeWriter<TOutput>，没有非泛型 BarcodeWriter，故无重名。
    // Format、Options、Write(string) 继承自 BarcodeWriter<Color32[]>（经 MultiFormatWriter 编码为 BitMatrix）。
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }

        // BitMatrix → 黑白像素，按行排列，宽 × 高；第 0 行是图的最下一行（Texture2D.SetPixels32 的顺序），
        // 所以 SetPixels32 后纹理显示的方向与条码一致
        private sealed class Color32Renderer : IBarcodeRenderer<Color32[]>
        {
            private static readonly Color32 Black = new Color32(0, 0, 0, 255);
            private static readonly Color32 White = new Color32(255, 255, 255, 255);

            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content)
            {
                return Render(matrix, format, content, null);
            }

            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
            {
                int width = matrix.Width;
                int height = matrix.Height;
                Color32[] pixels = new Color32[width * height];
                for (int y = 0; y < height; y++)
                {
                    int row = (height - 1 - y) * width;
                    for (int x = 0; x < width; x++)
                    {
                        pixels[row + x] = matrix[x, y] ? Black : White;
                    }
                }
                return pixels;
            }
        }
    }
}
