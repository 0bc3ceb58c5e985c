// Stand-in for Unity's UnityEngine.UI graphics (host engine, not rebuilt): Text, Image and RawImage keep state only, nothing drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        // The CanvasRenderer's alpha that CrossFadeAlpha animates (separate from color, not kept by clones, as in Unity).
        private float m_CrossFadeFrom = 1f;
        private float m_CrossFadeTo = 1f;
        private float crossFadeStart;
        private float crossFadeDuration;
        private bool crossFadeUnscaled;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        /// <summary>The transform as a RectTransform (null if the object has a plain Transform).</summary>
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Fades the rendered alpha (not color) to alpha over duration seconds (at once for 0).</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            m_CrossFadeFrom = canvasAlpha;
            m_CrossFadeTo = alpha;
            crossFadeUnscaled = ignoreTimeScale;
            crossFadeStart = ignoreTimeScale ? Time.unscaledTime : Time.time;
            crossFadeDuration = duration;
        }

        /// <summary>The rendered alpha multiplier (Unity: canvasRenderer.GetAlpha()); starts at 1.</summary>
        public float canvasAlpha
        {
            get
            {
                if (crossFadeDuration <= 0f) return m_CrossFadeTo;
                float now = crossFadeUnscaled ? Time.unscaledTime : Time.time;
                return Mathf.Lerp(m_CrossFadeFrom, m_CrossFadeTo, (now - crossFadeStart) / crossFadeDuration);
            }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        /// <summary>Clamped to 0..1.</summary>
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }
}
