/*
 * Spawns hoops from the pool named ObjectHoop, placing each under the given parent at zero local
 * position and identity rotation.
 */
using SonicDash.Utils;
using UnityEngine;


namespace SonicDash.Objects
{

public class Hoop : MonoBehaviour, Visitable
{
	private static nwPrefabPool.PoolIdentifier s_hoopPool = null;

	public void Accept( Visitor vistior )
	{
		vistior.Visit<Hoop>( this );
	}

	public static Hoop Spawn( Hoop source, nwPrefabPool prefabPool, Transform parent)
	{
		// The pool identifier is looked up once and cached in a static, so every later spawn
		// reuses it whichever prefabPool is passed.
		if( s_hoopPool == null )
		{
			s_hoopPool = prefabPool.GetPool( "ObjectHoop" );
		}

		Hoop instance = prefabPool.Spawn(s_hoopPool).GetComponent<Hoop>();
		instance.transform.parent = parent.transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;

		return instance;
	}
}

}
