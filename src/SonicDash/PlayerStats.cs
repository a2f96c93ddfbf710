/*
 * Counts gameplay statistics in one array indexed by the Stat enum, whose names carry the
 * reporting period as a suffix and sometimes a character as a prefix. Start builds lookup tables
 * from those names, so callers name only a GenericStat in IncreaseStatBy and every matching period
 * counter, plus the current character's ones, grows together. Lifecycle events clear counters by
 * suffix: stage on tunnel exit, stage and run when running starts, between-revives on revive,
 * session when a paused app resumes into a new session. TotalDevice counters go to the property
 * store and TotalProfile counters to the player state.
 */
using UnityEngine;
using System.Collections.Generic;
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.Analytics;

namespace SonicDash
{
	public class PlayerStats : MonoSingleton<PlayerStats>
	{

		/// <summary>
		/// Seconds not yet added to TimeGameOpen; Update moves whole milliseconds out and keeps the
		/// remainder here.
		/// </summary>
		private float m_pendingTime = 0;

		private const string StageSuffix = "_Stage"; // Resets at end of stage
		private const string RunSuffix = "_Run"; // Resets at end of run, after Game Over
		private const string SessionSuffix = "_Session"; // Resets at end of app session
		private const string BetweenRevivesSuffix = "_BetweenRevives"; // Resets when use revive to backup

		private const string TotalDeviceSuffix = "_TotalDevice"; // Save to Property Store
		private const string TotalProfileSuffix = "_TotalProfile"; // Save to Player State

		/// <summary>
		/// Prepended to the stat name to form property store keys, such as
		/// StatsProperty_RingsCollected_TotalDevice.
		/// </summary>
		private const string SavePropertyPrefix = "StatsProperty_";

		/// <summary>
		/// Names used with IncreaseStatBy; a Stat name is linked to one of these when it starts
		/// with that name plus an underscore, ignoring case.
		/// </summary>
		public enum GenericStat
		{
			RealMoneyPurchases,
			NumberOfRuns,
			RingsCollected,
			RingsBanked,
			DistanceRun,
			TimeRun,
			RSRCollected,
			CharactersUnlocked,
			CharactersFullyUpgraded,
			SpritesUnlocked,
			SpritesEvolved,
			SpritesFullyEvolved,
			DailyEventPlayed,
			ProgressEventPlayed,
			MissionsCompleted,
			EnemiesDestroyed,
			BeeDestroyed,
			CrabDestroyed,
			MotobugDestroyed,
			UsedDash,
			DashDistance,
			Deaths,
			UsedRevive,
			ChangedLane,
			SwappedCharacters,
			UsedSprite,
			UsedDurableSprite,
			UsedConsumableSprite,
			JumpedInTheAir,
			JumpedObstacle,
			JumpedEnemy,
			UsedRoll,
			RollDistance,
			DroppedRings,
			UsedSpring,
			RankingEventPlayed,
			GlobalEventPlayed,
			OrbsCollected,
			CollectedPowerup,
			UsedDashpad,
			EnteredHoop,
			UsedEnerbeam,
			EnerbeamDistance,
			RailGrindDistance,
			NearMiss,
			Stages,
			Junctions,
			PaidRevive,
			RSRSpentReviving,
			FreeCharacterAbilityRevive,
			FreeSpriteRevive,
			FreeVIPRevive,
			FreeVideoRevive,
			MissionSkipped,
			SmashedObjectsDuringDash,
			CollectedMagnet,
			CollectedScoreDoubler,
			CollectedShield,
			RingsCollectedWithMagnet,
			DamageAvoidedDistance,
			UsedEvolvedSprite,
			NumSessions,
            TimeGameOpen,
			HeadStartUsed,
			FinalDashUsed,
			RingsBundleSmallCollected,
			RingsBundleBigCollected,
			RingsMissedAprox,
			RSRMissedAprox,
            RailGrindDistanceGround,
            RailGrindDistanceRails,
			FramesDrawnRunning,
		}

