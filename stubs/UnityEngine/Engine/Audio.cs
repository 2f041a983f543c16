// Stand-in for UnityEngine (engine components): AudioSource playback state timed by Time.unscaledTime; no sound is made.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float m_Length;

        // A silent clip of no length: the placeholder for audio that is not here.
        public AudioClip()
        {
            name = "";
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }

        public float length { get { return m_Length; } }
    }

    public class AudioSource : Behaviour
    {
        private bool m_Playing, m_Paused;
        private float m_Time, m_Since, m_OneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        private static float Now { get { return Time.unscaledTime; } }

        /// <summary>
        /// The playback position always moves forward at the pitch's magnitude, so a negative pitch
        /// runs at the same speed as a positive one here; in Unity a negative pitch plays the clip
        /// backwards.
        /// </summary>
        private float Rate { get { return Mathf.Abs(pitch); } }

        // Position in the clip; a non-looping clip stops at its end.
        public float time
        {
            get
            {
                Advance();
                return m_Time;
            }
            set
            {
                Advance();
                m_Time = value;
            }
        }

        private void Advance()
        {
            float now = Now;
            if (m_Playing && !m_Paused)
            {
                m_Time += (now - m_Since) * Rate;
                float len = clip != null ? clip.length : 0f;
                if (m_Time >= len)
                {
                    if (loop) m_Time = len > 0f ? m_Time % len : 0f;
                    else
                    {
                        m_Playing = false;
                        m_Time = 0f;
                    }
                }
            }
            m_Since = now;
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return (m_Playing && !m_Paused) || Now < m_OneShotEnd;
            }
        }

        public void Play()
        {
            Advance();
            m_Playing = clip != null;
            m_Paused = false;
            m_Time = 0f;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
            m_OneShotEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            Advance();
            m_Paused = true;
        }

        public void UnPause()
        {
            Advance();
            m_Paused = false;
        }

        // A one-shot plays beside the clip and counts towards isPlaying until it ends.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            float end = Now + clip.length / Mathf.Max(Rate, 0.0001f);
            if (end > m_OneShotEnd) m_OneShotEnd = end;
        }
    }
}
