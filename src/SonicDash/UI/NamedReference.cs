/*
 * Pairs a name with a GameObject as a serialisable inspector entry.
 */
using UnityEngine;

namespace SonicDash.UI
{
	[System.Serializable]
    public class NamedReference
    {
        public string m_referenceName                   = null;
        public GameObject m_referenceValue              = null;
    }
}
