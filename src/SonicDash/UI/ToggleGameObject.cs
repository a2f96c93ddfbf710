/*
 * Flips the object's active state, reading activeInHierarchy rather than activeSelf.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class ToggleGameObject : MonoBehaviour
    {
        public void Toggle()
        {
            gameObject.SetActive(!gameObject.activeInHierarchy);
        }
    }
}
