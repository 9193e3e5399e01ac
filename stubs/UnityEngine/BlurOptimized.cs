// Part of the stand-in for the Unity engine: Standard Assets' BlurOptimized image effect, as its settings only.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>Holds the blur settings (there is no renderer to blur with).</summary>
    public class BlurOptimized : MonoBehaviour
    {
        public int downsample = 1;
        public float blurSize = 3.0f;
        public int blurIterations = 2;
        public Shader blurShader;
    }
}
