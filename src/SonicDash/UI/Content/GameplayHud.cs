/*
 * In-game overlay page that exposes run data as string and number properties, each with a
 * design-time default; several are read live from Scoring, EventsController and PlayerStats. While
 * shown, it listens for run start, run end and dash events, forwarding the dash ones to serialized
 * UnityEvents. HideComplete drops those registrations. Each frame, once a team character exists,
 * Update refreshes the distance label and the dash fill.
 */
using SonicDash.Constants;
using SonicDash.Events;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.Missions;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using UnityEngine.Events;

namespace SonicDash.UI.Content
{
	public class GameplayHud : OverlayPage
	{
		[DefaultPropertyValue( "SectionName\nSegmentName" )]
		public string Section { get; set; }
		
		[DefaultPropertyValue( "Speed: 12.345" )]
		public string Speed { get; set; }
		
		[DefaultPropertyValue( "Time: 678.9" )]
		public string RunningTime { get; set; }
		
		[DefaultPropertyValue( "DifficultyTime: 456.7" )]
		public string DifficultyTime { get; set; }
		
		[DefaultPropertyValue( "DifficultyTime AtGenerationPoint: 488.8" )]
		public string DifficultyTimeAtGenerationPoint { get; set; }
		
		[DefaultPropertyValue( "Difficulty: -1" )]
		public string Difficulty { get; set; }
		
		[DefaultPropertyValue( "Difficulty AtGenerationPoint: -1" )]
		public string DifficultyAtGenerationPoint { get; set; }
		
		[DefaultPropertyValue( "Hopping" )]
		public string PlayerState { get; set; }
		
		[DefaultPropertyValue( 0.8f )]
		public float DashFill { get; set; }
		
		[DefaultPropertyValue( 9001 )]
		public int CurrentScore { get { return Scoring.Instance.GetTotalScore(); } set {}}
		
		[DefaultPropertyValue( "No Active Event" )]
		public string CurrentEvent { get { return EventsController.Instance.GetEnrolledEventTitle(); } set {}}
		
		[DefaultPropertyValue( 61765 )]
		public int CurrentRings { get { return Scoring.Instance.CurrentHeldRings; } set {}}
		
		[DefaultPropertyValue( 123 )]
		public int CurrentRedStarRings 
		{ 
			get
			{
				int runStat			= (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.RSRCollected_Run);
				int revivedStat		= (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.RSRCollected_BetweenRevives);
				int RSRInStore		= SonicDash.PlayerState.Instance.RedStarRings;
		
				// The run count minus the between-revives count is capped by the rings in store,
				// then the between-revives count is added back; for example, run 10, between
				// revives 4 and store 3 give min(6, 3) + 4 = 7.
				return Mathf.Min(runStat - revivedStat, RSRInStore) + revivedStat;
			} 
			set {} 
		}
		
		public override void Show()
		{
			base.Show();
			HLEventDispatch.RegisterInterest( "StartRunning", this );
			HLEventDispatch.RegisterInterest( "EndRunning", this );

			HLEventDispatch.RegisterInterest( "OnDashFilled", this );
			HLEventDispatch.RegisterInterest( "OnDashActivated", this );
			HLEventDispatch.RegisterInterest( "OnDashEnded", this );
		}

		protected void Update()
		{
			// Currently no split screen, so no need to update on every character
			if( Team.Instance == null || Team.Instance.CurrentCharacter == null )
			{
				return;
			}

			int distance = (int)PlayerStats.Instance.GetStat( PlayerStats.Stat.DistanceRun_Run );
			// At 10000 and above, integer division drops the remainder, so 12345 shows as "12km";
			// below that the exact metres show, such as "9999m".
			if( distance >= 10000 )
			{
				m_distanceLabel.Distance = (distance / 1000).ToString() + "km";
			}
			else
			{
				m_distanceLabel.Distance = distance.ToString() + "m";
			}

			// The label is reactivated each time the distance passes the next 1000 mark. The mark
			// rises by only 1000 per frame, so a jump past several marks is caught up over the
			// following frames.
			if( distance > m_lastDistanceLabelShown )
			{
				m_distanceLabel.gameObject.SetActive( true );
				m_lastDistanceLabelShown += 1000;
			}
			
			DashFill = Dashing.Instance.GetChargeProgress();
		}

		[SerializeField] private DistanceRunLabel m_distanceLabel;

		/// <summary>
		/// Raised from the matching dash events; m_onDashEnded is also raised at run start and run
		/// end.
		/// </summary>
		[SerializeField] protected UnityEvent m_onDashFilled		= new UnityEvent();
		[SerializeField] protected UnityEvent m_onDashActivated		= new UnityEvent();
		[SerializeField] protected UnityEvent m_onDashEnded			= new UnityEvent();
		[SerializeField] protected UnityEvent m_onMissionCompleted	= new UnityEvent();

		protected override void HideComplete()
		{
			base.HideComplete();
			HLEventDispatch.UnregisterInterest( "StartRunning", this );
			HLEventDispatch.UnregisterInterest( "EndRunning", this );

			HLEventDispatch.UnregisterInterest( "OnDashFilled", this );
			HLEventDispatch.UnregisterInterest( "OnDashActivated", this );
			HLEventDispatch.UnregisterInterest( "OnDashEnded", this );
			HLEventDispatch.UnregisterInterest( "OnRevive", this );
		}

		private void Event_StartRunning()
		{
			m_running = true;
			m_runningTime = 0.0f;

			// Resetting the mark here lets the first label of each run appear once the distance
			// passes 1000.
			m_lastDistanceLabelShown = 1000;

			// Raising the dash-ended event at run start puts its listeners in the non-dashing
			// state before the run begins.
			m_onDashEnded.Invoke();
		}

		private void Event_EndRunning( PlayerStateWriter writer, string reason )
		{
			m_onDashEnded.Invoke();
			m_running = false;

			// Closes the listed in-run overlay pages when the run ends so none stay open
			// afterwards.
			OverlaySystem.Instance.HidePage( OverlayPageIdentifier.ingame_dashchargedprompt );
			OverlaySystem.Instance.HidePage( OverlayPageIdentifier.ingame_freerevive );
			OverlaySystem.Instance.HidePage( OverlayPageIdentifier.ingame_combo_protected );
			OverlaySystem.Instance.HidePage( OverlayPageIdentifier.ingame_mission );
			OverlaySystem.Instance.HidePage( OverlayPageIdentifier.ingame_countdown );
			OverlaySystem.Instance.HidePage( OverlayPageIdentifier.sprite_ingame_feedback );
		}
		
		private void Event_OnDashFilled()
		{
			m_onDashFilled.Invoke();
		}
		
		private void Event_OnDashActivated()
		{
			m_onDashActivated.Invoke();
		}
		
		private void Event_OnDashEnded()
		{
			m_onDashEnded.Invoke();
		}

		//=====================================================================
		// Variables
		//=====================================================================
		
		private float m_runningTime = 0f;
		private bool m_running = false;
		
		private StringBuilder m_stringBuilder = new StringBuilder();
		
		private int m_lastDistanceLabelShown = 1000;
	}
}
