using System;

namespace SonicDash
{
    /// <summary>
    /// A character's saved progression. A value type: a character with no saved state reads as
    /// level 0, and changes are written back through EditablePlayerState.SetCharacterState.
    /// </summary>
    [Serializable]
    [PlayerStateStruct]
    public struct CharacterState
    {
        public int UpgradableLevel { get; private set; }

        public void IncreaseUpgradeLevel()
        {
            UpgradableLevel++;
        }

        public void DecreaseUpgradeLevel()
        {
            if (UpgradableLevel > 0)
            {
                UpgradableLevel--;
            }
        }
    }
}
