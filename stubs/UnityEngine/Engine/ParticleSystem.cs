// Stand-in for UnityEngine (engine components): ParticleSystem playback state timed by Time.time; no particles are drawn.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        private enum State { Unstarted, Playing, Paused, Stopped }

        private State m_State = State.Unstarted;
        private float m_Time, m_Since;

        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; } = true;
        public float duration { get; set; } = 5f;
        public float playbackSpeed { get; set; } = 1f;
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;

        // Before any call the system plays if it plays on awake, as Unity starts it with its object.
        private State Current
        {
            get
            {
                if (m_State == State.Unstarted) return playOnAwake ? State.Playing : State.Stopped;
                // A non-looping system counts as stopped as soon as its time reaches duration; in
                // Unity it keeps playing until its last particles die, which can be up to their
                // lifetime later.
                if (m_State == State.Playing && !loop && time >= duration) m_State = State.Stopped;
                return m_State;
            }
        }

        public bool isPlaying { get { return Current == State.Playing; } }
        public bool isPaused { get { return Current == State.Paused; } }
        public bool isStopped { get { return Current == State.Stopped; } }

        public float time
        {
            get { return m_State == State.Playing ? m_Time + (Time.time - m_Since) * playbackSpeed : m_Time; }
            set { m_Time = value; m_Since = Time.time; }
        }

        private void Each(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) action(ps);
        }

        public void Play(bool withChildren = true)
        {
            Each(withChildren, ps =>
            {
                if (ps.Current == State.Playing) return;
                if (ps.Current == State.Stopped) ps.m_Time = 0f;
                ps.m_Since = Time.time;
                ps.m_State = State.Playing;
            });
        }

        public void Pause(bool withChildren = true)
        {
            Each(withChildren, ps =>
            {
                ps.m_Time = ps.time;
                ps.m_State = State.Paused;
            });
        }

        public void Stop(bool withChildren = true)
        {
            Each(withChildren, ps =>
            {
                ps.m_Time = 0f;
                ps.m_State = State.Stopped;
            });
        }

        /// <summary>
        /// Neither call has particles to act on here, so nothing changes; in Unity Clear removes
        /// the live particles and Emit spawns count particles at once.
        /// </summary>
        public void Clear(bool withChildren = true) { }

        public void Emit(int count) { }

        // Fast-forwards by t seconds and leaves the system paused, as Unity does.
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            Each(withChildren, ps =>
            {
                float start = restart ? 0f : ps.time;
                ps.m_State = State.Paused;
                ps.m_Time = start + t;
            });
        }
    }
}
