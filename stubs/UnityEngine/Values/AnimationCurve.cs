// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe: keys sorted by time, evaluated with
// cubic Hermite interpolation from each key's tangents, clamped before the first and after the last key.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return m_Keys.Count; } }

        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public int AddKey(float time, float value)
        {
            return AddKey(new Keyframe(time, value));
        }

        /// <summary>Inserts the key in time order; a key at a time already taken is refused (-1).</summary>
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time)
            {
                i++;
            }
            if (i < m_Keys.Count && m_Keys[i].time == key.time)
            {
                return -1;
            }
            m_Keys.Insert(i, key);
            return i;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1 || time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            if (time >= m_Keys[n - 1].time)
            {
                return m_Keys[n - 1].value;
            }
            int i = 1;
            while (m_Keys[i].time < time)
            {
                i++;
            }
            Keyframe k0 = m_Keys[i - 1];
            Keyframe k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) || dt <= 0f)
            {
                return k0.value;
            }
            float p = (time - k0.time) / dt;
            float p2 = p * p;
            float p3 = p2 * p;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            return (2f * p3 - 3f * p2 + 1f) * k0.value + (p3 - 2f * p2 + p) * m0 + (-2f * p3 + 3f * p2) * k1.value + (p3 - p2) * m1;
        }

        /// <summary>
        /// When timeStart equals timeEnd, this stub still builds two keys at that one time with
        /// slope 0, so Evaluate gives valueStart up to that time and valueEnd after it. Unity's
        /// Linear, and its EaseInOut likewise, return a curve that holds only the start key in that
        /// case.
        /// </summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }
}
