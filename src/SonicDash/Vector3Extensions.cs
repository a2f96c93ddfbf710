using UnityEngine;

namespace SonicDash
{
    public static class Vector3Extensions
    {
        /// <summary>
        /// The translation of a TRS matrix: its fourth column.
        /// </summary>
        public static Vector3 ExtractTranslationFromMatrix(ref Matrix4x4 matrix)
        {
            return new Vector3(matrix.m03, matrix.m13, matrix.m23);
        }
    }
}
