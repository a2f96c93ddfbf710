/*
 * Holds the player's profile in memory as one static instance. Outside code can only read it: the
 * public setters are private, so changes go through the nested EditablePlayerState.
 * PlayerStateWriter wraps PlayerState.Instance in an EditablePlayerState when it is built. Submit
 * builds a fresh state from a PlayerStateDictionary and makes it the instance. For a new account
 * it then raises PlayerStateCreated inside a writer transaction, before PlayerStateLoadComplete.
 * Most getters return neutral values such as None, -1, 0 or false for missing keys or out-of-range
 * slots instead of throwing.
 */
using System;
using System.Collections.Generic;
using SonicDash.Constants;
using SonicDash.Sprites;
using SonicDash.Inventory;
using static HLTime;

namespace SonicDash
{
    public class PlayerState
    {
        //======================================================
        // static instance
        //======================================================
        private static PlayerState m_instance = null;
        /// <summary>
        /// Null until Submit has run, so readers such as Achievement.Progress need Submit to have
        /// run first.
        /// </summary>
        public static PlayerState Instance { get { return m_instance; } }

        /// <summary>
        /// Every collection is allocated here, so a fresh state never holds null collections. The
        /// three-slot arrays start zeroed. SetCharacterSlots writes exactly three entries into
        /// CharacterSlots.
        /// </summary>
        public PlayerState()
        {
            CharacterStates = new Dictionary<string, CharacterState>();
            Stats = new Dictionary<string, long>();
            CharacterSlots = new int[3];
            SpriteSlots = new int[3];
            SpriteSlotUnlocks = new int[3];
            FTUEState = new Dictionary<string, int>();
            SpriteInventoryState = new List<PackedSpriteState>();
            EnteredEvents = new List<int>();
            Inventory = new Dictionary<string, int>();
            LocalInboxItems = new List<InboxManager.InboxItem>();
            ClaimedRemoteInboxItems = new List<long>();
            FTUEActionsTriggered = new List<string>();
            AchievementProgress = new Dictionary<string, float>();
        }

        public int ProfileAPIVersion { get; private set; }          ///< the version of the profiles api
        public int ProfileDevelopmentVersion { get; private set; }  ///< the development version (the version of the profile data)

        //======================================================
        // data
        //======================================================
        public int XP { get; private set; }
        /// <summary>
        /// Achievement.Event_OnIncreaseXPLevel adds one to this value before comparing it with its
        /// target.
        /// </summary>
        public int XPLevel { get; private set; }

        public float GlobalMultiplier { get; private set; }

        int m_rings;
        public int Rings
        {
            get { return m_rings; }
            private set { m_rings = value; }
        }

        /// <summary>
        /// The total is derived and never stored. Free and purchased red star rings are kept apart
        /// so SpendRedStarRings can use free ones first.
        /// </summary>
        public int RedStarRings
        {
            get { return RedStarRingsFree + RedStarRingsPurchased; }
        }
        /// <summary>
        /// Both counters are private; other classes read them through the EditablePlayerState
        /// getters.
        /// </summary>
        int RedStarRingsFree { get; set; }
        int RedStarRingsPurchased { get; set; }

        public int Tickets { get; private set; }
        public DateTime LastTicketRefresh { get; private set; }   // the last server time tickets were refreshed

        public DateTime LastWatchedTicketAd { get; private set; } // the last server time an ad was watched for tickets
        public int NumTicketAdsUsed { get; private set; }         // how many times we've watched an ad for tickets

        public HLDateTime LastSpriteDropRefresh { get; private set; }   // the last time we refreshed sprite drops

        /// <summary>
        /// Keyed by the character enum's ToString name, both in GetCharacterState and
        /// SetCharacterState.
        /// </summary>
        public Dictionary<string, CharacterState> CharacterStates { get; private set; } // which character progression state they have unlocked, etc.
        /// <summary>
        /// Keyed by string and written through SetStat, which adds or overwrites.
        /// </summary>
        public Dictionary<string, long> Stats { get; private set; }

        public DateTime VipSubscriptionDate { get; private set; }   // the date of the last vip subscription
        public int VipDurationHours { get; private set; }           // how many hours the last vip subscription lasted
        public int VipPurchases { get; private set; }               // how many vip subscriptions have been purchased

