/*
 * Switches between a tunnel lighting rig and a zone lighting rig as dispatched events arrive.
 * Start publishes the static Instance, registers for three events and clones the tunnel rig;
 * LoadZoneLighting clones a zone rig. Both clones sit inactive under this object until
 * ChangeLighting activates one. StartRunning and TeamSwapCharacterSelected choose the zone rig,
 * and EnterTunnel chooses the tunnel rig.
 */
using UnityEngine;

public class LightingManager : MonoBehaviour 
{
	public static LightingManager Instance;
	
	[SerializeField]private ZoneLighting m_tunnelLight = null;
	
	ZoneLighting m_zoneLight = null; 
	ZoneLighting m_currentLight = null;
	
	
	public void LoadZoneLighting( ZoneLighting zoneLight )
	{		
		m_zoneLight = ( ( GameObject )GameObject.Instantiate( zoneLight.gameObject ) ).GetComponent< ZoneLighting >();
		m_zoneLight.transform.parent = this.transform;				
		m_zoneLight.gameObject.SetActive( false );
	}
	
	void Start()
	{
		Instance = this;
	
		HLEventDispatch.RegisterInterest( "StartRunning", this );
		HLEventDispatch.RegisterInterest( "EnterTunnel", this );
		HLEventDispatch.RegisterInterest( "TeamSwapCharacterSelected", this );
		
		InstantiateTunnelLighting();
	}
	
	void InstantiateTunnelLighting()
	{
		// Replaces the serialized prefab reference with its clone, so later activation acts on the
		// scene copy.
		m_tunnelLight = ( ( GameObject )GameObject.Instantiate( m_tunnelLight.gameObject ) ).GetComponent< ZoneLighting >();
		m_tunnelLight.transform.parent = this.transform;				
		m_tunnelLight.gameObject.SetActive( false );
	}
	
	void UnloadZoneLighting()
	{		
		if( m_zoneLight != null )
		{
			m_zoneLight.gameObject.SetActive( false );
			Destroy( m_zoneLight.gameObject );
		}
		
		m_zoneLight = null;
	}
	
	void UnloadTunnelLighting()
	{
		m_tunnelLight.gameObject.SetActive( false );
	}
	
	void ChangeLighting( bool toZone )
	{
		if( toZone )
		{
			UnloadTunnelLighting();
			m_currentLight = m_zoneLight;
		}
		else
		{
			// This destroys and nulls the zone clone, so LoadZoneLighting must run again before
			// the next switch to zone lighting.
			UnloadZoneLighting();
			m_currentLight = m_tunnelLight;
		}
		
		m_currentLight.gameObject.SetActive( true );
		m_currentLight.Activate();
	}
	
	void Event_StartRunning()
	{
		ChangeLighting( true );
	}
	
	
	void Event_EnterTunnel()
	{
		ChangeLighting( false );
	}
	
	void Event_TeamSwapCharacterSelected()
	{
		ChangeLighting( true );
	}
}
