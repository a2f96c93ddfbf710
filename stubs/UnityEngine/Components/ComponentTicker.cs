// Not a Unity type: the engine stand-in's clock for the built-in components that play over time
// (Animation, Animator). Engine calls Update on MonoBehaviours only, so those components register here
// while enabled, and one hidden MonoBehaviour on a "~ComponentTicker" object (kept across loads,
// remade after Engine.Reset) advances them by Time.deltaTime in the Update pass of each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    internal interface ITickable
    {
        void Tick(float deltaTime);
    }

    internal sealed class ComponentTicker : MonoBehaviour
    {
        private static ComponentTicker s_instance;
        private static readonly List<Component> s_tickables = new List<Component>();

        internal static void Register(Component c)
        {
            if (c.gameObject == null || c.gameObject.m_isAsset) { return; }
            if (!s_tickables.Contains(c)) { s_tickables.Add(c); }
            if (s_instance == null)
            {
                GameObject go = new GameObject("~ComponentTicker");
                s_instance = go.AddComponent<ComponentTicker>();
                DontDestroyOnLoad(go);
            }
        }

        internal static void Unregister(Component c) { s_tickables.Remove(c); }

        private void Update()
        {
            foreach (Component c in s_tickables.ToArray())
            {
                if (c.m_destroyed) { s_tickables.Remove(c); continue; }
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) { continue; }
                ((ITickable)c).Tick(Time.deltaTime);
            }
        }

        private void OnDestroy()
        {
            if (s_instance == this) { s_instance = null; }
            s_tickables.RemoveAll(c => c.m_destroyed);
        }
    }
}
