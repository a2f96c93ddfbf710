/*
 * Spawns pooled Reference objects that mirror a template. The pool lookup is cached statically,
 * and the template's fields are shallow-copied onto the instance. The instance is then reset to
 * the parent's origin, and its TrackObject component is given the source object and track section.
 */
using SonicDash.Track;
using SonicDash.Utils;
using UnityEngine;


namespace SonicDash.Objects
{

public class Reference : MonoBehaviour, Visitable
{
	private static nwPrefabPool.PoolIdentifier s_referencePool = null;

	public void Accept( Visitor vistior )
	{
		vistior.Visit<Reference>( this );
	}

	public static Reference Spawn( Reference source, nwPrefabPool prefabPool, Transform parent, TrackSection trackSection)
	{
		if( s_referencePool == null )
		{
			s_referencePool = prefabPool.GetPool( "Reference" );
		}

		Reference instance = prefabPool.Spawn(s_referencePool).GetComponent<Reference>();
		Utilities.ShallowCopy<Reference>(source, instance);
		instance.transform.parent = parent.transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;
		// The pooled prefab must carry a TrackObject, because OnSpawned is called on it without a
		// check; the cached reference backs the TrackObject property.
		instance.m_trackObject = instance.GetComponent<TrackObject>();
		instance.m_trackObject.OnSpawned(source.gameObject, trackSection);

		return instance;
	}

	private TrackObject m_trackObject;

	public TrackObject TrackObject
	{
		get { return m_trackObject; }
	}
}

}
