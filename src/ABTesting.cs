using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks an object whose settings an A/B test may vary (every VendorProduct carries one).
/// </summary>
public class ABTesting : MonoBehaviour
{
    /// <summary>
    /// One entry of an A/B test file: its element name and attributes.
    /// </summary>
    public class ABObject
    {
        public string Name;
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
    }
}