		// total_profile - send to server inside of player state
		// total_device - send to server inside of property store
		// session - leave empty
		// run - rename with suffix if character - rename Dash
		// stage - add suffix stage to the end of the stats
		public enum Stat
		{
			/// <summary>
			/// Values must stay implicit and in order from zero, because counters are stored at
			/// index (int)Stat in an array sized and named from Enum.GetNames.
			/// </summary>
			RealMoneyPurchases_TotalProfile,
			NumberOfRuns_Session,
			NumberOfRuns_TotalProfile,
			RingsCollected_Run,
			RingsCollected_Session,
			RingsCollected_TotalDevice,
			RingsCollected_TotalProfile,
			RingsBanked_Run,
			RingsBanked_Session,
			RingsBanked_TotalDevice,
			RingsBanked_TotalProfile,
			DistanceRun_Run,
			DistanceRun_Session,
			DistanceRun_TotalDevice,
			DistanceRun_TotalProfile,
			Sonic_DistanceRun_Run,
			Sonic_DistanceRun_Session,
			Sonic_DistanceRun_TotalDevice,
			Sonic_DistanceRun_TotalProfile,
			Tails_DistanceRun_Run,
			Tails_DistanceRun_Session,
			Tails_DistanceRun_TotalDevice,
			Tails_DistanceRun_TotalProfile,
			Knuckles_DistanceRun_Run,
			Knuckles_DistanceRun_Session,
			Knuckles_DistanceRun_TotalDevice,
			Knuckles_DistanceRun_TotalProfile,
			Amy_DistanceRun_Run,
			Amy_DistanceRun_Session,
			Amy_DistanceRun_TotalDevice,
			Amy_DistanceRun_TotalProfile,
			Sticks_DistanceRun_Run,
			Sticks_DistanceRun_Session,
			Sticks_DistanceRun_TotalDevice,
			Sticks_DistanceRun_TotalProfile,
			TimeRun_Stage,
			TimeRun_Run,
			TimeRun_TotalProfile,
			RSRCollected_Run,
			RSRCollected_Session,
			RSRCollected_TotalDevice,
			RSRCollected_TotalProfile,
			CharactersUnlocked_TotalProfile,
			CharactersFullyUpgraded_TotalProfile,
			SpritesUnlocked_TotalProfile,
			SpritesEvolved_TotalProfile,
			SpritesFullyEvolved_TotalProfile,
			DailyEventPlayed_TotalProfile,
			ProgressEventPlayed_TotalProfile,
			MissionsCompleted_TotalProfile,
			EnemiesDestroyed_Run,
			BeeDestroyed_Run,
			CrabDestroyed_Run,
			MotoBugDestroyed_Run,
			UsedDash_Run,
			Sonic_UsedDash_Run,
			Tails_UsedDash_Run,
			Knuckles_UsedDash_Run,
			Amy_UsedDash_Run,
			Sticks_UsedDash_Run,
			DashDistance_Run,
			Deaths_Run,
			Sonic_Deaths_Run,
			Tails_Deaths_Run,
			Knuckles_Deaths_Run,
			Amy_Deaths_Run,
			Sticks_Deaths_Run,
			UsedRevive_Run,
			UsedRevive_Session,
			UsedRevive_TotalDevice,
			UsedRevive_TotalProfile,
			ChangedLane_Run,
			SwappedCharacters_Run,
			SwappedCharacters_Session,
			SwappedCharacters_TotalDevice,
			SwappedCharacters_TotalProfile,
			UsedSprite_TotalProfile,
			UsedDurableSprite_TotalProfile,
			UsedConsumableSprite_TotalProfile,
			JumpedInTheAir_Run,
			JumpedObstacle_Run,
			JumpedEnemy_Run,
			UsedRoll_Run,
			RollDistance_Run,
			DroppedRings_Run,
			UsedSpring_Run,
			RankingEventPlayed_TotalProfile,
			GlobalEventPlayed_TotalProfile,
			OrbsCollected_Run,
			CollectedPowerup_Run,
			UsedDashpad_Run,
			EnteredHoop_Run,
			UsedEnerbeam_Run,
			EnerbeamDistance_Run,
			RailGrindDistance_Run,
			NearMiss_Run,
			Stages_Run,
			Sonic_Stages_Run,
			Tails_Stages_Run,
			Knuckles_Stages_Run,
			Amy_Stages_Run,
			Sticks_Stages_Run,
			Junctions_Run,
			PaidRevive_Stage,
			PaidRevive_Run,
			RSRSpentReviving_Stage,
			RSRSpentReviving_Run,
			FreeCharacterAbilityRevive_Stage,
			FreeCharacterAbilityRevive_Run,
			FreeSpriteRevive_Stage,
			FreeSpriteRevive_Run,
			FreeVIPRevive_Stage,
			FreeVIPRevive_Run,
			FreeVideoRevive_Stage,
			FreeVideoRevive_Run,
			MissionSkipped_TotalProfile,
			DistanceRun_Stage,
			RingsCollected_Stage,
			RingsBanked_Stage,
			RSRCollected_Stage,
			OrbsCollected_Stage,
			Deaths_Stage,
			UsedRevive_Stage,
			UsedDash_Stage,
			SmashedObjectsDuringDash_Stage,
			UsedEnerbeam_Stage,
			CollectedMagnet_Stage,
			CollectedMagnet_Run,
			CollectedShield_Stage,
			CollectedShield_Run,
			CollectedScoreDoubler_Stage,
			CollectedScoreDoubler_Run,
			RingsCollectedWithMagnet_Stage,
			DamageAvoidedDistance_Run,
			UsedEvolvedSprite_Run,
			NumSessions_TotalProfile,
			TimeGameOpen_Session,
			TimeGameOpen_TotalProfile,
			TimeRun_Session,
			HeadStartUsed_Run,
			HeadStartUsed_Stage,
			HeadStartUsed_TotalProfile,
			FinalDashUsed_Run,
			FinalDashUsed_Stage,
			FinalDashUsed_TotalProfile,
			RSRCollected_BetweenRevives,
			RingsBundleSmallCollected_Run,
			RingsBundleSmallCollected_Stage,
			RingsBundleSmallCollected_TotalProfile,
			RingsBundleBigCollected_Run,
			RingsBundleBigCollected_Stage,
			RingsBundleBigCollected_TotalProfile,
			RingsMissedAprox_Run,
			RingsMissedAprox_Stage,
			RingsMissedAprox_TotalProfile,
			RSRMissedAprox_Run,
			RSRMissedAprox_Stage,
			RSRMissedAprox_TotalProfile,
            RailGrindDistanceGround_Run,
            RailGrindDistanceRails_Run,
            FramesDrawnRunning_Run
		}

