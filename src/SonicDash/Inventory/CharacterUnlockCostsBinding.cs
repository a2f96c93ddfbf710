/*
 * Holds a purchase cost text and a purchase group enable flag as public inspector fields,
 * defaulting to "0" and true, with getter and setter methods that read and write them directly
 * without validation.
 */
using UnityEngine;
using SonicDash.Utils;
using SonicDash.Constants;
using SonicDash.FTUE;

namespace SonicDash.Inventory
{
    public class CharacterUnlockCostsBinding : MonoBehaviour
    {
        #region Inspector
        public string PurchaseCost = "0";
        public bool PurchaseGroupEnable = true;
        #endregion

        public string GetPurchaseCostText()
        {
            return PurchaseCost;
        }

        public void SetPurchaseCostText(string text)
        {
            PurchaseCost = text;
        }

        public bool GetPurchaseGroupEnable()
        {
            return PurchaseGroupEnable;
        }

        public void SetPurchaseGroupEnable(bool b)
        {
            PurchaseGroupEnable = b;
        }


    }
}
