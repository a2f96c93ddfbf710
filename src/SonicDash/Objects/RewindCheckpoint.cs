/*
 * Handles a pooled checkpoint object used by the tutorial flow. Spawn copies only the tutorial-end
 * flag from the template. On player entry, it marks the checkpoint as reached with the FTUE
 * manager, stops rewind movement if input is disabled, and reports the tutorial as completed when
 * flagged.
 */
using SonicDash.Utils;
using UnityEngine;


namespace SonicDash.Objects
{

public class RewindCheckpoint : MonoBehaviour, Visitable
{
	private static nwPrefabPool.PoolIdentifier s_checkpointPool = null;

	[SerializeField]
	private bool m_tutorialEndCheckpoint = false;

	public void Accept( Visitor vistior )
	{
		vistior.Visit<RewindCheckpoint>( this );
	}

	public bool TutorialEndCheckpoint
	{
		get { return m_tutorialEndCheckpoint; }
		set { m_tutorialEndCheckpoint = value; }
	}

	public static RewindCheckpoint Spawn( RewindCheckpoint source, nwPrefabPool prefabPool, Transform parent)
	{
		if( s_checkpointPool == null )
		{
			s_checkpointPool = prefabPool.GetPool( "RewindCheckpoint" );
		}

		RewindCheckpoint instance = prefabPool.Spawn(s_checkpointPool).GetComponent<RewindCheckpoint>();
		instance.TutorialEndCheckpoint = source.TutorialEndCheckpoint;

		instance.transform.SetParent(parent);

		return instance;
	}

	public void OnPlayerEnter()
	{
		// The checkpoint is marked reached before anything else, whatever the input state.
		FTUE.FTUEManager.Instance.MarkCheckpointReached();

		// StopRewind is called only while the character's input is disabled.
		if ( !Player.Team.Instance.CurrentCharacter.EnableInput )
		{
			Player.Team.Instance.CurrentCharacter.MainTrackMovementController.StopRewind();
		}

		if (TutorialEndCheckpoint)
		{
			FTUE.FTUEManager.Instance.TutorialCompletedThisRun();
		}
    }
}

}