        /// <summary>
        /// SetFTUEState keeps a single entry whose value is always 0, so only the key carries the
        /// state.
        /// </summary>
        public Dictionary<string, int> FTUEState { get; private set; }

        public int FTUEMission { get; private set; }    ///< Did they complete the FTUE mission?
        public int ChainAMission { get; private set; }  ///< Which mission in the A chain they're on
        public int ChainBMission { get; private set; }  ///< Which mission in the B chain they're on
        public int ChainAMissionProgress { get; private set; }  ///< How much progress they've made at completing a mission in the A chain
        public int ChainBMissionProgress { get; private set; }  ///< How much progress they've made at completing a mission in the B chain
        public int EnerbeamTutorialComplete { get; private set; }   ///< 0 = Not complete, 1 = first piece done, 2 = second piece done
        public int JunctionTutorialComplete { get; private set; }   ///< 0 = Not complete, 1 = first piece done, 2 = second piece done
        public int GameplayTutorialComplete { get; private set; }   ///< 0 = Not complete, 1 = first piece done, 2 = second piece done
        public bool KnucklesTutorialComplete { get; private set; }  ///< if they've collected knuckles to the point they collect the tutorial
        public bool ComboTutorialComplete { get; private set; }     ///< if they've done the combo tutorial

        public int[] CharacterSlots { get; private set; }
        public int[] SpriteSlots { get; private set; }
        /// <summary>
        /// Holds 1 or 0, as written by SetSpriteSlotUnlocked.
        /// </summary>
        public int[] SpriteSlotUnlocks { get; private set; }        ///< Whether or not the i'th sprite slot is unlocked

        public HLDateTime LastClaimDate { get; private set; }       ///< The last date the player claimed a totem for
        public int LastClaimedDay { get; private set; }             ///< The day they claimed for

        public int CharacterUnlocks { get; private set; }                        ///< The number of times they've unlocked a character via paid rings unlock
        public int BestScore { get; private set; }
        public int NumUnlockedSpriteInventorySlots { get; private set; }         ///< How many slots have been unlocked
        public List<PackedSpriteState> SpriteInventoryState { get; private set; }///< Sprites they have in their inventory
        public List<int> EnteredEvents { get; private set; }                     ///< Events they have joined
        public Dictionary<string, int> Inventory { get; private set; }
        public List<InboxManager.InboxItem> LocalInboxItems { get; private set; }
        public long NextInboxId { get; private set; }                            ///< The next id to use for identifying inbox items
        public List<long> ClaimedRemoteInboxItems { get; private set; }          ///< The ids of remote inbox items that have been claimed already
        public int ChainAMissionRuns { get; private set; }                       ///< How many runs the player has completed for their current chain A mission
        public int ChainBMissionRuns { get; private set; }                       ///< How many runs the player has completed for their current chain B mission
        public List<string> FTUEActionsTriggered { get; private set; }           ///< Which triggered actions we have taken while doing the FTUE

        // notification states
        public bool SpriteNotificationEnabled { get; private set; }
        public bool TicketNotificationEnabled { get; private set; }
        public bool NewEventNotificationEnabled { get; private set; }
        public bool EventNearlyOverNotificationEnabled { get; private set; }
        public bool EventOverNotificationEnabled { get; private set; }
        public bool PlayReminderNotificationEnabled { get; private set; }
        public bool FriendsNotificationEnabled { get; private set; }

        /// <summary>
        /// Keyed by an Achievement's GameObject name, with values from 0 to 100 as clamped by
        /// Achievement.AwardAchievement.
        /// </summary>
        public Dictionary<string, float> AchievementProgress { get; private set; }

        // Audio state
        public float MusicVolume { get; private set; }
        public float SFXVolume { get; private set; }

        // SuperRingBonus stuff
        public HLDateTime LastDaySpawnedRSR { get; private set; }    ///< the last day in server time that a sr ring spawned
        public int NumRSRCollectedToday { get; private set; }        ///< the number of Super Rings collected today

        public int PlayersAge { get; private set; }     ///< The age the player last sanity checked
        public HLDateTime PlayersAgeDateSet { get; private set; }   ///< The date we sanity checked the age at

