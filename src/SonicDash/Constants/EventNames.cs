/*
 * Holds the string keys that name game-wide events. Each constant's value is spelled exactly like
 * its name, so code that refers to an event by constant gets a compile error on a misspelt name
 * instead of a key that silently never matches. InboxManager, for example, passes
 * OnInboxMessagesFetched and OnInboxMessagesHasNewMessage to HLEventDispatch.RegisterInterest and
 * defines Event_-prefixed methods with the same names.
 */
namespace SonicDash.Constants
{
	/// <summary>
	/// Has only const strings, so each value is compiled into the code that reads it; changing a
	/// value means rebuilding that code along with this class.
	/// </summary>
	public class EventNames
	{
		public const string StartRunning = "StartRunning";
		public const string OnPropertyStoreSave = "OnPropertyStoreSave";
		public const string OnPropertyStoreLoad = "OnPropertyStoreLoad";
		public const string InitialGameLoadCompletePreGui = "InitialGameLoadCompletePreGui";
		public const string InitialGameLoadComplete = "InitialGameLoadComplete";
		public const string EndRunning = "EndRunning";
		public const string ResetRunning = "ResetRunning";
		public const string PlayerStateCreated = "PlayerStateCreated";
		public const string PlayerStateLoadComplete = "PlayerStateLoadComplete";
		public const string PlayersAgeSet = "PlayersAgeSet";
		public const string CutsceneFinished = "CutsceneFinished";
		public const string ResetToOrigin = "ResetToOrigin";
		public const string CharacterLoadingComplete = "CharacterLoadingComplete";
		public const string StartTeamSwap = "StartTeamSwap";
		public const string TeamSwapCharacterSelected = "TeamSwapCharacterSelected";
		public const string EndTeamSwap = "EndTeamSwap";
		public const string StartBankRings = "StartBankRings";
		public const string OnGamePause = "OnGamePause";
		public const string OnGameUnpause = "OnGameUnpause";
		public const string MenuSystemOpened = "MenuSystemOpened";
		public const string MenuSystemClosed = "MenuSystemClosed";
		public const string OnDashFilled = "OnDashFilled";
		public const string OnDashActivated = "OnDashActivated";
		public const string OnDashEnded = "OnDashEnded";
		public const string ChangeZone = "ChangeZone";
		public const string EnterTunnel = "EnterTunnel";
		public const string ExitTunnel = "ExitTunnel";
		public const string EventDefinitionsUpdated = "EventDefinitionsUpdated";
		public const string EventDataUpdated = "EventDataUpdated";
		public const string EventPlayerRankChanged = "EventPlayerRankChanged";
		public const string OnGroundSlam = "OnGroundSlam";
		/// <summary>
		/// InboxManager registers for this and the previous key in Start, and both of its handlers
		/// rebuild the remote inbox and then set IsUpdated.
		/// </summary>
		public const string OnInboxMessagesFetched = "OnInboxMessagesFetched";
		public const string OnInboxMessagesHasNewMessage = "OnInboxMessagesHasNewMessage";
		public const string OnMagnetActivated = "OnMagnetActivated";
		public const string OnMagnetEnded = "OnMagnetEnded";
		public const string OnMissionCompleted = "OnMissionCompleted";
		public const string ShowMissionCompleted = "ShowMissionCompleted";
		public const string OnEventCompleted = "OnEventCompleted";
		public const string ShowEventCompleted = "ShowEventCompleted";
		public const string OnSegmentSpawned = "OnSegmentSpawned";
		public const string OnEnerbeamSegmentSpawned = "OnEnerbeamSegmentSpawned";
		public const string OnPauseXP = "OnPauseXP";
		public const string OnRevive = "OnRevive";
		public const string OnPlayerDeath = "OnPlayerDeath";
		public const string OnUnlockCharacter = "OnUnlockCharacter";
		public const string OnUpgradeCharacter = "OnUpgradeCharacter";
		public const string OnUnlockSprite = "OnUnlockSprite";
		public const string OnEvolveSprite = "OnEvolveSprite";
		public const string OnIncreaseXPLevel = "OnIncreaseXPLevel";
		public const string OnEnemyAttacked = "OnEnemyAttacked";
	}
}
