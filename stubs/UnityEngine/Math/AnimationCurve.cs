// Stand-in for UnityEngine (maths): AnimationCurve and Keyframe, cubic Hermite between keys, clamped ends.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set { m_Keys.Clear(); if (value != null) m_Keys.AddRange(value); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }
        }

        public int length { get { return m_Keys.Count; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public int AddKey(Keyframe key)
        {
            if (m_Keys.Exists(k => k.time == key.time)) return -1;
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
            m_Keys.Insert(i, key);
            return i;
        }

        // The new key gets a smooth tangent: the slope between its neighbours.
        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            if (i < 0 || m_Keys.Count < 2) return i;
            Keyframe prev = m_Keys[Math.Max(i - 1, 0)], next = m_Keys[Math.Min(i + 1, m_Keys.Count - 1)];
            float slope = (next.value - prev.value) / (next.time - prev.time);
            m_Keys[i] = new Keyframe(time, value, slope, slope);
            return i;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            // This stub always holds the end values outside the key range. Unity applies the
            // curve's preWrapMode and postWrapMode there, which can also loop or ping-pong.
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float dt = k1.time - k0.time, t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt
                + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
        }
    }
}
