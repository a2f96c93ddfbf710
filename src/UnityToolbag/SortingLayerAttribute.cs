/*
 * Declares an empty property attribute, deriving from Unity's PropertyAttribute, that carries no
 * data.
 */
namespace UnityToolbag
{
    using UnityEngine;

    public class SortingLayerAttribute : PropertyAttribute
    {
    }
}
