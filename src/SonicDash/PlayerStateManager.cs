using CTNetTypes;
using Newtonsoft.Json;

namespace SonicDash
{
    /// <summary>
    /// Keeps the player state on disk. At property store load it submits the saved profile (an
    /// empty one for a new player) to PlayerState; each PlayerStateWriter posts its change here as
    /// a transaction against the saved profile, and the property store is saved; an event score
    /// on it is posted to the server. The profile travels inside the property store under
    /// SaveProperty_PlayerState.
    /// </summary>
    public class PlayerStateManager : MonoSingleton<PlayerStateManager>
    {
        private const string SaveProperty_PlayerState = "PlayerState";

        private PlayerStateDictionary m_savedState = new PlayerStateDictionary();  ///< the profile as last saved

        /// <summary>
        /// The cloud copy of the profile when it conflicts with the device one; this build has no
        /// cloud profile, so there is none.
        /// </summary>
        public PlayerStateDictionary ConflictDictionary
        {
            get { return null; }
        }

        /// <summary>
        /// Each transaction is saved as it is posted and there is no cloud profile to send it to,
        /// so none are ever left waiting.
        /// </summary>
        public bool HasTransactionsPending
        {
            get { return false; }
        }

        void Start()
        {
            HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this, HLEventDispatch.Priority.Highest);
            HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
        }

        void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                SaveOnLeaving();
            }
        }

        void OnApplicationQuit()
        {
            SaveOnLeaving();
        }

        /// <summary>
        /// As the app leaves, the profile's totals (PlayerStats: sessions, time open, ...) go into the
        /// player state, so a launch that ends no run keeps them too; the writer's transaction saves
        /// the property store (saved directly while there is no profile yet).
        /// </summary>
        private void SaveOnLeaving()
        {
            if (PlayerState.Instance != null && PlayerStats.Instance != null)
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("SessionStats"))
                {
                    PlayerStats.Instance.WriteValuesToPlayerState(writer);
                }
            }
            else
            {
                HLPropertyStore.Save();
            }
        }

        public void PostTransaction(PlayerStateWriter writer)
        {
            RaiseXPLevel(writer);
            PlayerStateDictionary newState = PlayerStateDictionary.FromPlayerState(PlayerState.Instance);

            PlayerStateDataTransaction transaction = new PlayerStateDataTransaction();
            transaction.TransactionName = writer.TransactionDescription;
            transaction.Additions = PlayerStateDictionary.ToPlayerStateDataDictionary(PlayerStateDictionary.GetDifference_Additions(m_savedState, newState));
            transaction.Removals = PlayerStateDictionary.ToPlayerStateDataDictionary(PlayerStateDictionary.GetDifference_Removals(m_savedState, newState));
            transaction.Updates = PlayerStateDictionary.ToPlayerStateDataDictionary(PlayerStateDictionary.GetDifference_Edits(m_savedState, newState));
            transaction.RedStarRingsFreeDelta = writer.PlayerState.RedStarRingsFree - writer.InitialFreeRedStarRingCount;
            transaction.RedStarRingsPurchasedDelta = writer.PlayerState.RedStarRingsPurchased - writer.InitialPurchasedRedStarRingCount;
            transaction.GoldRingsDelta = writer.PlayerState.GoldRings - writer.InitialGoldRingCount;
            transaction.IapInfo = writer.IapData;
            transaction.EventScore = writer.EventScoreData;
            transaction.MessageClaim = writer.MessageClaim;

            m_savedState.ApplyTransaction(transaction);
            HLPropertyStore.Save();

            // With no cloud profile to carry it, a run's event score goes to the server as an
            // event entry (EventEnter.hl takes the same EventScoreReport).
            if (transaction.EventScore != null)
            {
                StartCoroutine(CTNetEventEnter.send(transaction.EventScore, (status, value) => { }));
            }
        }

        /// <summary>
        /// The XP level follows the XP: each level whose total XP (XPManager) has been reached is
        /// entered and told (OnIncreaseXPLevel). The top level is the last one whose total is higher
        /// than the one before it.
        /// </summary>
        private void RaiseXPLevel(PlayerStateWriter writer)
        {
            XP.XPManager levels = MonoSingleton<XP.XPManager>.Instance;
            while (levels != null && PlayerState.Instance.XP >= levels.GetXpForLevel(PlayerState.Instance.XPLevel)
                && levels.GetXpForLevel(PlayerState.Instance.XPLevel) < levels.GetXpForLevel(PlayerState.Instance.XPLevel + 1))
            {
                writer.PlayerState.SetXPLevel(PlayerState.Instance.XPLevel + 1);
                HLEventDispatch.GenerateEvent("OnIncreaseXPLevel");
            }
        }

        /// <summary>
        /// Throws the profile away and starts a new one, which is saved at once.
        /// </summary>
        public void DebugClearEntirePlayerState()
        {
            m_savedState = new PlayerStateDictionary();
            PlayerState.Submit(new PlayerStateDictionary());
        }

        void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
        {
            m_savedState = new PlayerStateDictionary();
            if (propertyList.PropertyValid(SaveProperty_PlayerState))
            {
                PlayerStateDataPairArray pairs = JsonConvert.DeserializeObject<PlayerStateDataPairArray>(propertyList.AsString(SaveProperty_PlayerState));
                m_savedState = PlayerStateDictionary.FromPlayerStateDataDictionary(pairs);
            }
            PlayerState.Submit((PlayerStateDictionary)m_savedState.Clone());
        }

        void Event_OnPropertyStoreSave(HLPropertyList propertyList)
        {
            PlayerStateDataPairArray pairs = PlayerStateDictionary.ToPlayerStateDataDictionary(m_savedState);
            propertyList.AddProperty<string>(SaveProperty_PlayerState, JsonConvert.SerializeObject(pairs));
        }
    }
}
