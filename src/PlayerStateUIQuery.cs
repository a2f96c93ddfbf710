/*
 * Exposes read-only integer views that pair the Cloud values, read by key from the state manager's
 * conflict dictionary, with the Device values read from the PlayerState singleton. Every setter is
 * empty, so assignments are dropped.
 */
using UnityEngine;

public class PlayerStateUIQuery : MonoBehaviour {

	public int CloudGoldRings
	{
		get
		{
			SonicDash.PlayerStateDictionary playerStateDictionary = MonoSingleton< SonicDash.PlayerStateManager >.Instance.ConflictDictionary;
			// ExtractData returns an empty string for a missing key, and Convert.ToInt32 throws
			// FormatException on an empty string. Each Cloud getter therefore needs its keys
			// present.
			return System.Convert.ToInt32( playerStateDictionary.ExtractData( "Rings" ) );
		}
		
		set
		{
		}
	}
	
	public int CloudRedStarRings
	{
		get
		{			
			SonicDash.PlayerStateDictionary playerStateDictionary = MonoSingleton< SonicDash.PlayerStateManager >.Instance.ConflictDictionary;
			
			int rssPurchased = System.Convert.ToInt32( playerStateDictionary.ExtractData( "RedStarRingsPurchased" ) ); 
			int rssFree      = System.Convert.ToInt32( playerStateDictionary.ExtractData( "RedStarRingsFree" ) ); 
			
			// The total is free plus purchased; for example, 5 free and 12 purchased gives 17.
			return rssFree + rssPurchased;
		}
		
		set
		{
		}
	}
	
	public int CloudXPLevel
	{
		get
		{			
			SonicDash.PlayerStateDictionary playerStateDictionary = MonoSingleton< SonicDash.PlayerStateManager >.Instance.ConflictDictionary;
			return System.Convert.ToInt32( playerStateDictionary.ExtractData( "XPLevel" ) );
		}
		
		set
		{
		}
	}
	
	public int DeviceGoldRings
	{
		get
		{
			return SonicDash.PlayerState.Instance.Rings;
		}
		
		set
		{
		}
	}
	
	public int DeviceRedStarRings
	{
		get
		{
			return SonicDash.PlayerState.Instance.RedStarRings;
		}
		
		set
		{
		}
	}
	
	public int DeviceXPLevel
	{
		get
		{
			return SonicDash.PlayerState.Instance.XPLevel;
		}
		
		set
		{
		}
	}
}
