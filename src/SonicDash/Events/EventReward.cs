/*
 * Holds one live-event reward's threshold and prize, filled either from the server's definition or
 * from a saved property list. Save and load build every key from the reward name plus a fixed
 * suffix, so both must be given the same rewardName to find each other's values. GetTopPrize hands
 * back whatever the last fill or load left.
 */
namespace SonicDash.Events
{
    /// <summary>
    /// A reward of a live event: the prize (a vendor product id and quantity) earned on reaching
    /// the threshold (a progress total for progress rewards, a rank for ranking rewards).
    /// </summary>
    public class EventReward
    {
        /// <summary>
        /// For a rewardName of "Reward3" the keys are "Reward3_Threshold", "Reward3_ProductId" and
        /// "Reward3_Quantity".
        /// </summary>
        private const string SaveProperty_Threshold = "_Threshold";
        private const string SaveProperty_ProductId = "_ProductId";
        private const string SaveProperty_Quantity = "_Quantity";

        private int m_threshold;
        private string m_productId = string.Empty;
        private int m_quantity;

        public int Threshold
        {
            get { return m_threshold; }
        }

        /// <summary>
        /// Overwrites all three fields, replacing anything loaded before.
        /// </summary>
        public void CreateFromServerData(CTNetTypes.EventRewardDef serverData)
        {
            m_threshold = serverData.Threshold;
            m_productId = serverData.ProductId;
            m_quantity = serverData.Quantity;
        }

        /// <summary>
        /// The prize this reward gives.
        /// </summary>
        public void GetTopPrize(out string productId, out int quantity)
        {
            productId = m_productId;
            quantity = m_quantity;
        }

        public void OnPropertyStoreSave(HLPropertyList propertyList, string rewardName)
        {
            propertyList.AddProperty<int>(rewardName + SaveProperty_Threshold, m_threshold);
            propertyList.AddProperty<string>(rewardName + SaveProperty_ProductId, m_productId);
            propertyList.AddProperty<int>(rewardName + SaveProperty_Quantity, m_quantity);
        }

        public void OnPropertyStoreLoad(HLPropertyList propertyList, string rewardName)
        {
            // Each key is checked on its own, so a list missing some keys leaves those fields at
            // their current values instead of resetting them.
            if (propertyList.PropertyValid(rewardName + SaveProperty_Threshold))
                m_threshold = propertyList.AsInt(rewardName + SaveProperty_Threshold);
            if (propertyList.PropertyValid(rewardName + SaveProperty_ProductId))
                m_productId = propertyList.AsString(rewardName + SaveProperty_ProductId);
            if (propertyList.PropertyValid(rewardName + SaveProperty_Quantity))
                m_quantity = propertyList.AsInt(rewardName + SaveProperty_Quantity);
        }
    }
}
