using UnityEngine;

namespace SonicDash
{
    public static class QuaternionExtensions
    {
        /// <summary>
        /// The rotation of a TRS matrix, from its forward (third) and up (second) columns.
        /// </summary>
        public static Quaternion ExtractRotationFromMatrix(ref Matrix4x4 matrix)
        {
            Vector3 forward = new Vector3(matrix.m02, matrix.m12, matrix.m22);
            Vector3 upwards = new Vector3(matrix.m01, matrix.m11, matrix.m21);
            return Quaternion.LookRotation(forward, upwards);
        }
    }
}
