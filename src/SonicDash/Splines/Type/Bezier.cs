using UnityEngine;

namespace SonicDash.Splines.Type
{
	/// <summary>
	/// Cubic Bezier maths over four control points: point and tangent at t, and the t nearest a
	/// position.
	/// </summary>
	public class Bezier
	{
		/// <summary>
		/// The four control points of one cubic segment; 0 and 3 are the ends, 1 and 2 the handles.
		/// </summary>
		public struct BezierControls
		{
			public Vector3 controlPt0;
			public Vector3 controlPt1;
			public Vector3 controlPt2;
			public Vector3 controlPt3;
		}

		private const int NearestSamples = 16;
		private const int NearestRefinements = 12;

		public static Vector3 PointAlongBezier(float t, ref BezierControls controls)
		{
			float u = 1.0f - t;
			return (u * u * u) * controls.controlPt0
				+ (3.0f * u * u * t) * controls.controlPt1
				+ (3.0f * u * t * t) * controls.controlPt2
				+ (t * t * t) * controls.controlPt3;
		}

		/// <summary>
		/// Fills the point and the unit tangent at t and returns the tangent's length (the speed of
		/// the curve at t).
		/// </summary>
		public static float PointAndTangentAlongBezier(ref Vector3 point, ref Vector3 tangent, float t, BezierControls controls)
		{
			float u = 1.0f - t;
			point = PointAlongBezier(t, ref controls);
			Vector3 derivative = (3.0f * u * u) * (controls.controlPt1 - controls.controlPt0)
				+ (6.0f * u * t) * (controls.controlPt2 - controls.controlPt1)
				+ (3.0f * t * t) * (controls.controlPt3 - controls.controlPt2);
			float length = derivative.magnitude;
			// A degenerate curve (all points equal) falls back to the chord, then to forward.
			if (length < 0.000001f)
			{
				derivative = controls.controlPt3 - controls.controlPt0;
				length = derivative.magnitude;
				if (length < 0.000001f)
				{
					tangent = Vector3.forward;
					return 0.0f;
				}
			}
			tangent = derivative / length;
			return length;
		}

		/// <summary>
		/// The t in [0, 1] of the curve point nearest the position: a coarse sampling, then a
		/// narrowing search around the best sample.
		/// </summary>
		public static float FindNearestPointOnSpline(Vector3 position, BezierControls controls)
		{
			float bestT = 0.0f;
			float bestDistance = float.MaxValue;
			for (int i = 0; i <= NearestSamples; ++i)
			{
				float t = (float)i / NearestSamples;
				float distance = (PointAlongBezier(t, ref controls) - position).sqrMagnitude;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					bestT = t;
				}
			}

			float step = 1.0f / NearestSamples;
			for (int i = 0; i < NearestRefinements; ++i)
			{
				step *= 0.5f;
				float before = Mathf.Clamp01(bestT - step);
				float after = Mathf.Clamp01(bestT + step);
				float distanceBefore = (PointAlongBezier(before, ref controls) - position).sqrMagnitude;
				float distanceAfter = (PointAlongBezier(after, ref controls) - position).sqrMagnitude;
				if (distanceBefore < bestDistance && distanceBefore <= distanceAfter)
				{
					bestDistance = distanceBefore;
					bestT = before;
				}
				else if (distanceAfter < bestDistance)
				{
					bestDistance = distanceAfter;
					bestT = after;
				}
			}
			return bestT;
		}
	}
}
