/*
 * Reads the characters loaded into slots 0 to 2 and the current zone live from their managers, and
 * forwards the two swipe stages to the game flow.
 */
using UnityEngine;
using SonicDash.Track;
using SonicDash.Player;


public class GameSwipe : MonoBehaviour
{	
	public int Slot0Character
	{
		get { return (int)MonoSingleton<CharacterLoader>.Instance.GetCharacterToLoad(0); }
		// The setter discards any value written, so every read goes back to the loader.
		set {  }
	}
	
	public int Slot1Character
	{
		get { return (int)MonoSingleton<CharacterLoader>.Instance.GetCharacterToLoad(1); }
		set {  }
	}
	
	public int Slot2Character
	{
		get { return (int)MonoSingleton<CharacterLoader>.Instance.GetCharacterToLoad(2); }
		set {  }
	}

	public string ZoneID
	{
		get { return TrackResourcesManager.Instance.CurrentZoneID; }
		set {  }
	}

	public void TriggerLoading()
	{
		MonoSingleton<GameFlow>.Instance.OnGameSwipeComplete();
	}

	public void TriggerStartRunning()
	{
		MonoSingleton<GameFlow>.Instance.OnGameSwipeRemoved();
	}
}
