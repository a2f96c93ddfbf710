using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the downloadable bundles and builds an asset-name-to-bundle lookup when the asset loads.
/// </summary>
public class AssetBundleCatalog : ScriptableObject
{
    [System.Serializable]
    public class AssetBundleData
    {
        [UnityEngine.SerializeField]
        private string m_bundleName;

        [UnityEngine.SerializeField]
        private int m_bundleIndex;

        [UnityEngine.SerializeField]
        private int m_bundleCRC;

        [UnityEngine.SerializeField]
        private bool m_criticalDownload;

        [UnityEngine.SerializeField]
        private string m_requiredKey;

        [UnityEngine.SerializeField]
        private string m_tag;

        [UnityEngine.SerializeField]
        private List<string> m_bundleAssets = new List<string>();

        [UnityEngine.SerializeField]
        private string m_requiredBundle;

        [UnityEngine.SerializeField]
        private string m_hiResBundle;

        [UnityEngine.SerializeField]
        private bool m_isCommon;

        public AssetBundleData(string name, int bundleIndex, int crc, bool criticalDownload, string key, string tag, string requiredBundle, bool isCommon)
        {
            m_bundleName = name;
            m_bundleIndex = bundleIndex;
            m_bundleCRC = crc;
            m_criticalDownload = criticalDownload;
            m_requiredKey = key;
            m_tag = tag;

            m_requiredBundle = requiredBundle;
            m_isCommon = isCommon;

            m_hiResBundle = string.Empty;
        }

        ///<summary>
        ///Unique name of asset bundle
        ///</summary>
        public string BundleName { get { return BundleIndex == -1 ? m_bundleName : m_bundleName + "_" + m_bundleIndex.ToString( ) + "_"; } }
        public string BundleBaseName { get { return m_bundleName; } }
        public int BundleIndex { get { return m_bundleIndex; } }
        ///<summary>
        ///Crc of asset bundle file downloaded from asset cdn
        ///</summary>
        public int CRC { get { return m_bundleCRC; } }

        ///<summary>
        ///Whether bundle is critical for basic gameplay and gui to function.
        ///This is used to ensure that critical bundles are downloaded before
        ///allowing gameplay.
        ///</summary>
        public bool CriticalDownload { get { return m_criticalDownload; } }

        ///<summary>
        ///Key to use for seaparate bundle decryption, when set to empty bundle
        ///is not encrypted.
        ///</summary>
        public string Key { get { return m_requiredKey; } }

        ///<summary>
        ///Prefab tag associated with this data, usually used to associate a bundle
        ///with a given room in GUI
        ///</summary>
        public string Tag { get { return m_tag; } }

        ///<summary>
        ///List of assets provided by this bundle
        ///</summary>
        public List<string> Assets { get { return m_bundleAssets; } }

        public string RequiredBundle { get { return m_requiredBundle; } }

        public string HiResBundle { get { return m_hiResBundle; } }
        public bool IsCommon { get { return m_isCommon; } }
    }

    [UnityEngine.SerializeField]
    private List<AssetBundleData> m_bundles = new List<AssetBundleData>();

    private Dictionary<string, AssetBundleData> m_assetLookup = new Dictionary<string, AssetBundleData>();

    public List<AssetBundleData> Bundles { get { return m_bundles; } }

    //Create an association with the asset name
    private void OnEnable() 
    {
        for(int i = 0; i < m_bundles.Count; i++ ) 
        {
            for(int j = 0; j < m_bundles[i].Assets.Count; j++)
            {
                // Dictionary.Add throws if two bundles list the same asset name, so each asset
                // must belong to one bundle.
                m_assetLookup.Add( m_bundles[i].Assets[j], m_bundles[i] );
            }
        }
    }

    ///<summary>
    ///Retrieve bundle data corresponding to an asset provided by an asset bundle
    ///</summary>
    public AssetBundleData GetAssetBundleDataForAssetName(string assetName)
    {
        AssetBundleData bundle = null;
        // Gives null for an asset that no bundle lists.
        m_assetLookup.TryGetValue( assetName, out bundle );
        return bundle;
    }

    ///<summary>
    ///Retrieve bundle data for a given bundle name
    ///</summary>
    public AssetBundleData GetAssetBundleDataForBundleName(string bundleName)
    {
        for(int i = 0; i < m_bundles.Count; i++ ) 
        {
            // Compares the indexed name, so indexed bundles are not found by their base name; use
            // GetAssetBundlesForBaseName.
            if( m_bundles[i].BundleName.Equals( bundleName ))
            {
                return m_bundles[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Always gives a new, possibly empty, list and returns how many bundles share the base name.
    /// </summary>
    public int GetAssetBundlesForBaseName( string baseName, out List<AssetBundleData> bundles )
    {
        bundles = new List<AssetBundleData>();

        for( int i = 0; i < m_bundles.Count; i++ )
        {
            if ( m_bundles[i].BundleBaseName.Equals( baseName ) )
            {
                bundles.Add( m_bundles[i] );
            }
        }

        return bundles.Count;
    }
}
