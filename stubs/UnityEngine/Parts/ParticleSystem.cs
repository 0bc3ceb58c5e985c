// Stand-in for Unity's ParticleSystem (host engine, not rebuilt): play state and playback time only, no particles.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;

        // Runtime state (not serialized: a clone starts stopped at time 0).
        private bool playing;
        private bool paused;
        private float heldTime;        // time while stopped or paused
        private float playStartTime;   // Time.time at which playback time was 0

        private float Elapsed => Time.time - playStartTime;

        /// <summary>Playing until stopped; a non-looping system also ends when its duration has passed.</summary>
        public bool isPlaying => playing && (m_Loop || Elapsed < m_Duration);

        /// <summary>Playback position in seconds, advancing with scaled time while playing.</summary>
        public float time
        {
            get
            {
                if (!playing) return heldTime;
                float t = Elapsed;
                if (m_Loop) return m_Duration > 0f ? t % m_Duration : 0f;
                return t < m_Duration ? t : m_Duration;
            }
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.PlayOne();
        }

        private void PlayOne()
        {
            if (isPlaying) return;
            // a paused system resumes where it was; a stopped or finished one starts over
            float start = paused ? heldTime : 0f;
            playing = true;
            paused = false;
            playStartTime = Time.time - start;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = false;
                ps.paused = false;
                ps.heldTime = 0f;
            }
        }

        /// <summary>Removes the live particles; playback state and time are unchanged.</summary>
        public void Clear() => Clear(true);

        public void Clear(bool withChildren) { }

        /// <summary>Restarts and simulates to time t, then pauses there (as Unity does).</summary>
        public void Simulate(float t, bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = false;
                ps.paused = true;
                ps.heldTime = t < 0f ? 0f : (!ps.m_Loop && t > ps.m_Duration ? ps.m_Duration : t);
            }
        }
    }
}
