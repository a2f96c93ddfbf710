/*
 * Tracks Unity asset bundles by name and CRC, choosing for each one whether to use the copy
 * packaged with the app, the Unity cache, or a download. At Start it reads the embedded resource
 * list and the XML status file of recorded CRCs. It then loads the catalog from streaming assets,
 * can replace it with a downloaded override catalog, loads every common bundle, and then polls the
 * catalog for changed CRCs so newer bundles can be prepared as upgrades. Callers get
 * AssetBundleHandle objects that wrap one shared AssetBundleRef per bundle name, wait for IsReady,
 * then Load, and can later UpdateToLatest.
 */
#define DEBUG_BUNDLES

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System;



public class AssetBundleManager : MonoSingleton<AssetBundleManager>
{
    /// <summary>
    /// Calls to this method compile only while DEBUG_BUNDLES is defined, as it is at the top of
    /// this file. Without the symbol, the calls are dropped together with the string formatting in
    /// their arguments.
    /// </summary>
    [System.Diagnostics.Conditional( "DEBUG_BUNDLES" )]
    public static void Log(object message)
    {

    }

    /// <summary>
    /// ManageCatalog parses this as a hex CRC for the required catalog every five seconds. An empty
    /// value leaves the previous requirement in place.
    /// </summary>
    [SerializeField] string m_androidChecksum = string.Empty;
    [SerializeField] string m_iosChecksum = string.Empty;
    /// <summary>
    /// The file sits in Application.persistentDataPath and holds an AssetBundleDownloadStatus
    /// serialized as XML.
    /// </summary>
    static readonly string AssetBundleStatusFileName = "AssetBundles.xml";
    /// <summary>
    /// This is appended to streamingAssetsPath, both for the local catalog and for ResourcePath of
    /// packaged bundles.
    /// </summary>
    static readonly string AssetBundleResourcePath = "/AssetBundles";

    /// <summary>
    /// Holds one live ref per bundle name, shared by every handle for that name. LoadAssetBundle
    /// adds entries, and nothing in this class removes them.
    /// </summary>
    static Dictionary<string, AssetBundleRef> m_assetBundleContents = new Dictionary<string, AssetBundleRef>();
    /// <summary>
    /// Holds newer refs that are prepared but not yet swapped in, keyed by bundle name.
    /// TryUpdatetoLatest copies an entry into the live ref and removes it, and ManageAssetBundles
    /// skips any name already present here.
    /// </summary>
    static Dictionary<string, AssetBundleRef> m_assetBundleUpgrades = new Dictionary<string, AssetBundleRef>();
    /// <summary>
    /// This stays null until Start runs. Every CRC lookup and Save depends on it.
    /// </summary>
    static AssetBundleDownloadStatus m_assetBundlesDownloadStatus = null;
    static AssetBundleCatalog m_localCatalog = null;
    /// <summary>
    /// A catalog taken from a downloaded "catalog" bundle. While it is set, GetCurrentCatalog
    /// prefers it over m_localCatalog.
    /// </summary>
    static AssetBundleCatalog m_overrideCatalog = null;
    /// <summary>
    /// This becomes true once a catalog is usable, even when no override catalog could be loaded.
    /// </summary>
    static bool m_isReady = false;

    // ASSETS EMBEDDED DIRECTLY IN THE PACKAGES
    static ResourceList m_embeddedBundles;

    //--------------------------------------------

    public static Dictionary<string, AssetBundleRef> Contents
    {
        get
        {
            return m_assetBundleContents;
        }
    }

    public static bool IsReady
    {
        get
        {
            // Both the singleton instance and the flag are needed, because the fields are static
            // and outlive the component.
            return MonoSingleton<AssetBundleManager>.Instance != null && m_isReady;
        }
    }

    /// <summary>
    /// The status must exist before ManageCatalog runs, since that coroutine reads it at once. When
    /// the file is missing or cannot be parsed, a fresh empty status is written, so later Loads
    /// start from a valid file.
    /// </summary>
    void Start()
    {
        if ( !Load() )
        {
            m_assetBundlesDownloadStatus = new AssetBundleDownloadStatus();
            Save();
        }

        StartCoroutine( ManageCatalog() );
    }

