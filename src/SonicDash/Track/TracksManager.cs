/*
 * Builds and maintains an endless runner's track: a main track plus optional rails and enerbeam
 * side tracks, each with its own Track and TrackGenerator indexed by (int)Track.Type. Each frame,
 * Update reads the current character's track, segment and piece. It then advances speed and
 * difficulty, raises tunnel enter and exit events, despawns segments behind the player, and ticks
 * the junction and ground-rails timers, which only set flags. The SpawnTrack coroutine builds the
 * opening window and then keeps generating segments ahead while m_spawning is true;
 * CreateNextSegment acts on those flags and decides from springs and power-ups whether a side
 * track starts. ChangeZone sets m_loading to pause generation and despawning while zone content is
 * swapped. PerformResetToOrigin moves every segment so the first main segment sits at the origin.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SonicDash.Events;
using SonicDash.Player;
using SonicDash.Templates;
using SonicDash.Utils;
using SonicDash.FTUE;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Objects;

namespace SonicDash.Track
{
	public class TracksManager : MonoBehaviour
	{
		/// <summary>
		/// Sentinel for no segment; the rail and enerbeam start fields in this class use the same
		/// -1 value directly.
		/// </summary>
		public const int		NoSegment = -1;

		/// <summary>
		/// Supplies the current speed and the progress level; difficulty is always the progress
		/// level plus one.
		/// </summary>
		public SpeedDescriptor m_speedDescriptor;
		/// <summary>
		/// Compared against the generation-point difficulty only in the debug auto-reset path of
		/// UpdateSpeedAndDifficulty.
		/// </summary>
		public static int		MaxDifficultyLevel = 10;

		/// <summary>
		/// When set, reaching MaxDifficultyLevel arms m_maxDifficultyResetTimer, and when it runs
		/// out, progress is reset so runs can cycle without input.
		/// </summary>
		public bool				m_debugAutoRunResetDiffAndAutoSelectChar = false;

		/// <summary>
		/// Shared vertical spacing value, exposed read-only through TrackLevelHeight.
		/// </summary>
		private static float	s_trackLevelHeight = 2.0f;

		public static float		TrackLevelHeight { get { return s_trackLevelHeight; } }

		/// <summary>
		/// Bounds, in seconds of non-tunnel running, for the uniform random delay chosen by
		/// CalculateTimeNextJunction.
		/// </summary>
		[SerializeField]
		private float			m_minTimeBeforeJuntcions;
		[SerializeField]
		private float			m_maxTimeBeforeJuntcions;
		/// <summary>
		/// Once m_numJunctionsBeforeForcedChange reaches this count, the next junction is
		/// restricted to ForkSplit sections.
		/// </summary>
		[SerializeField]
		private int				m_maxJunctionsBeforeForceChangeZone;
		/// <summary>
		/// Bounds, in seconds, for the random delay chosen by CalculateTimeNextGroundRails.
		/// </summary>
		[SerializeField]
		private float			m_minTimeBeforeGroundRails;
		[SerializeField]
		private float			m_maxTimeBeforeGroundRails;

		/// <summary>
		/// Generated after a fork whose taken lane leads to a tunnel; TryBuildScenic also skips
		/// scenic pieces for this section.
		/// </summary>
		[SerializeField]
		private TemplateSection	m_tunnelSection;
		/// <summary>
		/// Generated once at the start of each spawn, one CreateNextSegment call per template
		/// segment.
		/// </summary>
		[SerializeField]
		private TemplateSection m_startSection;
		[SerializeField]
		private TemplateSection m_FTUESection;
		[SerializeField]
		private TemplateSection m_junctionFTUESection;
		[SerializeField]
		private TemplateSection m_KnucklesTutorial;
		/// <summary>
		/// Fraction of the current segment the character must have covered
		/// (CurrentSegmentProgression) before the previous segment may despawn, a pending swap
		/// fires, or a fork is processed.
		/// </summary>
		[SerializeField]
		private float			m_segmentRatioToDespawnPrevious;

		[SerializeField]
		private ScenicGenerator	m_scenicGenerator;
		/// <summary>
		/// Indexed by (int)Track.Type; its size is the number of names in that enum.
		/// </summary>
		[SerializeField]
		private Track[]			m_tracks = new Track[Enum.GetNames(typeof(Track.Type)).Length];
		[SerializeField]
		private List<ScenicSegment>	m_scenicTrack = new List<ScenicSegment>();
		/// <summary>
		/// Target segment count per track type; for main it is the window kept ahead, for rails and
		/// enerbeam it caps how many exist at once.
		/// </summary>
		[SerializeField]
		private int[]			m_numSegmentsVisible = new int[Enum.GetNames(typeof(Track.Type)).Length];
		/// <summary>
		/// Passed to RemoveTunnelSegmentsUntil when the tunnel exit is generated.
		/// </summary>
		[SerializeField]
		private int				m_numSegmentsVisibleInTunnel = 4;
		/// <summary>
		/// During a tutorial, despawning waits until more than this many segments lie behind, and
		/// scenic retention grows by the same amount.
		/// </summary>
		[SerializeField]
		private int				m_numSegmentsVisibleExtraBehindDuringFTUE = 8;
		/// <summary>
		/// Added to the power-up's y position to lift the enerbeam track above the ground.
		/// </summary>
		[SerializeField]
		private float			m_enerbeamHeightAboveGround = 30.0f;
		/// <summary>
		/// The four safe-landing values are z distances from the end of a side track, used to clear
		/// placeables on the main track where the player lands.
		/// </summary>
		[SerializeField]
		private float			m_enerbeamSafeLandingBefore = 15.0f;
		[SerializeField]
		private float			m_enerbeamSafeLandingAfter = 45.0f;
		[SerializeField]
		private float			m_railsSafeLandingBefore = 15.0f;
		[SerializeField]
		private float			m_railsSafeLandingAfter = 45.0f;
		[SerializeField]
		private bool			m_debugQuickJunctions;
		[SerializeField]
		private float			m_timeAfterMaxDifficultyBeforeReset;
		/// <summary>
		/// Counts down only while the debug auto-reset is active and difficulty sits at
		/// MaxDifficultyLevel.
		/// </summary>
		private float			m_maxDifficultyResetTimer;

		[SerializeField]
		private TrackGenerator[]	m_trackGenerators = new TrackGenerator[Enum.GetNames(typeof(Track.Type)).Length];

		/// <summary>
		/// True for a track type once it was given an ordered section list; for main this disables
		/// junction and ground-rails injection, and the value is passed to each generator's Reset.
		/// This class only ever sets it to true.
		/// </summary>
		private bool[]				m_areTracksOrdered = new bool[Enum.GetNames(typeof(Track.Type)).Length];

		/// <summary>
		/// Both timers accumulate Time.deltaTime only while the character is off tunnel pieces; the
		/// matching m_timeNext values are absolute targets on the same clock.
		/// </summary>
		private double				m_junctionsTimer = 0;
		private double				m_timeNextJunction = 0;
		private double				m_groundRailsTimer = 0f;
		private double				m_timeNextGroundRails = 0f;

		/// <summary>
		/// Counts junctions generated since the last ForkSplit; reset when a ForkSplit is chosen.
		/// </summary>
		private int					m_numJunctionsBeforeForcedChange = 0;
		private bool				m_isNextJunctionForced = false;
		/// <summary>
		/// Set by UpdateJunctionTimer and held until PrepareGenerationForJunction consumes it on
		/// the next main segment.
		/// </summary>
		private bool				m_isNextSectiontJunction = false;
		/// <summary>
		/// True from a fork that leads to a tunnel until GenerateTunnelExit; it blocks new junction
		/// and ground-rails requests.
		/// </summary>
		private bool				m_isNextSectionTunnel = false;
		private bool				m_isNextSectionGroundRails = false;
		private bool				m_previousSegmentWasTunnel = false;
		/// <summary>
		/// Set on StartRunning; Update does nothing while false.
		/// </summary>
		private bool				m_running = false;
		/// <summary>
		/// True while ChangeZone runs; it stops despawning and the generation pass inside
		/// SpawnTrack.
		/// </summary>
		private bool				m_loading = false;
		/// <summary>
		/// Keeps the SpawnTrack loop alive; clearing it (EndRunning or ResetTrackForFTUE) lets the
		/// coroutine finish.
		/// </summary>
		private bool				m_spawning = false;
		/// <summary>
		/// True while one generation pass is running, so ChangeZone can wait for it to finish
		/// before unloading.
		/// </summary>
		private bool				m_generatingTrack = false;
		private bool				m_FTUEResetRequested = false;
		/// <summary>
		/// Set when a junction is prepared; SpawnTrack performs the reset only once
		/// IsSafeToPerformReset allows it.
		/// </summary>
		private bool				m_resetToOriginPending = false;
		/// <summary>
		/// Main segment number at or after which the next scenic piece is built.
		/// </summary>
		private int					m_nextScenicNeededSegmentNumber = 0;
		/// <summary>
		/// Segment number of the last fork handled, so each fork is processed once even though the
		/// check runs every frame.
		/// </summary>
		private int					m_lastForkProcesedSegmentNumber = -1;

		public  bool				IsRunning { get { return m_running; } }
		public	bool				IsLoading { get { return m_loading; } }
		public bool				IsGenerating { get { return m_generatingTrack; } }
		/// <summary>
		/// Becomes true once SpawnTrack has built the opening window of main track; cleared on load
		/// complete and on reset.
		/// </summary>
		public bool				IsReadyForRun { get; private set; }

		// Track pieces info these are updated every frame
		private Track.Type			m_currentTrackType = Track.Type.Invalid;
		/// <summary>
		/// Refreshed in Update only after UpdateSpeedAndDifficulty, so that method sees last
		/// frame's piece and segment.
		/// </summary>
		private Track				m_currentTrack;
		private TrackSegment		m_currentSegment;
		private TrackPiece			m_currentPiece;
		private TrackPiece.Lane?	m_currentLane;
		private TrackSegment		m_previousSegment;

		// Rail track control
		private int					m_railTrackStartAtMainTrackSegment	= -1;
		/// <summary>
		/// Number of rail segments to generate, taken from the spring that launched them.
		/// </summary>
		private int					m_railTrackToSpawn					= -1;
		private bool				m_railTrackCompleted				= false;
		/// <summary>
		/// Start plus length; a new enerbeam is only allowed on main segments past this number.
		/// </summary>
		private int					m_railTrackAproxEndsAtMainTrackSegment = -1;

		// Enerbeam control
		private int					m_enerbeamTrackToSpawn				= -1;
		/// <summary>
		/// Set once the enerbeam track has produced all m_enerbeamTrackToSpawn segments.
		/// </summary>
		private bool				m_enerbeamTrackCompleted			= false;
		private int					m_enerbeamTrackStartAtMainTrackSegment = -1;
		private int					m_enerbeamTrackAproxEndAtMainTrackSegment = -1;
		/// <summary>
		/// Enerbeams spawned this run; the first resets the enerbeam generator, later ones only
		/// start a new section.
		/// </summary>
		private int					m_enerbeamCount						= 0;

		private bool				m_isCharacterSwapPending			= false; // When a character swap is pending this is set to true until we enter the tunel

		/// <summary>
		/// When true, SpawnTrack skips the start and tutorial sections and the speed descriptor's
		/// m_overrideLevel is applied each frame.
		/// </summary>
		public static bool GeneratingFromEditor { get; set; }

		/// <summary>
		/// Assigned in Start, so it is null until this component's Start has run.
		/// </summary>
		public static TracksManager Instance { get; private set; }

		public Track GetTrack(Track.Type trackType) { return m_tracks[(int)trackType]; }
		/// <summary>
		/// Returns the rotation of the generator's transform, not of the Track object.
		/// </summary>
		public Quaternion GetTrackRotation(Track.Type trackType) { var trackTransform = m_trackGenerators[(int)trackType].transform; return trackTransform.rotation; }

		/// <summary>
		/// With no enerbeam active, a rail is allowed only when no rail is active; otherwise it
		/// waits until the next main segment is past the enerbeam's span. Example: enerbeam start
		/// 20, length 5; the last main segment number must reach 25, since 25 + 1 &gt; 25.
		/// </summary>
		public bool CanSpawnRail() { return (m_enerbeamTrackStartAtMainTrackSegment == -1) ? (m_railTrackStartAtMainTrackSegment == -1) : ((m_tracks[(int)Track.Type.Main].GetLastSegment().SegmentNumber + 1) > (m_enerbeamTrackStartAtMainTrackSegment + m_enerbeamTrackToSpawn)); }
		/// <summary>
		/// Mirror of CanSpawnRail with the roles of rails and enerbeam swapped.
		/// </summary>
		public bool CanSpawnEnerbeam() { return (m_railTrackStartAtMainTrackSegment == -1) ? (m_enerbeamTrackStartAtMainTrackSegment == -1) : ((m_tracks[(int)Track.Type.Main].GetLastSegment().SegmentNumber + 1) > (m_railTrackStartAtMainTrackSegment + m_railTrackToSpawn)); }

		/// <summary>
		/// Junction templates start loading here; m_forkSections stays null until LoadTemplates
		/// completes.
		/// </summary>
		private void Awake()
		{
			StartCoroutine(LoadTemplates());
		}

		/// <summary>
		/// Last difficulty sent to TrackGenerator.ChangeDifficulty; it always holds a whole number,
		/// starting at 1.
		/// </summary>
		private float m_pendingDifficulty = 1.0f;

		/// <summary>
		/// Switches one generator to play the given sections in order and marks that track type as
		/// ordered, which stops junction and ground-rails injection on main.
		/// </summary>
		public void	SetOrderedGameplayForTrack(Track.Type trackType, TemplateSection[] sections, bool forceNow, bool resetToBeginning)
		{
			TrackGenerator trackGenerator = m_trackGenerators[(int)trackType];

			trackGenerator.SetGenerationToOrdered( sections, forceNow, resetToBeginning );

			m_areTracksOrdered[(int)trackType] = true;
		}

		/// <summary>
		/// Estimates how far ahead in progress time the generation point lies: (end z of the newest
		/// segment on track index 0 minus the character's z) divided by speed. Example: end 300,
		/// character at 180, speed 40 gives 3. It returns 0 when speed is zero or the track has no
		/// segments.
		/// </summary>
		public float	GuesstimateExtraProgressAtGenerationPoint()
		{
			float fExtraProgress = 0.0f;		// Defaults to zero in the event of an error

			// Check effective speed is defined
			float effSpeed = m_speedDescriptor.GetSpeed();
			if (effSpeed != 0.0f &&
				m_tracks[0].m_segments.Count > 0)	// Also check the first segment of the track exists!
			{
				// Distance of currently generated segments
				float fSegmentsEnd = m_tracks[0].m_segments[ m_tracks[0].m_segments.Count-1 ].EndPoints[1].Location.z;

				// Current distance of character
				float fCharacterPosition = Team.Instance.CurrentCharacter.CurrentPosition.z;

				// Progress that exists between the last generated segment and the character
				fExtraProgress = (fSegmentsEnd - fCharacterPosition) / effSpeed;
			}

			return fExtraProgress;
		}

		/// <summary>
		/// Difficulty where the character is now; progress level 0 maps to difficulty 1.
		/// </summary>
		public int		GetDifficultyAtCharacterPoint()
		{
			float progress;
			return 1 + m_speedDescriptor.GetProgressLevel(out progress);		// Level system starts at zero, difficulty equivalent starts at 1
		}

		/// <summary>
		/// Difficulty the speed descriptor predicts once the character reaches the end of the
		/// generated track, using the estimate above as extra progress.
		/// </summary>
		public int		GetDifficultyAtNextNegmentGenerationPoint()
		{
			float		fProgress;
			float		extraProgress = GuesstimateExtraProgressAtGenerationPoint();

			return 1 + m_speedDescriptor.GetProgressLevelWithExtraProgress(extraProgress, out fProgress);		// Level system starts at zero, difficulty equivalent starts at 1
		}

		/// <summary>
		/// Queues either the m_KnucklesTutorial section or the generator's own tunnel exit. It then
		/// clears the pending-tunnel flag so timers may raise new requests, and trims tunnel
		/// segments around the player's segment.
		/// </summary>
		public void GenerateTunnelExit(TrackSegment playerSegment, bool useKnucklesTutorial)
		{
			if (useKnucklesTutorial)
			{
				//Tutorial for Knuckles
				m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific(m_KnucklesTutorial, 1, false, true, true);

				MonoSingleton<FTUEManager>.Instance.SetKnucklesTutorialActive();
			}
			else
			{
				m_trackGenerators[(int)Track.Type.Main].GenerateTunnelExit();
			}

			m_isNextSectionTunnel = false;

			m_tracks[(int)Track.Type.Main].RemoveTunnelSegmentsUntil( m_numSegmentsVisibleInTunnel, playerSegment );
		}

		/// <summary>
		/// Registers for the game events at highest priority, except ChangeZone, and seeds both
		/// timers from zero.
		/// </summary>
		private void Start()
		{
			Instance = this;

			HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this, HLEventDispatch.Priority.Highest);
			HLEventDispatch.RegisterInterest("StartRunning", this, HLEventDispatch.Priority.Highest);
			HLEventDispatch.RegisterInterest("ResetRunning", this, HLEventDispatch.Priority.Highest);
			HLEventDispatch.RegisterInterest("EndRunning", this, HLEventDispatch.Priority.Highest);
			HLEventDispatch.RegisterInterest("ChangeZone", this);

			m_timeNextJunction = CalculateTimeNextJunction(0);
			m_timeNextGroundRails = CalculateTimeNextGroundRails(0);
		}

		private TemplateSection[]	m_forkSections;

		/// <summary>
		/// Loads every junction template from the bundle into m_forkSections;
		/// SelectRandomJunctionIndex reads that array, so junction generation depends on this
		/// coroutine having finished.
		/// </summary>
		private IEnumerator LoadTemplates()
		{
			List<TemplateSection> sections = new List<TemplateSection>();

			String assetBundleName = "TrackTemplatesJunctions";
			String localPath = "Assets/Dash Assets/Prefabs/Track/SectionTemplates/Junctions";

			yield return StartCoroutine(AssetManager.LoadAllAssetsWithComponent<TemplateSection>(assetBundleName, localPath, sections, AssetManager.Flags.BundleAsset | AssetManager.Flags.KeepLoaded));

			m_forkSections = sections.ToArray();
		}

		/// <summary>
		/// Returns early unless running with a living current character; if the character has no
		/// segment or piece, only speed and difficulty are updated that frame.
		/// </summary>
		private void Update()
		{
			if (!m_running)
				return;

			Character	currentCharacter = Team.Instance.CurrentCharacter;
			if (currentCharacter == null)
				return;

			if (currentCharacter.MainTrackMovementController.IsDeadState)
				return;

			UpdateSpeedAndDifficulty();

			// The tracking fields are refreshed here, after UpdateSpeedAndDifficulty has used the
			// previous frame's values.
			m_currentTrack = currentCharacter.CurrentTrack;
			m_currentSegment = currentCharacter.CurrentSegment;
			m_currentPiece = currentCharacter.CurrentPiece;

			if (m_currentSegment == null || m_currentPiece == null)
				return;

			m_currentTrackType = m_currentTrack.TrackType;
			m_currentLane = currentCharacter.CurrentLane;

			// Tunnel events come first so the tunnel flag is current; despawning then runs before
			// the timers that may request new sections.
			UpdateTunnelEnterAndExit();
			UpdateDespawning();
			UpdateCharacterSwap();
			UpdateJunctionTimer();
			UpdateGroundRailsTimer();
		}

		/// <summary>
		/// Advances progress by frame time only off tunnel pieces, off Energy segments and while
		/// not dashing. It then pushes any change in predicted difficulty to the generators.
		/// </summary>
		private void UpdateSpeedAndDifficulty()
		{
			// Progress speed if we are not dashing nor in the tunnel:
			if (m_currentPiece != null
			&& m_currentSegment != null
			&& m_currentPiece.PieceType != TrackPiece.Type.Tunnel
			&& m_currentSegment.SegmentType != TrackSegment.Type.Energy
			&& !MonoSingleton<Dashing>.Instance.IsDashing)
			{
				// Progress only grows once the gameplay tutorial is complete or being replayed,
				// and once the junction tutorial is done when more than one character is pending.
				if ((MonoSingleton<FTUEManager>.Instance.GameplayTutorialComplete() || MonoSingleton<FTUEManager>.Instance.GetIsReplayingTutorial())
				&&  (MonoSingleton<CharacterLoader>.Instance.PendingTeamSize() <= 1 || MonoSingleton<FTUEManager>.Instance.JunctionTutorialComplete()))
				{
					m_speedDescriptor.IncreaseProgress( Time.deltaTime );
				}
			}

			// Editor generation can pin progress to a fixed level; a negative m_overrideLevel
			// disables this.
			if (GeneratingFromEditor && m_speedDescriptor.m_overrideLevel >= 0)
			{
				m_speedDescriptor.SetProgressToLevel( m_speedDescriptor.m_overrideLevel, false );
			}

			// Test against the difficulty level *at the point where we are now generating new track*
			int extraProgressDifficulty = GetDifficultyAtNextNegmentGenerationPoint();
			if (extraProgressDifficulty != m_pendingDifficulty)
			{
				if (m_debugAutoRunResetDiffAndAutoSelectChar && extraProgressDifficulty == MaxDifficultyLevel)
				{
					// We have reached max diff, use a timer to start a reset
					m_maxDifficultyResetTimer = m_timeAfterMaxDifficultyBeforeReset;
				}

				m_pendingDifficulty = extraProgressDifficulty;

				TrackGenerator.ChangeDifficulty((int)m_pendingDifficulty);
			}
			else if (m_debugAutoRunResetDiffAndAutoSelectChar)
			{
				if (extraProgressDifficulty == MaxDifficultyLevel)
				{
					// Only counts down while difficulty stays at MaxDifficultyLevel; the timer was
					// armed on the frame that level was first reached.
					m_maxDifficultyResetTimer -= Time.deltaTime;
					if (m_maxDifficultyResetTimer < 0.0f)
					{
						m_maxDifficultyResetTimer = 0.0f;

						// Reset progress
						m_speedDescriptor.ResetProgress();
					}
				}
			}
		}

		/// <summary>
		/// Raises EnterTunnel or ExitTunnel when the segment changes and its tunnel state flips.
		/// The first segment after a reset has no previous segment, so it is only recorded and
		/// raises no event.
		/// </summary>
		private void UpdateTunnelEnterAndExit()
		{
			bool isCurrentSegmentTunnel = false;

			if (m_previousSegment != m_currentSegment)
			{
				if ((m_previousSegment != null) && (m_currentSegment != null))
				{
					isCurrentSegmentTunnel = (m_currentSegment.SegmentType == TrackSegment.Type.Tunnel);
					if ((m_previousSegmentWasTunnel == false) && (isCurrentSegmentTunnel == true))
					{
						HLEventDispatch.GenerateEvent("EnterTunnel");
					}
					else if ((m_previousSegmentWasTunnel == true) && (isCurrentSegmentTunnel == false))
					{
						HLEventDispatch.GenerateEvent("ExitTunnel");
					}

					m_previousSegmentWasTunnel = isCurrentSegmentTunnel;
				}

				m_previousSegment = m_currentSegment;
			}
		}

		/// <summary>
		/// Despawning needs all of these: not loading, not on the first segment of the current
		/// track, far enough into the segment, and, during a tutorial, more than the extra-behind
		/// count of main segments already passed.
		/// </summary>
		private bool CanDespawn()
		{
			if ( m_loading )
				return false;

			// m_tracks is indexed with the current track type, so on rails this compares against
			// the first rails segment.
			if (m_currentSegment == m_tracks[(int)m_currentTrackType].m_segments[ 0 ])
				return false;

			if (Team.Instance.CurrentCharacter.CurrentSegmentProgression < m_segmentRatioToDespawnPrevious)
				return false;

			if ( MonoSingleton<FTUEManager>.Instance.TutorialInProgress() && NumberOfSegmentsBehindOnMainTrack( m_currentSegment ) <= m_numSegmentsVisibleExtraBehindDuringFTUE )
				return false;

			return true;
		}

		/// <summary>
		/// Rail segments may go once the character is on the rails, or back on main past the
		/// segment where the rails began.
		/// </summary>
		private bool CanDespawnRails()
		{
			if (m_currentTrackType == Track.Type.Rails)
				return true;

			if (m_railTrackStartAtMainTrackSegment > -1 && m_currentTrackType == Track.Type.Main && m_currentSegment.SegmentNumber > m_railTrackStartAtMainTrackSegment)
				return true;

			return false;
		}

		private bool CanDespawnEnerbeam()
		{
			if (m_currentTrackType == Track.Type.Enerbeam)
				return true;

			if (m_enerbeamTrackStartAtMainTrackSegment > -1 && m_currentTrackType == Track.Type.Main && m_currentSegment.SegmentNumber > m_enerbeamTrackStartAtMainTrackSegment)
				return true;

			return false;
		}

		/// <summary>
		/// Removes at most the first segment of each track per frame. When a side track has no
		/// segments left, its start and end markers return to -1 so a new one may spawn.
		/// </summary>
		private void UpdateDespawning()
		{
			if (CanDespawn())
			{
				if (CanDespawnRails())
				{
					if (m_tracks[(int)Track.Type.Rails].m_segments.Count > 0)
						m_trackGenerators[(int)Track.Type.Rails].DespawnFirstSegment();
					else
					{
						m_railTrackStartAtMainTrackSegment = -1;
						m_railTrackAproxEndsAtMainTrackSegment = -1;
					}
				}

				if (CanDespawnEnerbeam())
				{
					if (m_currentTrackType == Track.Type.Main)
					{
						// Main track reset, cap the enerbeam track to whatever length remains
						m_enerbeamTrackToSpawn		= Math.Min(m_enerbeamTrackToSpawn, m_tracks[(int)Track.Type.Enerbeam].TrackLength);
						m_enerbeamTrackCompleted	= false;
					}

					if (m_tracks[(int)Track.Type.Enerbeam].m_segments.Count > 0)
						m_trackGenerators[(int)Track.Type.Enerbeam].DespawnFirstSegment();
					else
					{
						m_enerbeamTrackStartAtMainTrackSegment = -1;
						m_enerbeamTrackAproxEndAtMainTrackSegment = -1;
					}
				}

				// Main always loses its first segment once CanDespawn passes, regardless of side
				// tracks.
				m_trackGenerators[(int)Track.Type.Main].DespawnFirstSegment();
			}
		}

		/// <summary>
		/// The swap requested at a tunnel fork fires once the character is on a tunnel piece and
		/// past the despawn ratio, then the request is cleared.
		/// </summary>
		private void UpdateCharacterSwap()
		{
			Character currentCharacter = Team.Instance.CurrentCharacter;
			if (m_isCharacterSwapPending
			&&	currentCharacter.CurrentPiece != null
			&&	currentCharacter.CurrentPiece.PieceType == TrackPiece.Type.Tunnel
			&&	currentCharacter.CurrentSegmentProgression >= m_segmentRatioToDespawnPrevious)
			{
				HLEventDispatch.GenerateEvent("StartTeamSwap");

				m_isCharacterSwapPending = false;
			}
		}

		/// <summary>
		/// Inside a tunnel the target is re-rolled from the current timer every frame, so the full
		/// delay starts over after the tunnel. Example: timer 12 and range 20 to 30 gives a next
		/// junction between 32 and 42.
		/// </summary>
		private void UpdateJunctionTimer()
		{
			if (m_currentPiece.PieceType == TrackPiece.Type.Tunnel)
				m_timeNextJunction = CalculateTimeNextJunction(m_junctionsTimer);
			else
				m_junctionsTimer += Time.deltaTime;

			// No junction is requested while a tunnel is pending; once set, the flag stays until
			// the next main segment consumes it.
			if (m_junctionsTimer >= m_timeNextJunction && !m_isNextSectionTunnel)
			{
				// Marks this junction as forced and restarts the count.
				if (m_numJunctionsBeforeForcedChange >= m_maxJunctionsBeforeForceChangeZone)
				{
					m_isNextJunctionForced = true;
					m_numJunctionsBeforeForcedChange = 0;
				}

				m_isNextSectiontJunction = true;
			}
		}

		/// <summary>
		/// Mirrors the junction timer; a tunnel also cancels any pending ground-rails request.
		/// </summary>
		private void UpdateGroundRailsTimer()
		{
			if (m_currentPiece.PieceType != TrackPiece.Type.Tunnel)
			{
				m_groundRailsTimer += Time.deltaTime;
			}
			else
			{
				m_isNextSectionGroundRails = false;
				m_timeNextGroundRails = CalculateTimeNextGroundRails(m_groundRailsTimer);
			}

			// A ground-rails request is only raised when neither a tunnel nor a junction is
			// pending.
			if (m_groundRailsTimer >= m_timeNextGroundRails && !m_isNextSectionTunnel && !m_isNextSectiontJunction && !m_isNextSectiontJunction)
				m_isNextSectionGroundRails = true;
		}

		private bool GeneratorsAreReady()
		{
			for ( int i = 0; i < m_trackGenerators.Length; i ++ )
			{
				if ( !m_trackGenerators[i].IsLoaded )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Waits for every generator and the track resources, resets the generators, then builds
		/// the start section, queues any tutorial and fills the visible window. After that it loops
		/// once per frame, extending main and side tracks until m_spawning is cleared.
		/// </summary>
		private IEnumerator SpawnTrack()
		{
			m_spawning = true;
			
			while ( !GeneratorsAreReady() )
			{
				yield return null;
			}
			
			while ( !TrackResourcesManager.IsLoaded )
			{
				yield return null;
			}

			for ( int i = 0; i < m_trackGenerators.Length; i ++ )
			{
				if ( !m_trackGenerators[i].IsLoaded )
				{
					yield return null;
				}

				// Each generator is reset in its ordered or random mode, according to
				// m_areTracksOrdered.
				m_trackGenerators[i].Reset( m_areTracksOrdered[i] );
			}

			if (!GeneratingFromEditor)
			{
				m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific(m_startSection, 1, true, true, true);
				// One segment is created per template segment, so the whole start section exists
				// before any tutorial section is queued.
				for (int i = 0; i < m_startSection.m_templateSegments.Length; ++i)
					yield return StartCoroutine (CreateNextSegment (Track.Type.Main, TrackPiece.Lane.Middle));

				// The tutorial section is queued here and produced by the following
				// CreateNextSegment calls.
				if (!MonoSingleton<FTUEManager>.Instance.GameplayTutorialComplete() || MonoSingleton<FTUEManager>.Instance.GetIsReplayingTutorial())
				{
					//Tutorial for Sonic
					m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific(m_FTUESection, 1, true, true, true);
				}				
				else if (MonoSingleton<CharacterLoader>.Instance.GetCharacterToLoad(1) == CharacterDefines.Type.Knuckles && !MonoSingleton<FTUEManager>.Instance.KnucklesTutorialComplete())
				{
					//Tutorial for Knuckles
					m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific(m_KnucklesTutorial, 1, true, true, true);

					MonoSingleton<FTUEManager>.Instance.SetKnucklesTutorialActive();
				}
			}

			// Starts at 1, adding one less than the visible count; for example, a three-segment
			// start section with 8 visible gives 3 + 7 = 10 segments.
			for (int i = 1; i < m_numSegmentsVisible[(int)Track.Type.Main]; ++i)
				yield return StartCoroutine (CreateNextSegment (Track.Type.Main, TrackPiece.Lane.Middle));

			yield return null;

			IsReadyForRun = true;

			while (m_spawning)
			{
				// The reset waits until side tracks are empty and the character is not jumping,
				// falling or changing lanes, and runs at end of frame.
				if (m_resetToOriginPending
				&&	IsSafeToPerformReset())
				{
					yield return new WaitForEndOfFrame();

					PerformResetToOrigin();
				}

				if (m_loading == false)
				{
					m_generatingTrack = true;

					int requiredVisibleSegments = m_numSegmentsVisible[(int)Track.Type.Main];
					// During a tutorial, segments behind the player are kept, so only segments
					// from the current one forward count. Example: 12 segments with the current at
					// index 5 counts 7.
					int actualSegments = MonoSingleton<FTUEManager>.Instance.TutorialInProgress() ? NumberOfSegmentsAheadOnMainTrack( m_currentSegment ) : m_tracks[(int)Track.Type.Main].m_segments.Count;

					// At most one main segment is added per loop pass, so a shortage is filled
					// over several frames.
					if (actualSegments < requiredVisibleSegments)
					{
						yield return StartCoroutine (CreateNextSegment (Track.Type.Main, TrackPiece.Lane.Middle));

						// TrackLength reaching the requested length marks the rail run complete.
						if (m_tracks[(int)Track.Type.Rails].TrackLength == m_railTrackToSpawn)
							m_railTrackCompleted = true;

						// While the player is still on a finished rail, placeables on the newest
						// main segment around the rail's end z are cleared so the landing spot is
						// free.
						if (m_currentTrack != null && m_currentTrack.TrackType == Track.Type.Rails && m_railTrackCompleted)
						{
							Track mainTrack = m_tracks[(int)Track.Type.Main];
							Track railsTrack = m_tracks[(int)Track.Type.Rails];
							int mainLength = mainTrack.m_segments.Count;
							int railsLength = railsTrack.m_segments.Count;

							Vector3 position = new Vector3(0f, 0f, railsTrack.m_segments[railsLength - 1].EndPoints[1].Location.z);
							mainTrack.BanishPlaceablesAround(mainTrack.m_segments[mainLength - 1], position, m_railsSafeLandingAfter, true, false);
							mainTrack.BanishPlaceablesAround(mainTrack.m_segments[mainLength - 1], position, m_railsSafeLandingBefore, false, true);
						}

						if (m_tracks[(int)Track.Type.Enerbeam].TrackLength == m_enerbeamTrackToSpawn)
							m_enerbeamTrackCompleted = true;

						if (m_currentTrack != null && m_currentTrack.TrackType == Track.Type.Enerbeam && m_enerbeamTrackCompleted)
						{
							Track mainTrack = m_tracks[(int)Track.Type.Main];
							Track beamTrack = m_tracks[(int)Track.Type.Enerbeam];
							int mainLength = mainTrack.m_segments.Count;
							int beamLength = beamTrack.m_segments.Count;

							Vector3 position = new Vector3(0f, 0f, beamTrack.m_segments[beamLength - 1].EndPoints[1].Location.z);
							mainTrack.BanishPlaceablesAround(mainTrack.m_segments[mainLength - 1], position, m_enerbeamSafeLandingAfter, true, false);
							mainTrack.BanishPlaceablesAround(mainTrack.m_segments[mainLength - 1], position, m_enerbeamSafeLandingBefore, false, true);
						}

						// New segments created during a dash get the same hidden-object treatment
						// as those already on the track.
						if (MonoSingleton<Dashing>.Instance.IsDashing)
							m_tracks[(int)Track.Type.Main].HideObjectsWhenDashing(false);
					}

					// Rails grow only while a rail is active (start above 0), fewer than its
					// visible cap exist, and the requested length is not yet reached.
					if (m_tracks[(int)Track.Type.Rails].m_segments.Count < m_numSegmentsVisible[(int)Track.Type.Rails] && m_railTrackStartAtMainTrackSegment > 0 && m_tracks[(int)Track.Type.Rails].TrackLength < m_railTrackToSpawn)
						yield return StartCoroutine(CreateNextSegment(Track.Type.Rails, TrackPiece.Lane.Middle));

					if (m_tracks[(int)Track.Type.Enerbeam].m_segments.Count < m_numSegmentsVisible[(int)Track.Type.Enerbeam] && m_enerbeamTrackStartAtMainTrackSegment > 0 && m_tracks[(int)Track.Type.Enerbeam].TrackLength < m_enerbeamTrackToSpawn)
						yield return StartCoroutine(CreateNextSegment(Track.Type.Enerbeam, TrackPiece.Lane.Middle));

					yield return StartCoroutine (HandleTunnelSpawning ());

					m_generatingTrack = false;
				}

				yield return null;
			}

			// Reached only after the loop ends; a tutorial reset request turns into a full
			// ResetRunning here.
			if (m_FTUEResetRequested)
			{
				HLEventDispatch.GenerateEvent("ResetRunning");
				m_FTUEResetRequested = false;
			}
		}

		/// <summary>
		/// Handles each fork once the character is past the despawn ratio. If the character's lane
		/// on that fork leads to a tunnel, everything ahead is replaced by the tunnel section, and
		/// a character swap is scheduled.
		/// </summary>
		private IEnumerator HandleTunnelSpawning()
		{
			if (m_currentSegment == null)
				yield break;

			// Wait for segment to be processed
			if (m_currentSegment.IsFork() && m_lastForkProcesedSegmentNumber != m_currentSegment.SegmentNumber && Team.Instance.CurrentCharacter.CurrentSegmentProgression >= m_segmentRatioToDespawnPrevious)
			{
				MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.Junctions, 1);

				TrackPiece.Lane forkLane = TrackPiece.Lane.Middle;

				// Prevent spawning a ground tunnel on top of a junction entrance
				switch( m_currentPiece.PieceLane )
				{
					case TrackPiece.Lane.Left:
						if( m_currentSegment.SegmentType == TrackSegment.Type.ForkLeft ||
							m_currentSegment.SegmentType == TrackSegment.Type.ForkSplit ||
							m_currentSegment.SegmentType == TrackSegment.Type.Fork3 )
						{
							forkLane = TrackPiece.Lane.Left;
							Team.Instance.CurrentCharacter.TrackRunner.SetToMiddleLaneOnNextSegment = true;
							break;
						}
						break;
					
					case TrackPiece.Lane.Middle:
						break;
					
					case TrackPiece.Lane.Right:
						if( m_currentSegment.SegmentType == TrackSegment.Type.ForkRight ||
							m_currentSegment.SegmentType == TrackSegment.Type.ForkSplit ||
							m_currentSegment.SegmentType == TrackSegment.Type.Fork3 )
						{
							forkLane = TrackPiece.Lane.Right;
							Team.Instance.CurrentCharacter.TrackRunner.SetToMiddleLaneOnNextSegment = true;
							break;
						}
						break;
				}

				int nextPieceIndex = m_tracks[(int)Track.Type.Main].m_segments.IndexOf( m_currentSegment ) + 1;

				// Check if the current piece is supposed to go to tunnel
				if( m_currentSegment.GoingToTunnel[ (int)m_currentLane.Value ] &&
						( m_currentLane != TrackPiece.Lane.Middle ) )
				{
					m_isNextSectionTunnel = true;

					m_isCharacterSwapPending = true;

					// Generate tunnel
					m_isNextSectionGroundRails = false;
					m_timeNextGroundRails = CalculateTimeNextGroundRails(m_groundRailsTimer);

					// All segments after the current one are despawned, so the tunnel section
					// attaches directly to the fork.
					RemoveSegmentsFromTrack( Track.Type.Main, nextPieceIndex );

					m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific(m_tunnelSection, 0, true, true, true);
					Pair<TemplateSection, TemplateSegment> generatedPair = new Pair<TemplateSection, TemplateSegment>();
					yield return StartCoroutine( m_trackGenerators[(int)Track.Type.Main].GenerateNextSegment( forkLane, generatedPair, false ) );

					// The runner must find its next spline again because the segments it was
					// heading to were just replaced.
					Team.Instance.CurrentCharacter.TrackRunner.FindNextSpline(m_currentTrack);

					HLEventDispatch.GenerateEvent("StartBankRings");
				}

				// Recorded whether or not a tunnel was generated, so the same fork is not
				// processed on later frames.
				m_lastForkProcesedSegmentNumber = m_currentSegment.SegmentNumber;
			}		
		}

		/// <summary>
		/// Counts the segment and everything after it; returns 0 if the segment is not on the main
		/// track.
		/// </summary>
		private int NumberOfSegmentsAheadOnMainTrack( TrackSegment segment )
		{
			List<TrackSegment> segments = m_tracks[(int)Track.Type.Main].m_segments;

			for ( int i = 0; i < segments.Count; i ++ )
			{
				if ( segments[i] == segment )
				{
					return segments.Count - i;
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns the segment's index, which is also 0 when it is missing from the track.
		/// </summary>
		private int NumberOfSegmentsBehindOnMainTrack( TrackSegment segment )
		{
			List<TrackSegment> segments = m_tracks[(int)Track.Type.Main].m_segments;

			for ( int i = 0; i < segments.Count; i ++ )
			{
				if ( segments[i] == segment )
				{
					return i;
				}
			}

			return 0;
		}

		/// <summary>
		/// Consumes the junction request: it re-rolls both timers and requests a reset to origin.
		/// It then queues either the junction tutorial or a random fork section, unless the team is
		/// single-character or the character is on an enerbeam.
		/// </summary>
		private void PrepareGenerationForJunction()
		{
			m_timeNextJunction = CalculateTimeNextJunction(m_junctionsTimer);
			m_isNextSectiontJunction = false;

			m_timeNextGroundRails = CalculateTimeNextGroundRails(m_groundRailsTimer);

			m_resetToOriginPending = true;

			bool isSingleCharacter = MonoSingleton<CharacterLoader>.Instance.PendingTeamSize() <= 1;
			if (isSingleCharacter)			// FTUE isn't being used since we're unlocking because we've won a run in single character, no need for a tutorial
				return;

			// Prevent spawning a new junction when in Enerbeam
			if (Team.Instance.CurrentCharacter.isOnEnerbeam())
				return;

			if (!MonoSingleton<FTUEManager>.Instance.JunctionTutorialComplete())
			{
				// Show junction tutorial as soon as the player is swapping character
				m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific(m_junctionFTUESection, 1, false, true, true);
				m_timeNextJunction = double.PositiveInfinity;		// Once the FTUE has happened, never come here again
			}
			else
			{
				int randomJunctionIndex = SelectRandomJunctionIndex(m_isNextJunctionForced);

				m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_forkSections[ randomJunctionIndex ], 1, false, true, true );
			}
		}

		/// <summary>
		/// Picks uniformly among m_forkSections, limited to ForkSplit sections when forced. The
		/// array must hold at least one match, or the candidate list is empty and indexing it
		/// throws.
		/// </summary>
		private int SelectRandomJunctionIndex(bool forcedChange)
		{
			List<int> availableIndexes = new List<int>();

			// Process all junctions
			for ( int i = 0; i < m_forkSections.Length; i ++ )
			{
				if (forcedChange)
				{
					if (m_forkSections[i].ContainsJuntion() != TrackSegment.Type.ForkSplit)
						continue;
				}

				availableIndexes.Add(i);
			}

			// Select a junction randomly
			int nextJunctionIndex = availableIndexes[UnityEngine.Random.Range(0, availableIndexes.Count)];

			// Choosing a ForkSplit clears the forced state and count; any other junction adds one
			// toward the forced limit.
			TrackSegment.Type? junctionType = m_forkSections[nextJunctionIndex].ContainsJuntion();
			if (junctionType == TrackSegment.Type.ForkSplit)
			{
				m_isNextJunctionForced = false;
				m_numJunctionsBeforeForcedChange = 0;
			}
			else
			{
				m_numJunctionsBeforeForcedChange += 1;
			}

			return nextJunctionIndex;
		}

		/// <summary>
		/// Ground rails are generated only when the main generator is neither in nor about to enter
		/// a specific section. The target is then set to infinity until a tunnel, junction or reset
		/// picks a new one.
		/// </summary>
		private void PrepareGenerationForGroundRails()
		{
			if (m_trackGenerators[(int)Track.Type.Main].CurrentGenerationType != TrackGenerator.GenerationType.SpecificSection
				&& m_trackGenerators[(int)Track.Type.Main].NextGenerationType != TrackGenerator.GenerationType.SpecificSection)
			{
				m_trackGenerators[(int)Track.Type.Main].GenerateGroundRails();
			}

			m_isNextSectionGroundRails = false;
			m_timeNextGroundRails = double.PositiveInfinity;
		}

		/// <summary>
		/// Sets restrictGaps when the main track length is within one segment of where a side track
		/// ends and the player is on or heading for that track. Example: enerbeam start 40, length
		/// 6; main TrackLength from 45 to 47 restricts gaps.
		/// </summary>
		private void SetupSafeLandingZoneForGaps(Track.Type trackType, out bool restrictGaps)
		{
			restrictGaps = false;
			if (trackType == Track.Type.Main && Team.Instance.CurrentCharacter != null)
			{
				// Enerbeam
				if (m_enerbeamTrackStartAtMainTrackSegment != -1)
				{
					int segmentToPlaceLandingZoneAt = m_enerbeamTrackStartAtMainTrackSegment + m_enerbeamTrackToSpawn;
					if (m_tracks[(int)Track.Type.Main].TrackLength >= segmentToPlaceLandingZoneAt - 1
					&& m_tracks[(int)Track.Type.Main].TrackLength <= segmentToPlaceLandingZoneAt + 1)
					{
						if (Team.Instance.CurrentCharacter.isOnEnerbeam() || Team.Instance.CurrentCharacter.MainTrackMovementController.IsJumpingToEnerbeam() || m_currentSegment.SegmentNumber <= m_enerbeamTrackStartAtMainTrackSegment)
							restrictGaps = true;
					}
				}

				// Rail
				if (m_railTrackStartAtMainTrackSegment != -1)
				{
					int segmentToPlaceLandingZoneAt = m_railTrackStartAtMainTrackSegment + m_railTrackToSpawn;
					if (m_tracks[(int)Track.Type.Main].TrackLength >= segmentToPlaceLandingZoneAt - 1
					&& m_tracks[(int)Track.Type.Main].TrackLength <= segmentToPlaceLandingZoneAt + 1)
					{
						if (m_currentTrackType == Track.Type.Rails || m_currentSegment.SegmentNumber <= m_railTrackStartAtMainTrackSegment)
							restrictGaps = true;
					}
				}
			}
		}

		/// <summary>
		/// Inspects the newest main segment before the next one is generated. A rail spring starts
		/// rails only when no rail is active and the segment is past the enerbeam's end; an
		/// enerbeam power-up starts only if no rail started in this call, no enerbeam is active,
		/// and the segment is past the rails' end. Any spring or power-up that cannot start a track
		/// is deactivated.
		/// </summary>
		private void CheckForRailsAndEnerbeams()
		{
			bool railsAndEnerbeamsConflict = false;
			TrackSegment lastMainSegment = m_tracks[(int)Track.Type.Main].GetLastSegment();

			// Rail Spring
			if (lastMainSegment != null)
			{
				Spring  railSpring = lastMainSegment.GetSpringGoingOtherTrackInSegment(Track.Type.Rails);
				if (railSpring != null && m_railTrackStartAtMainTrackSegment == -1 && lastMainSegment.SegmentNumber > m_enerbeamTrackAproxEndAtMainTrackSegment)
				{
					SpawnRailTrack(railSpring);
					railsAndEnerbeamsConflict = true;
				}
				else if (railSpring != null)
					railSpring.gameObject.SetActive(false);

				// Enerbeam Spring
				PowerUp enerbeam = lastMainSegment.FindPowerupInSegment(PowerUp.Type.Enerbeam);
				if (enerbeam != null)
				{
					if (!railsAndEnerbeamsConflict && m_enerbeamTrackStartAtMainTrackSegment == -1 && lastMainSegment.SegmentNumber > m_railTrackAproxEndsAtMainTrackSegment)
					{
						SpawnEnerbeamTrack(m_tracks[(int)Track.Type.Main].GetLastSegment().SegmentNumber, enerbeam.transform);
					}
					else
						enerbeam.gameObject.SetActive(false);
				}
			}
		}

		[SerializeField]
		private Vector3 m_relativePointToSpawnRails = new Vector3(0f, 25f, 22.5f); //position relative to the last main segment in case the spring is null
		public Vector3 GetRelativePointToSpawnRails() { return m_relativePointToSpawnRails; }

		/// <summary>
		/// Clears the rails track and records its span on the main track. The rails generator then
		/// starts the spring's section, or its next section, and the track is placed at the spring
		/// bounce's end point.
		/// </summary>
		private void SpawnRailTrack(Spring spring)
		{
			m_tracks[(int)Track.Type.Rails].Clear();

			m_railTrackStartAtMainTrackSegment			= m_tracks[(int)Track.Type.Main].GetLastSegment().SegmentNumber + 1; // The main track hasn't generated the new segment yet
			m_railTrackToSpawn							= spring.NumSegmentsToSpawn;
			m_railTrackAproxEndsAtMainTrackSegment		= m_railTrackStartAtMainTrackSegment + m_railTrackToSpawn;
			m_railTrackCompleted						= false;
			if (spring.SectionToSpawn != null)
			{
				m_trackGenerators[(int)Track.Type.Rails].SetGenerationToSpecific(spring.SectionToSpawn, 1, true, true, true);
			}
			else
				m_trackGenerators[(int)Track.Type.Rails].StartNextSection();

			// Set the position of the rail track at the end of the spring bounce
			m_tracks[(int)Track.Type.Rails].transform.position = spring.GetEndOfSpringBounce().Location; 

			Quaternion railTrackRotation = spring.GetEndOfSpringBounce().Orientation;
			// Keeps only yaw and roll from the bounce orientation, so the rails start level in
			// pitch.
			railTrackRotation = Quaternion.Euler(0f, railTrackRotation.eulerAngles.y, railTrackRotation.eulerAngles.z);

			m_tracks[(int)Track.Type.Rails].transform.rotation = railTrackRotation;
		}

		/// <summary>
		/// Starts an enerbeam track unless one already starts at the same main segment. Its length
		/// comes from the character or the default minimum, and it sits above the power-up, shifted
		/// forward by launch time times speed. Example: launch 0.5 s at speed 40 gives 20 units
		/// ahead.
		/// </summary>
		private void SpawnEnerbeamTrack(int startSegment, Transform powerUpTransform)
		{
			int enerbeamPretection = startSegment;//The start segment was calculated BEFORE the enerbeam so we need to reference it if that happens

			if (m_enerbeamTrackStartAtMainTrackSegment != enerbeamPretection + 1)
			{
				Character currentCharacter = Team.Instance.CurrentCharacter;
				int enerbeamLength = (currentCharacter != null) ? currentCharacter.CalcEnerbeamTrackLength() : CharacterDefaultParameters.Instance.m_enerbeamControllerParameters.m_enerbeamMinLength;

				m_tracks[(int)Track.Type.Enerbeam].Clear();

				m_enerbeamTrackStartAtMainTrackSegment = enerbeamPretection + 1; // The main track hasn't generated the new segment yet
				m_enerbeamTrackToSpawn = enerbeamLength;
				m_enerbeamTrackAproxEndAtMainTrackSegment = m_enerbeamTrackStartAtMainTrackSegment + m_enerbeamTrackToSpawn;
				m_enerbeamTrackCompleted = false;

				Vector3 enerbeamTrackPosition = powerUpTransform.position;
				enerbeamTrackPosition.y += m_enerbeamHeightAboveGround;

				if (currentCharacter != null)
				{
					Quaternion mainRot				= this.GetTrackRotation(Track.Type.Main);
					Vector3 vPlayerDirection		= mainRot * Vector3.forward;
					float fPlayerDistanceAlongPath	= currentCharacter.EnerbeamLaunchTime * currentCharacter.MainTrackMovementController.TrackRunner.CurrentSpeed;

					enerbeamTrackPosition += vPlayerDirection * fPlayerDistanceAlongPath;
				}

				Quaternion enerbeamTrackRotation = powerUpTransform.rotation;
				enerbeamTrackRotation = Quaternion.Euler(0f, enerbeamTrackRotation.eulerAngles.y, enerbeamTrackRotation.eulerAngles.z);

				m_tracks[(int)Track.Type.Enerbeam].transform.position = enerbeamTrackPosition;
				m_tracks[(int)Track.Type.Enerbeam].transform.rotation = enerbeamTrackRotation;

				// The first enerbeam of a run resets the enerbeam generator; later ones continue
				// with its next section.
				if (m_enerbeamCount == 0)
				{
					m_trackGenerators[(int)Track.Type.Enerbeam].Reset(m_areTracksOrdered[(int)Track.Type.Enerbeam]);	// Generate first enerbeam section and one piece after spawnpoint
				}
				else
				{
					m_trackGenerators[(int)Track.Type.Enerbeam].StartNextSection();
				}

				m_enerbeamCount++;
			}
		}

		/// <summary>
		/// The gap restriction is computed before CheckForRailsAndEnerbeams may record a new side
		/// track, so it reflects only side tracks already active. A pending junction takes
		/// precedence over ground rails, and ordered main tracks skip both.
		/// </summary>
		private IEnumerator CreateNextSegment(Track.Type trackType, TrackPiece.Lane lane)
		{
			bool restrictGaps = false;
			SetupSafeLandingZoneForGaps(trackType, out restrictGaps);

			if (trackType == Track.Type.Main)
				CheckForRailsAndEnerbeams();

			if (m_isNextSectiontJunction && trackType == Track.Type.Main && !m_areTracksOrdered[(int)Track.Type.Main])
			{
				PrepareGenerationForJunction();
			}
			else if (m_isNextSectionGroundRails && trackType == Track.Type.Main && !m_areTracksOrdered[(int)Track.Type.Main])
			{
				PrepareGenerationForGroundRails();
			}

			TrackGenerator generator = m_trackGenerators[(int)trackType];

			Pair<TemplateSection, TemplateSegment> generatedPair = new Pair<TemplateSection, TemplateSegment>();
			yield return StartCoroutine( generator.GenerateNextSegment( lane, generatedPair, restrictGaps ) );

			if (trackType == Track.Type.Main)
			{
				// Scenery follows only main track segments, and OnSegmentSpawned is raised after
				// the segment exists.
				TryBuildScenic( generatedPair.First );

				HLEventDispatch.GenerateEvent("OnSegmentSpawned");
			}
			else if (trackType == Track.Type.Enerbeam)
			{
				HLEventDispatch.GenerateEvent("OnEnerbeamSegmentSpawned");
			}
		}

		/// <summary>
		/// Builds scenery once the newest main segment number reaches the scheduled number, except
		/// for tunnel sections.
		/// </summary>
		private void TryBuildScenic( TemplateSection currentTemplateSection )
		{
			TrackSegment lastSegment = m_tracks[(int)Track.Type.Main].GetLastSegment();
			if (lastSegment.SegmentNumber >= m_nextScenicNeededSegmentNumber &&
				currentTemplateSection != m_tunnelSection )
			{
				BuildScenic( lastSegment, currentTemplateSection );	
			}
		}

		/// <summary>
		/// Chooses a scenic type from the section's junction, or Start for segment 0. It trims old
		/// pieces from the front until the covered span fits, then places a piece on the newest
		/// segment. The first trimmed piece is reused when its type matches; the others are
		/// despawned.
		/// </summary>
		private void BuildScenic( TrackSegment lastSegment, TemplateSection currentTemplateSection )
		{
			ScenicSegment.Type? type = null;

			if( currentTemplateSection != null )
			{
				TrackSegment.Type? junctionType = currentTemplateSection.ContainsJuntion();
				if( junctionType != null )
				{
					switch( junctionType.Value )
					{
						case TrackSegment.Type.ForkLeft:
							type = ScenicSegment.Type.TurnLeft;
							break;

						case TrackSegment.Type.ForkRight:
							type = ScenicSegment.Type.TurnRight;
							break;
							
						case TrackSegment.Type.ForkSplit:
						case TrackSegment.Type.Fork3:
							type = ScenicSegment.Type.Fork;
							break;
					}
				}
			}

			int scenicOffset;

			if( lastSegment.SegmentNumber == 0 )
			{
				type = ScenicSegment.Type.Start;
				scenicOffset = 6;
			}
			else if( currentTemplateSection != null && type != null )
			{
				scenicOffset = 4;	// 4 is the magic number preferred as we count the end piece of the previous template and the actual fork type
			}
			else
			{
				scenicOffset = 4;
			}
			
			// Scenery is kept for the visible window plus the tutorial's extra segments, plus 6
			// more checked in the loop below.
			int numSegmentsBack = m_numSegmentsVisible[(int)Track.Type.Main] + (MonoSingleton<FTUEManager>.Instance.TutorialInProgress() ? m_numSegmentsVisibleExtraBehindDuringFTUE : 0);
			int segmentCount = 0;

			// Get the current amount of segments visible
			for( int i = 0; i < m_scenicTrack.Count; i ++ )
			{
				if( m_scenicTrack[i].m_type == ScenicSegment.Type.Normal )
				{
					segmentCount += 4;
				}
				else if( m_scenicTrack[i].m_type == ScenicSegment.Type.Start )
				{
					segmentCount += 6;
				}
				else
				{
					segmentCount += 4;
				}
			}

			ScenicSegment prevScenic = null;
			
			// Example: 8 visible, no tutorial, gives a limit of 14; pieces Start, Normal, Normal,
			// Normal total 18, so the Start piece is removed, leaving 12.
			while( segmentCount > numSegmentsBack + 6 )
			{
				// Remove scenic pieces that are no longer useful
				if( m_scenicTrack[0].m_type == ScenicSegment.Type.Normal )
				{
					segmentCount -= 4;
				}
				else if( m_scenicTrack[0].m_type == ScenicSegment.Type.Start )
				{
					segmentCount -= 6;
				}
				else
				{
					segmentCount -= 4;
				}
				
				if( prevScenic == null )
				{
					prevScenic = m_scenicTrack[0];
				}
				else
				{
					m_scenicGenerator.DespawnScenic( m_scenicTrack[0] );
				}
				
				m_scenicTrack.RemoveAt( 0 );
			}
			
			// A section without a junction leaves type null, so the enum's default value is used.
			ScenicSegment.Type realType = type.GetValueOrDefault();
			ScenicSegment scenicSegmentToUse = null;
			
			// Check if we are using the same segment as last time
			if( prevScenic != null && prevScenic.m_type == realType )
			{
				scenicSegmentToUse = prevScenic;
				prevScenic = null;
			}
			else
			{
				scenicSegmentToUse = m_scenicGenerator.GetNextScenicSegment( realType );
				
				// Despawn the old scenic if any
				if( prevScenic != null )
				{
					m_scenicGenerator.DespawnScenic( prevScenic );
				}
			}
			
			// Build the piece
			m_scenicTrack.Add( scenicSegmentToUse );
			
			// The scenic piece copies the newest segment's position and rotation.
			scenicSegmentToUse.transform.position = lastSegment.transform.position;
			scenicSegmentToUse.transform.rotation = lastSegment.transform.rotation;
			
			scenicSegmentToUse.gameObject.SetActive( true );
			
			// Cache the segment number to generate again
			m_nextScenicNeededSegmentNumber = lastSegment.SegmentNumber + scenicOffset;
		}

		/// <summary>
		/// Adds a uniform random delay between the configured bounds to the given timer value.
		/// </summary>
		private double CalculateTimeNextJunction(double currentTime)
		{
			double nextTime = currentTime + UnityEngine.Random.Range(m_minTimeBeforeJuntcions, m_maxTimeBeforeJuntcions);

			return nextTime;
		}

		private double CalculateTimeNextGroundRails(double currentTime)
		{
			double nextTime = currentTime + UnityEngine.Random.Range(m_minTimeBeforeGroundRails, m_maxTimeBeforeGroundRails);

			return nextTime;
		}

		/// <summary>
		/// Pauses generation and despawning, then despawns everything before the tunnel and clears
		/// scenery. It then unloads the zone, loads a random one and moves the track back to
		/// origin. With blocking false, each unload and load is awaited as a coroutine.
		/// </summary>
		private IEnumerator ChangeZone(bool blocking)
		{
			// Wait for the current segment to be generated to avoid confusion
			m_loading = true;

			// Waits for any generation pass in progress, so segments are not built while the zone
			// is torn down.
			while (m_generatingTrack)
			{
				yield return null;
			}

			// Despawn everything up to the tunnel
			m_tracks[(int)Track.Type.Main].DespawnEverythingBeforeTunnel();

			m_scenicTrack.Clear();
			m_scenicGenerator.Unload();

			// Unload the current zone
			if ( !blocking )
			{
				yield return StartCoroutine( TrackResourcesManager.Instance.UnLoadZone( blocking ) );
			}
			else
			{
				TrackResourcesManager.Instance.UnLoadZone( blocking );
			}

			// Give it a bit of time to process
			yield return null;

			// Get a random zone to load into
			int nextZone = TrackResourcesManager.Instance.GetRandomZone();

			// Load the next zone
			if ( !blocking )
			{
				yield return StartCoroutine( TrackResourcesManager.Instance.LoadZone( nextZone, blocking ) );
			}
			else
			{
				TrackResourcesManager.Instance.LoadZone( nextZone, blocking );
			}

			// Reset the track so the player is at the beginning of the main track
			PerformResetToOrigin();

			m_loading = false;
		}

		/// <summary>
		/// A reset moves every segment, so it waits until no rail or enerbeam segments exist and
		/// the character is not mid-jump, falling or changing lanes.
		/// </summary>
		private bool IsSafeToPerformReset()
		{
			// Don't reset if there are Rail or Enerbeam segments loaded
			if (m_tracks[(int)Track.Type.Rails].m_segments.Count > 0)
				return false;
			if (m_tracks[(int)Track.Type.Enerbeam].m_segments.Count > 0)
				return false;

			Character character = Team.Instance.CurrentCharacter;
			// Unity's object-to-bool conversion is false for both null and destroyed characters.
			if (character)
			{
				// Don't reset if character is doing... things
				if (character.MainTrackMovementController.IsSpringJumping ||
					character.MainTrackMovementController.IsFallingState ||
					character.MainTrackMovementController.IsJumpingToEnerbeam())
					return false;

				// Don't reset if the character is moving lanes
				if (character.TrackRunner.ChangingLanes)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Uses the first main segment's world-to-local matrix to re-express every segment, section
		/// and scenic piece, placing that segment at the origin with identity rotation. End points
		/// are regenerated and the matrix is sent with ResetToOrigin so other listeners can move
		/// too. The main track must have at least one segment.
		/// </summary>
		private void PerformResetToOrigin()
		{
			// Local to world transformation
			Track curTrack = m_tracks[(int)Track.Type.Main];
			Transform curSegment = curTrack.m_segments[0].transform;
			Matrix4x4 worldToLocal = curSegment.worldToLocalMatrix;

			// Move all the existing segments and points
			for (int t = 0; t < m_tracks.Length; ++t)
			{
				for (int i = 0; i < m_tracks[t].m_segments.Count; i++)
				{
					TrackSegment curSegm = m_tracks[t].m_segments[i];
					Matrix4x4 newSegmTransform = worldToLocal * curSegm.transform.localToWorldMatrix;

					curSegm.transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref newSegmTransform);
					curSegm.transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref newSegmTransform);
					curSegm.GenerateEndPoints();
				}

				for (int i = 0; i < m_tracks[t].m_sections.Count; i++)
				{
					TrackSection curSect = m_tracks[t].m_sections[i];
					Matrix4x4 newSectTransform = worldToLocal * curSect.transform.localToWorldMatrix;

					curSect.transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref newSectTransform);
					curSect.transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref newSectTransform);
				}
			}

			// Move the scenic segments
			for (int i = 0; i < m_scenicTrack.Count; i++)
			{
				ScenicSegment curSegm = m_scenicTrack[i];
				Matrix4x4 newSegmTransform = worldToLocal * curSegm.transform.localToWorldMatrix;

				curSegm.transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref newSegmTransform);
				curSegm.transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref newSegmTransform);
			}

			HLEventDispatch.GenerateEvent("ResetToOrigin", worldToLocal);
			m_resetToOriginPending = false;
		}

		private void RemoveSegmentsFromTrack(Track.Type track, int initialSegmentIndex)
		{
			// Removes from the end back to the given index inclusive, so earlier indices stay
			// valid while despawning.
			for (int i = m_tracks[(int)track].m_segments.Count - 1; i >= initialSegmentIndex; i--)
			{
				m_tracks[(int)track].DespawnSegmentAtIndex(i);
			}
		}

		/// <summary>
		/// Clears readiness and progress, then starts building the track.
		/// </summary>
		private void Event_InitialGameLoadComplete()
		{
			IsReadyForRun = false;
			m_speedDescriptor.ResetProgress();

			StartCoroutine( SpawnTrack() );
		}

		/// <summary>
		/// Zeroes the enerbeam count so the first enerbeam of the run resets its generator.
		/// </summary>
		private void Event_StartRunning()
		{
			m_running = true;
			m_enerbeamCount = 0;
		}

		/// <summary>
		/// Clearing m_spawning lets the SpawnTrack loop finish, and a pending origin reset is
		/// dropped.
		/// </summary>
		private void Event_EndRunning(PlayerStateWriter writer, string reason)
		{
			m_running = false;
			m_spawning = false;
			m_resetToOriginPending = false;
		}

		private void Event_ChangeZone()
		{
			StartCoroutine( ChangeZone( false ) );
		}

		/// <summary>
		/// Returns every timer, flag and side-track marker to its starting value, removes all
		/// scenery, sets difficulty back to 1, and starts a fresh SpawnTrack, which sets m_spawning
		/// again.
		/// </summary>
		private void Event_ResetRunning()
		{
			IsReadyForRun		= false;
			m_junctionsTimer     = 0;
			m_timeNextJunction   = CalculateTimeNextJunction(0);
			m_groundRailsTimer   = 0f;
			m_timeNextGroundRails = CalculateTimeNextGroundRails(0);
			m_running = false;
			m_loading = false;
			m_previousSegment = null;
			m_previousSegmentWasTunnel = false;
			m_isNextSectiontJunction = false;
			m_isNextSectionTunnel = false;
			m_isNextSectionGroundRails = false;
			m_isCharacterSwapPending = false;
			m_numJunctionsBeforeForcedChange = 0;
			m_isNextJunctionForced = false;
			m_lastForkProcesedSegmentNumber = -1;
			m_railTrackStartAtMainTrackSegment = -1;
			m_railTrackAproxEndsAtMainTrackSegment = -1;
			m_enerbeamTrackStartAtMainTrackSegment = -1;
			m_enerbeamTrackAproxEndAtMainTrackSegment = -1;

			m_nextScenicNeededSegmentNumber = 0;
            m_pendingDifficulty = 1.0f;
			TrackGenerator.ChangeDifficulty(1);

			// Reset progress level to zero
			m_speedDescriptor.ResetProgress();
			
			m_enerbeamCount = 0;

			m_maxDifficultyResetTimer = 0f;

			for( int i = 0; i < m_scenicTrack.Count; i ++ )
			{
				m_scenicGenerator.DespawnScenic( m_scenicTrack[i] );
			}

			m_scenicTrack.Clear();
			
			StartCoroutine( SpawnTrack() );
		}

		private IEnumerator DeactivatePlaceablesOnMainTrack()
		{
			yield return new WaitForSeconds( 2f );

			int numToEmpty = Mathf.Min( (m_enerbeamTrackToSpawn + 2), m_tracks[(int)Track.Type.Main].m_segments.Count);

			for (int i = 0; i < numToEmpty; i++)
			{
				m_tracks[(int)Track.Type.Main].m_segments[i].DeactivatePlaceables();
			}

			if (m_railTrackStartAtMainTrackSegment > -1 && m_railTrackStartAtMainTrackSegment < m_enerbeamTrackStartAtMainTrackSegment + m_enerbeamTrackToSpawn)
			{
				m_tracks[(int)Track.Type.Rails].Clear();
				m_railTrackStartAtMainTrackSegment = -1;
			}
		}

		/// <summary>
		/// Runs only once the enerbeam track is fully generated. It removes main-track placeables
		/// between the enerbeam end z plus the before distance and the end z plus the after
		/// distance. Example: end 500, before 15, after 45 removes from 515 to 545.
		/// </summary>
		public void	RemovePlaceablesNearEndOfEnerbeam()
		{
			if (m_enerbeamTrackStartAtMainTrackSegment > -1 && m_tracks[(int)Track.Type.Enerbeam].TrackLength == m_enerbeamTrackToSpawn)
			{
				TrackSegment lastEnerSegment = m_tracks[(int)Track.Type.Enerbeam].GetLastSegment();

				float zEndOfTrack = lastEnerSegment.EndPoints[1].Location.z;
				float zValueBeforeTrackEnd = zEndOfTrack + m_enerbeamSafeLandingBefore;
				float zValueAfterTrackEnd = zEndOfTrack + m_enerbeamSafeLandingAfter;

				for (int i = 0; i < m_tracks[(int)Track.Type.Main].m_segments.Count; i++)
				{
					m_tracks[(int)Track.Type.Main].m_segments[i].RemovePlaceables(zValueBeforeTrackEnd, zValueAfterTrackEnd);
				}
			}
		}

		/// <summary>
		/// Stops the spawning loop; when SpawnTrack exits, it raises ResetRunning because of the
		/// request flag.
		/// </summary>
		public void ResetTrackForFTUE()
		{
			m_spawning = false;
			m_FTUEResetRequested = true;
		}
	}
}
