/*
 * Maps distance thresholds to rewards through two parallel inspector arrays, where
 * m_distancePrizes[i] is the prize for m_distanceThresholds[i]. The scans expect thresholds in
 * ascending order. They loop up to the prize count, so the thresholds array must be at least as
 * long.
 */
using Lorsalio;
using SonicDash.Constants;

namespace SonicDash.Inventory
{
	public class DistancePrizeManager : MonoSingleton<DistancePrizeManager>
	{
		[UnityEngine.SerializeField] private Reward[] m_distancePrizes;
		[UnityEngine.SerializeField] private int[] m_distanceThresholds;

		public Reward GetDistancePrize(int index)
		{
			if (m_distancePrizes == null)
			{
				return null;
			}
			if (index < m_distancePrizes.Length)
			{
				return m_distancePrizes[index];
			}
			return null;
		}

		/// <summary>
		/// Gets the level (minimum distance of the) previous prize bin before the given distance. Used to clamp the width of the next prize bin calculation.
		/// </summary>
		public int CalcNextDistancePrizeLevelStart(int currentDistance)
		{
			// With thresholds {500, 1000, 2000} and distance 1200, start becomes 500 and then
			// 1000; 2000 exceeds 1200, so 1000 is returned. Past the last threshold the loop ends
			// and 0 is returned, not the last threshold.
			int start = 0;

			for (int i=0; i < m_distancePrizes.Length; ++i)
			{
				if (m_distanceThresholds[i] > currentDistance)
				{
					return start;
				}

				start = m_distanceThresholds[i];
			}

			return 0;
		}

		/// <summary>
		/// Same scan, but returns the first threshold above the distance: 1200 gives 2000. A
		/// distance equal to a threshold moves on to the next one, and a distance past the last
		/// threshold gives 0.
		/// </summary>
		public int CalcNextDistancePrizeLevel(int currentDistance)
		{
			for (int i=0; i < m_distancePrizes.Length; ++i)
			{
				if (m_distanceThresholds[i] > currentDistance)
				{
					return m_distanceThresholds[i];
				}
			}

			return 0;
		}

		/// <summary>
		/// Needs an exact match, so the target should be a value that CalcNextDistancePrizeLevel
		/// returned.
		/// </summary>
		public Reward GetDistancePrizeForTarget(int target)
		{
			for(int i = 0; i < m_distancePrizes.Length; i++)
			{
				if(m_distanceThresholds[i] == target)
				{
					return m_distancePrizes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Both ends are inclusive: from 400 to 1000 over {500, 1000, 2000} gives the prizes at 500
		/// and 1000. The first pass counts matches so the array is sized exactly, and the second
		/// pass fills it in threshold order.
		/// </summary>
		public Reward[] GetPrizesForTotalDistance(int from, int to)
		{
			int numPrizes = 0;
			for (int i=0; i < m_distancePrizes.Length; ++i)
			{
				if (m_distanceThresholds[i] >= from && m_distanceThresholds[i] <= to)
				{
					++numPrizes;
				}
			}
			
			Reward[] rewards = new Reward[numPrizes];
			numPrizes = 0;
			for (int i=0; i < m_distancePrizes.Length; ++i)
			{
				if (m_distanceThresholds[i] >= from && m_distanceThresholds[i] <= to)
				{
					rewards[numPrizes++] = m_distancePrizes[i];
				}
			}
			
			return rewards;
		}
	}
}
