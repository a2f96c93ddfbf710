// Stand-in for the part of Unity's physics that the game relies on (the engine is not available
// here): trigger messages. Each frame, after FixedUpdate, every enabled collider on an object whose
// scripts handle OnTriggerEnter/Stay/Exit is tested against the other enabled colliders by their
// world bounds; a pair with a trigger in it sends OnTriggerEnter when it starts to overlap,
// OnTriggerStay while it does and OnTriggerExit when it stops, to both objects, as Unity does
// between a moving body and the colliders it passes. No forces, no contacts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Triggers
    {
        private static readonly HashSet<(Collider, Collider)> s_overlaps = new HashSet<(Collider, Collider)>();

        private static bool Listens(GameObject go)
        {
            foreach (Component c in go.m_components)
            {
                if (c is MonoBehaviour && (Engine.FindMethod(c.GetType(), "OnTriggerEnter", 1) != null
                    || Engine.FindMethod(c.GetType(), "OnTriggerExit", 1) != null || Engine.FindMethod(c.GetType(), "OnTriggerStay", 1) != null))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool Live(Collider c) { return c != null && c.enabled && c.gameObject.activeInHierarchy; }

        private static bool SameBody(Transform a, Transform b) { return a.IsChildOf(b) || b.IsChildOf(a); }

        internal static void Step()
        {
            List<Collider> all = Engine.FindObjects(typeof(Collider)).Cast<Collider>().Where(Live).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider a in all.Where(c => Listens(c.gameObject)))
            {
                Bounds ab = a.bounds;
                foreach (Collider b in all)
                {
                    if (b == a || !(a.isTrigger || b.isTrigger) || SameBody(a.transform, b.transform) || !ab.Intersects(b.bounds)) { continue; }
                    now.Add((a, b));
                }
            }
            foreach (var pair in now)
            {
                Send(pair, s_overlaps.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach (var pair in s_overlaps.Where(p => !now.Contains(p)).ToArray())
            {
                if (pair.Item1 != null && pair.Item2 != null) { Send(pair, "OnTriggerExit"); }
            }
            s_overlaps.Clear();
            s_overlaps.UnionWith(now);
        }

        private static void Send((Collider, Collider) pair, string message)
        {
            if (Live(pair.Item1) && Live(pair.Item2)) { Engine.SendMessage(pair.Item1.gameObject, message, pair.Item2); }
            // The other object hears it too, unless it is itself a listener that will send its own.
            if (Live(pair.Item1) && Live(pair.Item2) && !Listens(pair.Item2.gameObject)) { Engine.SendMessage(pair.Item2.gameObject, message, pair.Item1); }
        }

        internal static void Reset() { s_overlaps.Clear(); }
    }
}
