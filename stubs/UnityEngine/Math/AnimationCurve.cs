// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (the engine is not available here): the members the game calls,
// with Unity's Hermite evaluation between keys (clamped outside the key range).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public sealed class AnimationCurve : IEquatable<AnimationCurve>
    {
        // Sorted by time.
        [SerializeField] private Keyframe[] m_Curve;

        public AnimationCurve() { m_Curve = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { SetKeys(keys); }

        private void SetKeys(Keyframe[] keys)
        {
            List<Keyframe> list = new List<Keyframe>(keys ?? new Keyframe[0]);
            // Stable sort by time.
            List<int> order = new List<int>();
            for (int i = 0; i < list.Count; i++) order.Add(i);
            order.Sort((i, j) => list[i].time != list[j].time ? list[i].time.CompareTo(list[j].time) : i.CompareTo(j));
            m_Curve = new Keyframe[list.Count];
            for (int i = 0; i < order.Count; i++) m_Curve[i] = list[order[i]];
        }
        private Keyframe[] Curve { get { return m_Curve ?? (m_Curve = new Keyframe[0]); } }

        public Keyframe[] keys { get { return (Keyframe[])Curve.Clone(); } set { SetKeys(value); } }
        public int length { get { return Curve.Length; } }
        public Keyframe this[int index] { get { return Curve[index]; } }

        public float Evaluate(float time)
        {
            Keyframe[] k = Curve;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int lo = 0, hi = k.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (k[mid].time <= time) lo = mid; else hi = mid;
            }
            return HermiteInterpolate(time, k[lo], k[hi]);
        }

        /// <summary>
        /// Unity also applies keyframe weights when a key uses weighted tangents; Keyframe here has
        /// no weight fields, so every segment is plain unweighted Hermite.
        /// </summary>
        private static float HermiteInterpolate(float curveT, Keyframe lhs, Keyframe rhs)
        {
            float dx = rhs.time - lhs.time;
            if (dx == 0f) return lhs.value;
            if (float.IsInfinity(lhs.outTangent) || float.IsInfinity(rhs.inTangent)) return lhs.value; // stepped
            float t = (curveT - lhs.time) / dx;
            float m0 = lhs.outTangent * dx;
            float m1 = rhs.inTangent * dx;
            float t2 = t * t, t3 = t2 * t;
            float a = 2f * t3 - 3f * t2 + 1f;
            float b = t3 - 2f * t2 + t;
            float c = t3 - t2;
            float d = -2f * t3 + 3f * t2;
            return a * lhs.value + b * m0 + c * m1 + d * rhs.value;
        }

        private int Insert(Keyframe key)
        {
            List<Keyframe> list = new List<Keyframe>(Curve);
            int index = 0;
            while (index < list.Count && list[index].time < key.time) index++;
            list.Insert(index, key);
            m_Curve = list.ToArray();
            return index;
        }

        // Replaces the key at index; if another key already sits at key.time, the old key's time is kept. Returns the key's new index.
        public int MoveKey(int index, Keyframe key)
        {
            Keyframe[] k = Curve;
            if (index < 0 || index >= k.Length) throw new ArgumentException("Index out of bounds.");
            for (int i = 0; i < k.Length; i++)
                if (i != index && k[i].time == key.time) { key.time = k[index].time; break; }
            RemoveKey(index);
            return Insert(key);
        }

        public void RemoveKey(int index)
        {
            List<Keyframe> list = new List<Keyframe>(Curve);
            if (index < 0 || index >= list.Count) throw new ArgumentException("Index out of bounds.");
            list.RemoveAt(index);
            m_Curve = list.ToArray();
        }

        public override bool Equals(object o) { return Equals(o as AnimationCurve); }
        public bool Equals(AnimationCurve other)
        {
            if ((object)other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            Keyframe[] a = Curve, b = other.Curve;
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i].time != b[i].time || a[i].value != b[i].value || a[i].inTangent != b[i].inTangent || a[i].outTangent != b[i].outTangent) return false;
            return true;
        }
        public override int GetHashCode() { return Curve.Length; }
    }
}
