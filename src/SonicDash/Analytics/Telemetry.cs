/*
 * Builds named analytics events from live game state and hands each one to
 * AlleLor.Analytics.SendTelemetryEvent. It also records session-level custom parameters when a
 * session starts and when the app pauses or quits. A scene singleton listens for run-start,
 * tunnel-entry and load-complete dispatches and keeps a per-run snapshot: a new GUID, the starting
 * XP and ring balances, and the team's characters and sprites in a fixed order. The later
 * end-of-run, stage-end and revive events read that snapshot back. The static entry points are
 * called from gameplay, store and live-event code, and most of them read the other singletons at
 * the moment of the call. Pause and resume handling decides whether a resume starts a new session.
 */
using UnityEngine;
using System;
using System.Collections;
using SonicDash.Constants;
using SonicDash.Events;
using SonicDash.Player;
using SonicDash.Sprites;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Inventory;
using SonicDash.Vip;
using SonicDash.Gameplay;
using SonicDash.Track;
using SonicDash.FTUE;
using SonicDash.Flow;
using SonicDash.Missions;
using AlleLor;

using CTNetTypes;

using Event = SonicDash.Events.Event;

namespace SonicDash.Analytics
{
    /// <summary>
    /// Singleton component whose instance fields carry the run snapshot between calls. Any
    /// run-scoped event sent before the first StartRunning dispatch therefore reports default
    /// values: Guid.Empty, zero balances, the default enum value for characters, and null sprites.
    /// </summary>
    public class Telemetry : MonoSingleton<Telemetry>
    {
        // The level of client event priority that is filtered in.
        [SerializeField] int m_ClientEventPriorityLevel;
        /// <summary>
        /// Mission-completion telemetry passes only when this number is at or below
        /// m_ClientEventPriorityLevel. With this field at 3 and the client level at 0, for example,
        /// those events stay filtered out until the serialized client level is raised to 3 or more.
        /// </summary>
        [SerializeField] int m_MissionCompletedPriorityLevel = 3;

        /// <summary>
        /// Replaced with a new GUID on every StartRunning dispatch. The end-run, stage-end and
        /// revive events all send it as RunID, so their rows can be grouped by run.
        /// </summary>
        private Guid m_currentRunGuid;

        /// <summary>
        /// Starts as an empty string and is overwritten only through SetLastCollidedHazard. The
        /// end-run and revive events substitute "Unknown" only when it is null, so an empty value
        /// is sent as an empty string.
        /// </summary>
        private string m_lastCollidedHazard = String.Empty;

        // Metrics-friendly list of characters (same as the list of characters) to keep the same positions throughout an entire run
        private CharacterDefines.Type[] m_chars = new CharacterDefines.Type[3];
        // Metrics-friendly list of sprites (same as the list of sprites) to keep the same positions throughout an entire run
        private SpriteInstance[] m_sprites = new SpriteInstance[3];
        // Sprites levels and types to keep the same positions. The list is initialized when retrieving the list of characters (also at the beginning of the run)
        private string[] m_spritesLevels = new string[] { string.Empty, string.Empty, string.Empty };
        /// <summary>
        /// Each entry is rewritten at run start to "Durable", "Consumable", "Unknown", or an empty
        /// string for a null sprite. It stays index-aligned with m_sprites and m_spritesLevels, so
        /// all three pipe-joined fields line up per position.
        /// </summary>
        private string[] m_spritesTypes = new string[] { string.Empty, string.Empty, string.Empty };

        /// <summary>
        /// Set from outside through SetRunType and not reset at run start. When the value is Event,
        /// the run, stage and sprite-used events read m_currentRunEvent, and the run and stage
        /// events leave out mission fields.
        /// </summary>
        private RunType m_currentRunType;
        /// <summary>
        /// Read only when the run type is Event, and it is dereferenced there without a check. A
        /// run marked as an event run must therefore have had SetRunEvent called with a real event
        /// first.
        /// </summary>
        private Event m_currentRunEvent;
        /// <summary>
        /// Captured on each EnterTunnel dispatch. A7_RunStageEnd reports this character and its
        /// slot, not whoever is active when the stage-end call arrives.
        /// </summary>
        private CharacterDefines.Type m_characterWhenEnteringTunnel;
        /// <summary>
        /// XP at run start, sent as XPBeforeRun by both the end-of-run and stage-end events;
        /// neither event reads the live XP for that field.
        /// </summary>
        private int m_startOfRunXP;
        /// <summary>
        /// Gold ring balance at run start, sent as GoldRingsBalanceStart by A4_EndRun next to the
        /// run's collected and banked counts.
        /// </summary>
        private int m_startOfRunGoldRings;
        /// <summary>
        /// Red star ring balance at run start, sent as RedStarRingsBalanceStart by A4_EndRun.
        /// </summary>
        private int m_startOfRunRSR;
        /// <summary>
        /// Total score recorded at the previous stage end. A7_RunStageEnd subtracts it from the
        /// current total to get one stage's score, then stores the new total. It is reset to 0 at
        /// each run start.
        /// </summary>
        private float m_scorePreviousStage;

        /// <summary>
        /// Other code sets this just before a pause it expects. The next pause consumes it: it sets
        /// IsSameSession and clears the request, so only that one pause is treated as part of the
        /// same session.
        /// </summary>
        public static bool RequestNotChangeSessionOnPause { get; set; }
        /// <summary>
        /// True from a flagged pause until one frame after the following resume. While it is true,
        /// the resume skips the session count increment, the initial session params and the
        /// SessionInfo event.
        /// </summary>
        public static bool IsSameSession { get; private set;}

        /// <summary>
        /// Lower numbers mean higher priority. Raising m_ClientEventPriorityLevel lets more event
        /// classes through, and equal values pass.
        /// </summary>
        public bool AllowMissionCompletedTelemetry()
        {
            return (m_MissionCompletedPriorityLevel <= m_ClientEventPriorityLevel);
        }

        /// <summary>
        /// Same rule as AllowMissionCompletedTelemetry, but with the priority supplied by the
        /// caller. With a threshold of 2, priorities 0, 1 and 2 pass and 3 is dropped;
        /// A1_LogFTUEEvent returns early on false.
        /// </summary>
        public bool AllowFTUETelemetry(int priority)
        {
            return (priority <= m_ClientEventPriorityLevel);
        }

        /// <summary>
        /// Unity start hook that subscribes this object to three dispatcher events; the handlers
        /// below are named Event_ followed by each event name. Load-complete is registered at the
        /// Lowest dispatch priority.
        /// </summary>
        private void Start()
        {
            HLEventDispatch.RegisterInterest("StartRunning", this);
            HLEventDispatch.RegisterInterest("EnterTunnel", this);
            HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this, HLEventDispatch.Priority.Lowest);    //loading process complete (quit loading screen)
        }

        /// <summary>
        /// Must run at every run start, before any run-scoped event. It replaces the GUID, captures
        /// the start balances, zeroes the stage score, and fixes the character and sprite order
        /// that every later run event reads.
        /// </summary>
        private void Event_StartRunning()   // helps us in several Analytics
        {
            // A new run just started => store new guid, newXP, newGoldRings, newRSR, newScorePreviousStage
            m_currentRunGuid = Guid.NewGuid();
            // Snapshot values are copied as plain ints, so later changes to PlayerState during the
            // run do not alter them.
            m_startOfRunXP = PlayerState.Instance.XP;
            m_startOfRunGoldRings = PlayerState.Instance.Rings;
            m_startOfRunRSR = PlayerState.Instance.RedStarRings;
            // Without this reset, the first stage-end of a new run would subtract the previous
            // run's final total and report a wrong, possibly negative, stage score.
            m_scorePreviousStage = 0;
            // The character order is set first and the sprite order second; the sprite call also
            // rebuilds the parallel level and type strings, so both arrays are ready before any
            // run event reads them.
            SetStartingCharactersInMetricsOrder();  // helps us in A7
            SetStartingSpritesInMetricsOrder();     // helps us in A7
        }

        /// <summary>
        /// Overwritten at every tunnel entry. The next A7_RunStageEnd reports this character, its
        /// level and its slot index in m_chars.
        /// </summary>
        private void Event_EnterTunnel()
        {
            m_characterWhenEnteringTunnel = Team.Instance.CurrentCharacterType;
        }

        /// <summary>
        /// Runs once the first load finishes. The order is: count the session, push the initial
        /// session params, send BootTime, and then send SessionInfo.
        /// </summary>
        private void Event_InitialGameLoadComplete()
        {
            // Update stat property NumSessions
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumSessions, 1);
            // Runs after the NumSessions increment, so whatever that increment does to
            // NumSessions_TotalProfile is already applied when the numSessions param and A6's
            // SessionIndex are read.
            AddInitialSessionCustomParams();

            // BootTime is sent before SessionInfo, so the first events of a cold start reach the
            // analytics queue in that order.
            A23_BootTime();

