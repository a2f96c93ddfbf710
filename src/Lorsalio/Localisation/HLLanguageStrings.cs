/*
 * Loads the string table prefab for the current language through AssetManager and serves lookups
 * from its HLStrings component, returning null until one is loaded. After the first load it keeps
 * polling the asset handle. Once a newer bundle is pending, it updates the bundle and reloads the
 * table.
 */
using UnityEngine;
using System.Collections;

namespace Lorsalio.Localisation
{
    public class HLLanguageStrings : MonoBehaviour
    {
        [SerializeField]
        string m_stringFile;

        public string StringFile { get { return m_stringFile; } }

        HLStrings m_hlStrings;

        AssetHandle m_assetHandle;

        public static bool IsLoaded { get; private set; }

        public string GetString(string stringID)
        {
            if(m_hlStrings == null)
            {
                return null;
            }

            return m_hlStrings.GetString( stringID );
        }

        public string GetString( LanguageStringIdentifier stringID )
        {
            if(m_hlStrings == null)
            {
                return null;
            }

            return m_hlStrings.GetString( stringID );
        }

        public void ReloadAll()
        {
            ResetAll();
            LoadAllStringFiles( HLLanguage.State.CurrentLanguage );
        }

        public void ResetAll()
        {
            m_hlStrings = null;
        }

        /// <summary>
        /// Reads HLLanguage.State, which HLLanguageState sets in its Awake.
        /// </summary>
        void Start()
        {
            HLLanguage.Strings = this;
            LoadAllStringFiles( HLLanguage.State.CurrentLanguage );
        }

        void OverridesAppliedHandler()
        {
            m_hlStrings.GenerateStringLookUp( true );
        }

        public void LoadAllStringFiles(HLLanguageState.Language language)
        {
            StartCoroutine( LoadStringsFile( m_stringFile, language ) );
        }

        IEnumerator LoadStringsFile( string stringFile, HLLanguageState.Language language )
        {          
            // Enum ToString gives the member name, so a string file Strings with French yields the
            // asset name Strings_French and a path ending in Language
            // Strings/Strings_French.prefab.
            string filename = string.Format( "{0}_{1}", stringFile, language.ToString() );

            string filePath = string.Format( "{0}{1}{2}{3}",
                "Assets/Dash Assets/Prefabs/",
                "Language Strings/",
                filename,
                ".prefab"
            );

            m_assetHandle = AssetManager.LoadAsset ( filename, filePath, typeof( GameObject ) );
            while ( !m_assetHandle.IsReady )
            {
                yield return null;
            }

            GameObject stringsObject = m_assetHandle.Asset as GameObject;
            if ( stringsObject != null )
            {
                m_hlStrings = stringsObject.GetComponent<HLStrings> ();
                if ( m_hlStrings != null )
                {
                    m_hlStrings.GenerateStringLookUp ( false );
                }
            }

            // Set even when the prefab has no HLStrings component, in which case GetString keeps
            // returning null.
            IsLoaded = true;

            // Polls every 10 seconds and leaves only when the loaded copy is out of date and a
            // newer bundle is pending.
            while ( m_assetHandle.IsLatest || !m_assetHandle.IsLatestPending )
            {
                yield return new WaitForSeconds ( 10.0f );
            }

            yield return StartCoroutine( m_assetHandle.UpdateToLatest () );

            // ReloadAll starts a new LoadStringsFile coroutine, which carries on the polling from
            // here.
            ReloadAll();

            m_assetHandle.UnloadBundle ();
        }
    }
}
