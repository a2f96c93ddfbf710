/*
 * Defines a track-placed trigger that drives tutorial overlays and input restrictions. Spawn takes
 * an instance from the pooled OverlayTrigger prefab and copies every configured setting from a
 * template object, adding a telemetry component when the template has one. Trigger then opens or
 * hides the configured overlay page, can complete the Knuckles tutorial, and moves the current
 * character toward the middle lane. It also pushes the four input-disable flags into the FTUE
 * manager and fires telemetry last. Nothing happens while the current character's input is
 * disabled.
 */
using SonicDash.Track;
using SonicDash.Utils;
using SonicDash.UI;
using UnityEngine;


namespace SonicDash.Objects
{

public class OverlayTrigger : MonoBehaviour, Visitable
{
	public enum TriggerBehaviour
	{
		OpenPage,
		ClosePage
	}

	[SerializeField] private OverlayPageIdentifier m_page;
	[SerializeField] private TriggerBehaviour m_behaviour;

	/// <summary>
	/// The four disable flags are pushed to the FTUE manager's matching flags on Trigger, replacing
	/// whatever an earlier trigger set.
	/// </summary>
	[SerializeField] private bool m_LeftDisabled;
	[SerializeField] private bool m_RightDisabled;
	[SerializeField] private bool m_JumpDisabled;
	[SerializeField] private bool m_RollDisabled;
	[SerializeField] private bool m_SetToMiddleLane;
	[SerializeField] private bool m_CompleteKnucklesTutorial;

	/// <summary>
	/// Assigned by Spawn only when the template carries a telemetry component; Trigger fires it
	/// only when non-null.
	/// </summary>
	[HideInInspector] public FTUE.FTUEActionTelemetryEvent m_ftueEvent;

	/// <summary>
	/// Shared by all instances and filled on the first Spawn.
	/// </summary>
	private static nwPrefabPool.PoolIdentifier s_triggerPool = null;

	public void Accept( Visitor vistior )
	{
		vistior.Visit<OverlayTrigger>( this );
	}

	public OverlayPageIdentifier Page
	{
		get { return m_page; }
		set { m_page = value; }
	}

	public TriggerBehaviour Behaviour
	{
		get { return m_behaviour; }
		set { m_behaviour = value; }
	}

	public bool LeftDisabled
	{
		get { return this.m_LeftDisabled; }
		set { this.m_LeftDisabled = value; }
	}

	public bool RightDisabled
	{
		get { return this.m_RightDisabled; }
		set { this.m_RightDisabled = value; }
	}

	public bool JumpDisabled
	{
		get { return this.m_JumpDisabled; }
		set { this.m_JumpDisabled = value; }
	}

	public bool RollDisabled
	{
		get { return this.m_RollDisabled; }
		set { this.m_RollDisabled = value; }
	}

	public bool SetToMiddleLane
	{
		get { return this.m_SetToMiddleLane; }
		set { this.m_SetToMiddleLane = value; }
	}

	public bool CompleteKnucklesTutorial
	{
		get { return this.m_CompleteKnucklesTutorial; }
		set { this.m_CompleteKnucklesTutorial = value; }
	}

	/// <summary>
	/// Settings are copied field by field, so any new serialized setting must also be copied here
	/// or spawned instances will not get it.
	/// </summary>
	public static OverlayTrigger Spawn( OverlayTrigger source, nwPrefabPool prefabPool, Transform parent)
	{
		if( s_triggerPool == null )
		{
			s_triggerPool = prefabPool.GetPool( "OverlayTrigger" );
		}

		OverlayTrigger instance = prefabPool.Spawn(s_triggerPool).GetComponent<OverlayTrigger>();
		instance.Page = source.Page;
		instance.Behaviour = source.Behaviour;
		instance.LeftDisabled = source.LeftDisabled;
		instance.RightDisabled = source.RightDisabled;
		instance.JumpDisabled = source.JumpDisabled;
		instance.RollDisabled = source.RollDisabled;
		instance.SetToMiddleLane = source.SetToMiddleLane;
		instance.CompleteKnucklesTutorial = source.CompleteKnucklesTutorial;
		instance.transform.SetParent(parent);

        // The telemetry component is added to the instance at spawn time, and the template's step
        // name, ID and priority are copied into it.
        FTUE.FTUEActionTelemetryEvent sourceClassName = source.gameObject.GetComponent<FTUE.FTUEActionTelemetryEvent>();
        if (sourceClassName != null)
        {
            instance.m_ftueEvent = instance.gameObject.AddComponent<FTUE.FTUEActionTelemetryEvent>();
            instance.m_ftueEvent.StepName = sourceClassName.StepName;
            instance.m_ftueEvent.StepID = sourceClassName.StepID;
            instance.m_ftueEvent.EventPriority = sourceClassName.EventPriority;
        }

		return instance;
	}

	public void Trigger()
	{
		// Returning here skips every effect below: page, tutorial, lane and flags.
		if ( !Player.Team.Instance.CurrentCharacter.EnableInput )
		{
			return;
		}

		// Unknown means no page is shown or hidden; the remaining effects still apply.
		if( Page != OverlayPageIdentifier.Unknown )
		{
			if( Behaviour == TriggerBehaviour.OpenPage )
			{
				// Added to hide previous knuckle TOOL tut to ensure block/walljump tutorial goes properly
				if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.knuckle_slam))
				{
					OverlaySystem.Instance.HidePage(OverlayPageIdentifier.knuckle_slam);
				}
				OverlaySystem.Instance.ShowPage( Page );
			}
			else
			{
				OverlaySystem.Instance.HidePage( Page );
			}
		}

		if( CompleteKnucklesTutorial == true )
		{
			FTUE.FTUEManager.Instance.CompleteKnucklesTutorial();
		}

        if (SetToMiddleLane)
        {
            var trackRunner = Player.Team.Instance.CurrentCharacter.TrackRunner;

            // Moves one lane toward the middle from either side; a character already in the middle
            // lane is left where it is.
            if (trackRunner.GetCurrentLane() == TrackPiece.Lane.Right)
            {
                trackRunner.SwitchLanes(Player.TrackRunner.Direction.Left, true);
            }

            if (trackRunner.GetCurrentLane() == TrackPiece.Lane.Left)
            {
                trackRunner.SwitchLanes(Player.TrackRunner.Direction.Right, true);
            }
        }

		// These run on every trigger, so a trigger with all four flags false clears flags set by
		// an earlier trigger.
		FTUE.FTUEManager.Instance.LeftDisabled = this.m_LeftDisabled;	
		FTUE.FTUEManager.Instance.RightDisabled = this.m_RightDisabled;	
		FTUE.FTUEManager.Instance.JumpDisabled = this.m_JumpDisabled;	
		FTUE.FTUEManager.Instance.RollDisabled = this.m_RollDisabled;

		//FTUE Telemetry
		if (m_ftueEvent != null)
		{
			m_ftueEvent.TriggerFTUEActionTelemetryEvent();
		}
	}
}

}
