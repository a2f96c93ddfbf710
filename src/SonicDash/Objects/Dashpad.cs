/*
 * Pooled dash pad that takes part in the Visitor scheme and is spawned from a prefab pool under a
 * given parent.
 */
using UnityEngine;

using SonicDash.Utils;

namespace SonicDash.Objects
{
    public class Dashpad : MonoBehaviour, Visitable
    {
        private static nwPrefabPool.PoolIdentifier s_dashpadPool = null;

        public void Accept(Visitor vistior)
        {
            vistior.Visit<Dashpad>(this);
        }

        public static Dashpad Spawn(Dashpad source, nwPrefabPool prefabPool, Transform parent)
        {
            // The pool identifier is looked up once by the name "Dashpad" and cached statically
            // for every later spawn, whichever prefabPool is passed.
            if (s_dashpadPool == null)
            {
                s_dashpadPool = prefabPool.GetPool("Dashpad");
            }

            Dashpad dashpad = prefabPool.Spawn(s_dashpadPool).GetComponent<Dashpad>();
            dashpad.transform.parent = parent.transform;
            // A local zero position and identity rotation put the pad exactly at the parent's
            // origin.
            dashpad.transform.localPosition = Vector3.zero;
            dashpad.transform.localRotation = Quaternion.identity;
            return dashpad;
        }
    }
}