            A6_SessionInfo();
        }

        /// <summary>
        /// Writes through the singleton instance. StartRunning does not reset this field, so the
        /// value holds across runs until it is set again.
        /// </summary>
        public static void SetRunType(RunType type)
        {
            Instance.m_currentRunType = type;
        }

        /// <summary>
        /// Stored as given and read by the run, stage and sprite-used events only when the run type
        /// is Event; nothing here clears it.
        /// </summary>
        public static void SetRunEvent(Event runEvent)
        {
            Instance.m_currentRunEvent = runEvent;
        }

        /// <summary>
        /// Overwrites the stored hazard name. StartRunning does not clear it, so the value stays
        /// until the next call to this method.
        /// </summary>
        public static void SetLastCollidedHazard(string hazardName)
        {
            Instance.m_lastCollidedHazard = hazardName;
        }
        
        /// <summary>
        /// Builds the metrics order from team positions 1, 0, 2 rather than 0, 1, 2. Team position
        /// 1 always goes to index 0. If position 0 is None, position 2 moves up to index 1 and
        /// index 2 is set to None. For example, a team [Sonic, Tails, Amy] is stored as [Tails,
        /// Sonic, Amy].
        /// </summary>
        private void SetStartingCharactersInMetricsOrder()
        {
            // We try to keep the order of metrics fields (Character0, Character1, Character2) always the same for our analytics
            // To achieve the order, we set the right order of chars once at the beginning of the run
            m_chars[0] = Team.Instance.GetCharacterType(1);
            // Index 0 is taken straight from team position 1 and is never backfilled. If that
            // position is empty, index 0 holds None and the later events format it as is.
            m_chars[1] = Team.Instance.GetCharacterType(0);
            // Check type is not set
            if (m_chars[1] == CharacterDefines.Type.None)
            {
                m_chars[1] = Team.Instance.GetCharacterType(2);
                // The explicit None also clears whatever index 2 held from the previous run,
                // because this array lives for the whole session.
                m_chars[2] = CharacterDefines.Type.None;
            }
            else
            {
                m_chars[2] = Team.Instance.GetCharacterType(2);
            }
        }

        /// <summary>
        /// Packs the run sprite slots into m_sprites in the order Slot1, Slot0, Slot2, moving
        /// filled slots forward over empty ones. For example, Slot1 empty, Slot0 = A and Slot2 = B
        /// gives [A, B, null]. Indexes left unfilled are cleared to null.
        /// </summary>
        private void SetStartingSpritesInMetricsOrder()
        {
            // We try to keep the order of metrics fields (Sprite0, Sprite1, Sprite2) always the same for our analytics
            // To achieve the order, we set the right order of sprites once at the beginning of the run
            m_sprites[0] = SpriteInventory.Instance.GetSpriteInSlot((int)SpriteSlotDefines.RunSpriteSlot.Slot1);
            // Both later indexes are cleared before the branches run because each branch writes
            // only the indexes it fills. Without this, sprites from the previous run could stay in
            // positions 1 or 2.
            m_sprites[1] = null;
            m_sprites[2] = null;
            if (m_sprites[0] == null)
            {
                m_sprites[0] = (SpriteInventory.Instance.GetSpriteInSlot((int)SpriteSlotDefines.RunSpriteSlot.Slot0));
                if (m_sprites[0] == null)
                {
                    m_sprites[0] = (SpriteInventory.Instance.GetSpriteInSlot((int)SpriteSlotDefines.RunSpriteSlot.Slot2));
                }
                else
                {
                    m_sprites[1] = (SpriteInventory.Instance.GetSpriteInSlot((int)SpriteSlotDefines.RunSpriteSlot.Slot2));
                }
            }
            else
            {
                // Slot1 is filled here. Slot0 goes next if present, and Slot2 either follows it or
                // moves up into index 1. For example, Slot1 = A, Slot0 empty and Slot2 = B gives
                // [A, B, null].
                m_sprites[1] = (SpriteInventory.Instance.GetSpriteInSlot((int)SpriteSlotDefines.RunSpriteSlot.Slot0));
                if (m_sprites[1] == null)
                {
                    m_sprites[1] = (SpriteInventory.Instance.GetSpriteInSlot((int)SpriteSlotDefines.RunSpriteSlot.Slot2));
                }
                else
                {
                    m_sprites[2] = (SpriteInventory.Instance.GetSpriteInSlot((int)SpriteSlotDefines.RunSpriteSlot.Slot2));
                }
            }
            // Must run after m_sprites is final, because levels and types are derived from it
            // index by index.
            SetStartingSpritesLevelsAndTypesInMetricsOrder();
        }

        /// <summary>
        /// Rebuilds the level and type strings for the three metrics positions, in step with
        /// m_sprites. Levels are one-based: a durable at enum level 0 gives "1", and a consumable
        /// whose parent has Rank 2 gives "3".
        /// </summary>
        private void SetStartingSpritesLevelsAndTypesInMetricsOrder()
        {
            for (int i = 0; i < m_sprites.Length; i++)
            {
                // Both strings are reset on every pass, so a null sprite leaves empty strings
                // instead of values from the previous run.
                m_spritesLevels[i] = string.Empty;
                m_spritesTypes[i] = string.Empty;
                if (m_sprites[i] != null)
                {
                    // The kind is read from Parent.Type and the instance is then cast to the
                    // matching subclass, so the two must agree or the cast throws.
                    if (m_sprites[i].Parent.Type == SpriteDefines.SpriteType.Durable)
                    {
                        DurableSpriteInstance durable = (DurableSpriteInstance)m_sprites[i];
                        // GetLevel returns an enum, and casting it gives its zero-based ordinal.
                        // An enum value of 1 becomes "2".
                        m_spritesLevels[i] = (((int)durable.GetLevel()) + 1).ToString();    // + 1 because we count first level as 1
                        m_spritesTypes[i] = "Durable";
                    }
                    else if (m_sprites[i].Parent.Type == SpriteDefines.SpriteType.Consumable)
                    {
                        ConsumableSpriteInstance consumable = (ConsumableSpriteInstance)m_sprites[i];
                        // For consumables, the level comes from the parent definition's Rank, not
                        // from the instance.
                        m_spritesLevels[i] = (consumable.Parent.Rank + 1).ToString();       // + 1 because we count first level as 1
                        m_spritesTypes[i] = "Consumable";
                    }
                    else
                    {
                        m_spritesLevels[i] = string.Empty;
                        // Any other sprite kind gets an empty level and the type "Unknown", so the
                        // three fields keep their positions.
                        m_spritesTypes[i] = "Unknown";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current dialog page's name when a dialog page is set, otherwise the current
        /// menu page's name, otherwise an empty string. Callers send it as Location.
        /// </summary>
        private static string GetSceneLocationForMetrics()
        {
            // We need to have the correct scene when Viewed VIP or Used Revive (these events reached at GameOver flow)
            if (DialogSystem.Instance.CurrentPage != null)
            {
                return DialogSystem.Instance.CurrentPage.name;
            }
            else if (MenuSystem.Instance.CurrentPage != null)
            {
                return MenuSystem.Instance.CurrentPage.name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a new three-entry array in m_chars order, so per-character stats line up with
        /// the Characters field. Entries whose character is None stay 0. For example, m_chars [A,
        /// B, None] gives [stat(A), stat(B), 0].
        /// </summary>
        private long[] GetCharacterStatsInMetricsOrder(PlayerStats.Stat stat)
        {
            // We try to keep the order of metrics fields (Character0, Character1, Character2) always the same for our analytics
            // This function allows us to sort the values of the stat retrieved according to the characters assigned for the run
            long[] values = new long[3];
            for (int i = 0; i < values.Length; i++)                                                         // we use by index because key value pairs are disordered in the dictionary
            {
                if (m_chars[i] != CharacterDefines.Type.None)
                {
                    values[i] = PlayerStats.Instance.GetStatForCharacter(stat, m_chars[i]);
                }
            }
            return values;
        }

        /// <summary>
        /// Unity pause callback. On pause it records the final session params and may arm
        /// IsSameSession. On resume it starts a new session unless IsSameSession is set, and in
        /// both resume cases it clears the flag one frame later.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                // The request is consumed here, so it covers only this pause and the resume that
                // follows.
                if (RequestNotChangeSessionOnPause)
                {
                    IsSameSession = true;
                    RequestNotChangeSessionOnPause = false;
                }

                // Final session params are recorded on every pause, including a flagged
                // same-session pause, before the method returns.
                AddFinalSessionCustomParams();
                return;
            } 
            // Update stat property NumSessions
            if (!IsSameSession)
            {
                // A real new session repeats the load-complete steps except BootTime: the session
                // counter is incremented, the initial params are pushed and SessionInfo is sent.
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumSessions, 1);

                AddInitialSessionCustomParams();

                A6_SessionInfo();
            }

            // The flag is cleared through a one-frame coroutine, so anything reading IsSameSession
            // later in the resume frame still sees true.
            StartCoroutine(ReturnedFromPause());
        }

        /// <summary>
        /// Quitting also records the final session params, covering a session that ends without a
        /// pause callback first.
        /// </summary>
        private void OnApplicationQuit()
        {
            AddFinalSessionCustomParams();
        }

        /// <summary>
        /// Gathers the player ID, two social IDs, the remaining VIP seconds and the profile session
        /// count as strings, and passes them to AlleLor.Analytics.InitialSLSessionInfo. Null social
        /// IDs are sent as empty strings.
        /// </summary>
        private void AddInitialSessionCustomParams()                                                        // helps us in AnalyticCommon::AddSLCustomParams()
        {
            string playerId = ServerDispatch.SafeLocalPlayerID.ToString();
            string fbId = SLPluginSocial.LocalUser(SLSocialNetworkType.Facebook).id;
            // To avoid setting custom param to null (which is not correctly handled after going to background)
            fbId = fbId == null ? string.Empty : fbId;
            string gcId = SLPluginSocial.LocalUser(SLSocialNetworkType.GameCenter).id;
            // To avoid setting custom param to null (which is not correctly handled after going to background)
            gcId = gcId == null ? string.Empty : gcId;
            // Remaining VIP time in seconds, formatted at call time. It is a snapshot taken at
            // session start, not a live countdown.
            string vipTime = VipManager.Instance.GetRemainingVIPTimeInSeconds().ToString();
            string numSessions = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumSessions_TotalProfile).ToString();

            AlleLor.Analytics.InitialSLSessionInfo(playerId, fbId, gcId, vipTime, numSessions);
        }

        /// <summary>
        /// Counterpart sent on every pause and on quit. It carries the same identity fields plus
        /// this session's open time and running time, each divided by 1000, and goes to
        /// AlleLor.Analytics.FinalSLSessionInfo.
        /// </summary>
        private void AddFinalSessionCustomParams()  // helps us in CTAlleLorAnalytics::StopSLSessionAnalytics
        {
            string playerId = ServerDispatch.SafeLocalPlayerID.ToString();
            string fbId = SLPluginSocial.LocalUser(SLSocialNetworkType.Facebook).id;
            // To avoid setting custom param to null (which is not correctly handled after going to background)
            fbId = fbId == null ? string.Empty : fbId;
            string gcId = SLPluginSocial.LocalUser(SLSocialNetworkType.GameCenter).id;
            // To avoid setting custom param to null (which is not correctly handled after going to background)
            gcId = gcId == null ? string.Empty : gcId;
            string timeThisSession = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeGameOpen_Session) / 1000).ToString();          // time stored in ms, we want s
            string timeInRunningStateSession = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_Session) / 1000).ToString();      // time stored in ms, we want s

            AlleLor.Analytics.FinalSLSessionInfo(playerId, fbId, gcId, timeThisSession, timeInRunningStateSession);
        }

        /// <summary>
        /// Waits a single frame, then ends the same-session window opened by a flagged pause.
        /// </summary>
        private IEnumerator ReturnedFromPause()
        {
            yield return null;
            IsSameSession = false;
        }

        ///////////////////////
        //// EVENT LOGGING ////
        ///////////////////////


        public static void A1_LogFTUEEvent(string step_id, string step_name, int priority)
        {
            //Don't send event if above client telemetry threshold
            if(!MonoSingleton<Telemetry>.Instance.AllowFTUETelemetry(priority))
            {
                return;
            }
            
            // Parameters are read from the FTUE phase, the player's XP, the profile stats and the
            // league, then added in a fixed order. Unlike AddCommonTelemetryData, RunDurationTotal
            // here is sent as the raw TimeRun_TotalProfile value, without dividing by 1000.
            string eventStepId          = step_id;
            string eventStepName        = step_name;
            string phaseName            = MonoSingleton<FTUEManager>.Instance.GetCurrentPhase();
            string xp                   = PlayerState.Instance.XP.ToString();
            string playsTotal           = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            string missionsCompletedTotal = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            string runDistanceTotal     = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            string runDurationTotal     = PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
            string currentLeague        = ServerDispatchEvents.Instance.PlayerRank.ToString();
            string eventStepLocation    = "TODO";
			// The priority that passed the filter is sent along, so events logged at different
			// thresholds can be told apart.
			string eventStepPriority    = priority.ToString();

            TelemetryEvent telemetryEvent = new TelemetryEvent("FTUEAction");
            telemetryEvent.AddParameter("StepID", eventStepId);
            telemetryEvent.AddParameter("StepName", eventStepName);
            telemetryEvent.AddParameter("PhaseName", phaseName);
            telemetryEvent.AddParameter("XP", xp);
            telemetryEvent.AddParameter("PlaysTotal", playsTotal);
            telemetryEvent.AddParameter("MissionsCompletedTotal", missionsCompletedTotal);
            telemetryEvent.AddParameter("RunDistanceTotal", runDistanceTotal);
            telemetryEvent.AddParameter("RunDurationTotal", runDurationTotal);
            telemetryEvent.AddParameter("CurrentLeague", currentLeague);
            telemetryEvent.AddParameter("Location", eventStepLocation);
			telemetryEvent.AddParameter("EventPriority", eventStepPriority);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        /// <summary>
        /// Intermediate record of one benefit, with every field already formatted as a string.
        /// ProductToBenefitData builds it, and the granted, used and mystery-box events read it.
        /// </summary>
        private struct BenefitData
        {
            public string BenefitType;
            public string BenefitID;
            public string BenefitGrantedLevel;
            public string QuantityGranted;
            public string QuantityTotal;
            public string Source;
            public string Currency;
            public string CurrencyISO;
            public string Price;
            public string CurrencyLeft;
            public string Location;
        }

        /// <summary>
        /// Loop bound for the benefit events: the product's inventory item count, but at least 1. A
        /// product with no inventory items still gets one pass at index 0.
        /// </summary>
        private static int NumBenefitsInProduct(VendorProduct product)
        {
            return Math.Max(1, product.InventoryItems.Length);
        }

        /// <summary>
        /// Turns a product, a quantity and a vendor context into benefit data, or returns null when
        /// nothing should be logged. Common fields and the currency come first. Then a switch on
        /// product ID handles named products, and finally a switch on the inventory item at
        /// benefitIndex. IDs that match neither switch return null.
        /// </summary>
        private static BenefitData? ProductToBenefitData(VendorProduct product, int quantity, Vendor.VendorContext context, int benefitIndex)
        {
            // Zero quantity means nothing changed hands. Returning null makes A2, A3 and A11 skip
            // this benefit.
            if (quantity == 0)
            {
                return null;
            }

            string productId = product.ProductID;

            // Construct common part of the data struct
            BenefitData data = new BenefitData();
            data.CurrencyISO = "TODO";
            data.Location = GetSceneLocationForMetrics();
            // Level "0" is the default for every benefit; only the sprite-upgrade case changes it.
            data.BenefitGrantedLevel = "0";
            // Both quantities start as the raw quantity. The inventory-item branch later replaces
            // QuantityGranted with the item-scaled amount and QuantityTotal with a balance or
            // count.
            data.QuantityGranted = quantity.ToString();
            data.QuantityTotal = quantity.ToString();
            data.Source = "TODO";

            data.CurrencyISO = String.Empty;

            // Figure out the currency data
            if (product.IsAppStoreProduct())
            {
                // App store products report the formatted price from cost index 0 as the price,
                // with "0" currency left.
                data.Currency = "Real Money";
                data.Price = product.GetFormattedCost(0);
                data.CurrencyLeft = "0";
            }
            else if (product.GetCostIndexCount() == 0 || context == null || context.GetType() != typeof(Vendor.PurchaseContext))
            {
                // Reported as free when the product has no cost entries, when there is no context,
                // or when the context's runtime type is not exactly PurchaseContext. The type
                // check compares exact types, so a subclass of PurchaseContext also lands here.
                data.Currency = "Free";
                data.Price = "0";
                data.CurrencyLeft = "0";
            }
            else
            {
                int cost_amount;
                VendorProduct.ProductCost.Type cost_type;

                // The cost comes from the purchase context. The balance read below is whatever
                // PlayerState holds at this call, so whether it is before or after the charge
                // depends on when the caller logs.
                product.CalculateCost((Vendor.PurchaseContext)context, out cost_amount, out cost_type);

                if (cost_type == VendorProduct.ProductCost.Type.GoldRings)
                {
                    data.Currency = "Gold Rings";
                    int rings = PlayerState.Instance.Rings;
                    data.CurrencyLeft = rings.ToString();
                }
                else
                {
                    // Every cost type other than GoldRings is reported as red star rings, along
                    // with that balance.
                    data.Currency = "Red Star Rings";
                    int red = PlayerState.Instance.RedStarRings;
                    data.CurrencyLeft = red.ToString();
                }

                data.Price = cost_amount.ToString();
            }


            // Named products are matched by product ID and returned here without looking at
            // benefitIndex or at inventory items.
            switch (productId)
            {
                case "SpriteUpgrade":
                    data.BenefitType = "Durable Sprite Upgrade";

                    SpriteSelectPage selectPage = SpriteSelectPage.Instance;

                    // If the select page has no sprite being upgraded, BenefitID stays null and
                    // the level stays "0".
                    if (selectPage.CurrentUpgradingSprite != null)
                    {
                        data.BenefitID = selectPage.CurrentUpgradingSprite.Parent.Name;
                        // The zero-based enum level plus 2: a sprite at enum level 0 reports "2",
                        // one above the "1" the run snapshot would show for the same sprite.
                        data.BenefitGrantedLevel = (((int)selectPage.CurrentUpgradingSprite.GetLevel()) + 2).ToString();
                    }

                    return data;
                case "SpriteInventorySlot":
                    data.BenefitType = "Slot";
                    data.BenefitID   = "Run Sprite Slot";

                    return data;
                case "SpriteInventoryRow":
                    data.BenefitType = "Slot";
                    data.BenefitID   = "Inventory Sprite Slot";

                    return data;
                case "CharacterUpgrade":
                    data.BenefitType         = "Character Upgrade";
                    data.BenefitID           = "TODO: Character Name";
                    data.BenefitGrantedLevel = "TODO: Character Level";

                    return data;
                // Each character product maps to a fixed ID string. A character product ID not
                // listed here falls through to the inventory-item switch below.
                case "CharacterSonic":
                    data.BenefitType         = "Character";
                    data.BenefitID           = "Sonic";

                    return data;
                case "CharacterSticks":
                    data.BenefitType         = "Character";
                    data.BenefitID           = "Sticks";

                    return data;
                case "CharacterTails":
                    data.BenefitType         = "Character";
                    data.BenefitID           = "Tails";

                    return data;
                case "CharacterAmy":
                    data.BenefitType         = "Character";
                    data.BenefitID           = "Amy";

                    return data;
                case "CharacterKnuckles":
                    data.BenefitType         = "Character";
                    data.BenefitID           = "Knuckles";

                    return data;
            }

            // Aha! It was an InventoryItemizedProduct. Let's find some fields for it!
            if (benefitIndex >= product.InventoryItems.Length)
            {
                // Also reached by any product with no inventory items that did not match a named
                // product ID, since index 0 is then out of range.
                return null;
            }

            // The granted amount is the item's per-unit quantity times the product quantity. For
            // example, 2 units of an item worth 500 report 1000.
            int quantityGranted = product.InventoryItems[benefitIndex].Quantity * quantity;
            data.QuantityGranted = quantityGranted.ToString();

            string inventoryId = product.InventoryItems[benefitIndex].InventoryId;

            switch (inventoryId)
            {
                case "GoldRings":
                    data.BenefitType     = "Currency";
                    data.BenefitID       = "Gold Rings";

                    // For currencies, QuantityTotal is the balance at call time, not the amount
                    // before the grant.
                    int rings = PlayerState.Instance.Rings;
                    data.QuantityTotal = rings.ToString();

                    return data;
                case "RedStarRings":
                    data.BenefitType     = "Currency";
                    data.BenefitID       = "Red Star Rings";

                    int red = PlayerState.Instance.RedStarRings;
                    data.QuantityTotal = red.ToString();

                    return data;
                case "Sprite":
                    // Sprite items take the instance from context.Metadata. The context must be
                    // non-null and carry a SpriteInstance, otherwise this line throws.
                    SpriteInstance spriteInstance   = (SpriteInstance)context.Metadata;
                    SpriteDefinition spriteDef      = spriteInstance.Parent.Definition;

                    // Upgrades use product ID's, not InventoryItemized products, so we don't have an exclusive upgrade result in our switch
                    if (spriteDef.Type == SpriteDefines.SpriteType.Consumable)
                    {
                        data.BenefitType = "Consumable Sprite";
                    }
                    else
                    {
                        data.BenefitType = "Durable Sprite";
                    }

                    // Same definition as spriteDef above; its name becomes the benefit ID.
                    SpriteDefinition spriteDefinition = spriteInstance.Parent.Definition;
                    data.BenefitID = spriteDefinition.Name;

                    // QuantityTotal is the total number of sprites in the inventory, not the count
                    // of this sprite.
                    int totalSprites = MonoSingleton<SpriteInventory>.Instance.GetNumSprites();
                    data.QuantityTotal = totalSprites.ToString();

                    return data;
                case "VIPMode":
                    data.BenefitType = "VIP Mode";
                    data.BenefitID = "VIP Mode";

                    // UNUSED: VIP Mode is a timer that is ticking down.
                    data.QuantityTotal = "0";

                    return data;
                case "Tickets":
                    data.BenefitType = "Currency";
                    data.BenefitID = "Event Tickets";

                    // The ticket balance at call time becomes QuantityTotal, following the same
                    // rule as the other currencies.
                    int tickets = PlayerState.Instance.Tickets;
                    data.QuantityTotal = tickets.ToString();

                    return data;
                case "PrizeBox":
                    data.BenefitType = "Mystery Box";

                    // The box name comes from the product ID; the inventory ID only says that the
                    // item is a box.
                    switch (productId)
                    {
                        case "BronzeBox":
                            data.BenefitID = "Bronze Box";
                            break;
                        case "SilverBox":
                            data.BenefitID = "Silver Box";
                            break;
                        case "GoldBox":
                            data.BenefitID = "Gold Box";
                            break;
                        case "PlatinumBox":
                            data.BenefitID = "Platinum Box";
                            break;
                        case "BronzeBoxnoXP":
                            data.BenefitID = "Bronze Box no XP";
                            break;
                        case "SilverBoxnoXP":
                            data.BenefitID = "Silver Box no XP";
                            break;
                        case "GoldBoxnoXP":
                            data.BenefitID = "Gold Box no XP";
                            break;
                        case "PlatinumBoxnoXP":
                            data.BenefitID = "Platinum Box no XP";
                            break;
                        // Product IDs not listed above are passed through as the box name
                        // unchanged.
                        default:
                            data.BenefitID = productId;
                            break;
                    }

                    data.QuantityTotal = "0";    // Unused

                    return data;
            }

            // Inventory IDs that match no case produce no record, and callers skip them.
            return null;
        }

        /// <summary>
        /// Sends one BenefitGranted event for each inventory item of the product, at least one per
        /// call, with the shared player totals appended to each. The Source parameter takes
        /// benefitSource exactly as passed.
        /// </summary>
        public static void A2_BenefitGranted(
            VendorProduct product,
            int quantity,
            Vendor.VendorContext context,
            Lorsalio.ProvideContentSource source,
            string benefitSource)
        {
            // There are commonly cases where a product has one quantity per one "thing", but it requires multiple grants (due to adjacent sprite upgrades).
            // This for loop will only ever have a "1" index unless benefitSource is "Prizebox" 
            for (int i = 0; i < NumBenefitsInProduct(product); i++)
            {
                // Each index is looked up on its own. Indexes that give null (zero quantity, out
                // of range, or an unrecognised item) are skipped and the loop continues.
                BenefitData? dataBox = ProductToBenefitData(product, quantity, context, i);
               
                // If NULL, don't log this granted benefit. Skip the quantity, since it's zero.
                if (!dataBox.HasValue)
                {
                    continue;
                }

                TelemetryEvent telemetryEvent = new TelemetryEvent("BenefitGranted");
                telemetryEvent.AddParameter("BenefitType",                  dataBox.Value.BenefitType);
                telemetryEvent.AddParameter("BenefitID",                    dataBox.Value.BenefitID);
                telemetryEvent.AddParameter("BenefitGrantedLevel",          dataBox.Value.BenefitGrantedLevel);
                telemetryEvent.AddParameter("QuantityGranted",              dataBox.Value.QuantityGranted);
                telemetryEvent.AddParameter("QuantityTotal",                dataBox.Value.QuantityTotal);
                telemetryEvent.AddParameter("Source",                       benefitSource);
                telemetryEvent.AddParameter("Currency",                     dataBox.Value.Currency);
                telemetryEvent.AddParameter("CurrencyISO",                  dataBox.Value.CurrencyISO);
                telemetryEvent.AddParameter("Price",                        dataBox.Value.Price);
                telemetryEvent.AddParameter("CurrencyLeft",                 dataBox.Value.CurrencyLeft);
                telemetryEvent.AddParameter("Location",                     dataBox.Value.Location);

                // Appends XP, the profile totals, the total run time in seconds and the league
                // after the benefit fields.
                AddCommonTelemetryData(telemetryEvent);

                AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
            }
        }

        /// <summary>
        /// Same loop as A2_BenefitGranted, with the fields renamed as "given". For purchases, each
        /// event also describes the payment: currency, price and balance left. The context must be
        /// non-null, because its type is checked below.
        /// </summary>
        public static void A3_BenefitUsed(
            VendorProduct product,
            int quantity,
            Vendor.VendorContext context,
            string source)
        {
            // There are commonly cases where a product has one quantity per one "thing", but it may require multiple grants (due to adjacent sprite upgrades).
            // This for loop should only ever have a "1" index unless a benefitSource is "PrizeBox" sometime in the future. But let's allow support for it anyway, for completeness-sake.
            for (int i = 0; i < NumBenefitsInProduct(product); i++)
            {
                BenefitData? dataBox = ProductToBenefitData(product, quantity, context, i);

                // If NULL, don't log this benefit usage. Skip the quantity, since it's zero
                if (!dataBox.HasValue)
                {
                    continue;
                }

                TelemetryEvent telemetryEvent = new TelemetryEvent("BenefitUsed");
                telemetryEvent.AddParameter("BenefitGivenType",                         dataBox.Value.BenefitType);
                telemetryEvent.AddParameter("BenefitGivenID",                           dataBox.Value.BenefitID);
                telemetryEvent.AddParameter("BenefitGivenLevel",                        dataBox.Value.BenefitGrantedLevel);
                telemetryEvent.AddParameter("QuantityGiven",                            dataBox.Value.QuantityGranted);
                telemetryEvent.AddParameter("QuantityTotal",                            dataBox.Value.QuantityTotal);
                telemetryEvent.AddParameter("Source",                                   source);

                // Exact type match, as in ProductToBenefitData; other context types log only the
                // given side of the exchange.
                if (context.GetType() == typeof(Vendor.PurchaseContext))
                {
                    telemetryEvent.AddParameter("BenefitUsedType",                      "Currency");
                    telemetryEvent.AddParameter("BenefitUsedID",                        dataBox.Value.Currency);
                    telemetryEvent.AddParameter("BenefitUsedLevel",                     "0");
                    telemetryEvent.AddParameter("QuantityUsed",                         dataBox.Value.Price);
                    telemetryEvent.AddParameter("QuantityLeft",                         dataBox.Value.CurrencyLeft);
                }

                AddCommonTelemetryData(telemetryEvent);

                AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
            }
        }

        // helps us in MultiplayerManager::QuitRun()
        public static void A4_EndRun(string reason)
        {
            // Builds the end-of-run event from the run snapshot (GUID, ordered characters and
            // sprites, start balances) plus live run stats. Per-character lists are pipe-joined in
            // m_chars order, with empty text for None entries; a two-character team gives a form
            // such as "A|B|".
            TelemetryEvent telemetryEvent = new TelemetryEvent("EndRun");

            string value = Instance.m_currentRunGuid.ToString();
            telemetryEvent.AddParameter("RunID", value);
            // Index 0 is always formatted, even if it holds None; only indexes 1 and 2 are blanked
            // for None.
            value = string.Format("{0}|{1}|{2}",
                                    Instance.m_chars[0].ToString(),
                                    Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : Instance.m_chars[1].ToString(),
                                    Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : Instance.m_chars[2].ToString());
            telemetryEvent.AddParameter("Characters", value);
            // Levels are the characters' UpgradableLevel at run end, read live, while the
            // characters themselves come from the run-start snapshot.
            value = string.Format("{0}|{1}|{2}",
                                        PlayerState.Instance.GetCharacterState(Instance.m_chars[0]).UpgradableLevel.ToString(),
                                        Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : PlayerState.Instance.GetCharacterState(Instance.m_chars[1]).UpgradableLevel.ToString(),
                                        Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : PlayerState.Instance.GetCharacterState(Instance.m_chars[2]).UpgradableLevel.ToString());
            telemetryEvent.AddParameter("CharacterLevels", value);
            // Null sprite slots become empty text, so a single sprite gives "Name||".
            value = string.Format("{0}|{1}|{2}",
                                        Instance.m_sprites[0] == null ? string.Empty : Instance.m_sprites[0].Parent.Name,
                                        Instance.m_sprites[1] == null ? string.Empty : Instance.m_sprites[1].Parent.Name,
                                        Instance.m_sprites[2] == null ? string.Empty : Instance.m_sprites[2].Parent.Name);
            telemetryEvent.AddParameter("Sprites", value);
            value = string.Format("{0}|{1}|{2}",
                                        Instance.m_spritesLevels[0],
                                        Instance.m_spritesLevels[1],
                                        Instance.m_spritesLevels[2]);
            telemetryEvent.AddParameter("SpriteLevels", value);
            value = string.Format("{0}|{1}|{2}",
                                        Instance.m_spritesTypes[0],
                                        Instance.m_spritesTypes[1],
                                        Instance.m_spritesTypes[2]);
            telemetryEvent.AddParameter("SpriteTypes", value);
            telemetryEvent.AddParameter("RunStatus", reason);
            telemetryEvent.AddParameter("RunType", Instance.m_currentRunType.ToString());
            // Event runs add the event title and ID and skip the mission block; every other run
            // type adds up to two mission entries.
            if (Instance.m_currentRunType == RunType.Event)
            {
                telemetryEvent.AddParameter("EventTitle", Instance.m_currentRunEvent.Title);
                telemetryEvent.AddParameter("EventID", Instance.m_currentRunEvent.EventId.ToString());
            }

            // Current "runs" mission
            // If a run mission, get it and send the id
            if (Instance.m_currentRunType != RunType.Event)
            {
                // Missions are fetched with true and then false. Each one's key prefix, Temporary
                // or Persistent, comes from its own m_InOneRun flag, not from the argument.
                Mission mission = MissionManager.Instance.GetCurrentMission(true);
                if (mission != null)
                {
                    telemetryEvent.AddParameter(mission.m_InOneRun ? "TemporaryMissionID": "PersistentMissionID", mission.name);
                    // Nested conditional: complete and skipped gives "Skipped", complete and not
                    // skipped gives "Completed", and not complete gives "No Action".
                    value = mission.IsComplete() ? mission.IsSkipped()
                        ? "Skipped": "Completed" : "No Action";
                    telemetryEvent.AddParameter(mission.m_InOneRun ? "TemporaryMissionAction":"PersistentMissionAction", value);
                }

                mission = MissionManager.Instance.GetCurrentMission(false);
                if (mission != null)
                {
                    telemetryEvent.AddParameter(mission.m_InOneRun ? "TemporaryMissionID" : "PersistentMissionID", mission.name);
                    value = mission.IsComplete() ? mission.IsSkipped()
                        ? "Skipped" : "Completed" : "No Action";
                    telemetryEvent.AddParameter(mission.m_InOneRun ? "TemporaryMissionAction" : "PersistentMissionAction", value);
                }
            }

            value = ServerDispatchEvents.Instance.PlayerRank.ToString();
            telemetryEvent.AddParameter("CurrentLeague", value);

            // Total score at the moment of the call, without any stage subtraction.
            value = Scoring.Instance.GetTotalScore().ToString();
            telemetryEvent.AddParameter("RunScore", value);

            value = string.Format("{0}|{1}|{2}",
                            Scoring.Instance.GetCharacterScore(Instance.m_chars[0]).ToString(),
                            Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : Scoring.Instance.GetCharacterScore(Instance.m_chars[1]).ToString(),
                            Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : Scoring.Instance.GetCharacterScore(Instance.m_chars[2]).ToString());
            telemetryEvent.AddParameter("RunScorePerCharacter", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.Junctions_Run).ToString();
            telemetryEvent.AddParameter("RunJunctions", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run).ToString();
            telemetryEvent.AddParameter("RunDistance", value);
            // Per-character distances come back in m_chars order, and entries for None characters
            // are blanked, matching the Characters field.
            long[] valuesPerIndex = Instance.GetCharacterStatsInMetricsOrder(PlayerStats.Stat.DistanceRun_Run);
            value = string.Format("{0}|{1}|{2}",
                            valuesPerIndex[0].ToString(),
                            Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : valuesPerIndex[1].ToString(),
                            Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : valuesPerIndex[2].ToString());
            telemetryEvent.AddParameter("RunDistancePerCharacter", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.HeadStartUsed_Run).ToString();
            telemetryEvent.AddParameter("HeadstartUsed", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.UsedDash_Run).ToString();
            telemetryEvent.AddParameter("DashUsedTimes", value);
            // The same per-character ordering as distance, applied to the dash count.
            valuesPerIndex = Instance.GetCharacterStatsInMetricsOrder(PlayerStats.Stat.UsedDash_Run);
            value = string.Format("{0}|{1}|{2}",
                            valuesPerIndex[0].ToString(),
                            Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : valuesPerIndex[1].ToString(),
                            Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : valuesPerIndex[2].ToString());
            telemetryEvent.AddParameter("DashUsedTimesPerCharacter", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.FinalDashUsed_Run).ToString();
            telemetryEvent.AddParameter("FinalDashUsed", value);
            
            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.Deaths_Run).ToString();
            telemetryEvent.AddParameter("RunDeaths", value);
            // Deaths per character follow the same index and blanking rules.
            valuesPerIndex = Instance.GetCharacterStatsInMetricsOrder(PlayerStats.Stat.Deaths_Run);
            value = string.Format("{0}|{1}|{2}",
                            valuesPerIndex[0].ToString(),
                            Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : valuesPerIndex[1].ToString(),
                            Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : valuesPerIndex[2].ToString());
            telemetryEvent.AddParameter("RunDeathsPerCharacter", value);

            // Last character and speed are read live from the team, so they describe the character
            // active when the run ends.
            value = Team.Instance.CurrentCharacterType.ToString();
            telemetryEvent.AddParameter("LastCharacter", value);
            value = Team.Instance.CurrentCharacter.CurrentSpeed.ToString();
            telemetryEvent.AddParameter("LastCharacterSpeed", value);
            // Only a null value becomes "Unknown"; an empty string is sent as is.
            value = Instance.m_lastCollidedHazard == null? "Unknown": Instance.m_lastCollidedHazard;
            telemetryEvent.AddParameter("LastObstacle", value);
            value = TracksManager.Instance.GetDifficultyAtCharacterPoint().ToString();
            telemetryEvent.AddParameter("LastDifficulty", value);

            // Falls back from the current segment to the last known one, and then to "Unknown".
            // The section and segment names both come from the same segment.
            TrackSegment lastSegment = Team.Instance.CurrentCharacter.CurrentSegment;
            if (lastSegment == null)
            {
                lastSegment = Team.Instance.CurrentCharacter.LastKnownSegment;
            }
            if (lastSegment != null)
            {
                value = lastSegment.Section.name;
            }
            else
            {
                value = "Unknown";
            }
            telemetryEvent.AddParameter("LastSectionID", value);
            if (lastSegment != null)
            {
                value = lastSegment.name;
            }
            else
            {
                value = "Unknown";
            }
            telemetryEvent.AddParameter("LastSegmentID", value);

            // The lane is formatted only when set, otherwise "Unknown".
            if (Team.Instance.CurrentCharacter.CurrentLane != null)
            {
                value = Team.Instance.CurrentCharacter.CurrentLane.ToString();
            }
            else
            {
                value = "Unknown";
            }
            telemetryEvent.AddParameter("LastLane", value);

            value = PlayerState.Instance.GlobalMultiplier.ToString();
            telemetryEvent.AddParameter("GlobalMultiplier", value);

            telemetryEvent.AddParameter("XPBeforeRun", Instance.m_startOfRunXP.ToString());

            // Four free-revive counts in a fixed order: character ability, sprite, VIP and video.
            value = string.Format("{0}|{1}|{2}|{3}",
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeCharacterAbilityRevive_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeSpriteRevive_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeVIPRevive_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeVideoRevive_Run).ToString());
            telemetryEvent.AddParameter("FreeRevivesUsed", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.PaidRevive_Run).ToString();
            telemetryEvent.AddParameter("PaidRevivesUsed", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RSRSpentReviving_Run).ToString();
            telemetryEvent.AddParameter("PaidRevivesRSRSpent", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_Run).ToString();
            telemetryEvent.AddParameter("GoldRingsCollected", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run).ToString();
            telemetryEvent.AddParameter("GoldRingsBanked", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RSRCollected_Run).ToString();
            telemetryEvent.AddParameter("RedStarRingsCollected", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.OrbsCollected_Run).ToString();
            telemetryEvent.AddParameter("OrbsCollected", value);

            // Six counts in a fixed order: magnet, shield, enerbeam, score doubler, small ring
            // bundles and big ring bundles.
            value = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", 
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedMagnet_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedShield_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.UsedEnerbeam_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedScoreDoubler_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBundleSmallCollected_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBundleBigCollected_Run).ToString());
            telemetryEvent.AddParameter("PowerupsTriggeredTimes", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            telemetryEvent.AddParameter("RunDistanceTotal", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            telemetryEvent.AddParameter("PlaysTotal", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            telemetryEvent.AddParameter("MissionsCompletedTotal", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionSkipped_TotalProfile).ToString();
            telemetryEvent.AddParameter("MissionsSkippedTotal", value);

            // Division by 1000f gives fractional seconds; 61500 ms is sent as "61.5".
            value = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_Run) / 1000f).ToString();
            telemetryEvent.AddParameter("RunDuration", value);     // sent this in seconds not ms!

            value = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000f).ToString();
            telemetryEvent.AddParameter("RunDurationTotal", value);    // sent this in seconds not ms!

            // Sent as "sprite count|unlocked slots", for example "7|3".
            value = string.Format("{0}|{1}", SpriteInventory.Instance.GetNumSprites(), SpriteInventory.Instance.NumUnlockedSlots);
            telemetryEvent.AddParameter("SpriteInventoryState", value);
            telemetryEvent.AddParameter("GoldRingsBalanceStart", Instance.m_startOfRunGoldRings.ToString());
            telemetryEvent.AddParameter("RedStarRingsBalanceStart", Instance.m_startOfRunRSR.ToString());

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsMissedAprox_Run).ToString();
            telemetryEvent.AddParameter("GoldRingsMissed", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RSRMissedAprox_Run).ToString();
            telemetryEvent.AddParameter("RedStarRingsMissed", value);

            value = string.Format("{0}|{1}|{2}|{3}", 
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.EnemiesDestroyed_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CrabDestroyed_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.BeeDestroyed_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.MotoBugDestroyed_Run).ToString());
            telemetryEvent.AddParameter("EnemiesDestroyed", value);

            value = string.Format("{0}|{1}", 
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.RailGrindDistanceGround_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.RailGrindDistanceRails_Run).ToString());
            telemetryEvent.AddParameter("RailsDistance", value);

            value = string.Format("{0}|{1}|{2}", 
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.JumpedEnemy_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.JumpedObstacle_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.NearMiss_Run).ToString());
            telemetryEvent.AddParameter("Avoidances", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.EnteredHoop_Run).ToString();
            telemetryEvent.AddParameter("HoopsEntered", value);
            // Frames drawn while running divided by run seconds. For example, 1800 frames over
            // 60000 ms gives 30.
            value = (PlayerStats.Instance.GetStat(PlayerStats.Stat.FramesDrawnRunning_Run) / (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_Run) / 1000f)).ToString();
            telemetryEvent.AddParameter("FPS", value);

            value = Combo.Instance.MaxComboAmountThisRun.ToString();
            telemetryEvent.AddParameter("MaxCombos", value);

            // A single event carries everything above; nothing is sent before this line.
            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us with Scanline::OnPaymentCompleted()
        public static void A5_InAppPurchaseCompleted(IAPTransactionInfo iapData, bool isAutoSuggestedPurchase)
        {
            // Records a completed real-money purchase from the platform transaction data, then
            // appends the shared player totals.
            TelemetryEvent telemetryEvent = new TelemetryEvent("InAppPurchaseCompleted");
            telemetryEvent.AddParameter("ProductID",        iapData.ProductId);
            telemetryEvent.AddParameter("TransactionID",    iapData.TransactionId);
            telemetryEvent.AddParameter("CurrencyISO",      iapData.IapCurrency);
            telemetryEvent.AddParameter("Price",            iapData.IapPrice);

            // The boolean is sent as "1" or "0", as the other flag fields are.
            string value = isAutoSuggestedPurchase ? "1" : "0";
            telemetryEvent.AddParameter("AutoIAP",          value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RealMoneyPurchases_TotalProfile).ToString();
            telemetryEvent.AddParameter("IAPTotal",         value);

            Telemetry.AddCommonTelemetryData(telemetryEvent);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us with CTAlleLorAnalytics.cs::StartSLSessionAnalytics()
        private void A6_SessionInfo()
        {
            // Session-start event, sent after the first load and after each resume not flagged as
            // the same session. The shared totals are added partway through, so they come before
            // SessionIndex and the balances in parameter order.
            TelemetryEvent telemetryEvent = new TelemetryEvent("SessionInfo");

            string value = ServerDispatch.SafeLocalPlayerID.ToString();
            telemetryEvent.AddParameter("PlayerID", value);

            // To avoid setting custom param to null (which is not correctly handled after going to background)
            value = SLPluginSocial.LocalUser(SLSocialNetworkType.Facebook).id;
            value = value == null ? string.Empty : value;
            telemetryEvent.AddParameter("FacebookID", value);

            // To avoid setting custom param to null (which is not correctly handled after going to background)
            value = SLPluginSocial.LocalUser(SLSocialNetworkType.GameCenter).id;
            value = value == null ? string.Empty : value;
            telemetryEvent.AddParameter("GamecenterID", value);

            AddCommonTelemetryData(telemetryEvent);

            // Reads the same profile stat that the session custom params send as numSessions.
            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumSessions_TotalProfile).ToString();
            telemetryEvent.AddParameter("SessionIndex", value);

            value = PlayerState.Instance.Rings.ToString();
            telemetryEvent.AddParameter("GRBalance", value);

            value = PlayerState.Instance.RedStarRings.ToString();
            telemetryEvent.AddParameter("RSRBalance", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RealMoneyPurchases_TotalProfile).ToString();
            telemetryEvent.AddParameter("IAPTotal", value);

            value = string.Format("{0}|{1}", SpriteInventory.Instance.GetNumSprites(), SpriteInventory.Instance.NumUnlockedSlots);
            telemetryEvent.AddParameter("SpriteInventoryState", value);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us in VillainAttackFlow::RunStageEnd()
        public static void A7_RunStageEnd(bool death)
        {
            // Sent at each stage end. It reports the tunnel-entry character, the run's sprite
            // snapshot, stage-scoped stats and whether the run ended. death selects "Ended" versus
            // "Running", and decides whether the next character is included.
            TelemetryEvent telemetryEvent = new TelemetryEvent("RunStageEnd");

            string value = Instance.m_currentRunGuid.ToString();
            telemetryEvent.AddParameter("RunID", value);

            value = Instance.m_characterWhenEnteringTunnel.ToString();
            telemetryEvent.AddParameter("Character", value);
            value = PlayerState.Instance.GetCharacterState(Instance.m_characterWhenEnteringTunnel).UpgradableLevel.ToString();
            telemetryEvent.AddParameter("CharacterLevel", value);

            value = "0";  // We need this value always initialized
            // The loop keeps the last match and gives a one-based slot in m_chars order; the "0"
            // set above means the tunnel character is not in the snapshot. For example, m_chars
            // [X, Y, None] with tunnel character Y gives "2".
            for (int i = 0; i < Instance.m_chars.Length; i++)
            {
                // We retrieve the position according to the right order of the list of chars
                if (Instance.m_chars[i] == Instance.m_characterWhenEnteringTunnel)
                {
                    value = (i + 1).ToString(); // +1 because we count first char as 1
                }
            }
            telemetryEvent.AddParameter("CharacterSlotIndex", value);   // we add the info like this to speed up the process of creating the metrics

            value = string.Format("{0}|{1}|{2}",
                                        Instance.m_sprites[0] == null? string.Empty: Instance.m_sprites[0].Parent.Name,
                                        Instance.m_sprites[1] == null ? string.Empty : Instance.m_sprites[1].Parent.Name,
                                        Instance.m_sprites[2] == null ? string.Empty : Instance.m_sprites[2].Parent.Name);
            telemetryEvent.AddParameter("Sprites", value);
            value = string.Format("{0}|{1}|{2}", 
                                        Instance.m_spritesLevels[0],
                                        Instance.m_spritesLevels[1],
                                        Instance.m_spritesLevels[2]);
            telemetryEvent.AddParameter("SpriteLevels", value);
            value = string.Format("{0}|{1}|{2}", 
                                        Instance.m_spritesTypes[0],
                                        Instance.m_spritesTypes[1],
                                        Instance.m_spritesTypes[2]);
            telemetryEvent.AddParameter("SpriteTypes", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.Stages_Run).ToString();
            telemetryEvent.AddParameter("StageIndex", value);

            // The current stage bonus criterion, formatted with ToString.
            value = StageScoreMultiplier.Instance.GetCurrentCriteria.ToString();
            telemetryEvent.AddParameter("StageBonus", value);

            value = death ? "Ended" : "Running";
            telemetryEvent.AddParameter("RunState", value);
            telemetryEvent.AddParameter("RunType", Instance.m_currentRunType.ToString());
            if (Instance.m_currentRunType == RunType.Event)
            {
                telemetryEvent.AddParameter("EventTitle", Instance.m_currentRunEvent.Title);
                telemetryEvent.AddParameter("EventID", Instance.m_currentRunEvent.EventId.ToString());
            }

            // Current "runs" mission
            // If a run mission, get it and send the id
            if (Instance.m_currentRunType != RunType.Event)
            {
                Mission mission = MissionManager.Instance.GetCurrentMission(true);
                if (mission != null)
                {
                    telemetryEvent.AddParameter(mission.m_InOneRun ?
                        "TemporaryMissionID":"PersistentMissionID", mission.name);
                    value = mission.IsComplete() ? mission.IsSkipped()
                        ? "Skipped" : "Completed" : "No Action";
                    telemetryEvent.AddParameter(mission.m_InOneRun ?
                        "TemporaryMissionAction":"PersistentMissionAction", value);
                }

                mission = MissionManager.Instance.GetCurrentMission(false);
                if (mission != null)
                {
                    telemetryEvent.AddParameter(mission.m_InOneRun ?
                        "TemporaryMissionID" : "PersistentMissionID", mission.name);
                    value = mission.IsComplete() ? mission.IsSkipped()
                        ? "Skipped" : "Completed" : "No Action";
                    telemetryEvent.AddParameter(mission.m_InOneRun ?
                        "TemporaryMissionAction" : "PersistentMissionAction", value);
                }
            }

            value = ServerDispatchEvents.Instance.PlayerRank.ToString();
            telemetryEvent.AddParameter("CurrentLeague", value);

            // The stage score is the difference from the total stored at the previous stage end.
            // Totals of 1200 and then 3000 report 1200 and 1800.
            value = (Scoring.Instance.GetTotalScore() - Instance.m_scorePreviousStage).ToString();
            // Stored only after the difference is taken. Storing it first would make every stage
            // report 0.
            Instance.m_scorePreviousStage = Scoring.Instance.GetTotalScore();
            telemetryEvent.AddParameter("StageScore", value);

            // Stage time in fractional seconds, for example 45250 ms gives "45.25".
            value = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_Stage) / 1000f).ToString();
            telemetryEvent.AddParameter("StageDuration", value);     // sent this in seconds not ms!

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Stage).ToString();
            telemetryEvent.AddParameter("StageDistance", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            telemetryEvent.AddParameter("PlaysTotal", value);
            // The next stage's character is sent only when the run continues; a death leaves the
            // field out.
            if (!death)
            {
                value = Team.Instance.CurrentCharacterType.ToString();
                telemetryEvent.AddParameter("NextStageCharacter", value);
            }
            telemetryEvent.AddParameter("XPBeforeRun", Instance.m_startOfRunXP.ToString());

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_Stage).ToString();
            telemetryEvent.AddParameter("StageGoldRingsCollected", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBanked_Stage).ToString();
            telemetryEvent.AddParameter("StageGoldRingsBanked", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RSRCollected_Stage).ToString();
            telemetryEvent.AddParameter("StageRedStarRingsCollected", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.OrbsCollected_Stage).ToString();
            telemetryEvent.AddParameter("StageOrbsCollected", value);

            value = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", 
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedMagnet_Stage).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedShield_Stage).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.UsedEnerbeam_Stage).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedScoreDoubler_Stage).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBundleSmallCollected_Stage).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBundleBigCollected_Stage).ToString());
            telemetryEvent.AddParameter("StagePowerupsTriggeredTimes", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.Deaths_Stage).ToString();
            telemetryEvent.AddParameter("StageDeaths", value);

            value = string.Format("{0}|{1}|{2}|{3}",
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeCharacterAbilityRevive_Stage).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeSpriteRevive_Stage).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeVIPRevive_Stage).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeVideoRevive_Stage).ToString());
            telemetryEvent.AddParameter("StageFreeRevivesUsed", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.PaidRevive_Run).ToString();
            telemetryEvent.AddParameter("StagePaidRevivesUsed", value);
            
            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.HeadStartUsed_Stage).ToString();
            telemetryEvent.AddParameter("StageHeadstartUsed", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.UsedDash_Stage).ToString();
            telemetryEvent.AddParameter("StageDashUsedTimes", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.FinalDashUsed_Stage).ToString();
            telemetryEvent.AddParameter("StageFinalDashUsed", value);
            
            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsMissedAprox_Stage).ToString();
            telemetryEvent.AddParameter("GoldRingsMissed", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RSRMissedAprox_Stage).ToString();
            telemetryEvent.AddParameter("RedStarRingsMissed", value);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        //Log to server when a mission is completed.
        public static void A8_LogMissionComplete(Mission mission)
        {
            // Sends a mission completion or skip. It carries the mission's kind, ID, state, chain
            // run count and stage, the current character, the player totals, and either the reward
            // (when complete) or the skip price (when skipped).
            TelemetryEvent telemetryEvent = new TelemetryEvent("MissionCompleted");

            //type
            string missionType = mission.m_InOneRun ? "Temporary" : "Persistent";

            //id
            string missionID = mission.name;

            //state
            string completionState = mission.IsSkipped() ? "Skipped" : "Complete";

            //mission runs
            string missionRuns = mission.m_IsChainA ? PlayerState.Instance.ChainAMissionRuns.ToString() :
                PlayerState.Instance.ChainBMissionRuns.ToString();

            //stage
            string runStage = mission.GetRunStageIdx().ToString();

            //Current character metrics fields
            string characterType = "None";                                                   // we add these info like this to speed up the process of creating the metrics
            // "None" and "-1" stay when there is no current character or its type is None.
            string characterLevel = "-1";
            if (MonoSingleton<Team>.Instance.CurrentCharacter != null)
            {
                CharacterDefines.Type actualCharacterType = MonoSingleton<Team>.Instance.CurrentCharacter.GetCharacterType();
                if (actualCharacterType != CharacterDefines.Type.None)
                {
                    // The character is named by its bundle name here, not by the enum name used in
                    // the run events.
                    characterType = CharacterDefines.GetBundleName(actualCharacterType);
                    characterLevel = PlayerState.Instance.GetCharacterState(actualCharacterType).UpgradableLevel.ToString();
                }
            }

            //Player XP
            string playerXP = PlayerState.Instance.XP.ToString();
            //index
            string missionIndex = (mission.m_ID + 1).ToString();                            // +1 because we count first mission as 1
            // These totals are added inline instead of through AddCommonTelemetryData, but they
            // use the same stats and the same /1000f on duration.
            string missionsCompletedTotal = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            string playsTotal = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            string runDistanceTotal = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            string runDurationTotal = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000f).ToString();    // we need to show s not ms
            string currentLeague = ServerDispatchEvents.Instance.PlayerRank.ToString();

            telemetryEvent.AddParameter("MissionType", missionType);
            telemetryEvent.AddParameter("MissionID", missionID);
            telemetryEvent.AddParameter("CompletionState", completionState);
            telemetryEvent.AddParameter("MissionRuns", missionRuns);
            telemetryEvent.AddParameter("CurrentRunStageIndex", runStage);
            telemetryEvent.AddParameter("CurrentCharacter", characterType);
            telemetryEvent.AddParameter("CurrentCharacterLevel", characterLevel);
            telemetryEvent.AddParameter("MissionIndex", missionIndex);
            telemetryEvent.AddParameter("XP", playerXP);
            telemetryEvent.AddParameter("MissionsCompletedTotal", missionsCompletedTotal);
            telemetryEvent.AddParameter("PlaysTotal", playsTotal);
            telemetryEvent.AddParameter("RunDistanceTotal", runDistanceTotal);
            telemetryEvent.AddParameter("RunDurationTotal", runDurationTotal);
            telemetryEvent.AddParameter("CurrentLeague", currentLeague);

            // Complete and skipped are checked separately, so a mission that is both gets the
            // reward fields and the skip fields.
            if (mission.IsComplete())
            {
                // Reward fields are added only when the mission's GameObject has a Reward
                // component.
                Inventory.Reward reward = mission.gameObject.GetComponent<Inventory.Reward>();
                if (reward != null)
                {
                    string rewardProductID = reward.ProductID;
                    string rewardQuantity = reward.RewardInteger.ToString();
                    telemetryEvent.AddParameter("RewardItem", rewardProductID);
                    telemetryEvent.AddParameter("RewardQuantity", rewardQuantity);
                }
            }
            if (mission.IsSkipped())
            {
                // The skip product is used without a null check, so SkipProductID must name an
                // existing vendor product. The cost is priced at the mission's SkipCostIndex.
                VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(mission.SkipProductID);

                int spentCost = 0;
                // These starting values are replaced by the out parameters of CalculateCost.
                VendorProduct.ProductCost.Type spentCurrency = VendorProduct.ProductCost.Type.GoldRings;

                product.CalculateCost(mission.SkipCostIndex, out spentCost, out spentCurrency);

                string skipCurrency = spentCurrency.ToString();
                string skipCost = spentCost.ToString();
                telemetryEvent.AddParameter("SkipCurrency", skipCurrency);
                telemetryEvent.AddParameter("SkipCost", skipCost);
            }

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        /// <summary>
        /// Target of an A10_SpriteUsed call: a run, another sprite's evolution, or a conversion to
        /// currency.
        /// </summary>
        public enum A10_SpriteUsedType
        {
            Run,
            Evolve,
            Currency
        };

        // Helps us for Scanline::RequestFuseSprites()
        // Helps us for Sprite.UpgradeCtrlr.cs::Upgrade()
        public static void A9_SpriteUpgrade(DurableSpriteInstance sprite, Vendor.VendorContext vendorContext, SpriteInstance[] spritesUsed = null)
        {
            // Sends an upgrade event for a durable sprite, paid either in currency or by consuming
            // other sprites. The action is "Evolve" when EvolvedLastLevel is true, and "Upgrade"
            // otherwise.
            string actionType = sprite.EvolvedLastLevel() ? "Evolve" : "Upgrade";
            string itemType = "Durable Sprite";
            string itemID = sprite.Parent.Name;
            // Zero-based level as read at call time; it is sent plus one below.
            int upgradeLevel = (int)sprite.GetLevel();

            int spriteUpgradesTotal = 0;
            int spriteEvolvesTotal = 0;

            // Sums over every sprite the inventory returns as durable. Upgrades add the zero-based
            // level; evolves add 2 above the adult threshold, 1 above the teen threshold, else 0.
            // Levels 3 and 6 with thresholds 2 and 5 give upgrades 9 and evolves 1 + 2 = 3.
            for (int i = 0; i < SpriteInventory.Instance.GetNumSprites(); i++)
            {
                DurableSpriteInstance spriteObj = SpriteInventory.Instance.GetSpriteAsDurable(i);
                // Indexes for which GetSpriteAsDurable returns null are left out of both totals.
                if (spriteObj != null)
                {
                    DurableSprite.Level spriteLevel = spriteObj.GetLevel();
                    spriteUpgradesTotal += (int)spriteLevel;
                    spriteEvolvesTotal += (int)spriteLevel > (int)spriteObj.Parent.EvolveToAdultLevel ? 2 :
                                          (int)spriteLevel > (int)spriteObj.Parent.EvolveToTeenLevel ? 1 : 0;
                }
            }

            // Log upgrade metrics
            VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(vendorContext.ProductID);

            int spentCost = 0;
            VendorProduct.ProductCost.Type spentCurrency = VendorProduct.ProductCost.Type.GoldRings;

            // Cost index 0 is always used. When spritesUsed is given, the currency is replaced by
            // "Sprites" and the quantity by the array length.
            product.CalculateCost(0, out spentCost, out spentCurrency);

            string currencyUsed = spritesUsed != null ? "Sprites" : spentCurrency.ToString();
            // QuantityUsed counts every array slot, null entries included, while the name and
            // level lists below skip null entries.
            int quantityUsed = spritesUsed != null ? spritesUsed.Length : spentCost;

            string spritesUsedNames = string.Empty;
            string spritesUsedLevels = string.Empty;
            if (spritesUsed != null)
            {
                // Builds pipe-joined names and one-based levels, with a separator only between
                // kept entries; two sprites give "A|B" and "3|1".
                for (int i = 0; i < spritesUsed.Length; i++)
                {
                    SpriteInstance sprInst = spritesUsed[i];
                    if (sprInst != null)
                    {
                        if (spritesUsedNames.Length > 0) spritesUsedNames += "|";
                        spritesUsedNames += sprInst.Parent.Name;

                        int spriteLevel = 0;
                        if (sprInst.Parent.Type == SpriteDefines.SpriteType.Durable)
                        {
                            DurableSpriteInstance durableSprInst = (DurableSpriteInstance)sprInst;
                            spriteLevel = (int)durableSprInst.GetLevel() + 1;
                        }
                        else if (sprInst.Parent.Type == SpriteDefines.SpriteType.Consumable)
                        {
                            ConsumableSpriteInstance consumableSprInst = (ConsumableSpriteInstance)sprInst;
                            spriteLevel = consumableSprInst.Parent.Rank + 1;
                        }

                        // Sprites of any other kind are listed with level "0", so names and levels
                        // keep the same count.
                        if (spritesUsedLevels.Length > 0) spritesUsedLevels += "|";
                        spritesUsedLevels += spriteLevel.ToString();
                    }
                }
            }

            string xp                       = PlayerState.Instance.XP.ToString();
            string playsTotal               = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            string missionsCompletedTotal   = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            string runDistanceTotal         = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            // This duration is the raw profile stat, not divided by 1000 as in
            // AddCommonTelemetryData.
            string runDurationTotal         = PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
            string currentLeague            = ServerDispatchEvents.Instance.PlayerRank.ToString();
            string eventStepLocation        = GetSceneLocationForMetrics();

            TelemetryEvent telemetryEvent = new TelemetryEvent("ItemUpgrade");
            telemetryEvent.AddParameter("ActionType", actionType);
            telemetryEvent.AddParameter("ItemType", itemType);
            telemetryEvent.AddParameter("ItemID", itemID);
            telemetryEvent.AddParameter("UpgradeLevel", (upgradeLevel + 1).ToString()); // +1 because our levels start at 0 => we want everything at 1
            telemetryEvent.AddParameter("SpriteUpgradesTotal", spriteUpgradesTotal.ToString());
            telemetryEvent.AddParameter("SpriteEvolvesTotal", spriteEvolvesTotal.ToString());
            telemetryEvent.AddParameter("CurrencyUsed", currencyUsed);
            telemetryEvent.AddParameter("QuantityUsed", quantityUsed.ToString());
            // The sprite lists are added only when sprites were spent, so currency upgrades leave
            // both fields out.
            if (spritesUsed != null)
            {
                telemetryEvent.AddParameter("SpritesUsed", spritesUsedNames);
                telemetryEvent.AddParameter("SpritesLevelUsed", spritesUsedLevels);
            }
            telemetryEvent.AddParameter("XP", xp);
            telemetryEvent.AddParameter("PlaysTotal", playsTotal);
            telemetryEvent.AddParameter("MissionsCompletedTotal", missionsCompletedTotal);
            telemetryEvent.AddParameter("RunDistanceTotal", runDistanceTotal);
            telemetryEvent.AddParameter("RunDurationTotal", runDurationTotal);
            telemetryEvent.AddParameter("CurrentLeague", currentLeague);
            telemetryEvent.AddParameter("Location", eventStepLocation);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        /// <summary>
        /// Sends an upgrade event for the character named by the context's metadata. The action is
        /// "Evolve" when the level read at call time equals either ability threshold, and the
        /// totals sum UpgradableLevel over every CharacterDefines.Type value.
        /// </summary>
        public static void A9_CharacterUpgrade(Vendor.VendorContext vendorContext)
        {
            CharacterDefines.Type charType = ((UI.Content.CharacterSpecificContent)vendorContext.Metadata).GetCharacter();

            int previousLevel = PlayerState.Instance.GetCharacterState(charType).UpgradableLevel;
            // Thresholds are the locked levels plus one, so locked levels 4 and 9 give thresholds
            // 5 and 10.
            int abilityQuail1Level = CharacterAbilityLevels.Instance.firstAbilityLockedLevel + 1;      // levels locked are unused, +1 to count them as unlocked
            int abilityQuail2Level = CharacterAbilityLevels.Instance.secondAbilityLockedLevel + 1;     // levels locked are unused, +1 to count them as unlocked

            // With thresholds 5 and 10, levels exactly 5 or 10 report "Evolve" and every other
            // level reports "Upgrade".
            bool isNewAbilityQual   = previousLevel == abilityQuail1Level || previousLevel == abilityQuail2Level;
            string actionType       = isNewAbilityQual ? "Evolve" : "Upgrade";
            string itemType         = "Character";
            string itemID           = charType.ToString();

            // Log upgrade metrics
            int characterUpgradesTotal = 0;
            int characterEvolvesTotal = 0;
            // The evolve term uses each character's own level.
            foreach (CharacterDefines.Type value in Enum.GetValues(typeof(CharacterDefines.Type)))
            {
                // A level of 12 with thresholds 5 and 10 adds 12 to upgrades and 2 to evolves; a
                // level of 7 adds 7 and 1.
                int valueLevel = PlayerState.Instance.GetCharacterState(value).UpgradableLevel;
                characterUpgradesTotal += valueLevel;
                characterEvolvesTotal += (valueLevel >= abilityQuail2Level ? 2 : valueLevel >= abilityQuail1Level ? 1 : 0);
            }

            VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(vendorContext.ProductID);
            int costIndex = 0;                                  // we only have 1 index in the array prices
            int spentCost = 0;                                  // amount of currency spent
            VendorProduct.ProductCost.Type spentCurrency;       // type of currency that it was spent
            // Priced at index 0 of the product's costs, with currency and amount taken from the
            // out parameters.
            product.CalculateCost(costIndex, out spentCost, out spentCurrency);
            string currencyUsed     = spentCurrency.ToString();
            int quantityUsed        = spentCost;

            string xp                       = PlayerState.Instance.XP.ToString();
            string playsTotal               = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            string missionsCompletedTotal   = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            string runDistanceTotal         = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            // Raw profile duration, not divided by 1000, as in the sprite upgrade event.
            string runDurationTotal         = PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
            string currentLeague            = ServerDispatchEvents.Instance.PlayerRank.ToString();
            string eventStepLocation        = GetSceneLocationForMetrics();

            TelemetryEvent telemetryEvent = new TelemetryEvent("ItemUpgrade");
            telemetryEvent.AddParameter("ActionType", actionType);
            telemetryEvent.AddParameter("ItemType", itemType);
            telemetryEvent.AddParameter("ItemID", itemID);
            telemetryEvent.AddParameter("UpgradeLevel", previousLevel.ToString());             // levels from characters are already at 1, so we don't need +1 as sprites
            telemetryEvent.AddParameter("CharacterUpgradesTotal", characterUpgradesTotal.ToString());
            telemetryEvent.AddParameter("CharacturEvolvesTotal", characterEvolvesTotal.ToString());
            telemetryEvent.AddParameter("CurrencyUsed", currencyUsed);
            telemetryEvent.AddParameter("QuantityUsed", quantityUsed.ToString());
            telemetryEvent.AddParameter("XP", xp);
            telemetryEvent.AddParameter("PlaysTotal", playsTotal);
            telemetryEvent.AddParameter("MissionsCompletedTotal", missionsCompletedTotal);
            telemetryEvent.AddParameter("RunDistanceTotal", runDistanceTotal);
            telemetryEvent.AddParameter("RunDurationTotal", runDurationTotal);
            telemetryEvent.AddParameter("CurrentLeague", currentLeague);
            telemetryEvent.AddParameter("Location", eventStepLocation);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us for Scanline.OnError() and Scanline.OnCompleted() for Assault/Place
        // helps us for BoosterLid / VIPSprintStation / SprintLid::OnCompleted()
        // helps us for RunEndUI ::OnCompleted()
        // helps us for SpriteSelectPage::RefreshButtonsRunSprites()
        public static void A10_SpriteUsed(SpriteInstance sprite, A10_SpriteUsedType type, Vendor.VendorContext context = null)
        {
            // Sends a sprite-use event. The sprite's kind sets its type, level and consumed flag,
            // and the use type sets the target. Every call logs a quantity of 1.
            string spriteName = sprite.Parent.Name;
            string spriteType = string.Empty;
            int spriteLevel = 0;
            int quantityUsed = 1;
            int spriteConsumed = 0;     // only consumable are numbers, durable are 0
            int spriteEvolved = 0;      // boolean as 0 or 1;

            if (sprite.Parent.Type == SpriteDefines.SpriteType.Consumable)
            {
                ConsumableSpriteInstance consumableSpriteInstance = (ConsumableSpriteInstance)sprite;
                spriteType = "Consumable";
                // For consumables the level is the parent's zero-based Rank, sent plus one below.
                spriteLevel = consumableSpriteInstance.Parent.Rank;
                spriteConsumed = 1;
            }
            else if (sprite.Parent.Type == SpriteDefines.SpriteType.Durable)
            {
                DurableSpriteInstance durableSpriteInstance = (DurableSpriteInstance)sprite;
                spriteType = "Durable";
                spriteLevel = (int)durableSpriteInstance.GetLevel();
                spriteConsumed = 0;

                // Let's analyze if the sprite has evolved at this level or not
                int evolveToTeenLevel = CharacterAbilityLevels.Instance.firstAbilityLockedLevel;
                int evolveToAdultLevel = CharacterAbilityLevels.Instance.secondAbilityLockedLevel;
                // The evolution stage is 2 above the second threshold, 1 above the first, else 0.
                // For example, thresholds 4 and 9 with level 6 give 1.
                spriteEvolved = spriteLevel > evolveToAdultLevel ? 2 : spriteLevel > evolveToTeenLevel ? 1 : 0;
            }

            string targetType = string.Empty;
            string targetItem = string.Empty;
            // Sent as "sprite count|unlocked slots", as in the run events.
            string spriteInventoryState = SpriteInventory.Instance.GetNumSprites().ToString() + "|" + SpriteInventory.Instance.NumUnlockedSlots;
            // -1 means no TargetLevel parameter is sent; only the Evolve case sets it.
            int targetLevel = -1;
            switch (type)
            {
                case A10_SpriteUsedType.Run:
                    targetType = "Run";
                    // The run type name, replaced by the event title when the run is an event run.
                    targetItem = Instance.m_currentRunType.ToString();
                    if (Instance.m_currentRunType == RunType.Event)
                    {
                        targetItem = Instance.m_currentRunEvent.Title;
                    }
                    break;
                case A10_SpriteUsedType.Evolve:
                    targetType = "Sprite Evolve";           // he used it to evolve another sprite (evolving requisite)
                    targetItem = spriteName;                // name of itself
                    // TargetLevel carries the 0–2 evolution stage computed above, not the sprite
                    // level.
                    targetLevel = spriteEvolved;
                    break;
                case A10_SpriteUsedType.Currency:
                    targetType = "Currency";                // he used it to get a gold ring bundle (converting requisite)
                    // Only the Currency case reads context, so callers must pass one for that
                    // case; the other cases may leave it null.
                    targetItem = context.ProductID.ToString();
                    break;
            }

            string xp                       = PlayerState.Instance.XP.ToString();
            string playsTotal               = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            string missionsCompletedTotal   = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            string runDistanceTotal         = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            string runDurationTotal         = PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
            string currentLeague            = ServerDispatchEvents.Instance.PlayerRank.ToString();
            string eventStepLocation        = GetSceneLocationForMetrics();

            TelemetryEvent telemetryEvent = new TelemetryEvent("SpriteUsed");
            telemetryEvent.AddParameter("SpriteType", spriteType);
            telemetryEvent.AddParameter("SpriteName", spriteName);
            telemetryEvent.AddParameter("SpriteLevel", (spriteLevel + 1).ToString());   // +1 because we count first level as 1
            telemetryEvent.AddParameter("QuantityUsed", quantityUsed.ToString());
            telemetryEvent.AddParameter("SpriteConsumed", spriteConsumed.ToString());
            telemetryEvent.AddParameter("TargetType", targetType);                      // anychange for Revival
            telemetryEvent.AddParameter("TargetItem", targetItem);                      // anychange for Revival
            if (targetLevel >= 0)
            {
                telemetryEvent.AddParameter("TargetLevel", targetLevel.ToString());
            }
            telemetryEvent.AddParameter("XP", xp);
            telemetryEvent.AddParameter("PlaysTotal", playsTotal);
            telemetryEvent.AddParameter("MissionsCompletedTotal", missionsCompletedTotal);
            telemetryEvent.AddParameter("RunDistanceTotal", runDistanceTotal);
            telemetryEvent.AddParameter("RunDurationTotal", runDurationTotal);
            telemetryEvent.AddParameter("CurrentLeague", currentLeague);
            telemetryEvent.AddParameter("Location", eventStepLocation);
            telemetryEvent.AddParameter("SpriteInventoryState", spriteInventoryState);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        /// <summary>
        /// Mystery-box event built from PrizeManager.PrizeLog: entry 0 is the box itself, and later
        /// entries are what it gave. If entry 0 yields no benefit data, nothing is sent.
        /// </summary>
        public static void A11_MysteryBoxOpened()
        {
            TelemetryEvent telemetryEvent = new TelemetryEvent("MysteryBoxOpened");

            // PrizeLog must hold at least one entry. The box's product is read at benefit index 0,
            // and its BenefitID becomes BoxName.
            BenefitData? dataBox0 = ProductToBenefitData(Vendor.Instance.GetProduct(PrizeManager.Instance.PrizeLog[0].ProductId),
                                                         PrizeManager.Instance.PrizeLog[0].Quantity,
                                                         PrizeManager.Instance.PrizeLog[0].Context,
                                                         0 /* benefitIndex */);

            if (!dataBox0.HasValue)
            {
                return;
            }

            telemetryEvent.AddParameter("BoxName",          dataBox0.Value.BenefitID);

            string itemTypes = string.Empty;
            string itemIDs = string.Empty;
            string itemLevels = string.Empty;
            string quantities = string.Empty;

            // Contents start at index 1. A separator is written before each kept entry other than
            // index 1, so items at 1, 2 and 3 give "a|b|c".
            for (int i = 1; i < PrizeManager.Instance.PrizeLog.Count; i++)
            {
                BenefitData? dataBoxI = ProductToBenefitData(Vendor.Instance.GetProduct(PrizeManager.Instance.PrizeLog[i].ProductId),
                                                             PrizeManager.Instance.PrizeLog[i].Quantity,
                                                             PrizeManager.Instance.PrizeLog[i].Context,
                                                             0 /* benefitIndex */);
                if (!dataBoxI.HasValue)
                {
                    continue;
                }

                if (i != 1)
                {
                    itemTypes       += "|";
                    itemIDs         += "|";
                    itemLevels      += "|";
                    quantities      += "|";
                }

                // The level and quantity come from the benefit record; for inventory items,
                // QuantityGranted is the item quantity times the logged quantity.
                itemTypes       += dataBoxI.Value.BenefitType;
                itemIDs         += dataBoxI.Value.BenefitID;
                itemLevels      += dataBoxI.Value.BenefitGrantedLevel;
                quantities      += dataBoxI.Value.QuantityGranted;
            }

            telemetryEvent.AddParameter("ItemTypes",        itemTypes);
            telemetryEvent.AddParameter("ItemIds",          itemIDs);
            telemetryEvent.AddParameter("ItemLevels",       itemLevels);
            telemetryEvent.AddParameter("ItemQuantities",   quantities);
            telemetryEvent.AddParameter("Source",           "MysteryBoxOpened");
            // Currency and price are those of the box product, chosen by the free, app store and
            // purchase rules in ProductToBenefitData.
            telemetryEvent.AddParameter("CurrencyUsed",     dataBox0.Value.Currency);
            telemetryEvent.AddParameter("QuantityUsed",     dataBox0.Value.Price);

            // The same totals as AddCommonTelemetryData, added inline without CurrentLeague.
            string xp                       = PlayerState.Instance.XP.ToString();
            string value                    = xp;
            telemetryEvent.AddParameter("XP",                       value);

            value                           = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            telemetryEvent.AddParameter("PlaysTotal",               value);

            value                           = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            telemetryEvent.AddParameter("MissionsCompletedTotal",   value);

            value                           = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            telemetryEvent.AddParameter("RunDistanceTotal",         value);

            value                           = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000f).ToString(); // sent this in seconds not ms!
            telemetryEvent.AddParameter("RunDurationTotal",         value);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us for VideoAdProvider::ShowRewardsAd() and IronSourceAdProvider::ShowRewardsAd()
        public static void A12_IncentivisedAdRewarded(VendorProduct product, int quantity, string provider)
        {
            // Rewarded-ad event: provider, product ID sent as the reward currency, and the
            // quantity. No shared player totals are added.
            TelemetryEvent telemetryEvent = new TelemetryEvent("IncentivisedAdRewarded");
            telemetryEvent.AddParameter("AdProvider", provider);
            string value = product.ProductID;
            telemetryEvent.AddParameter("RewardCurrency", value);
            value = quantity.ToString();
            telemetryEvent.AddParameter("RewardValue", value);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        /// <summary>
        /// Sends a progress-event action. Time fields come from the event's countdowns, and a
        /// reward is added only for the "Event Reward" state.
        /// </summary>
        public static void A13_ProgressEventAction(Event theEvent, string eventState)
        {
            TelemetryEvent telemetryEvent = new TelemetryEvent("ProgressEventAction");

            telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
            telemetryEvent.AddParameter("EventAction", eventState);

            // TimeUntilStart is negated, so an event that started 90 seconds ago reports 90. The
            // int cast drops any fraction.
            int timeSinceEventStart = (int)(-theEvent.TimeUntilStart.TotalSeconds);
            telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceEventStart.ToString());
            // Seconds left until the event ends, truncated to a whole number.
            int timeToEventEnd = (int)theEvent.TimeRemaining.TotalSeconds;
            telemetryEvent.AddParameter("TimeToEventEnd", timeToEventEnd.ToString());

            // The state string must match exactly, because Equals compares case-sensitively.
            if (eventState.Equals("Event Reward"))
            {
                // The reward quantity is always "1".
                telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
                telemetryEvent.AddParameter("RewardQuantity", "1");
            }

            AddCommonTelemetryData(telemetryEvent);

            // The completion percentage is cast to int, so any fractional part is dropped.
            telemetryEvent.AddParameter("CompletionPercent", ((int) theEvent.PercentageComplete()).ToString());

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }


        /// <summary>
        /// Sends a leaderboard-event action. The reward is added on "Event Complete", and the
        /// position and size come from LocalPlayerRanking.
        /// </summary>
        public static void A14_LeaderboardEventAction(Event theEvent, string eventState)
        {
            TelemetryEvent telemetryEvent = new TelemetryEvent("LeaderboardEventAction");

            telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
            telemetryEvent.AddParameter("EventAction", eventState);

            int timeSinceEventStart = (int)(-theEvent.TimeUntilStart.TotalSeconds);
            telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceEventStart.ToString());
            int timeToEventEnd = (int)theEvent.TimeRemaining.TotalSeconds;
            telemetryEvent.AddParameter("TimeToEventEnd", timeToEventEnd.ToString());

            if (eventState.Equals("Event Complete"))
            {
                telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
                telemetryEvent.AddParameter("RewardQuantity", "1");
            }

            AddCommonTelemetryData(telemetryEvent);

            int position, count;
            // Both values come back through out parameters and are sent as plain numbers after the
            // shared totals.
            theEvent.LocalPlayerRanking(out position, out count);
            telemetryEvent.AddParameter("LeaderboardPosition", position.ToString());
            telemetryEvent.AddParameter("LeaderboardSize", count.ToString());

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        /// <summary>
        /// Sends a ranking-event action. On "Event End" it adds the new league, the reward and the
        /// quantity; the leaderboard position and size are always added.
        /// </summary>
        public static void A15_RankingEventAction(Event theEvent, string eventState)
        {
            TelemetryEvent telemetryEvent = new TelemetryEvent("RankingEventAction");

            telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
            telemetryEvent.AddParameter("EventAction", eventState);

            int timeSinceEventStart = (int)(-theEvent.TimeUntilStart.TotalSeconds);
            telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceEventStart.ToString());
            int timeToEventEnd = (int)theEvent.TimeRemaining.TotalSeconds;
            telemetryEvent.AddParameter("TimeToEventEnd", timeToEventEnd.ToString());

            if (eventState.Equals("Event End"))
            {
                int newRank = ServerDispatchEvents.Instance.PlayerRank;

                if (theEvent.PromotionConfirmed)
                {
                    // Rank 3 with a confirmed promotion reports NewLeague "4"; without a promotion
                    // it reports the current rank.
                    newRank++;
                }

                telemetryEvent.AddParameter("NewLeague", newRank.ToString());
                telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
                telemetryEvent.AddParameter("RewardQuantity", "1");
            }



            AddCommonTelemetryData(telemetryEvent);

            int position, count;
            theEvent.LocalPlayerRanking(out position, out count);
            telemetryEvent.AddParameter("LeaderboardPosition", position.ToString());
            telemetryEvent.AddParameter("LeaderboardSize", count.ToString());

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        /// <summary>
        /// Appends the shared player fields: XP, three profile totals, total run time and league.
        /// Most callers add it after their own fields, while A6 adds it partway through. The
        /// duration is divided by 1000f, so 3600000 ms is sent as "3600".
        /// </summary>
        private static void AddCommonTelemetryData(TelemetryEvent telemetryEvent)
        {
            string value = PlayerState.Instance.XP.ToString();
            telemetryEvent.AddParameter("XP", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            telemetryEvent.AddParameter("PlaysTotal", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            telemetryEvent.AddParameter("MissionsCompletedTotal", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            telemetryEvent.AddParameter("RunDistanceTotal", value);

            value = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000f).ToString(); // sent this in seconds not ms!
            telemetryEvent.AddParameter("RunDurationTotal", value);

            value = ServerDispatchEvents.Instance.PlayerRank.ToString();
            telemetryEvent.AddParameter("CurrentLeague", value);
        }

        /// <summary>
        /// Sends a global-event action. The reward is added on "Event Reward", and a bracket
        /// percentage is derived from the local player's leaderboard position.
        /// </summary>
        public static void A16_GlobalEventAction(Event theEvent, string eventState)
        {
            TelemetryEvent telemetryEvent = new TelemetryEvent("GlobalEventAction");

            telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
            telemetryEvent.AddParameter("EventAction", eventState);

            int timeSinceEventStart = (int)(-theEvent.TimeUntilStart.TotalSeconds);
            telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceEventStart.ToString());
            int timeToEventEnd = (int)theEvent.TimeRemaining.TotalSeconds;
            telemetryEvent.AddParameter("TimeToEventEnd", timeToEventEnd.ToString());

            if (eventState.Equals("Event Reward"))
            {
                telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
                telemetryEvent.AddParameter("RewardQuantity", "1");
            }

            AddCommonTelemetryData(telemetryEvent);

            int position, count;
            theEvent.LocalPlayerRanking(out position, out count);
            // The position from LocalPlayerRanking feeds GetSegmentPercentage, and the result is
            // cast to int.
            telemetryEvent.AddParameter("CurrentBracket", ((int) theEvent.GetSegmentPercentage(position)).ToString());
            telemetryEvent.AddParameter("CompletionPercent", ((int)theEvent.PercentageComplete()).ToString());

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        /// <summary>
        /// Sends a daily-event action with the time fields, a reward on "Event Reward", the shared
        /// totals and the truncated completion percentage.
        /// </summary>
        public static void A17_DailyEventAction(Event theEvent, string eventState)
        {
            TelemetryEvent telemetryEvent = new TelemetryEvent("DailyEventAction");

            telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
            telemetryEvent.AddParameter("EventAction", eventState);

            int timeSinceEventStart = (int)(-theEvent.TimeUntilStart.TotalSeconds);
            telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceEventStart.ToString());
            int timeToEventEnd = (int)theEvent.TimeRemaining.TotalSeconds;
            telemetryEvent.AddParameter("TimeToEventEnd", timeToEventEnd.ToString());

            if (eventState.Equals("Event Reward"))
            {
                telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
                telemetryEvent.AddParameter("RewardQuantity", "1");
            }

            AddCommonTelemetryData(telemetryEvent);

            telemetryEvent.AddParameter("CompletionPercent", ((int)theEvent.PercentageComplete()).ToString());

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us for FacebookSocialSiteRegistrar.cs::AddRegisteredSocialidCustomParam and GamecenterSocialSiteRegistrar.cs::AddRegisteredSocialidCustomParam
        // helps us for FacebookSocialSiteRegistrar.cs::RemoveRegisteredFBidFromCustomParams and GamecenterSocialSiteRegistrar.cs::RemoveRegisteredGCidFromCustomParams
        public static void A18_PlayerIDChange(string typeID, string oldID, string newID)
        {
            // Records a change of a player identity of the given type. A null old or new ID is
            // sent as an empty string.
            TelemetryEvent telemetryEvent = new TelemetryEvent("PlayerIDChange");
            telemetryEvent.AddParameter("IDType", typeID);
            string value = oldID == null ? string.Empty : oldID;
            telemetryEvent.AddParameter("OldID", value);
            value = newID == null? string.Empty : newID;
            telemetryEvent.AddParameter("NewID", value);

            // The same totals as AddCommonTelemetryData, without CurrentLeague.
            value = PlayerState.Instance.XP.ToString();
            telemetryEvent.AddParameter("XP", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            telemetryEvent.AddParameter("PlaysTotal", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            telemetryEvent.AddParameter("MissionsCompletedTotal", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            telemetryEvent.AddParameter("RunDistanceTotal", value);

            value = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000f).ToString(); // sent this in seconds not ms!
            telemetryEvent.AddParameter("RunDurationTotal", value);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us for Vendor::OnFailed() ProvideContentSource.PurchaseSprite3
        // helps us for Scanline::OnBuyRandomSpriteCompleted() ProvideContentSource.ScanlineSpriteDraw
        public static void A19_SpriteGranted(SpriteInstance sprite, string benefitSource)
        {
            // Sends a sprite-grant event. Levels are zero-based and sent plus one. A sprite of any
            // other kind gets an empty type and level "1".
            string spriteName = sprite.Parent.Name;
            string spriteType = string.Empty;
            int spriteLevel = 0;
            if (sprite.Parent.Type == SpriteDefines.SpriteType.Consumable)
            {
                ConsumableSpriteInstance consumableSpriteInstance = (ConsumableSpriteInstance)sprite;
                spriteType = "Consumable";
                spriteLevel = consumableSpriteInstance.Parent.Rank;
            }
            else if (sprite.Parent.Type == SpriteDefines.SpriteType.Durable)
            {
                DurableSpriteInstance durableSpriteInstance = (DurableSpriteInstance)sprite;
                spriteType = "Durable";
                spriteLevel = (int)durableSpriteInstance.GetLevel();
            }

            string spriteInventoryState = SpriteInventory.Instance.GetNumSprites().ToString() + "|" + SpriteInventory.Instance.NumUnlockedSlots;
            string xp                       = PlayerState.Instance.XP.ToString();
            string playsTotal               = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            string missionsCompletedTotal   = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            string runDistanceTotal         = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            // Raw profile duration, not divided by 1000.
            string runDurationTotal         = PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
            string currentLeague            = ServerDispatchEvents.Instance.PlayerRank.ToString();
            string eventStepLocation        = GetSceneLocationForMetrics();

            TelemetryEvent telemetryEvent = new TelemetryEvent("SpriteGranted");
            telemetryEvent.AddParameter("SpriteType", spriteType);
            telemetryEvent.AddParameter("SpriteName", spriteName);
            telemetryEvent.AddParameter("SpriteLevel", (spriteLevel + 1).ToString());   // +1 because we count first level as 1
            telemetryEvent.AddParameter("XP", xp);
            telemetryEvent.AddParameter("PlaysTotal", playsTotal);
            telemetryEvent.AddParameter("MissionsCompletedTotal", missionsCompletedTotal);
            telemetryEvent.AddParameter("RunDistanceTotal", runDistanceTotal);
            telemetryEvent.AddParameter("RunDurationTotal", runDurationTotal);
            telemetryEvent.AddParameter("CurrentLeague", currentLeague);
            telemetryEvent.AddParameter("Location", eventStepLocation);
            telemetryEvent.AddParameter("SpriteInventoryState", spriteInventoryState);
            telemetryEvent.AddParameter("Source", benefitSource);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us for VideoAdProvider::TryAndShowAdWhenGranteed()
        public static void A21_AdShown(string adProvider, bool rewarded, bool skipped)
        {
            // Sends an ad-shown event with the provider, the reward type label and a skipped flag.
            TelemetryEvent telemetryEvent = new TelemetryEvent("AdShown");
            telemetryEvent.AddParameter("AdProvider", adProvider);
            string value = rewarded ? "Incenticised" : "None";
            telemetryEvent.AddParameter("RewardType", value);
            value = skipped ? "1" : "0";
            telemetryEvent.AddParameter("Skipped", value);

            // Unlike GetSceneLocationForMetrics, this falls back to "Unknown" instead of an empty
            // string when no page is open.
            value = "Unknown";
            if (DialogSystem.Instance.CurrentPage != null)
            {
                value = DialogSystem.Instance.CurrentPage.name;
            }
            else if (MenuSystem.Instance.CurrentPage != null)
            {
                value = MenuSystem.Instance.CurrentPage.name;
            }
            telemetryEvent.AddParameter("Location", value);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us for BootFlowActivity3::OnTransitionToEnd()
        private void A23_BootTime()
        {
            // Sends load timing and the player totals. The LoadingTime string has the form
            // "loaded|elapsed" with two decimals each; loaded at 12.5 s and now at 15.75 s gives
            // "12.50|3.25".
            TelemetryEvent telemetryEvent = new TelemetryEvent("BootTime");

            // Elapsed real time between BootFlow's recorded load time and this call, measured on
            // the unscaled clock.
            float initDuration = Time.realtimeSinceStartup - BootFlow.Instance.TimeWhenLoaded;
            string value = BootFlow.Instance.TimeWhenLoaded.ToString("n2") + "|" + initDuration.ToString("n2");

            telemetryEvent.AddParameter("LoadingTime", value);

            value = PlayerState.Instance.XP.ToString();
            telemetryEvent.AddParameter("XP", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
            telemetryEvent.AddParameter("PlaysTotal", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
            telemetryEvent.AddParameter("MissionsCompletedTotal", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
            telemetryEvent.AddParameter("RunDistanceTotal", value);

            value = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000f).ToString(); // sent this in seconds not ms!
            telemetryEvent.AddParameter("RunDurationTotal", value);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }

        // helps us in RevivalActivity::Event_ActivityEnd()
        public static void A24_RunRevive(string reviveType, string reviveSource, int cost)
        {
            // Sends a revive event. It carries the run snapshot, the revive type, source and cost,
            // the revive count so far, and the live run stats and track position.
            TelemetryEvent telemetryEvent = new TelemetryEvent("RunRevive");

            string value = Instance.m_currentRunGuid.ToString();
            telemetryEvent.AddParameter("RunID", value);

            // The active character is read live, unlike A7_RunStageEnd, which reports the
            // tunnel-entry character.
            value = Team.Instance.CurrentCharacterType.ToString();
            telemetryEvent.AddParameter("ActiveCharacter", value);
            value = PlayerState.Instance.GetCharacterState(Team.Instance.CurrentCharacterType).UpgradableLevel.ToString();
            telemetryEvent.AddParameter("ActiveCharacterLevel", value);

            value = "0";  // We need this value always initialized
            // Same slot rule as the stage-end event: the last match in m_chars, one-based, with
            // "0" when not found.
            for (int i = 0; i < Instance.m_chars.Length; i++)
            {
                // We retrieve the position according to the right order of the list of chars
                if (Instance.m_chars[i] == Team.Instance.CurrentCharacterType)
                {
                    value = (i + 1).ToString(); // +1 because we count first char as 1
                }
            }
            telemetryEvent.AddParameter("CharacterSlotIndex", value);   // we add the info like this to speed up the process of creating the metrics
           
            value = string.Format("{0}|{1}|{2}",
                                        Instance.m_sprites[0] == null ? string.Empty : Instance.m_sprites[0].Parent.Name,
                                        Instance.m_sprites[1] == null ? string.Empty : Instance.m_sprites[1].Parent.Name,
                                        Instance.m_sprites[2] == null ? string.Empty : Instance.m_sprites[2].Parent.Name);
            telemetryEvent.AddParameter("Sprites", value);
            value = string.Format("{0}|{1}|{2}", 
                                    Instance.m_spritesLevels[0],
                                    Instance.m_spritesLevels[1],
                                    Instance.m_spritesLevels[2]);
            telemetryEvent.AddParameter("SpriteLevels", value);
            value = string.Format("{0}|{1}|{2}",
                                    Instance.m_spritesTypes[0],
                                    Instance.m_spritesTypes[1],
                                    Instance.m_spritesTypes[2]);
            telemetryEvent.AddParameter("SpriteTypes", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.Stages_Run).ToString();
            telemetryEvent.AddParameter("StageIndex", value);

            value = StageScoreMultiplier.Instance.GetCurrentCriteria.ToString();
            telemetryEvent.AddParameter("StageBonus", value);

            telemetryEvent.AddParameter("ReviveType", reviveType);
            telemetryEvent.AddParameter("ReviveSource", reviveSource);
            value = cost.ToString();
            telemetryEvent.AddParameter("ReviveCost", value);

            // The revive count at call time, so its value depends on whether the caller logs
            // before or after the revive is counted.
            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.UsedRevive_Run).ToString();
            telemetryEvent.AddParameter("ReviveIndex", value);

            value = Scoring.Instance.GetTotalScore().ToString();
            telemetryEvent.AddParameter("RunScore", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_Run).ToString();
            telemetryEvent.AddParameter("GoldRingsCollected", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run).ToString();
            telemetryEvent.AddParameter("GoldRingsBanked", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.RSRCollected_Run).ToString();
            telemetryEvent.AddParameter("RedStarRingsCollected", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.OrbsCollected_Run).ToString();
            telemetryEvent.AddParameter("OrbsCollected", value);

            value = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", 
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedMagnet_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedShield_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.UsedEnerbeam_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedScoreDoubler_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBundleSmallCollected_Run).ToString(),
                                        PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBundleBigCollected_Run).ToString());
            telemetryEvent.AddParameter("PowerupsTriggeredTimes", value);

            value = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run).ToString();
            telemetryEvent.AddParameter("RunDistance", value);
            value = (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_Run) / 1000f).ToString(); // sent this in seconds not ms!
            telemetryEvent.AddParameter("RunDuration", value);

            value = PlayerState.Instance.GlobalMultiplier.ToString();
            telemetryEvent.AddParameter("GlobalMultiplier", value);

            value = Instance.m_lastCollidedHazard == null ? "Unknown" : Instance.m_lastCollidedHazard;
            telemetryEvent.AddParameter("LastObstacle", value);
            value = TracksManager.Instance.GetDifficultyAtCharacterPoint().ToString();
            telemetryEvent.AddParameter("LastDifficulty", value);

            // The same fallback chain as A4_EndRun: current segment, then last known segment, then
            // "Unknown".
            TrackSegment lastSegment = Team.Instance.CurrentCharacter.CurrentSegment;
            if (lastSegment == null)
            {
                lastSegment = Team.Instance.CurrentCharacter.LastKnownSegment;
            }
            if (lastSegment != null)
            {
                value = lastSegment.Section.name;
            }
            else
            {
                value = "Unknown";
            }
            telemetryEvent.AddParameter("LastSectionID", value);
            if (lastSegment != null)
            {
                value = lastSegment.name;
            }
            else
            {
                value = "Unknown";
            }
            telemetryEvent.AddParameter("LastSegmentID", value);

            if (Team.Instance.CurrentCharacter.CurrentLane != null)
            {
                value = Team.Instance.CurrentCharacter.CurrentLane.ToString();
            }
            else
            {
                value = "Unknown";
            }
            telemetryEvent.AddParameter("LastLane", value);

            value = Team.Instance.CurrentCharacter.CurrentSpeed.ToString();
            telemetryEvent.AddParameter("LastCharacterSpeed", value);

            AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
        }
        
     }   // Telemetry
}   // namespace SonicDash.Analytics
