/*
 * Pooled track marker that, on spawn, is placed at its parent's origin and given a random side
 * lane as LaneToGo; the pool identifier is looked up on the first Spawn and then reused.
 */
using SonicDash.Track;
using SonicDash.Utils;


using UnityEngine;

namespace SonicDash.Objects
{
	public class Splitter : MonoBehaviour, Visitable 
	{
		private static nwPrefabPool.PoolIdentifier s_splitterPool = null;

		public TrackPiece.Lane LaneToGo { get; private set; }

		public void Accept( Visitor vistior )
		{
			vistior.Visit( this );
		}

		public static Splitter Spawn( Splitter source, nwPrefabPool prefabPool, Transform parent )
		{
			if( s_splitterPool == null )
				s_splitterPool = prefabPool.GetPool( "Splitter" );

			var guideLine = prefabPool.Spawn( s_splitterPool ).GetComponent<Splitter>();

			guideLine.transform.parent = parent.transform;
			guideLine.transform.localPosition = Vector3.zero;
			guideLine.transform.localRotation = Quaternion.identity;

			// Integer Random.Range excludes its upper bound, so the result is 0 or 1, choosing
			// Left or Right with even odds and never Middle.
			guideLine.LaneToGo = Random.Range( 0, 2 ) == 0 ? TrackPiece.Lane.Left : TrackPiece.Lane.Right;

			return guideLine;
		}
	}
}