		/// <summary>
		/// Enum.GetNames lists names in value order, so index i of both arrays is the counter and
		/// name of (Stat)i.
		/// </summary>
		private long[] m_trackedStats = new long[System.Enum.GetNames(typeof(Stat)).Length];
		private string[] m_trackedStatsNames = System.Enum.GetNames(typeof(Stat));

		/// <summary>
		/// Maps a full Stat name back to its value; filled by BuildDictionary in Start and used for
		/// character lookups.
		/// </summary>
		private Dictionary<string, Stat> m_trackedStatsDictionary = new Dictionary<string, Stat>();

		/// <summary>
		/// For each GenericStat, the indexes of the unprefixed Stat counters it feeds whatever
		/// character is running.
		/// </summary>
		private List<int>[] m_statsPeriodDependencies = new List<int>[System.Enum.GetNames(typeof(GenericStat)).Length];
		/// <summary>
		/// Per GenericStat and character type, the indexes of that character's prefixed counters;
		/// the second dimension assumes CharacterDefines.Type values run from 0 upward.
		/// </summary>
		private List<int>[,] m_statsCharacterDependencies = new List<int>[System.Enum.GetNames(typeof(GenericStat)).Length, System.Enum.GetNames(typeof (CharacterDefines.Type)).Length];
		/// <summary>
		/// Indexes of the TotalProfile counters, the ones copied to and from the player state.
		/// </summary>
		private List<int> m_statsLinkedToPlayerState = new List<int>();


		public long GetStat(Stat stat)
		{
			return m_trackedStats[(int)stat];
		}

		/// <summary>
		/// Builds the prefixed name, so DistanceRun_Run for a character type named Sonic becomes
		/// Sonic_DistanceRun_Run; a stat with no such variant, like TimeRun_Run, makes the
		/// dictionary throw KeyNotFoundException, and before Start the dictionary is empty.
		/// </summary>
		public long GetStatForCharacter(Stat stat, CharacterDefines.Type characterType)
		{
			string characterName = System.Enum.GetName(typeof(CharacterDefines.Type), characterType);
			string statName = m_trackedStatsNames[(int)stat];

			string fullName = string.Format("{0}_{1}", characterName, statName);

			Stat newStat = m_trackedStatsDictionary[fullName];

			return m_trackedStats[(int)newStat];
		}

		/// <summary>
		/// Needs the tables from Start, since the lists are null before that. For example
		/// DistanceRun by 5 adds 5 to DistanceRun_Run, _Session, _TotalDevice, _TotalProfile and
		/// _Stage, and also to the current character's prefixed DistanceRun counters.
		/// </summary>
		public void IncreaseStatBy(GenericStat stat, long increment)
		{
			for (int i = 0; i < m_statsPeriodDependencies[(int)stat].Count; i++)
			{
				m_trackedStats[m_statsPeriodDependencies[(int)stat][i]] += increment;
			}

			// Without a team or current character only the unprefixed counters grow.
			if (Team.Instance != null && Team.Instance.CurrentCharacter != null)
			{
				int characterType = (int)Team.Instance.CurrentCharacterType;

				for (int i = 0; i < m_statsCharacterDependencies[(int)stat, characterType].Count; i++)
				{
					m_trackedStats[m_statsCharacterDependencies[(int)stat, characterType][i]] += increment;
				}
			}
		}

