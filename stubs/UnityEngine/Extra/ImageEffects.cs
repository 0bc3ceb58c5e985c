// Stand-in for the Unity Standard Assets image effects and UI Extensions scripts (host engine, not rebuilt): on/off state only.
namespace UnityStandardAssets.ImageEffects
{
    public class ScreenOverlay : UnityEngine.MonoBehaviour { }

    public class RadialBlur : UnityEngine.MonoBehaviour
    {
        public float blurWidth = 0.5f;
    }

    public class BlurCustom : UnityEngine.MonoBehaviour
    {
        public int iterations = 3;
    }
}

namespace UnityEngine.UI.Extensions
{
    public class SoftMaskScript : MonoBehaviour { }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>Placeholder: the game imports this namespace but uses nothing from it.</summary>
    public interface ILocalUser { }
}