        //======================================================
        // Getters
        //======================================================
        public CharacterState GetCharacterState(CharacterDefines.Type character)
        {
            CharacterState state;
            // A character with no entry yields default(CharacterState) instead of an exception.
            if (CharacterStates.TryGetValue(character.ToString(), out state))
            {
                return state;
            }

            return default(CharacterState);
        }

        // This call can be used to get the enum of the character the player has assigned for this slotNum. Will only be 
        // relevant for first slotNum in early game as subsequent character slots require hard currency.
        public CharacterDefines.Type GetCharacterSlot(int slotNum)
        {
            // Only indices from 3 upward are mapped to None, so slotNum must not be negative. A
            // slot never written holds 0 cast to the enum.
            if (slotNum >= CharacterSlots.Length)
            {
                return CharacterDefines.Type.None;
            }
            else
            {
                return ((CharacterDefines.Type)CharacterSlots[slotNum]);
            }
        }

        // This call returns the index into the SpriteInventoryState that is currently slotted into the slotNum
        public int GetSpriteInventoryIndexInSlot(int slotNum)
        {
            int inventoryIndex = -1;
            // Both bounds are checked here. The -1 returned for a bad index is the same value
            // SetSpriteInventory stores for an empty slot.
            if (slotNum >= 0 && slotNum < SpriteSlots.Length)
            {
                inventoryIndex = SpriteSlots[slotNum];
            }

            return inventoryIndex;
        }

        public int GetSlotForSpriteInventoryIndex(int inventoryIndex)
        {
            // This is a linear scan over three slots that returns the first match. Passing -1
            // therefore returns the first empty slot rather than -1.
            for (int slotNum = 0; slotNum < SpriteSlots.Length; ++slotNum)
            {
                if (SpriteSlots[slotNum] == inventoryIndex)
                {
                    return slotNum;
                }
            }

            return -1;
        }

        public bool GetSpriteSlotUnlocked(int slotNum)
        {
            // Indices from 3 upward read as locked; the index must not be negative.
            if (slotNum >= SpriteSlotUnlocks.Length)
            {
                return false;
            }
            else
            {
                return SpriteSlotUnlocks[slotNum] > 0;
            }
        }

        public int GetInventoryCount(string inventoryID)
        {
            int count;
            // An id that was never added counts as 0.
            if (Inventory.TryGetValue(inventoryID, out count))
            {
                return count;
            }

            return 0;
        }

        //======================================================
        // Mutators
        //======================================================
        public class EditablePlayerState
        {
            /// <summary>
            /// The constructor stores a reference to the live state, so every setter changes it
            /// immediately, before the owning writer is disposed.
            /// </summary>
            private PlayerState m_playerState;

            public EditablePlayerState(PlayerState playerState)
            {
                m_playerState = playerState;
            }

            public PlayerState Instance
            {
                get { return m_playerState; }
            }

            /// <summary>
            /// These getters expose the private ring counters so PlayerStateWriter can record the
            /// starting balances when it is built.
            /// </summary>
            public int RedStarRingsFree
            {
                get { return m_playerState.RedStarRingsFree; }
            }

            public int RedStarRingsPurchased
            {
                get { return m_playerState.RedStarRingsPurchased; }
            }

            public int GoldRings
            {
                get { return m_playerState.Rings; }
            }

            public void SetCharacterState(CharacterDefines.Type character, CharacterState state)
            {
                m_playerState.CharacterStates[character.ToString()] = state;
            }

            /// <summary>
            /// The packed list is rebuilt in the order of the given inventory, so a slot value is
            /// an index into that list. slots may hold at most three entries.
            /// </summary>
            public void SetSpriteInventory(List<SpriteInstance> inventory, int[] slots)
            {
                m_playerState.SpriteInventoryState.Clear();
                for (int index = 0; index < inventory.Count; ++index)
                {
                    SpriteInstance spriteInstance = inventory[index];
                    PackedSpriteState packedSpriteState = new PackedSpriteState();
                    packedSpriteState.Sprite = spriteInstance.Parent.Definition;
                    packedSpriteState.PackedData = spriteInstance.PackData();
                    m_playerState.SpriteInventoryState.Add(packedSpriteState);
                }

                for( int slotsIndex = 0; slotsIndex < slots.Length; ++slotsIndex )
                {
                    // if a sprite slot was empty, this will be clearing it (setting the slot to -1 which means empty).
                    bool spriteNotEmpty = slots[slotsIndex] < m_playerState.SpriteInventoryState.Count;
                    if( spriteNotEmpty )
                        m_playerState.SpriteSlots[slotsIndex] = slots[slotsIndex];
                    else
                        m_playerState.SpriteSlots[slotsIndex] = -1;
                }
            }