    /// <summary>
    /// Returns true only when the status file exists and deserializes without an
    /// InvalidOperationException, which is how XmlSerializer reports malformed XML. The embedded
    /// resource list is loaded in every case.
    /// </summary>
    static bool Load()
    {
        // LOAD EMBEDDED ASSETS
        m_embeddedBundles = Resources.Load<ResourceList>( "AssetBundles/resourcelist" );

        // LOAD THE STATUS OF DOWNLOADED ASSETS
        string filePath = System.IO.Path.Combine( Application.persistentDataPath, AssetBundleStatusFileName );
        if ( File.Exists( filePath ) )
        {
            XmlSerializer serializer = new XmlSerializer( typeof(AssetBundleDownloadStatus) );
            using ( FileStream file = new FileStream( filePath, FileMode.Open ) )
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // With no resolver, external entities or DTDs named in the file are not fetched
                // while reading.
                settings.XmlResolver = null;
                using ( XmlReader reader = XmlReader.Create( file, settings ) )
                {
                    try
                    {
                        m_assetBundlesDownloadStatus = serializer.Deserialize( reader ) as AssetBundleDownloadStatus;
                    }
                    catch ( InvalidOperationException )
                    {
                        // Returning from inside both using blocks still disposes the reader and
                        // the stream. Start then overwrites the file with a new empty status.
                        return false;
                    }
                }
            }
            return true;
        }
        return false;
    }

    static void Save()
    {
        string filePath = System.IO.Path.Combine( Application.persistentDataPath, AssetBundleStatusFileName );
        XmlSerializer serializer = new XmlSerializer( typeof(AssetBundleDownloadStatus) );
        // FileMode.Create truncates an existing file, so each Save rewrites the whole status.
        FileStream file = new FileStream( filePath, FileMode.Create );
        serializer.Serialize( file, m_assetBundlesDownloadStatus );
        file.Close();
    }

    //--------------------------------------------------------------------------------------

    IEnumerator ManageCatalog()
    {
        // A recorded catalog CRC of 0 means no downloaded catalog is known, so the local catalog
        // alone is used at startup.
        int requiredCRCVersion = m_assetBundlesDownloadStatus.GetCRCForBundle( "catalog" );
        int loadedVersion = -1;
        // The local catalog is loaded first, so GetCurrentCatalog has a fallback whether or not an
        // override is found.
        yield return StartCoroutine( LoadLocalCatalog() );
        if ( requiredCRCVersion == 0 )
        {
            loadedVersion = 0;
        }
        else
        {
            AssetBundleRef assetBundleRef = new AssetBundleRef( "catalog" );
            // At startup only a packaged or already cached catalog is accepted, without
            // downloading. If none is found, loadedVersion stays -1 and the loop below retries
            // with downloads allowed.
            yield return StartCoroutine( PrepareBundle( assetBundleRef, requiredCRCVersion, true ) );
            if ( assetBundleRef.IsReady )
            {
                yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( Load( assetBundleRef ) );
                // Unload with false frees the bundle file but keeps the catalog asset already
                // taken from mainAsset. Load has already recorded the catalog CRC in the status.
                SetOverrideCatalog( assetBundleRef.m_assetBundle.mainAsset as AssetBundleCatalog );
                loadedVersion = requiredCRCVersion;
                Unload( assetBundleRef, false );
            }
        }
        m_isReady = true;
        MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( LoadCommonBundles() );

        // Whenever the required CRC differs from the loaded one, the catalog is fetched again,
        // this time allowed to download. For example, a checksum of "1A2B" makes
        // requiredCRCVersion 0x1A2B, which is 6699. That differs from a loadedVersion of 0, so the
        // catalog with CRC 6699 is prepared and set as the override.
        while ( true )
        {
            if ( loadedVersion != requiredCRCVersion )
            {
                if ( requiredCRCVersion != 0 )
                {
                    AssetBundleRef assetBundleRef = new AssetBundleRef( "catalog" );
                    yield return StartCoroutine( PrepareBundle( assetBundleRef, requiredCRCVersion, false ) );
                    if ( assetBundleRef.IsReady )
                    {
                        yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( Load( assetBundleRef ) );
                        SetOverrideCatalog( assetBundleRef.m_assetBundle.mainAsset as AssetBundleCatalog );
                        loadedVersion = requiredCRCVersion;
                        Unload( assetBundleRef, false );
                    }
                }
                else
                {
                    // A required CRC of 0 drops back to the local catalog and records 0 for
                    // "catalog".
                    m_overrideCatalog = null;
                    m_assetBundlesDownloadStatus.SetDownloadedBundleCRC( "catalog", 0 );
                    Save();
                }
            }
    
            yield return new WaitForSeconds( 5.0f );

            string checksum = m_androidChecksum;
            {
                if ( checksum != null && checksum != string.Empty )
                {
                    // HexNumber accepts the full 32 bits, so "FFFFFFFF" parses to -1. A string
                    // that is not hex throws FormatException, which ends this coroutine.
                    requiredCRCVersion = int.Parse( checksum, System.Globalization.NumberStyles.HexNumber );
                }
            }
        }

    }

    IEnumerator LoadLocalCatalog()
    {
        Log ( "LOADING LOCAL CATELOG" );
        // The full path is streamingAssetsPath + "/AssetBundles/catalog.unity3d".
        string path = UnityEngine.Application.streamingAssetsPath + AssetBundleResourcePath + "/catalog.unity3d";
        Log ( "LOADING CATALOG FROM " + path );
        // Unity's cache is keyed by URL plus version. Passing m_catalogVersion and then
        // incrementing it gives the next load a different version, so the local catalog is not
        // served from an older cache entry. The new value is persisted only when Save next runs.
        WWW www =  WWW.LoadFromCacheOrDownload(path, m_assetBundlesDownloadStatus.m_catalogVersion);
        yield return www;

        m_assetBundlesDownloadStatus.IncrementCatalogVersion();

        AssetBundle catalogBundle = www.assetBundle;
        m_localCatalog =  catalogBundle.mainAsset as AssetBundleCatalog;
        // Unload with false releases the bundle but keeps the catalog object taken from mainAsset
        // alive.
        catalogBundle.Unload( false );
        www.Dispose();

        yield return null;
    }

    /// <summary>
    /// Any live ref whose CRC differs from the new catalog's entry, or that has no entry, is marked
    /// not latest. For example, a ref at 0x10 against an override entry of 0x11 gets m_isLatest
    /// false. IsLatest then reports false, while m_isLatest stays set on refs that matched.
    /// </summary>
    static void SetOverrideCatalog( AssetBundleCatalog catalog )
    {
        m_overrideCatalog = catalog;

        // INVALIDATE ANY BUNDLES THAT NO LONGER MATCH
        foreach( KeyValuePair<string, AssetBundleRef> keyValue in m_assetBundleContents )
        {
            AssetBundleCatalog.AssetBundleData overrideCatalogData = m_overrideCatalog.GetAssetBundleDataForBundleName( keyValue.Value.m_assetBundleName );
            if( overrideCatalogData == null || overrideCatalogData.CRC != keyValue.Value.m_crc)
            {
                keyValue.Value.m_isLatest = false;
            }
        }
    }

    static AssetBundleCatalog GetCurrentCatalog()
    {
        return m_overrideCatalog != null ? m_overrideCatalog : m_localCatalog;
    }

    //---------------------------------------------------

    static IEnumerator LoadCommonBundles()
    {
        // Starts preparing every bundle flagged IsCommon, then loads them one at a time in catalog
        // order, waiting for each to become ready. ManageAssetBundles starts only after all of
        // them have loaded.
        AssetBundleCatalog catalog = GetCurrentCatalog();

        List<AssetBundleHandle> commonBundles = new List<AssetBundleHandle>();
        for ( int ii = 0 ; ii < catalog.Bundles.Count ; ++ii )
        {
            if ( catalog.Bundles[ii].IsCommon )
            {
                AssetBundleHandle commonBundle = AssetBundleManager.LoadAssetBundle( GetCurrentCatalog().Bundles[ii] );
                // The flag is set on the shared ref, so every handle for this bundle sees it.
                commonBundle.Ref.m_isCommon = true;
                commonBundles.Add( commonBundle );
            }
        }

        while ( commonBundles.Count != 0  )
        {
            while ( !commonBundles[0].IsReady )
            {
                yield return null;
            }

            // Load opens the bundle and its required bundles, then records their CRCs in the
            // status file.
            yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( commonBundles[0].Load() );
            commonBundles.RemoveAt( 0 );
        }

        MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( ManageAssetBundles() );
    }

    /// <summary>
    /// Every ten seconds this walks the current catalog looking for bundles whose catalog CRC
    /// differs from the recorded one. A bundle is skipped when its live ref already has that CRC,
    /// its load is in progress, or an upgrade is already queued. Otherwise a fresh ref is prepared
    /// with downloads allowed and queued as an upgrade if a live ref exists. With no live ref, the
    /// download is kept only in Unity's cache.
    /// </summary>
    public static IEnumerator ManageAssetBundles()
    {
        while( true )
        {
            AssetBundleCatalog catalog = GetCurrentCatalog();
            for ( int ii = 0 ; ii < catalog.Bundles.Count ; ++ii )
            {
                AssetBundleCatalog.AssetBundleData catalogData = catalog.Bundles[ii];
                // A recorded CRC of 0 means the bundle is unset or was loaded from the package, so
                // a nonzero catalog CRC always counts as different.
                int previousCRC = m_assetBundlesDownloadStatus.GetCRCForBundle( catalogData.BundleName );
                if ( catalogData.CRC != previousCRC )
                {
                    AssetBundleRef previousRef = null;
                    if ( m_assetBundleContents.TryGetValue( catalogData.BundleName, out previousRef ) )
                    {
                        if ( previousRef.m_crc == catalogData.CRC )
                        {
                            continue;
                        }
                        else if ( previousRef.m_loadInProgress )
                        {
                            continue;
                        }
                        else if ( m_assetBundleUpgrades.ContainsKey( catalogData.BundleName ) )
                        {
                            continue;
                        }
                    }

                    AssetBundleRef newRef = new AssetBundleRef( catalogData.BundleName );

                    yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( PrepareBundleAndDependancies( newRef, catalogData, true ) );

                    // The result is queued only when the fresh ref ended at the catalog CRC
                    // without error. The key is checked again because this coroutine yielded while
                    // preparing.
                    if ( !newRef.m_errorOccurred && 
                         newRef.m_isLatest && 
                         previousRef != null &&
                         !m_assetBundleUpgrades.ContainsKey( catalogData.BundleName ) )
                    {
                        m_assetBundleUpgrades.Add( catalogData.BundleName, newRef );
                    }
                }

                // Yielding once per bundle spreads the checks over several frames.
                yield return null;
            }

            yield return new WaitForSeconds( 10.0f );
        }
    }

    /// <summary>
    /// Returns null when no catalog entry contains the asset.
    /// </summary>
    public static AssetBundleHandle LoadAssetBundleForAsset( string assetName )
    {
        AssetBundleCatalog.AssetBundleData catalogData = GetCurrentCatalog().GetAssetBundleDataForAssetName( assetName );

        if ( catalogData != null)
        {
            return LoadAssetBundle( catalogData );
        }
        return null;
    }

    /// <summary>
    /// An existing ref is reused before the catalog is consulted. An unknown name returns null.
    /// </summary>
    public static AssetBundleHandle LoadAssetBundle( string assetBundleName )
    {
        AssetBundleRef assetBundleRef = null;
        if ( m_assetBundleContents.TryGetValue( assetBundleName, out assetBundleRef ) )
        {
            return new AssetBundleHandle(  assetBundleRef );
        }
        AssetBundleCatalog.AssetBundleData catalogData = GetCurrentCatalog().GetAssetBundleDataForBundleName( assetBundleName );
        if ( catalogData == null )
        {
            return null;
        }

        return LoadAssetBundle( catalogData );
    }
    
    /// <summary>
    /// The ref is registered before preparation starts, so later requests for the same name share
    /// it and start no second preparation. The handle returns at once, and callers must wait for
    /// IsReady before calling Load.
    /// </summary>
    public static AssetBundleHandle LoadAssetBundle( AssetBundleCatalog.AssetBundleData bundleData )
    {
        AssetBundleRef assetBundleRef = null;
        if ( m_assetBundleContents.TryGetValue( bundleData.BundleName, out assetBundleRef ) )
        {
            return new AssetBundleHandle(  assetBundleRef );
        }

        assetBundleRef = new AssetBundleRef( bundleData.BundleName );
        m_assetBundleContents.Add( bundleData.BundleName, assetBundleRef );
        MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( PrepareBundleAndDependancies( assetBundleRef, bundleData, false ) );

        return new AssetBundleHandle(  assetBundleRef );
    }

    static IEnumerator PrepareBundleAndDependancies( AssetBundleRef assetBundleRef, AssetBundleCatalog.AssetBundleData bundleData, bool mustBeLatest )
    {
        // The required bundle is registered and prepared through LoadAssetBundle, which recurses
        // through its own requirements. This bundle waits until that whole chain is ready.
        if ( bundleData.RequiredBundle != null )
        {
            AssetBundleCatalog.AssetBundleData requiredBundleData = GetCurrentCatalog().GetAssetBundleDataForBundleName( bundleData.RequiredBundle );
            if ( requiredBundleData != null )
            {
                AssetBundleHandle requiredBundleDataHandle = AssetBundleManager.LoadAssetBundle( requiredBundleData );
                assetBundleRef.m_requiredBundleRef = requiredBundleDataHandle.Ref;
                while ( !requiredBundleDataHandle.IsReady )
                {
                    yield return null;
                }
            }
        }

        // Chooses the CRC to use. For example, with a recorded CRC of 0x10, a catalog CRC of 0x11,
        // a non-critical bundle, and mustBeLatest false, crcToLoad stays 0x10 so the known copy
        // loads. Meanwhile 0x11 is looked for locally and queued as an upgrade if found.
        int crcToLoad = m_assetBundlesDownloadStatus.GetCRCForBundle( assetBundleRef.m_assetBundleName );
        if ( crcToLoad != bundleData.CRC )
        {
            // In these three cases the recorded copy is passed over and the catalog CRC is used
            // directly.
            if (  mustBeLatest ||   // IGNORE CACHE IF NEWEST IS NEEDED
                  crcToLoad == 0 ||   // IGNORE CACHE IF NOT SET
                  bundleData.CriticalDownload ) // IGNORE CACHE IF NEWEST IS CRITICAL
            {
                crcToLoad = bundleData.CRC;
            }
            // LOOK FOR CACHED OR EMBEDDED ASSETS FIRST
            else if ( !m_assetBundleUpgrades.ContainsKey( assetBundleRef.m_assetBundleName ) )
            {
                AssetBundleRef upgradeRef = new AssetBundleRef( assetBundleRef.m_assetBundleName );
                // The check is local only, so it looks at the package and the cache without
                // downloading.
                yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( PrepareBundle( upgradeRef, bundleData.CRC, true ) );
                if (upgradeRef.IsReady)
                {
                    m_assetBundleUpgrades.Add(assetBundleRef.m_assetBundleName, upgradeRef);
                    Log( string.Format( "{0} FOUND CACHED UPDATE {1}", assetBundleRef.m_assetBundleName,
                                                m_assetBundlesDownloadStatus.GetCRCForBundle(assetBundleRef.m_assetBundleName).ToString("X"), crcToLoad.ToString("X") )  );
                }
            }
        }

        // Ordinary bundles try the chosen CRC locally first. Critical or must-be-latest bundles go
        // straight to the download path below.
        if ( !mustBeLatest && !bundleData.CriticalDownload )
        {
            yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( PrepareBundle( assetBundleRef, crcToLoad, true ) );
            if ( assetBundleRef.m_errorOccurred )
            {
                // When nothing local exists, the bundle falls back to the CRC in the app's own
                // streaming-assets catalog and may download that version. It counts as latest only
                // when that CRC equals the current catalog's.
                AssetBundleCatalog.AssetBundleData localBundleData = m_localCatalog.GetAssetBundleDataForBundleName( assetBundleRef.m_assetBundleName );
                if ( localBundleData != null )
                {
                    Log( string.Format( "{0} LATEST: {1} - PREVIOUS: {2} - FETCHING {3}", 
                                                assetBundleRef.m_assetBundleName, 
                                                bundleData.CRC.ToString("X"), 
                                                m_assetBundlesDownloadStatus.GetCRCForBundle(assetBundleRef.m_assetBundleName).ToString("X"), 
                                                localBundleData.CRC.ToString("X") )  );
                    assetBundleRef.m_isLatest = localBundleData.CRC == bundleData.CRC;
                    yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( PrepareBundle( assetBundleRef, localBundleData.CRC, false ) );
                    yield break;
                }
            }
        }

        Log( string.Format( "{0} LATEST: {1} - PREVIOUS: {2} - FETCHING {3}", 
                                    assetBundleRef.m_assetBundleName, 
                                    bundleData.CRC.ToString("X"), 
                                    m_assetBundlesDownloadStatus.GetCRCForBundle(assetBundleRef.m_assetBundleName).ToString("X"), 
                                    crcToLoad.ToString("X") )  );
        // Here crcToLoad is either the catalog CRC or the recorded one, so m_isLatest is false
        // exactly when an older recorded copy is being used.
        assetBundleRef.m_isLatest = crcToLoad == bundleData.CRC;
        yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( PrepareBundle( assetBundleRef, crcToLoad, false ) );
    }

    /// <summary>
    /// Only decides where the bundle will come from, without opening it. The CRC is part of
    /// CacheFileName, for example bundle "ui" at CRC 0x1A2B gives "ui1A2B.unity3d", so the cache
    /// version stays fixed at 1. The order is the packaged list first, then Unity's cache, then
    /// failure if localCheckOnly is set, and otherwise a download.
    /// </summary>
    static IEnumerator PrepareBundle( AssetBundleRef assetBundleRef, int crc, bool localCheckOnly )
    {
        assetBundleRef.m_crc = crc;
        assetBundleRef.m_url = string.Format( "{0}{1}", "http://assets-dev.example/android/", assetBundleRef.CacheFileName );

        // CHECK FOR PACKAGE VERSION FIRST
        if ( m_embeddedBundles.Exists( assetBundleRef.CacheFileName ) )
        {
            Log("PREPARING PACKAGE VERSION FROM: " + assetBundleRef.ResourcePath);
            assetBundleRef.m_loadSource = AssetBundleRef.LoadSource.Package;
            assetBundleRef.m_loadInProgress = false;
            assetBundleRef.m_errorOccurred = false;
        }

        // THEN CHECK FOR CACHED VERSION
        else if (Caching.IsVersionCached( assetBundleRef.m_url, 1 ) == true)
        {
            Log("PREPARING CACHED VERSION FROM: " + assetBundleRef.m_url);
            assetBundleRef.m_loadSource = AssetBundleRef.LoadSource.Cache;
            assetBundleRef.m_loadInProgress = false;
            assetBundleRef.m_errorOccurred = false;
        }

        //  BAIL IF LOCAL ONLY CHECK
        else if ( localCheckOnly )
        {
            assetBundleRef.m_errorOccurred = true;
            assetBundleRef.m_loadInProgress = false;
        }

        else
        {
            // The download starts one frame later than the call.
            yield return null;
            // A successful LoadFromCacheOrDownload stores the file in Unity's cache under this URL
            // and version 1, which is where TryLoad later reads it from.
            using (WWW download = WWW.LoadFromCacheOrDownload( assetBundleRef.m_url, 1 ) )
            {
                // The download runs at low priority in the background. TryLoad uses high priority
                // when a caller actually needs the bundle.
                download.threadPriority = ThreadPriority.Low;
                Log("DOWNLOADING START: " + assetBundleRef.m_url );
                while( !download.isDone )
                {
                    Log( string.Format( "DOWNLOADING {0} : {1}%", assetBundleRef.CacheFileName, ( download.progress * 100.0f ).ToString() ) );
                    yield return null;
                }

                if ( download.error != null )
                {
                    Log("DOWNLOAD ERROR :" + download.error);
                    download.Dispose();
                    assetBundleRef.m_errorOccurred = true;
                    assetBundleRef.m_loadInProgress = false;
                }
                else
                {
                    Log( string.Format( "{0} DOWNLOADED OK", assetBundleRef.m_assetBundleName.ToString() ) );
                    assetBundleRef.m_loadSource = AssetBundleRef.LoadSource.Cache;
                    assetBundleRef.m_loadInProgress = false;
                    assetBundleRef.m_errorOccurred = false;
                }
            }
        }
    }

    /// <summary>
    /// Opens the bundle chain, then records the CRCs of this ref and every required ref in the
    /// status and saves it. This happens only if the ref is still ready afterward.
    /// </summary>
    public static IEnumerator Load( AssetBundleRef assetBundleRef )
    {
        yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( TryLoad( assetBundleRef ) );
        if ( assetBundleRef.IsReady )
        {
            SnapshotVersion( assetBundleRef );
            Save();
        }
    }

    /// <summary>
    /// Loads the required bundle first, through recursion, so dependencies are open before this
    /// bundle. A null ref, an unready ref, or an already loaded ref does nothing. While m_www is
    /// set, another coroutine is loading this same ref, and this one waits for it to clear.
    /// </summary>
    private static IEnumerator TryLoad( AssetBundleRef assetBundleRef )
    {
        if ( assetBundleRef != null && assetBundleRef.IsReady )
        {
            yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( TryLoad( assetBundleRef.m_requiredBundleRef ) );
            if ( !assetBundleRef.IsLoaded )
            {
                if (assetBundleRef.m_loadSource == AssetBundleRef.LoadSource.Cache)
                {
                    if ( assetBundleRef.m_www != null )
                    {
                        Log("LOADING FROM PACKAGE ALREADY IN PROGRESS: " + assetBundleRef.m_url);
                        while ( assetBundleRef.m_www != null )
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        Log("LOADING FROM CACHE: " + assetBundleRef.m_url);

                        float startTime = Time.realtimeSinceStartup;

                        // URL and version 1 match what PrepareBundle used, so the cached file is
                        // opened instead of downloaded again.
                        assetBundleRef.m_www = WWW.LoadFromCacheOrDownload( assetBundleRef.m_url, 1 );
                        assetBundleRef.m_www.threadPriority = ThreadPriority.High;

                        yield return assetBundleRef.m_www;

                        if (!string.IsNullOrEmpty(assetBundleRef.m_www.error))
                        {
                            Log(assetBundleRef.ResourcePath + "failed: " + assetBundleRef.m_www.error);
                            assetBundleRef.m_errorOccurred = true;
                        }
                        else
                        {
                            Log("LOADED FROM CACHE: " + assetBundleRef.m_url);
                        }

                        // The bundle is taken before Dispose. Clearing m_www releases any
                        // coroutine waiting in the branch above.
                        assetBundleRef.m_assetBundle = assetBundleRef.m_www.assetBundle;
                        assetBundleRef.m_www.Dispose();
                        assetBundleRef.m_www = null;

                        float endTime = Time.realtimeSinceStartup;
                        Log(string.Format("loading from cache {0} took {1} seconds.", assetBundleRef.m_url, (endTime - startTime).ToString("F")));
                    }
                }
                else if ( assetBundleRef.m_loadSource == AssetBundleRef.LoadSource.Package )
                {
                    if ( assetBundleRef.m_www != null )
                    {
                        Log("LOADING FROM PACKAGE ALREADY IN PROGRESS: " + assetBundleRef.ResourcePath);
                        while ( assetBundleRef.m_www != null )
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        Log("LOADING FROM PACKAGE: " + assetBundleRef.ResourcePath);

                        float startTime = Time.realtimeSinceStartup;

                        // Packaged bundles are read from streaming assets with a fixed cache
                        // version computed from a constant string.
                        assetBundleRef.m_www = WWW.LoadFromCacheOrDownload( assetBundleRef.ResourcePath, "1507211645".GetHashCode() );
                        assetBundleRef.m_www.threadPriority = ThreadPriority.High;

                        yield return assetBundleRef.m_www;

                        if (!string.IsNullOrEmpty(assetBundleRef.m_www.error))
                        {
                            Log(assetBundleRef.ResourcePath + "failed: " + assetBundleRef.m_www.error);
                            assetBundleRef.m_errorOccurred = true;
                        }
                        else
                        {
                            Log("LOADED FROM PACKAGE: " + assetBundleRef.ResourcePath);
                        }

                        assetBundleRef.m_assetBundle = assetBundleRef.m_www.assetBundle;
                        assetBundleRef.m_www.Dispose();
                        assetBundleRef.m_www = null;

                        float endTime = Time.realtimeSinceStartup;
                        Log(string.Format("Extraction asset bundle {0} took {1} seconds.", assetBundleRef.ResourcePath, (endTime - startTime).ToString("F")));
                    }
                }

                // Records the required bundle's CRC at load time. RequiresReload compares it with
                // the required ref's CRC, for example after an upgrade copies a new CRC into that
                // ref.
                assetBundleRef.m_requiredBundleLoadedCRC = assetBundleRef.m_requiredBundleRef != null ? assetBundleRef.m_requiredBundleRef.m_crc : 0;
            }
        }
    }

    /// <summary>
    /// Package-sourced bundles are stored as 0, so the next preparation treats them as unset and
    /// uses the catalog CRC. The same is done for each bundle down the required chain.
    /// </summary>
    private static void SnapshotVersion( AssetBundleRef assetBundleRef )
    {
        if ( assetBundleRef != null )
        {
            int cacheVersionToStore = assetBundleRef.m_loadSource == AssetBundleRef.LoadSource.Package ? 0 : assetBundleRef.m_crc;
            m_assetBundlesDownloadStatus.SetDownloadedBundleCRC( assetBundleRef.m_assetBundleName, cacheVersionToStore );
            SnapshotVersion( assetBundleRef.m_requiredBundleRef );
        }
    }

    /// <summary>
    /// With updating set, only refs whose IsLatestPending is true are unloaded, and the recursion
    /// follows the same rule. Unload with false keeps objects already taken from the bundle alive.
    /// Clearing the loaded CRC stops RequiresReload from reporting true.
    /// </summary>
    public static void Unload( AssetBundleRef assetBundleRef, bool unloadRequiredBundles, bool updating = false)
    {
        if ( assetBundleRef != null && ( !updating || assetBundleRef.IsLatestPending ) )
        {
            if ( assetBundleRef.IsLoaded )
            {
                assetBundleRef.m_assetBundle.Unload( false );
                assetBundleRef.m_assetBundle = null;
                Log( "UNLOADING : " + assetBundleRef.m_assetBundleName );
                assetBundleRef.m_requiredBundleLoadedCRC = 0;
            }

            if ( unloadRequiredBundles )
            {
                Unload( assetBundleRef.m_requiredBundleRef, unloadRequiredBundles, updating );
            }
        }
    }

    public static void UnloadAll( AssetBundleRef assetBundleRef, bool unloadRequiredBundles )
    {
        if ( assetBundleRef != null )
        {
            if ( assetBundleRef.IsLoaded )
            {
                // Unload with true also destroys objects loaded from this bundle, unlike Unload.
                assetBundleRef.m_assetBundle.Unload( true );
                assetBundleRef.m_assetBundle = null;
                Log( "UNLOADING : " + assetBundleRef.m_assetBundleName );
                assetBundleRef.m_requiredBundleLoadedCRC = 0;

                AssetManager.OnAssetUnloadAll( assetBundleRef );
            }

            if ( unloadRequiredBundles )
            {
                UnloadAll( assetBundleRef.m_requiredBundleRef, unloadRequiredBundles );
            }
        }
    }

    /// <summary>
    /// Unloads the pending part of the chain, copies queued upgrades into the live refs, and loads
    /// again. Because refs are shared, every handle for these bundles sees the new bundles.
    /// </summary>
    public IEnumerator UpdateToLatest( AssetBundleRef assetBundleRef )
    {
        if ( assetBundleRef.IsLatestPending )
        {
            Unload( assetBundleRef, true, true );
            TryUpdatetoLatest( assetBundleRef );
            yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine(  Load( assetBundleRef ) );
        }
    }

    /// <summary>
    /// Required refs are updated first, so the whole chain carries new CRCs before Load runs.
    /// Removing the entry lets ManageAssetBundles queue a later upgrade for this name.
    /// </summary>
    private static void TryUpdatetoLatest( AssetBundleRef assetBundleRef )
    {
        if ( assetBundleRef != null )
        {
            TryUpdatetoLatest( assetBundleRef.m_requiredBundleRef );

            AssetBundleRef newerRef;
            if ( m_assetBundleUpgrades.TryGetValue( assetBundleRef.m_assetBundleName, out newerRef ) )
            {
                assetBundleRef.Copy( newerRef );
                Log( "UPDATING TO LATEST : " + assetBundleRef.m_assetBundleName );
                m_assetBundleUpgrades.Remove( assetBundleRef.m_assetBundleName );
            }
        }
    }

    public static int GetAssetBundlesForBaseName( string baseName, out List<AssetBundleCatalog.AssetBundleData> bundles )
    {
        return GetCurrentCatalog().GetAssetBundlesForBaseName( baseName, out bundles );
    }

    /// <summary>
    /// Mutable per-bundle state shared by all handles for one bundle name. It holds the chosen CRC
    /// and source, the open AssetBundle, and the link to its required bundle.
    /// </summary>
    public class AssetBundleRef
    {
        public enum LoadSource
        {
            Unknown,
            Package,
            Cache
        }

        /// <summary>
        /// m_isLatest starts true, and the constructor resets m_loadInProgress to false, overriding
        /// the field's initializer. m_loadSource Unknown keeps IsReady false until PrepareBundle
        /// picks a source.
        /// </summary>
        public AssetBundleRef( string assetName )
        {
            m_assetBundleName = assetName;
            m_version = 1;
            m_crc = 0;
            m_isLatest = true;
            m_loadInProgress = false;
            m_errorOccurred = false;
            m_loadSource = LoadSource.Unknown;
            m_www = null;
        }

        public string ResourcePath
        {
            get
            {
                // For example, name "ui" at CRC 255 gives "ui" followed by "FF".
                string assetBundleFilename = string.Format( "{0}{1}", m_assetBundleName, m_crc.ToString( "X" ) );
                string path = string.Format( "{0}/{1}.unity3d", UnityEngine.Application.streamingAssetsPath + AssetBundleResourcePath, assetBundleFilename );
                return path;
            }
        }

        public string CachePath
        {
            get
            {
                string cachePath = string.Format("{0}/{1}", Application.persistentDataPath, CacheFileName);
                return cachePath;
            }
        }

        public string CacheFileName
        {
            get
            {
                string assetBundleFilename = string.Format( "{0}{1}.unity3d", m_assetBundleName, m_crc.ToString( "X" ) );
                return assetBundleFilename;
            }
        }

        /// <summary>
        /// Copies every field except m_requiredBundleRef and m_isCommon, so the live ref keeps its
        /// dependency link and common flag through an upgrade.
        /// </summary>
        public void Copy( AssetBundleManager.AssetBundleRef assetBundleRef )
        {
            m_assetBundle = assetBundleRef.m_assetBundle;
            m_assetBundleName = assetBundleRef.m_assetBundleName;
            m_version = assetBundleRef.m_version;
            m_crc = assetBundleRef.m_crc;
            m_url = assetBundleRef.m_url;
            m_isLatest = assetBundleRef.m_isLatest;
            m_loadInProgress = assetBundleRef.m_loadInProgress;
            m_errorOccurred = assetBundleRef.m_errorOccurred;
            m_requiredBundleLoadedCRC = assetBundleRef.m_requiredBundleLoadedCRC;
            m_loadSource = assetBundleRef.m_loadSource;
            m_www = assetBundleRef.m_www;
        }

        public bool IsRequiredBundleReady
        {
            get
            {
                return m_requiredBundleRef == null || m_requiredBundleRef.IsReady;
            }
        }

        /// <summary>
        /// Ready means a source was chosen without error for this ref and its whole required chain.
        /// It does not mean the bundle is open.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return ( m_loadSource != LoadSource.Unknown ) && !m_errorOccurred && IsRequiredBundleReady;
            }
        }

        /// <summary>
        /// True only when no reload is needed and this ref and every required ref have m_isLatest
        /// set.
        /// </summary>
        public bool IsLatest
        {
            get
            {
                if ( RequiresReload )
                {
                    return false;
                }
                else if ( m_isLatest )
                {
                    if ( m_requiredBundleRef != null )
                    {
                        return m_requiredBundleRef.IsLatest;
                    }
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True when the ref is not latest but can become latest through a reload, a queued
        /// upgrade, or its own flag, and its required bundle is latest or pending too. For example,
        /// a ref loaded against a required CRC of 0x10 becomes pending after the required ref is
        /// upgraded to 0x11.
        /// </summary>
        public bool IsLatestPending
        {
            get
            {
                if ( !IsLatest && ( m_isLatest || m_assetBundleUpgrades.ContainsKey( m_assetBundleName ) || RequiresReload ) )
                {
                    if ( m_requiredBundleRef != null )
                    {
                        return m_requiredBundleRef.IsLatest || m_requiredBundleRef.IsLatestPending;
                    }
                    return true;
                }
                return false;
            }
        }

        public bool IsLoaded
        {
            get
            {
                return m_assetBundle != null;
            }
        }

        /// <summary>
        /// True when the required ref's CRC has changed since this bundle was opened, so it must
        /// reopen against the new dependency.
        /// </summary>
        public bool RequiresReload
        {
            get
            {
                return IsLoaded && m_requiredBundleRef != null &&
                      (m_requiredBundleRef.m_crc != m_requiredBundleLoadedCRC);
            }
        }

        public AssetBundle              m_assetBundle;
        public int                      m_version;
        public int                      m_crc;
        public string                   m_url;
        public string                   m_assetBundleName;
        public bool                     m_loadInProgress = true;
        public bool                     m_isLatest;
        public bool                     m_errorOccurred;
        public bool                     m_isCommon;
        /// <summary>
        /// Set only while TryLoad is opening this bundle. Other TryLoad calls wait until it returns
        /// to null.
        /// </summary>
        public WWW                      m_www = null;
        public LoadSource               m_loadSource;

        public AssetBundleRef           m_requiredBundleRef;
        /// <summary>
        /// The required ref's CRC when this bundle was opened, or 0 when it is not open or has no
        /// requirement.
        /// </summary>
        public int                      m_requiredBundleLoadedCRC;
    }
}

/// <summary>
/// The persisted status holds a recorded CRC per bundle name, the catalog cache version, and a list
/// of keys. It is written as XML by Save and read back by Load.
/// </summary>
[Serializable]
[XmlRoot( "AssetBundleDownloadStatus" )]
public class AssetBundleDownloadStatus
{
    public AssetBundleDownloadStatus()
    {

    }

    /// <summary>
    /// A linear search by case-sensitive name updates the first match, or appends a new entry when
    /// there is none, so names stay unique.
    /// </summary>
    public void SetDownloadedBundleCRC( string bundleName, int crc  )
    {
        for ( int ii = 0 ; ii < m_downloadsStatus.Count ; ++ii )
        {
            if ( m_downloadsStatus[ii].BundleName.Equals( bundleName ) )
            {
                m_downloadsStatus[ii].SetCRC( crc );
                return;
            }
        }
        m_downloadsStatus.Add( new DownloadStatus( bundleName, crc ) );
    }

    /// <summary>
    /// Returns 0 for unknown names. Package-sourced bundles are also recorded as 0.
    /// </summary>
    public int GetCRCForBundle( string bundleName )
    {
        for ( int ii = 0 ; ii < m_downloadsStatus.Count ; ++ii )
        {
            if ( m_downloadsStatus[ii].BundleName.Equals( bundleName ) )
            {
                return m_downloadsStatus[ii].CRC;
            }
        }
        return 0;
    }

    /// <summary>
    /// Adds the key only when an equal one is not already stored, so the list holds no duplicates.
    /// </summary>
    public void AddKey( string key )
    {
        if( !keyExists( key ) )
        {
            m_keyList.Add( key );
        }
    }

    public bool keyExists( string key )
    {
        for(int i = 0; i < m_keyList.Count; ++i)
        {
            if (m_keyList[i].Equals( key ))
            {
                return true;
            }
        }

        return false;
    }

    public void IncrementCatalogVersion()
    {
        m_catalogVersion++;
    }

    [Serializable]
    public class DownloadStatus
    {
        /// <summary>
        /// XmlSerializer requires this parameterless constructor to create entries while
        /// deserializing.
        /// </summary>
        public DownloadStatus()
        {
            m_bundleName = null;
            m_crc = 0;
        }

        public DownloadStatus( string name, int crc )
        {
            m_bundleName = name;
            m_crc = crc;
        }

        public string BundleName
        {
            get
            {
                return m_bundleName;
            }
        }

        public int CRC
        {
            get
            {
                return m_crc;
            }
        }

        public void SetCRC( int crc )
        {
            m_crc = crc;
        }

        [XmlAttribute("name")]
        public string m_bundleName;
        [XmlAttribute("crc")]
        public int m_crc;
    }

    /// <summary>
    /// Serialized as the catalogVersion attribute. LoadLocalCatalog uses it as the cache version
    /// for the local catalog.
    /// </summary>
    [XmlAttribute("catalogVersion")]
    public int m_catalogVersion;
    [XmlArray( "AssetBundles" ), XmlArrayItem("Bundle")]
    public List<DownloadStatus> m_downloadsStatus = new List<DownloadStatus>();
    [XmlArray( "KeyList" ), XmlArrayItem("Key")]
    public List<string> 	    m_keyList = new List<string>();
}

/// <summary>
/// A thin view over a shared AssetBundleRef. Several handles can point at the same ref, so loading
/// or unloading through one affects them all.
/// </summary>
public class AssetBundleHandle
{
    private AssetBundleManager.AssetBundleRef m_ref;

    public AssetBundleHandle( AssetBundleManager.AssetBundleRef assetBundleRef )
    {
        m_ref = assetBundleRef;
    }

    public bool IsRequiredBundleReady
    {
        get
        {
            return m_ref.IsRequiredBundleReady;
        }
    }

    public bool IsReady
    {
        get
        {
            return m_ref.IsReady;
        }
    }

    public bool IsLatest 
    {
        get
        {
            return m_ref.IsLatest;
        }
    }

    public bool IsLatestPending
    {
        get
        {
            return m_ref.IsLatestPending;
        }
    }

    public bool IsLoaded
    {
        get
        {
            return m_ref.IsLoaded;
        }
    }

    public AssetBundle Bundle
    {
        get
        {
            return m_ref.m_assetBundle;
        }
    }

    public int CRC
    {
        get
        {
            return m_ref.m_crc;
        }
    }

    public AssetBundleManager.AssetBundleRef Ref
    {
        get
        {
            return m_ref;
        }
    }

    public IEnumerator Load()
    {
        yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( AssetBundleManager.Load( m_ref ) );
    }

    /// <summary>
    /// Unload with false keeps objects already taken from the bundle alive, while UnloadAll
    /// destroys them.
    /// </summary>
    public void Unload(  bool unloadRequiredBundles = false )
    {
        AssetBundleManager.Unload( m_ref, unloadRequiredBundles );
    }

    public void UnloadAll( bool unloadRequiredBundles = false)
    {
        AssetBundleManager.UnloadAll( m_ref, unloadRequiredBundles );
    }

    /// <summary>
    /// Runs through the singleton instance, because the manager's UpdateToLatest is an instance
    /// method.
    /// </summary>
    public IEnumerator UpdateToLatest()
    {
        yield return MonoSingleton<AssetBundleManager>.Instance.StartCoroutine( MonoSingleton<AssetBundleManager>.Instance.UpdateToLatest( m_ref ) );
    }
}
