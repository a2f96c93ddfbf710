/*
 * Maps each character type to an unlock product ID through a serialized string array sized to the
 * count of CharacterDefines.Type values, indexed by the enum's integer value.
 */
using UnityEngine;
using SonicDash.Utils;
using SonicDash.Constants;
using SonicDash.FTUE;

namespace SonicDash.Inventory
{
    public class CharacterUnLockCosts : MonoSingleton<CharacterUnLockCosts>
    {
        #region inspector
        [SerializeField]
        string [] CharacterUnlockProducts = new string[ EnumUtilities.GetCount<CharacterDefines.Type>() ];
        #endregion

        public string GetCharacterUnlockProductID( CharacterDefines.Type character ) 
        {
            return CharacterUnlockProducts[(int)character];
        }
    }
}