		public void ResetStat(Stat stat)
		{
			m_trackedStats[(int)stat] = 0;
		}

		/// <summary>
		/// Writes TotalProfile counters under their plain Stat names, the same keys
		/// GetValuesFromPlayerState reads back.
		/// </summary>
		public void WriteValuesToPlayerState(PlayerStateWriter writer)
		{
			for (int i = 0; i < m_statsLinkedToPlayerState.Count; i++)
			{
				int currentStat = m_statsLinkedToPlayerState[i];
				string statName = m_trackedStatsNames[currentStat];

				writer.PlayerState.SetStat(statName, m_trackedStats[currentStat]);
			}
		}

		public void ResetStatsPerRun()
		{
			for (int i = 0; i < m_trackedStats.Length; i++)
			{
				string statName = m_trackedStatsNames[i];

				if (statName.EndsWith(RunSuffix))
				{
					m_trackedStats[i] = 0;
				}
			}
		}

		/// <summary>
		/// InitializeLists must come first because it creates the lists the two dependency builders
		/// fill.
		/// </summary>
		void Start()
		{
			InitializeLists();
			GeneratePeriodDependencies();
			GenerateCharacterDependencies();
			GenerateListOfStateLinkedStats();
			BuildDictionary();

			HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this, HLEventDispatch.Priority.High);
			HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this, HLEventDispatch.Priority.Low);
			HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
			HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
			HLEventDispatch.RegisterInterest("StartRunning", this);
			HLEventDispatch.RegisterInterest("ExitTunnel", this);
			HLEventDispatch.RegisterInterest("OnRevive", this);
		}

        void Update()
		{

            // Because of floating point accuracy, only add when is larger than a millisecond
            m_pendingTime += Time.unscaledDeltaTime;
            // Example: 0.0257 s pending adds 25 ms and carries 0.0007 s to later frames.
            // unscaledDeltaTime keeps counting even when the time scale is zero.
            if (m_pendingTime > 0.001f)
            {
                long millisecondsAdded = Mathf.FloorToInt(m_pendingTime * 1000);
                IncreaseStatBy(GenericStat.TimeGameOpen, millisecondsAdded);
                m_pendingTime -= ((float)millisecondsAdded)/1000;
            }
        }

		/// <summary>
		/// Unity passes false on resume; only then, and only when Telemetry reports a new session,
		/// are session counters cleared.
		/// </summary>
		void OnApplicationPause(bool paused)
		{
			if (!paused)
			{
				if(!Telemetry.IsSameSession)
				{
					ResetStatsPerSession();
				}
			}
		}

		private void InitializeLists()
		{
			for (int i = 0; i < m_statsPeriodDependencies.Length; i++)
			{
				m_statsPeriodDependencies[i] = new List<int>();

				for (int j = 0; j < m_statsCharacterDependencies.GetLength(1); j++)
				{
					m_statsCharacterDependencies[i, j] = new List<int>();
				}
			}
		}

		private void GeneratePeriodDependencies()
		{
			for (int i = 0; i < m_statsPeriodDependencies.Length; i++)
			{
				string stat = System.Enum.GetName(typeof(GenericStat), i);

				for (int j = 0; j < m_trackedStats.Length; j++)
				{
					string statToCheck = m_trackedStatsNames[j];

					// The added underscore keeps RingsCollected from matching
					// RingsCollectedWithMagnet_Stage, the case-insensitive compare lets
					// MotobugDestroyed reach MotoBugDestroyed_Run, and character-prefixed names
					// never match because they start with the character name.
					if (statToCheck.StartsWith(stat + "_", System.StringComparison.OrdinalIgnoreCase))
					{
						m_statsPeriodDependencies[i].Add(j);
					}
				}
			}
		}

		private void GenerateCharacterDependencies()
		{
			for (int i = 0; i < m_statsPeriodDependencies.Length; i++)
			{
				string stat = System.Enum.GetName(typeof(GenericStat), i);

				for (int j = 0; j < m_trackedStats.Length; j++)
				{
					string statToCheck = m_trackedStatsNames[j];

					// Contains is case-sensitive and needs no underscore, so any name holding the
					// GenericStat text is considered, then kept only for the character whose enum
					// name plus an underscore starts it.
					if (statToCheck.Contains(stat))
					{
						for (int k = 0; k < m_statsCharacterDependencies.GetLength(1); k++)
						{
							// Index k must be a defined character type value for GetName to give
							// its name.
							string characterNameToCheck = System.Enum.GetName(typeof(CharacterDefines.Type), k) + "_";

							if (statToCheck.StartsWith(characterNameToCheck))
							{
								m_statsCharacterDependencies[i, k].Add(j);
							}
						}
					}
				}
			}
		}

		private void GenerateListOfStateLinkedStats()
		{
			for (int i = 0; i < m_trackedStats.Length; i++)
			{
				string statName = m_trackedStatsNames[i];

				if (statName.EndsWith(TotalProfileSuffix))
				{
					m_statsLinkedToPlayerState.Add(i);
				}
			}
		}

		private void BuildDictionary()
		{
			for (int i = 0; i < m_trackedStatsNames.Length; i++)
			{
				// Enum names are unique, so Add never meets a duplicate key.
				m_trackedStatsDictionary.Add(m_trackedStatsNames[i], (Stat)i);
			}
		}

		#region Event Handlers

		/// <summary>
		/// Each reset method clears counters by name suffix; TotalDevice and TotalProfile counters
		/// are never cleared by them.
		/// </summary>
		public void ResetStatsPerSession()
		{
			for (int i = 0; i < m_trackedStats.Length; i++)
			{
				string statName = m_trackedStatsNames[i];

				if (statName.EndsWith(SessionSuffix))
				{
					m_trackedStats[i] = 0;
				}
			}
		}

		private void ResetStatsPerStage()
		{
			for (int i = 0; i < m_trackedStats.Length; i++)
			{
				string statName = m_trackedStatsNames[i];

				if (statName.EndsWith(StageSuffix))
				{
					m_trackedStats[i] = 0;
				}
			}
		}

		private void ResetStatsBetweenRevives()
		{
			for (int i = 0; i < m_trackedStats.Length; i++)
			{
				string statName = m_trackedStatsNames[i];

				if (statName.EndsWith(BetweenRevivesSuffix))
				{
					m_trackedStats[i] = 0;
				}
			}
		}

		void Event_StartRunning()
		{
			// Resets come before the increments so Stages_Run ends at 1 for the new run instead of
			// being zeroed.
			ResetStatsPerStage();
			ResetStatsPerRun();
			ResetStatsBetweenRevives();

			PlayerStats.Instance.IncreaseStatBy(GenericStat.NumberOfRuns, 1);

			PlayerStats.Instance.IncreaseStatBy(GenericStat.Stages, 1);
		}

		void Event_ExitTunnel()
		{
			// A new stage clears only the _Stage counters; run totals carry on.
			ResetStatsPerStage();
		}

		void Event_OnRevive()
		{
			ResetStatsBetweenRevives();
		}

		void Event_OnPropertyStoreSave(HLPropertyList propertyList)
		{
			for (int i = 0; i < m_trackedStats.Length; i++)
			{
				string statName = m_trackedStatsNames[i];

				// Only TotalDevice counters are saved, each as a decimal string.
				if (statName.EndsWith(TotalDeviceSuffix))
				{
					propertyList.AddProperty<string>(SavePropertyPrefix + statName, m_trackedStats[i].ToString());
				}
			}
		}

		void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
		{
			for (int i = 0; i < m_trackedStats.Length; i++)
			{
				string statName = m_trackedStatsNames[i];

				// Every counter, including run, session and stage ones, is overwritten with what
				// AsLong returns for its key; the TotalProfile ones are then replaced from the
				// player state.
				m_trackedStats[i] = propertyList.AsLong(SavePropertyPrefix + statName);
			}

			GetValuesFromPlayerState();
		}

		void Event_PlayerStateLoadComplete(PlayerState state)
		{
			GetValuesFromPlayerState();
		}

		void Event_PlayerStateCreated(PlayerStateWriter writer)
		{
			GetValuesFromPlayerState();
		}

		/// <summary>
		/// A name missing from the player state sets its counter to 0, so a fresh profile starts
		/// its TotalProfile counters from zero instead of keeping earlier values.
		/// </summary>
		private void GetValuesFromPlayerState()
		{
			for (int i = 0; i < m_statsLinkedToPlayerState.Count; i++)
			{
				int currentStat = m_statsLinkedToPlayerState[i];

				if (PlayerState.Instance.Stats.ContainsKey(m_trackedStatsNames[currentStat]))
				{
					m_trackedStats[currentStat] = PlayerState.Instance.Stats[m_trackedStatsNames[currentStat]];
				}
				else
				{ 
					m_trackedStats[currentStat] = 0; 
				}
			}
		}

		#endregion
	}
}
