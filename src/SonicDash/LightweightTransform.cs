using UnityEngine;

namespace SonicDash
{
    /// <summary>
    /// A position and orientation without a GameObject, as track end points and virtual track
    /// positions are held.
    /// </summary>
    public struct LightweightTransform
    {
        public Vector3 Location { get; set; }
        public Quaternion Orientation { get; set; }

        public Vector3 Forwards
        {
            get { return Orientation * Vector3.forward; }
        }

        public LightweightTransform()
        {
            Location = Vector3.zero;
            Orientation = Quaternion.identity;
        }

        public LightweightTransform(Transform transform)
        {
            Location = transform.position;
            Orientation = transform.rotation;
        }

        public LightweightTransform(Vector3 location, Quaternion orientation)
        {
            Location = location;
            Orientation = orientation;
        }
    }
}
