using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsalio.Localisation
{
    /// <summary>
    /// The string table of one language, held on the language strings prefab; each entry's text is
    /// looked up by its identifier, the HLCRC32 of the entry's name (as LanguageStringIdentifier).
    /// </summary>
    public class HLStrings : MonoBehaviour
    {
        [Serializable]
        public class Entry
        {
            public string m_name;
            public string m_text;
        }

        [SerializeField]
        List<Entry> m_strings = new List<Entry>();

        Dictionary<int, string> m_lookUp;

        /// <summary>
        /// Builds the identifier to text table; an existing table is kept unless regenerate is set.
        /// </summary>
        public void GenerateStringLookUp( bool regenerate )
        {
            if ( m_lookUp != null && !regenerate )
            {
                return;
            }

            m_lookUp = new Dictionary<int, string>( m_strings.Count );
            foreach ( Entry entry in m_strings )
            {
                m_lookUp[ HLCRC32.GenerateInt( entry.m_name, HLCRC32.Case.AsIs ) ] = entry.m_text;
            }
        }

        /// <summary>
        /// The text of the entry with that name; null when there is none.
        /// </summary>
        public string GetString( string stringID )
        {
            return stringID == null ? null : GetString( (LanguageStringIdentifier)HLCRC32.GenerateInt( stringID, HLCRC32.Case.AsIs ) );
        }

        /// <summary>
        /// The text for the identifier; null when the table has no such entry.
        /// </summary>
        public string GetString( LanguageStringIdentifier stringID )
        {
            GenerateStringLookUp( false );

            string text;
            return m_lookUp.TryGetValue( (int)stringID, out text ) ? text : null;
        }
    }
}