            public void SetSpriteNotificationEnabled(bool b)
            {
                m_playerState.SpriteNotificationEnabled = b;
            }
            public void SetTicketNotificationEnabled(bool b)
            {
                m_playerState.TicketNotificationEnabled = b;
            }
            public void SetNewEventNotificationEnabled(bool b)
            {
                m_playerState.NewEventNotificationEnabled = b;
            }
            public void SetEventNearlyOverNotificationEnabled(bool b)
            {
                m_playerState.EventNearlyOverNotificationEnabled = b;
            }
            public void SetEventOverNotificationEnabled(bool b)
            {
                m_playerState.EventOverNotificationEnabled = b;
            }
            public void SetPlayReminderNotificationEnabled(bool b)
            {
                m_playerState.PlayReminderNotificationEnabled = b;
            }
            public void SetFriendsNotificationEnabled(bool b)
            {
                m_playerState.FriendsNotificationEnabled = b;
            }

            public void SetMusicVolume(float f)
            {
                m_playerState.MusicVolume = f;
            }
            public void SetSFXVolume(float f)
            {
                m_playerState.SFXVolume = f;
            }

            /// <summary>
            /// A negative count removes rings; no lower bound is applied.
            /// </summary>
            public void AddRings(int count)
            {
                m_playerState.Rings += count;
            }

            public void AddFreeRedStarRings(int count)
            {
                m_playerState.RedStarRingsFree += count;
            }

            public void AddPurchasedRedStarRings(int count)
            {
                m_playerState.RedStarRingsPurchased += count;
            }

            /// <summary>
            /// Free rings are used first and the rest comes from purchased ones. Example: free 3,
            /// purchased 10, spend 5 leaves free 0 and purchased 8. Callers must check RedStarRings
            /// covers count, because the remainder is subtracted whatever the purchased balance.
            /// </summary>
            public void SpendRedStarRings(int count)
            {
                int redRingsUsed = Math.Min(count, m_playerState.RedStarRingsFree);
                m_playerState.RedStarRingsFree -= redRingsUsed;
                count -= redRingsUsed;

                if (count > 0)
                    m_playerState.RedStarRingsPurchased -= count;
            }

            public void AddTickets(int count)
            {
                m_playerState.Tickets += count;
            }
            public void SetTickets(int count)
            {
                m_playerState.Tickets = count;
            }
            public void SetLastTicketRefresh(DateTime refreshTime)
            {
                m_playerState.LastTicketRefresh = refreshTime;
            }
            /// <summary>
            /// The time is recorded only on the first ad after a reset, so it marks the start of
            /// the counting window. The count goes up on every call.
            /// </summary>
            public void SetWatchedLastTicketRefresh(DateTime watchedTime)
            {
                if( m_playerState.NumTicketAdsUsed == 0 )
                {
                    m_playerState.LastWatchedTicketAd = watchedTime;
                }
                ++( m_playerState.NumTicketAdsUsed );
            }
            /// <summary>
            /// Zeroing the count lets the next watched ad set a new window start.
            /// </summary>
            public void ResetWatchedLastTicketRefresh(DateTime resetTime)
            {
                m_playerState.NumTicketAdsUsed = 0;
                m_playerState.LastWatchedTicketAd = resetTime;
            }
            public void SetLastSpriteDropRefresh(HLDateTime refreshTime)
            {
                m_playerState.LastSpriteDropRefresh = refreshTime;
            }
            /// <summary>
            /// Only XP changes here; XPLevel is set separately through SetXPLevel.
            /// </summary>
            public void AddXP(int count)
            {
                m_playerState.XP += count;
            }
            public void SetXP(int count)
            {
                m_playerState.XP = count;
            }
            public void SetXPLevel(int count)
            {
                m_playerState.XPLevel = count;
            }
            public void SetGlobalMultiplier(float amount)
            {
                m_playerState.GlobalMultiplier = amount;
            }

