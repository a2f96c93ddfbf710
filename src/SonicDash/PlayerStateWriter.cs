using System;
using Debug = UnityEngine.Debug;
using CTNetTypes;

namespace SonicDash
{
    // mutations to player state can only be performed by creating a PlayerStateWriter object to encapsulate a single mutation transaction
    // this serves two purposes, one for guaranteeing atomicity of each change and two for logging and tracking backend and analytic changes (eg virtual currency purchases)
    // the writer is used in a using() block, so when it gets destroyed it posts the transaction with the playerstate manager
    public class PlayerStateWriter : IDisposable
    {
        //======================================================
        // Private types
        //======================================================
        private string m_transactionDescription;    ///< a description used for logging on the backend
        private IAPTransactionInfo m_iapData;       ///< additional data used if the player purchases something using hard currency
        private EventScoreReport m_eventScoreData;  ///< additional data used if the player has submitted a score for an event
        private MessageClaim m_messageClaim;        ///< used if the player has claimed a message purchased on the backend
        /// <summary>
        /// These starting balances are taken in the constructor so the manager can compare them
        /// with the final values to find currency changes within this transaction.
        /// </summary>
        int m_intialFreeRedStarRingCount;           ///< the number of free red star rings the player had at the start of this playerstate writer instance
        int m_initialPurchasedRedStarRingCount;     ///< the number of purchased red star rings the player had at the start of this playerstate writer instance
        int m_initialGoldRingCount;                 ///< the number of gold rings the player had at the start of this playerstate writer instance

        //======================================================
        // Static
        //======================================================
        public static bool TransationActive { get; private set; }

        //======================================================
        // STANDARD PROPERTIES
        //======================================================
        public PlayerState.EditablePlayerState PlayerState { get; private set; }         ///< the player state we're actually mutating

        public string TransactionDescription { get { return m_transactionDescription; } }
        public IAPTransactionInfo IapData { get { return m_iapData; } }
        public EventScoreReport EventScoreData { get { return m_eventScoreData; } }
        public MessageClaim MessageClaim { get { return m_messageClaim; } }
        public int InitialFreeRedStarRingCount { get { return m_intialFreeRedStarRingCount; } }
        public int InitialPurchasedRedStarRingCount { get { return m_initialPurchasedRedStarRingCount; } }
        public int InitialGoldRingCount { get { return m_initialGoldRingCount; } }

        //======================================================
        // CONSTRUCTOR
        //======================================================
        public PlayerStateWriter(string transactionDescription)
        {
            // Requires PlayerState.Instance to be loaded already, since the ring counts are read
            // from it here.
            TransationActive = true;
            m_transactionDescription = transactionDescription;
            PlayerState = new PlayerState.EditablePlayerState(SonicDash.PlayerState.Instance);
            m_intialFreeRedStarRingCount = PlayerState.RedStarRingsFree;
            m_initialPurchasedRedStarRingCount = PlayerState.RedStarRingsPurchased;
            m_initialGoldRingCount = PlayerState.GoldRings;
        }

        public static bool Loading { get; set; }

        //======================================================
        // STANDARD METHODS
        //======================================================
        public void Dispose()
        {
            MonoSingleton<PlayerStateManager>.Instance.PostTransaction(this);
            TransationActive = false;
        }

        /// <summary>
        /// Attach any extra backend data before the writer is disposed, because Dispose is when the
        /// manager receives it.
        /// </summary>
        public void AttachIAPData(IAPTransactionInfo transactionInfo)
        {
            m_iapData = transactionInfo;
        }

        public void AttachEventScoreData(EventScoreReport eventScoreData)
        {
            m_eventScoreData = eventScoreData;
        }

        public void AttachMessageClaim(MessageClaim claim)
        {
            m_messageClaim = claim;
        }
    }
}
