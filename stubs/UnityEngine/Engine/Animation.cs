// Stand-in for UnityEngine (engine components): Animator parameters and legacy Animation clips timed by Time.time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Parameters are kept so code can read back what it set; triggers read as bools (true until reset).
    public class Animator : Behaviour
    {
        private Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private int m_OwnerId;

        // A copy made by Instantiate starts from the original's values but no longer shares them.
        private void Own()
        {
            if (m_OwnerId == GetInstanceID()) return;
            m_OwnerId = GetInstanceID();
            m_Bools = new Dictionary<string, bool>(m_Bools);
            m_Ints = new Dictionary<string, int>(m_Ints);
            m_Floats = new Dictionary<string, float>(m_Floats);
        }

        public float speed { get; set; } = 1f;

        public void SetTrigger(string name) { Own(); m_Bools[name] = true; }
        public void ResetTrigger(string name) { Own(); m_Bools[name] = false; }

        public void SetBool(string name, bool value) { Own(); m_Bools[name] = value; }
        public bool GetBool(string name) { bool v; Own(); return m_Bools.TryGetValue(name, out v) && v; }

        public void SetInteger(string name, int value) { Own(); m_Ints[name] = value; }
        public int GetInteger(string name) { int v; Own(); return m_Ints.TryGetValue(name, out v) ? v : 0; }

        public void SetFloat(string name, float value) { Own(); m_Floats[name] = value; }
        public float GetFloat(string name) { float v; Own(); return m_Floats.TryGetValue(name, out v) ? v : 0f; }

        private string m_State;

        // The last state played is the current one; there is no state machine to move on from it.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { m_State = stateName; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }
    }

    public struct AnimatorStateInfo
    {
        private readonly string m_Name;

        internal AnimatorStateInfo(string name) { m_Name = name; }

        public bool IsName(string name) { return m_Name != null && (m_Name == name || m_Name.EndsWith("." + name) || name.EndsWith("." + m_Name)); }
    }

    public class AnimationClip : Object
    {
        public AnimationClip()
        {
            name = "";
        }

        // Settable here (Unity derives it from the curves): the host gives clips their length.
        public float length { get; set; }

        public WrapMode wrapMode { get; set; }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    // A clip's playback; its time runs on Time.time from the moment it was set or played. Serializable so that
    // Instantiate copies a prefab's states.
    [Serializable]
    public class AnimationState
    {
        private float m_Time, m_Since;
        private bool m_Playing;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            speed = 1f;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float speed { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        public float normalizedSpeed
        {
            get { return length > 0f ? speed / length : 0f; }
            set { speed = value * length; }
        }

        public float time
        {
            get { Advance(); return m_Time; }
            set { Advance(); m_Time = value; m_Since = Time.time; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal bool playing
        {
            get { Advance(); return m_Playing; }
            set { Advance(); m_Playing = value; }
        }

        internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }

        internal void Start()
        {
            Advance();
            m_Playing = true;
            m_Since = Time.time;
        }

        // A clip that runs past its end (or back past its start) stops and rewinds, unless it loops.
        private void Advance()
        {
            float now = Time.time;
            if (!m_Playing)
            {
                m_Since = now;
                return;
            }
            m_Time += speed * (now - m_Since);
            m_Since = now;
            WrapMode mode = clip != null ? clip.wrapMode : WrapMode.Default;
            float len = length;
            if (mode == WrapMode.Loop && len > 0f)
            {
                m_Time = Mathf.Repeat(m_Time, len);
            }
            else if (mode == WrapMode.ClampForever)
            {
                m_Time = Mathf.Clamp(m_Time, 0f, len);
            }
            else if ((speed >= 0f && m_Time >= len) || (speed < 0f && m_Time <= 0f))
            {
                m_Playing = false;
                m_Time = 0f;
            }
        }
    }

    public class Animation : Behaviour
    {
        private List<AnimationState> m_List = new List<AnimationState>();
        private AnimationClip m_Clip;
        private int m_OwnerId;

        // A copy made by Instantiate starts from the original's states but plays its own.
        private List<AnimationState> m_States
        {
            get
            {
                if (m_OwnerId != GetInstanceID())
                {
                    m_OwnerId = GetInstanceID();
                    m_List = m_List.ConvertAll(s => s.Copy());
                }
                return m_List;
            }
        }

        // The default clip; setting it also adds it as a state under its own name.
        public AnimationClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                if (value != null && this[value.name] == null) AddClip(value, value.name);
            }
        }

        public AnimationState this[string name]
        {
            get { return m_States.Find(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState old = this[newName];
            if (old != null) m_States.Remove(old);
            m_States.Add(new AnimationState(clip, newName));
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s != null ? s.clip : null;
        }

        public bool Play() { return m_Clip != null && Play(m_Clip.name); }

        // Stops the other states and plays this one from where its time stands.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogError("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in m_States)
            {
                if (s != state) s.playing = false;
            }
            state.Start();
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_States) Stop(s);
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null) Stop(s);
        }

        private static void Stop(AnimationState s)
        {
            s.playing = false;
            s.time = 0f;
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.playing;
        }

        public bool isPlaying { get { return m_States.Exists(s => s.playing); } }

        // Applies the current pose; there is no pose here.
        public void Sample() { }
    }
}
