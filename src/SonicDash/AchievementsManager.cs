/*
 * Treats each child transform of the singleton's game object as one achievement slot. The count
 * comes from the child count, a lookup fetches the Achievement component at a child index, and the
 * unlocked tally walks every index in order.
 */
using UnityEngine;

namespace SonicDash
{
    public class AchievementsManager : global::MonoSingleton<AchievementsManager>
    {
        #region Public Methods
        public int GetNumAchievements()
        {
            return gameObject.transform.childCount;
        }

        public int CalcNumAchievementsUnlocked()
        {
            int achievementsUnlocked = 0;
            int numAchievements = GetNumAchievements();
            for (int i = 0; i < numAchievements; ++i)
            {
                Achievement achievement = GetAchievement(i);
                if (achievement.Unlocked)
                    ++achievementsUnlocked;
            }

            return achievementsUnlocked;
        }

        public Achievement GetAchievement(int index)
        {
            // Indices outside the child range, negatives included, return null instead of
            // throwing.
            if (index >= 0 && index < GetNumAchievements())
            {
                Transform t = gameObject.transform.GetChild(index);
                return t.GetComponent<Achievement>();
            }

            return null;
        }

        #endregion Public Methods
    }
}
