// Stand-in for Unity Standard Assets' UnityStandardAssets.ImageEffects.BlurOptimized, a camera image
// effect: with no rendering it only keeps its settings (enabled comes from Behaviour).
namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : UnityEngine.MonoBehaviour
    {
        [UnityEngine.Range(0, 2)]
        public int downsample = 1;

        [UnityEngine.Range(0.0f, 10.0f)]
        public float blurSize = 3.0f;

        [UnityEngine.Range(1, 4)]
        public int blurIterations = 2;
    }
}
