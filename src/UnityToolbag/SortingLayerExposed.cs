/*
 * Declares an empty component that can be added through the component menu entry shown.
 */
namespace UnityToolbag
{
    using UnityEngine;

    [AddComponentMenu("UnityToolbag/Sorting Layer Exposed")]
    public class SortingLayerExposed : MonoBehaviour
    {
    }
}
