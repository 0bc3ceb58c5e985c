// Stand-in for Unity's audio (host engine, not rebuilt): clips and sources keep play state only, no sound.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f
            };
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;

        private bool playing;
        private float playStart; // realtimeSinceStartup at Play (audio ignores timeScale)

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }

        private float Elapsed => (Time.realtimeSinceStartup - playStart) * System.Math.Abs(m_Pitch);

        /// <summary>Playing from Play until Stop, or until the clip's end when not looping.</summary>
        public bool isPlaying => playing && m_Clip != null && (m_Loop || Elapsed < m_Clip.length);

        /// <summary>Starts the clip from the beginning (nothing plays without a clip).</summary>
        public void Play()
        {
            playing = m_Clip != null;
            playStart = Time.realtimeSinceStartup;
        }

        public void Stop() { playing = false; }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }
}