            /// <summary>
            /// Adds the key if it is absent and overwrites it otherwise.
            /// </summary>
            public void SetStat(string key, long value)
            {
                if (!m_playerState.Stats.ContainsKey(key))
                {
                    m_playerState.Stats.Add(key, value);
                }
                else
                {
                    m_playerState.Stats[key] = value;
                }
            }

            public void SetVipSubscriptionDate(DateTime datetime)
            {
                m_playerState.VipSubscriptionDate = datetime;
            }
            public void SetVipDurationHours(int hours)
            {
                m_playerState.VipDurationHours = hours;
            }
            public void IncrementVipPurchases()
            {
                m_playerState.VipPurchases++;
            }

            /// <summary>
            /// The array must hold at least three entries; any beyond the third are ignored.
            /// </summary>
            public void SetCharacterSlots(CharacterDefines.Type[] characterSlots)
            {
                m_playerState.CharacterSlots[0] = (int)characterSlots[0];
                m_playerState.CharacterSlots[1] = (int)characterSlots[1];
                m_playerState.CharacterSlots[2] = (int)characterSlots[2];  
            }
            public void SetNumUnlockedSpriteInventorySlots(int numUnlockedSlots)
            {
                m_playerState.NumUnlockedSpriteInventorySlots = numUnlockedSlots;
            }
            /// <summary>
            /// Adds to the current count, while SetNumUnlockedSpriteInventorySlots replaces it.
            /// </summary>
            public void UnlockSpriteInventorySlots(int numSlots)
            {
                m_playerState.NumUnlockedSpriteInventorySlots += numSlots;
            }

            public void SetSpriteSlotUnlocked(int slot, bool unlocked)
            {
                // Slots from 3 upward are ignored silently, with no error.
                if (slot >= m_playerState.SpriteSlotUnlocks.Length)
                {
                    return;
                }

                m_playerState.SpriteSlotUnlocks[slot] = unlocked ? 1 : 0;
            }

            /// <summary>
            /// Clearing first leaves exactly one FTUE state entry.
            /// </summary>
            public void SetFTUEState(string state_name)
            {
                m_playerState.FTUEState.Clear();
                m_playerState.FTUEState.Add(state_name, 0);
            }
            public void SetFTUEMission(int i)
            {
                m_playerState.FTUEMission = i;
            }
            /// <summary>
            /// Moving to a new chain mission resets its progress and run count to zero.
            /// SetChainBMission does the same for chain B.
            /// </summary>
            public void SetChainAMission(int i)
            {
                m_playerState.ChainAMission = i;
                m_playerState.ChainAMissionProgress = 0;
                m_playerState.ChainAMissionRuns = 0;
            }
            public void SetChainBMission(int i)
            {
                m_playerState.ChainBMission = i;
                m_playerState.ChainBMissionProgress = 0;
                m_playerState.ChainBMissionRuns = 0;
            }
            public void SetChainAMissionProgress(int progress)
            {
                m_playerState.ChainAMissionProgress = progress;
            }
            public void SetChainBMissionProgress(int progress)
            {
                m_playerState.ChainBMissionProgress = progress;
            }
            public void IncChainAMissionRuns()
            {
                ++(m_playerState.ChainAMissionRuns);
            }
            public void IncChainBMissionRuns()
            {
                ++(m_playerState.ChainBMissionRuns);
            }
            public void SetEnerbeamTutorialComplete(int i)
            {
                m_playerState.EnerbeamTutorialComplete = i;
            }
            public void SetJunctionTutorialComplete(int i)
            {
                m_playerState.JunctionTutorialComplete = i;
            }
            public void SetGameplayTutorialComplete(int i)
            {
                m_playerState.GameplayTutorialComplete = i;
            }
            public void SetKnucklesTutorialComplete(bool b)
            {
                m_playerState.KnucklesTutorialComplete = b;
            }
            public void SetComboTutorialComplete(bool b)
            {
                m_playerState.ComboTutorialComplete = b;
            }

            public void SetLastClaimDetails(int claimDay, HLDateTime dateTime)
            {
                m_playerState.LastClaimedDay = claimDay;
                m_playerState.LastClaimDate = dateTime;
            }

