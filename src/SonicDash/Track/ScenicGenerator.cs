/*
 * Hands out scenic segments for the current zone. It keeps a list of segments for each
 * ScenicSegment.Type and a cursor into each list. GetNextScenicSegment returns the next entry in
 * list order, reshuffling that type's list once it runs out, and spawns an instance from the track
 * pools by the entry's name. On a zone change, GenerateCurrentSegments rebuilds every list from
 * TrackResourcesManager's zone pieces. Awake must run first, because it sets Instance and creates
 * the lists that the other methods read and clear.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using SonicDash.Utils;
using Lorsalio;

namespace SonicDash.Track
{
	public class ScenicGenerator : MonoBehaviour
	{
		List<ScenicSegment>[]	m_currentZoneAvailableSegments = new List<ScenicSegment>[ EnumUtilities.GetCount<ScenicSegment.Type>() ];
		int[]					m_currentSegmentIndex = new int[ EnumUtilities.GetCount<ScenicSegment.Type>() ];

		public static ScenicGenerator Instance { get; private set; }

		public ScenicSegment GetNextScenicSegment( ScenicSegment.Type type )
		{
			int typeIndex = (int)type;
			// With 3 Straight entries and a cursor at 3, the list is reshuffled and the cursor
			// reset to 0. It then becomes 1, and entry 0 is spawned.
			if ( m_currentSegmentIndex[ typeIndex ] >= m_currentZoneAvailableSegments[ typeIndex ].Count )
			{
				GenerateCurrentSegments( false, false, type );
			}

			m_currentSegmentIndex[ typeIndex ]++;

			// The cursor already points past the chosen entry, hence the -1. Only the entry's name
			// is used here, to find a pool to spawn from.
			nwPrefabPool.PoolIdentifier poolID = TrackResourcesManager.TrackPools.GetPool( m_currentZoneAvailableSegments[ typeIndex ][ m_currentSegmentIndex[ typeIndex ] - 1 ].name );
			return TrackResourcesManager.TrackPools.Spawn( poolID ).GetComponent<ScenicSegment>();
		}

		public void GenerateCurrentSegments( bool changedZone, bool changeAll, ScenicSegment.Type? type )
		{
			// This is the index of the type-0 (Straight) entry handed out last; it is -1 before
			// any has been handed out.
			int i = m_currentSegmentIndex[ 0 ] - 1;

			ScenicSegment toMoveToEnd = null;

			if ( !changedZone && i >= 0 )
			{
				// Only taken once at least one type-0 piece has been handed out.
				toMoveToEnd = m_currentZoneAvailableSegments[ 0 ][ i ];
			}

			if ( changedZone )
			{
				for ( int j = 0; j < EnumUtilities.GetCount<ScenicSegment.Type>(); j++ )
				{
					m_currentZoneAvailableSegments[ j ].Clear();
				}

				for ( int j = 0; j < TrackResourcesManager.Instance.ZoneScenicPieces.Length; j++ )
				{
					int typeIndex = (int)TrackResourcesManager.Instance.ZoneScenicPieces[ j ].m_type;
						
					m_currentZoneAvailableSegments[ typeIndex ].Add( TrackResourcesManager.Instance.ZoneScenicPieces[ j ] );
				}
			}

			for ( int n = 0; n < EnumUtilities.GetCount<ScenicSegment.Type>(); n++ )
			{
				// Without changeAll or changedZone, only the requested type is reshuffled and its
				// cursor reset. A null type then resets nothing.
				if ( !changeAll && !changedZone && type != ( ScenicSegment.Type )n )
				{
					continue;
				}

				Utilities.Shuffle( m_currentZoneAvailableSegments[ n ] );
				m_currentSegmentIndex[ n ] = 0;
			}

			// If the reshuffled Straight list starts with the piece handed out last, that piece
			// moves to the end so it is not handed out twice in a row.
			if ( !changedZone && toMoveToEnd != null && m_currentZoneAvailableSegments[ 0 ][ 0 ] == toMoveToEnd )
			{
				// Remove and add to end
				m_currentZoneAvailableSegments[ 0 ].RemoveAt( 0 );
				m_currentZoneAvailableSegments[ 0 ].Add( toMoveToEnd ); 
			}
		}



		/// <summary>
		/// Returns the instance to the track pools it was spawned from.
		/// </summary>
		public void DespawnScenic( ScenicSegment scenic )
		{
			TrackResourcesManager.TrackPools.Despawn( scenic.gameObject );
		}

		public void Unload()
		{
			for ( int i = 0; i < EnumUtilities.GetCount<ScenicSegment.Type>(); i++ )
			{
				m_currentZoneAvailableSegments[ i ].Clear();
			}
		}


		
		private void Awake()
		{
			Instance = this;
			for ( int i = 0; i < EnumUtilities.GetCount<ScenicSegment.Type>(); i++ )
			{
				// Every type needs its own list before any method indexes
				// m_currentZoneAvailableSegments.
				m_currentZoneAvailableSegments[i] = new List<ScenicSegment>();
			}
		}
	}
}
