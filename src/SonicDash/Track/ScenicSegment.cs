/*
 * Marks a scenic piece with its Type, by which ScenicGenerator sorts zone pieces into per-type
 * lists. It also declares three count constants.
 */
using UnityEngine;
using System;

using Lorsalio;

namespace SonicDash.Track
{
	public class ScenicSegment : MonoBehaviour
	{
		public enum Type
		{
			Straight,
			TurnLeft,
			TurnRight,
			Fork,
			Start,
			Floor,
			Normal
		}

		public const int NumSegmentsStraightScenicCovers	= 4;
		public const int NumSegmentsForkScenicCovers		= 4;
		public const int NumSegmentsStartScenicCovers		= 6;

		public Type	m_type;
	}
}