            public void SetBestScore(int i)
            {
                m_playerState.BestScore = i;
            }
            public void SetCharacterUnlocks(int characterUnlocks)
            {
                m_playerState.CharacterUnlocks = characterUnlocks;
            }
            /// <summary>
            /// Duplicates are skipped, and removing an id that is absent leaves the list unchanged.
            /// </summary>
            public void AddEnteredEvent(int eventId)
            {
                if (!m_playerState.EnteredEvents.Contains(eventId))
                {
                    m_playerState.EnteredEvents.Add(eventId);
                }
            }
            public void RemoveEnteredEvent(int eventId)
            {
                m_playerState.EnteredEvents.Remove(eventId);
            }
            /// <summary>
            /// Returns true only the first time a name is logged, so callers can use it to run an
            /// FTUE action once.
            /// </summary>
            public bool LogFTUEActionTriggered(string name)
            {
                if( m_playerState.FTUEActionsTriggered.Contains(name) )
                    return false;
                m_playerState.FTUEActionsTriggered.Add(name);
                return true;
            }
            /// <summary>
            /// Adds to an existing count or creates the entry. A negative count lowers the value
            /// without a floor.
            /// </summary>
            public void AddToInventory(string id, int count)
            {
                int currentValue;
                if( m_playerState.Inventory.TryGetValue(id, out currentValue) )
                    m_playerState.Inventory[id] = currentValue + count;
                else
                    m_playerState.Inventory.Add(id, count);
            }
            public void AddToInbox(InboxManager.InboxItem item)
            {
                m_playerState.LocalInboxItems.Add(item);
            }
            public void RemoveFromInbox(int index)
            {
                // The index must be valid, or List.RemoveAt throws.
                m_playerState.LocalInboxItems.RemoveAt(index);
            }
            public void IncrementNextInboxId()
            {
                m_playerState.NextInboxId++;
            }
            public void RecordClaimedMessage(long messageId)
            {
                // Ids are not checked for duplicates here, unlike AddEnteredEvent.
                m_playerState.ClaimedRemoteInboxItems.Add(messageId);
            }
            public void RemoveClaimedMessage(int index)
            {
                m_playerState.ClaimedRemoteInboxItems.RemoveAt(index);
            }

            public void SetLastDataSpawnedRSR(HLDateTime lastDaySpawned)
            {
                m_playerState.LastDaySpawnedRSR = lastDaySpawned;
            }
            public void setNumRSRCollectedToday(int count)
            {
                m_playerState.NumRSRCollectedToday = count;
            }

            public void SetAchievementProgress(string achievementName, float progress)
            {
                // The indexer adds a new achievement key or overwrites an existing value.
                m_playerState.AchievementProgress[achievementName] = progress;
            }

            public void SetPlayersAge(int age)
            {
                m_playerState.PlayersAge = age;
                // The check date is taken from HLTime each time the age is set.
                m_playerState.PlayersAgeDateSet = HLTime.GetCurrentTime();
            }
        }

        //======================================================
        // STATIC METHODS
        //======================================================

        public static bool Submit(PlayerStateDictionary dictionary)
        {
            // A fresh object is built, so nothing from the previous instance carries over.
            PlayerState newPlayerState = new PlayerState();
            PlayerStateDictionary.ToPlayerState(dictionary, newPlayerState);

            // The instance is replaced before any event is raised. Handlers and each new
            // PlayerStateWriter wrap PlayerState.Instance, so they need to see the new state.
            m_instance = newPlayerState;

            // A ProfileAPIVersion of 0 after conversion marks an account with no saved profile
            // yet.
            if (newPlayerState.ProfileAPIVersion == 0) // this is a new account
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("StateCreationTransactionName"))
                {
                    // Listeners get a writer, so defaults they set for a new account go into one
                    // posted transaction.
                    HLEventDispatch.GenerateEvent("PlayerStateCreated", writer);
                    // Both versions are set inside the using block, so they are already 1 when
                    // Dispose posts the transaction.
                    newPlayerState.ProfileAPIVersion = 1;
                    newPlayerState.ProfileDevelopmentVersion = 1;
                }
            }

            // Raised for every load, after creation handling on new accounts.
            HLEventDispatch.GenerateEvent("PlayerStateLoadComplete", newPlayerState);

            // Returns false when a loaded profile carries a development version other than 1.
            return (newPlayerState.ProfileDevelopmentVersion == 1);
        }
    }
}
