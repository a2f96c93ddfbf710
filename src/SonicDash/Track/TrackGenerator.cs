/*
 * Feeds a Track component one template segment at a time and decides which section template each
 * segment comes from. In normal mode it reads a shuffled pool of loaded sections whose difficulty
 * range covers the current difficulty, skipping finished sections until the pool runs dry. Callers
 * can instead queue a looping ordered list, or a single section repeated a set number of times.
 * GenerateNextSegment runs the active mode's coroutine, which writes the chosen section and
 * segment into the caller's Pair, and once a section ends it applies queued mode and difficulty
 * changes. Difficulty lives in static fields shared by every instance.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using SonicDash.Templates;
using SonicDash.Utils;
using System.ComponentModel;

namespace SonicDash.Track
{
	public class TrackGenerator : MonoBehaviour
	{
		/// <summary>
		/// Set when LoadTemplates finishes; until then m_allAvailableSections is null, so any pool
		/// rebuild, such as one from Reset, would fail.
		/// </summary>
		[DefaultValue(false)]
		public bool IsLoaded { get; private set; }
		
		/// <summary>
		/// Normal draws from the difficulty pool, OrderedTrack walks m_orderedTrack in a loop, and
		/// SpecificSection repeats m_specificSection a set number of times.
		/// </summary>
		public enum GenerationType {
			Normal,
			OrderedTrack,
			SpecificSection
		}
		
		private Track m_track;
		
		// Fields for generation
		private static float s_currentGenerationDifficulty = 1.0f;
		/// <summary>
		/// Requested difficulty; it becomes the current one only when the pool is rebuilt, at a
		/// section boundary or on a forced switch.
		/// </summary>
		private static float s_nextGenerationDifficulty = 1.0f;
		public static float CurrentDifficulty { get { return s_currentGenerationDifficulty; } }
		
		/// <summary>
		/// Active mode; the requested mode in m_nextGenerationType replaces it when a section ends,
		/// or at once when forceNow is passed.
		/// </summary>
		private GenerationType m_generationType;
		public GenerationType CurrentGenerationType { get { return m_generationType; } }

		private GenerationType m_nextGenerationType;
		public GenerationType NextGenerationType { get { return m_nextGenerationType; } }

		private TemplateSection[] m_allAvailableSections;
		private List<TemplateSection> m_currentDifficultyAvailableSections = new List<TemplateSection>();
		/// <summary>
		/// Finished sections, kept out of the pool until a rebuild with ignoredUsed, or until their
		/// maximum difficulty drops below the level.
		/// </summary>
		private List<TemplateSection> m_currentDifficultyUsedSections = new List<TemplateSection>();
		/// <summary>
		/// Tunnel-exit and ground-rail sections never enter the main pool; only GenerateTunnelExit
		/// and GenerateGroundRails draw from these lists.
		/// </summary>
		private List<TemplateSection> m_currentDifficultTunnelExitsSections = new List<TemplateSection>();
		private List<TemplateSection> m_currentDifficultyGroundRailsSections = new List<TemplateSection>();
		/// <summary>
		/// Level the pool was last built for. StartNextSection checks it because another instance
		/// may already have set the shared current difficulty, which would otherwise hide the
		/// change.
		/// </summary>
		private float m_currentAvailableSectionsDifficulty = 1.0f;

		private TemplateSection[] m_orderedTrack;
		
		private TemplateSection m_specificSection;
		private int m_remainingSpecificSectionsToGenerate;
		/// <summary>
		/// When set, returning to normal zeroes the normal segment index, so the current normal
		/// section plays again from its first segment.
		/// </summary>
		private bool m_resetSegmentIndexWhenReturningToNormal = false;
		
		/// <summary>
		/// Set by a fork segment in a specific section; forces a pool rebuild at the next
		/// normal-mode section end even without a difficulty change.
		/// </summary>
		private bool m_pendingForcedRegeneration = false;


		private BitFlags32 m_possibleThemes = (BitFlags32)0;	//!< make the themes flag global to avoid generating it everytime,

		// General index
		private int m_currentSectionsIndex = 0;
		private int m_currentSegmentIndex = 0;
		// Specific indices 
		private int m_currentSpecificSegmentIndex = 0;
		// Ordered indices
		private int m_currentOrderedSectionsIndex = 0;
		private int m_currentOrderedSegmentIndex = 0;

        public static void ChangeDifficulty( float newDifficulty )
        {
            s_nextGenerationDifficulty = newDifficulty;
        }
		
		/// <summary>
		/// Indices and the used list are cleared before the rebuild, so a non-ordered reset gets
		/// every section in range; the track is cleared last. Only isOrdered changes the mode,
		/// forcing ordered mode from the start of the stored list.
		/// </summary>
		public void Reset( bool isOrdered )
		{
			// Reset indices
			m_currentSectionsIndex = 0;
			m_currentSegmentIndex = 0;
			m_currentSpecificSegmentIndex = 0;
			m_currentOrderedSectionsIndex = 0;
			m_currentOrderedSegmentIndex = 0;
			
			m_pendingForcedRegeneration = false;

			m_currentDifficultyUsedSections.Clear();
			
			if( !isOrdered )
			{
				UpdateForNewDifficulty( s_currentGenerationDifficulty, false );
			}
			else
			{
				SetGenerationToOrdered( m_orderedTrack, true, true );
			}
			
			m_track.Clear();
		}
		
		/// <summary>
		/// Advances normal generation to the next pooled section. A changed difficulty rebuilds the
		/// pool and restarts at its first section. Otherwise the index moves on, and running past
		/// the end rebuilds with the used list cleared, so a pool of 3 at index 2 starts again at 0
		/// with every in-range section eligible.
		/// </summary>
		public void StartNextSection()
		{
			// if difficulty has changed!
			if( s_currentGenerationDifficulty != s_nextGenerationDifficulty ||
				m_currentAvailableSectionsDifficulty != s_nextGenerationDifficulty )
			{
				UpdateForNewDifficulty(s_nextGenerationDifficulty, false);
		
				// quickly start next section from the beginning
				m_currentSectionsIndex = 0;
				m_currentSegmentIndex = 0;
			}
			else
			{
				m_currentSectionsIndex++;
				
				// if reached the end of all the sections, cycle through again from the beginning.
				if( m_currentSectionsIndex >= m_currentDifficultyAvailableSections.Count )
				{
					UpdateForNewDifficulty(s_currentGenerationDifficulty, true);
					m_currentSectionsIndex = 0;
				}
			}
			
			// set the segment index to 0 to start at the beginning of the next section
			m_currentSegmentIndex = 0;
		}
		
		/// <summary>
		/// Queues normal mode; forceNow switches at once and rebuilds the pool if the requested
		/// difficulty differs from the current one.
		/// </summary>
		public void SetGenerationToNormal( bool forceNow )
		{
			m_nextGenerationType = GenerationType.Normal;
			
			if( forceNow )
			{
				m_generationType = m_nextGenerationType;
				
				// if difficulty has changed!
				if( s_currentGenerationDifficulty != s_nextGenerationDifficulty )
				{
					UpdateForNewDifficulty(s_nextGenerationDifficulty, false);
				}
			}
			
			if( m_resetSegmentIndexWhenReturningToNormal )
				m_currentSegmentIndex = 0;
		}
		
		/// <summary>
		/// A null orderedTrack keeps the stored list, which is how Reset restarts the same ordered
		/// track.
		/// </summary>
		public void SetGenerationToOrdered( TemplateSection[] orderedTrack, bool forceNow, bool resetToBeginning )
		{
			m_nextGenerationType = GenerationType.OrderedTrack;
			
			if( forceNow )
				m_generationType = m_nextGenerationType;
			
			if( orderedTrack != null )
				m_orderedTrack = orderedTrack;
			
			if( resetToBeginning )
			{
				m_currentOrderedSectionsIndex = 0;
				m_currentOrderedSegmentIndex = 0;
			}
		}
		
		/// <summary>
		/// With amount 2 the section plays twice before normal mode returns; without forceNow the
		/// switch waits for the current section to end.
		/// </summary>
		public void SetGenerationToSpecific( TemplateSection specificSection, int amount, bool forceNow, bool resetToBeginning, bool resetSegmentIndexWhenReturningToNormal )
		{
			m_nextGenerationType = GenerationType.SpecificSection;
			m_remainingSpecificSectionsToGenerate = amount;
			m_resetSegmentIndexWhenReturningToNormal = resetSegmentIndexWhenReturningToNormal;
			
			if( forceNow )
				m_generationType = m_nextGenerationType;

			m_specificSection = specificSection;
			
			if( resetToBeginning )
				m_currentSpecificSegmentIndex = 0;
		}
		
		/// <summary>
		/// Queues one random ground-rails section for the next section boundary, after which normal
		/// generation resumes with its indices untouched. Random.Range with ints excludes the
		/// maximum.
		/// </summary>
		public void GenerateGroundRails()
		{
			int sectionIndex = Random.Range( 0, m_currentDifficultyGroundRailsSections.Count );
			SetGenerationToSpecific( m_currentDifficultyGroundRailsSections[sectionIndex], 1, false, true, false );
		}

		/// <summary>
		/// Same as ground rails, except that the normal section then restarts from its first
		/// segment.
		/// </summary>
		public void GenerateTunnelExit()
		{
			int sectionIndex = Random.Range( 0, m_currentDifficultTunnelExitsSections.Count );
			SetGenerationToSpecific( m_currentDifficultTunnelExitsSections[sectionIndex], 1, false, true, true );
		}
		
		/// <summary>
		/// Yields until Track has built the segment written into result. requiredLength is read
		/// after the mode's index has advanced, so the check below holds right after a section's
		/// last segment: a 4-segment section leaves the index at 4 on its fourth call. Only then do
		/// the specific countdown, the queued mode switch and a pending normal rebuild apply.
		/// </summary>
		public IEnumerator GenerateNextSegment( TrackPiece.Lane lane, Pair<TemplateSection, TemplateSegment> result, bool restrictGaps )
		{
			int requiredLength = 0;
			
			if( m_generationType == GenerationType.SpecificSection )
			{
				yield return StartCoroutine( GenerateNextSegmentSpecificSection( lane, result, restrictGaps ) );
				requiredLength = m_currentSpecificSegmentIndex;
			}
			else if( m_generationType == GenerationType.OrderedTrack )
			{
				yield return StartCoroutine( GenerateNextSegmentOrderedTrack( lane, result, restrictGaps ) );
				requiredLength = m_currentOrderedSegmentIndex;
			}
			else
			{
				yield return StartCoroutine( GenerateNextSegmentNormal( lane, result, restrictGaps ) );
				requiredLength = m_currentSegmentIndex;
			}
			

			if( result.First.m_templateSegments.Length == requiredLength )
			{
				if( m_generationType == GenerationType.SpecificSection )
				{
					m_remainingSpecificSectionsToGenerate--;
					if( m_remainingSpecificSectionsToGenerate == 0 )
						SetGenerationToNormal(false);
				}

				if( m_generationType != m_nextGenerationType )
					m_generationType = m_nextGenerationType;
					
				if( m_generationType == GenerationType.Normal )
				{
					// check if difficulty has changed!
					if( s_currentGenerationDifficulty != s_nextGenerationDifficulty || m_pendingForcedRegeneration )
					{
						UpdateForNewDifficulty(s_nextGenerationDifficulty, false);
					}
				}
			}
		}
		
		/// <summary>
		/// Wrapping the index to 0 at the section's length is how an amount above one repeats the
		/// section; each pass opens a new track section.
		/// </summary>
		private IEnumerator GenerateNextSegmentSpecificSection( TrackPiece.Lane lane, Pair<TemplateSection, TemplateSegment> result, bool restrictGaps )
		{
			result.First = m_specificSection;

			if( result.First.m_templateSegments.Length == m_currentSpecificSegmentIndex )
			{
				m_currentSpecificSegmentIndex = 0;
			}
			
			if( m_currentSpecificSegmentIndex == 0 )
			{
				m_track.StartSection( result.First.name, lane );
			}

			result.Second = result.First.m_templateSegments[m_currentSpecificSegmentIndex];
			yield return StartCoroutine( m_track.CreateNextSegmentLike( result.First, result.Second, lane, restrictGaps ) );
			
			if( result.Second.IsFork() )
			{
				m_pendingForcedRegeneration = true;
			}

			m_currentSpecificSegmentIndex++;
		}
		
		/// <summary>
		/// After a section's last segment, moves to the next ordered section, wrapping to the
		/// first. A track section is also opened whenever Track has none.
		/// </summary>
		private IEnumerator GenerateNextSegmentOrderedTrack( TrackPiece.Lane lane, Pair<TemplateSection, TemplateSegment> result, bool restrictGaps )
		{
			result.First = m_orderedTrack[m_currentOrderedSectionsIndex];

			// If we've reached the end of the current section, proceed to next or start over
			if( result.First.m_templateSegments.Length == m_currentOrderedSegmentIndex )
			{
				m_currentOrderedSectionsIndex = (m_currentOrderedSectionsIndex + 1) % m_orderedTrack.Length;
				result.First = m_orderedTrack[m_currentOrderedSectionsIndex];
				m_currentOrderedSegmentIndex = 0;
			}
			
			if( m_currentOrderedSegmentIndex == 0 || m_track.m_sections.Count == 0 )
			{
				m_track.StartSection( result.First.name, lane );
			}

			result.Second = result.First.m_templateSegments[m_currentOrderedSegmentIndex];
			yield return StartCoroutine( m_track.CreateNextSegmentLike( result.First, result.Second, lane, restrictGaps ) );
			m_currentOrderedSegmentIndex++;
		}
		
		/// <summary>
		/// StartNextSection leaves the segment index at 0, so the check below opens a track section
		/// for the new one. A section joins the used list only after its last segment.
		/// </summary>
		private IEnumerator GenerateNextSegmentNormal( TrackPiece.Lane lane, Pair<TemplateSection, TemplateSegment> result, bool restrictGaps )
		{
			result.First = m_currentDifficultyAvailableSections[m_currentSectionsIndex];

			if( result.First.m_templateSegments.Length == m_currentSegmentIndex )
			{
				// NB : this will increment the section index
				StartNextSection();
				result.First = m_currentDifficultyAvailableSections[m_currentSectionsIndex];
			}
			
			if( m_currentSegmentIndex == 0 )
			{
				m_track.StartSection( result.First.name, lane );
			}

			result.Second = result.First.m_templateSegments[m_currentSegmentIndex];
			yield return StartCoroutine( m_track.CreateNextSegmentLike( result.First, result.Second, lane, restrictGaps ) );
			m_currentSegmentIndex++;
			
			if( result.First.m_templateSegments.Length == m_currentSegmentIndex )
			{
				// Add this one to the used sections
				m_currentDifficultyUsedSections.Add( result.First );
			}
		}

		public void DespawnFirstSegment()
		{
			m_track.DespawnSegmentAtIndex(0);
		}
		
		// Use this for initialization
		void Start ()
		{
			// Grab a reference to the Track component
			m_track = GetComponent<Track>();
			
			// continue the initialisation after load of templates is complete
			StartCoroutine( LoadTemplates() );
		}
		
		/// <summary>
		/// Chooses the bundle and path from the Track's type, then stores every loaded asset
		/// carrying a TemplateSection as the full template set.
		/// </summary>
		private IEnumerator LoadTemplates()
		{
			var trackType = m_track.TrackType;
			
			// Grab that data and convert it to something quickly parsable
            string assetBundleName = string.Empty;
			string assetPath = "Assets/Dash Assets/Prefabs/Track/SectionTemplates/";
			switch( trackType )
			{
			case Track.Type.Main: 
				assetBundleName = "TrackTemplatesMain";
				assetPath += "Main";
				break;
			case Track.Type.Rails: 
				assetBundleName = "TrackTemplatesRails";
				assetPath += "Rails";
				break;
			case Track.Type.Enerbeam: 
				assetBundleName = "TrackTemplatesEnerbeam";
				assetPath += "Enerbeam";
				break;
			}
			
			List<TemplateSection> sections = new List<TemplateSection>();
			yield return StartCoroutine( AssetManager.LoadAllAssetsWithComponent<TemplateSection>( assetBundleName, assetPath, sections, AssetManager.Flags.AddToScene | AssetManager.Flags.SetAssetSceneInactive ) );
			
			m_allAvailableSections = sections.ToArray();
			
			IsLoaded = true;
			
		}
		
		/// <summary>
		/// Iterates backwards so RemoveAt does not skip entries. Such sections are out of range
		/// anyway, and dropping them lets them return if difficulty later falls.
		/// </summary>
		void RemoveLowLevelSectionsFromUsedSections( float difficultyLevel ) 
		{
			// Purge the used sections that are below the new difficulty, so we can recycle them
			for( int i = m_currentDifficultyUsedSections.Count - 1; i >= 0; --i )
			{
				if( m_currentDifficultyUsedSections[ i ].m_difficultyMax < difficultyLevel )
				{
					m_currentDifficultyUsedSections.RemoveAt( i );
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the three lists from the full template set. A section qualifies when minimum
		/// &lt;= level &lt;= maximum and, unless ignoredUsed, it is not in the used list. Main-pool
		/// sections lacking the selected theme bits are then removed. If the main pool is empty,
		/// the method calls itself once with ignoredUsed set; if it is still empty,
		/// m_currentAvailableSectionsDifficulty is left unchanged.
		/// </summary>
		void GenerateCurrentSections( float difficultyLevel, bool ignoredUsed )
		{
			// Reset the current sections
			m_currentDifficultyAvailableSections.Clear();
			m_currentDifficultyGroundRailsSections.Clear();
			m_currentDifficultTunnelExitsSections.Clear();

			m_possibleThemes.clear();
			TemplateSection.Themes[] themes = EnumUtilities.GetValues<TemplateSection.Themes>();

			// First purge the previous used sections 
			RemoveLowLevelSectionsFromUsedSections( difficultyLevel );

			// Here select N themes from 0 to themes.Length and remove those sections that doesn't have these themes
			
			string msg = "Generator : " + this.gameObject.name + ". Difficulty = " + difficultyLevel + " Sections : { ";
			string themesmsg = "Possible Themes: { ";
			// Go through all available sections and filter those that are possible at this difficulty level
			for( int i = 0; i < m_allAvailableSections.Length; i++ )
			{
				if( m_allAvailableSections[ i ].m_difficultyMin <= difficultyLevel &&
				    m_allAvailableSections[ i ].m_difficultyMax >= difficultyLevel )
				{
					if( ignoredUsed || !m_currentDifficultyUsedSections.Contains( m_allAvailableSections[ i ] ) )
					{
						if( m_allAvailableSections[ i ].m_isGroundRails )
						{
							m_currentDifficultyGroundRailsSections.Add( m_allAvailableSections[ i ] );
						}
						else if( m_allAvailableSections[ i ].m_isTunnelExit )
						{
							m_currentDifficultTunnelExitsSections.Add( m_allAvailableSections[ i ] );
						}
						else
						{
							m_currentDifficultyAvailableSections.Add( m_allAvailableSections[ i ] );
						}
					
						msg += m_allAvailableSections[ i ].name + ", ";

						// bitmask possible themes
						for( int j = 0; j < themes.Length; j++ )
						{
							// A theme bit is set only when the section holds every flag of that
							// theme value, and each bit is recorded once.
							if( !m_possibleThemes.isSet((int) themes[j]) && ((m_allAvailableSections[ i ].SectionThemes & themes[j]) == themes[j]))
							{
								themesmsg += themes[j] + ", ";
								m_possibleThemes.set((int) themes[j], true);
							}
						}
					}
				}
			}
			msg += "}";
			themesmsg += "}";
			log(msg);
			log(themesmsg);

			// Pick at random a number of themes
			int numSetBits = m_possibleThemes.numberOfSetBits();
			int randomThemesIndex = Random.Range(0, numSetBits+1);

			// Overwritten with 0, so the index test below only matches when no theme is set.
			randomThemesIndex = 0;	// set for on 0, as we always want all segments now, but when more famillies are implemented we can do that here
			int mask = m_possibleThemes.getMaskFromNthSetBit(randomThemesIndex);	// get the selected theme mask for easy sections checking

			log("Selected Theme Index : " + randomThemesIndex);

			// now remove from the sections
			themesmsg = "Removed Sections : { ";
			// With the index fixed at 0, this branch is taken only when no theme bit was set and
			// the main pool is empty.
			if( randomThemesIndex == numSetBits && m_currentDifficultyAvailableSections.Count == 0 )
			{
				if( !ignoredUsed )
					GenerateCurrentSections( difficultyLevel, true );
				return;
			}
			else
			{
				for( int i = m_currentDifficultyAvailableSections.Count-1; i >= 0; --i )
				{
					if( ((int) m_currentDifficultyAvailableSections[i].SectionThemes & mask) != mask )
					{
						themesmsg += m_currentDifficultyAvailableSections[i].name + ", ";
						m_currentDifficultyAvailableSections.RemoveAt(i);
					}
				}

			}
			themesmsg += "}";
			log(themesmsg);

			if( m_currentDifficultyAvailableSections.Count == 0 )
			{
				if( !ignoredUsed )
					GenerateCurrentSections( difficultyLevel, true );
				return;
			}
			else
			{
				// Recorded only on success, so after an empty build StartNextSection keeps seeing
				// a mismatch and retries.
				m_currentAvailableSectionsDifficulty = difficultyLevel;
			}
		}

		void log( string text )
		{
		}

		
        /// <summary>
        /// Shared entry point for rebuilds: writes the static current difficulty, clears the
        /// pending fork rebuild, then builds and shuffles the lists and returns to the start of the
        /// pool. ignoredUsed also empties the used list first.
        /// </summary>
        void UpdateForNewDifficulty( float newDifficulty, bool ignoredUsed )
        {
			s_currentGenerationDifficulty = newDifficulty;
			m_pendingForcedRegeneration = false;
			// Reset the Used Sections
			if( ignoredUsed )
			{
				m_currentDifficultyUsedSections.Clear();
			}

			// Generate the new difficulty sections
			GenerateCurrentSections( s_currentGenerationDifficulty, ignoredUsed );
			
			// Randomize the new difficulty sections
			Utilities.Shuffle( m_currentDifficultyAvailableSections );
			Utilities.Shuffle( m_currentDifficultyGroundRailsSections );
			Utilities.Shuffle( m_currentDifficultTunnelExitsSections );
						
			// Set the generator back to the beginning, in case there are less sections at the higher difficulty
			m_currentSectionsIndex = 0;
			m_currentSegmentIndex = 0;
        }
	}
}
