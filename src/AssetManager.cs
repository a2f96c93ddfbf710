/*
 * Loads Unity objects out of asset bundles through coroutines run on the AssetManager singleton,
 * each first waiting for AssetBundleManager to become ready. Single assets are cached by name in a
 * static dictionary of AssetRef records, which AssetHandle wraps. Each record keeps the bundle,
 * the loaded object and the bundle CRC it came from, so Reload can tell when a newer bundle makes
 * the object stale. The bulk loaders resolve every bundle under a base name and fill a list the
 * caller supplies. They work either one bundle after another, or with one coroutine per bundle
 * joined through a bool array. Flags values are converted to BitFlags32 and tested with isSet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SonicDash.Utils;


[RequireComponent(typeof(AssetBundleManager))]
public class AssetManager : MonoSingleton<AssetManager>
{
    /// <summary>
    /// Each member is a distinct bit so several can be combined into one Flags value; the loaders
    /// here test UpdateToLatest, Async and UnloadAssetBundleOnComplete.
    /// </summary>
    public enum Flags
    {
        UpdateToLatest = (1 << 0),
        UnloadAssetBundleOnComplete = (1 << 1),
        Async = (1 << 2),
        AddToScene = (1 << 3),
        BundleAsset = (1 << 4),
        KeepLoaded = (1 << 5),
        SetAssetSceneInactive = (1 << 6)
    }

    /// <summary>
    /// Shared record behind every AssetHandle for one asset name. m_asset stays null until a load
    /// succeeds, and m_loadedCRC stays 0 until a load records the bundle's CRC.
    /// </summary>
    public class AssetRef
    {
        public AssetBundleHandle m_assetBundle;
        public string m_assetName;
        public string m_assetPath;
        public System.Type m_assetType;
        public Object m_asset;
        public int m_loadedCRC;

        public AssetRef ( string assetName, string assetPath, System.Type type )
        {
            m_assetName = assetName;
            m_assetPath = assetPath;
            m_assetType = type;
            m_loadedCRC = 0;
        }
    }

    /// <summary>
    /// Keyed by asset name, not path, so two requests with the same name share one AssetRef.
    /// </summary>
    static Dictionary<string, AssetRef> m_contents = new Dictionary<string, AssetRef>();




    /// <summary>
    /// Returns at once with a handle whose IsReady turns true when the background load finishes. A
    /// repeat request for a cached name ignores the new path and type, and only starts another load
    /// if the cached object is null.
    /// </summary>
    public static AssetHandle LoadAsset(string assetName, string assetPath, System.Type type)
    {
        AssetRef assetRef;
        if ( m_contents.TryGetValue ( assetName, out assetRef ) )
        {
            if ( assetRef.m_asset == null )
            {
                AssetManager.Instance.StartCoroutine ( LoadAsset ( assetRef ) );
            }
            return new AssetHandle ( assetRef );
        }

        assetRef = new AssetRef( assetName, assetPath, type );

        m_contents.Add( assetName, assetRef );

        AssetManager.Instance.StartCoroutine( LoadAsset( assetRef ) );

        return new AssetHandle( assetRef );
    }



    /// <summary>
    /// Leaves m_asset null when no bundle holds the asset or the bundle returns nothing for it, so
    /// a handle on it never becomes ready.
    /// </summary>
    static IEnumerator LoadAsset( AssetRef assetRef )
    {
        while ( !AssetBundleManager.IsReady )
        {
            yield return null;
        }

        float startTime = Time.realtimeSinceStartup;
        assetRef.m_assetBundle = AssetBundleManager.LoadAssetBundleForAsset(assetRef.m_assetName);
        if(assetRef.m_assetBundle == null)
        {
            yield break;            
        }

        while(!assetRef.m_assetBundle.IsReady)
        {
            yield return null;
        }

        yield return AssetManager.Instance.StartCoroutine( assetRef.m_assetBundle.Load() );

        Object asset = assetRef.m_assetBundle.Bundle.Load( assetRef.m_assetName, assetRef.m_assetType );
        float endTime = Time.realtimeSinceStartup;        
        AssetBundleManager.Log( string.Format( "LoadAsset [{0}] took {1} seconds.", assetRef.m_assetName, (endTime - startTime).ToString( "F" ) ) );

        if ( asset == null )
        {
            yield break;
        }

        assetRef.m_asset = asset;
        // Recording the CRC here is what lets IsLatest and Reload detect a later bundle version.
        assetRef.m_loadedCRC = assetRef.m_assetBundle.CRC;
        AssetBundleManager.Log( "Loaded Asset: " + assetRef.m_assetName );
    }

    /// <summary>
    /// First pulls the newer bundle if one is pending, then reloads only when the bundle CRC
    /// differs from the one recorded at load time; with both at 7 nothing is reloaded.
    /// </summary>
    public static IEnumerator Reload( AssetRef assetRef )
    {
        if(!assetRef.m_assetBundle.IsLatest && assetRef.m_assetBundle.IsLatestPending)
        {
            yield return AssetManager.Instance.StartCoroutine( assetRef.m_assetBundle.UpdateToLatest() );
        }
       
        if ( assetRef.m_loadedCRC != assetRef.m_assetBundle.CRC )
        {
            AssetBundleManager.Log( "Reloading Asset: " + assetRef.m_assetName );
            assetRef.m_asset = null;
            yield return AssetManager.Instance.StartCoroutine( LoadAsset( assetRef ) );
        }
    }

    public static IEnumerator Load( AssetRef assetRef )
    {
        if( assetRef.m_asset == null )
        {
            yield return AssetManager.Instance.StartCoroutine( LoadAsset( assetRef ) );
        }
    }

    public static void UnloadBundle ( AssetRef assetRef )
    {        
        // The object is dropped before the bundle check, so IsReady turns false even when the
        // bundle was not loaded.
        assetRef.m_asset = null;
        if ( assetRef.m_assetBundle != null && assetRef.m_assetBundle.IsLoaded )
        {
            assetRef.m_assetBundle.Unload ( false );
        }
    }

    //It nulls out all references where the asset is in the @assetBundleRef
    public static void OnAssetUnloadAll ( AssetBundleManager.AssetBundleRef assetBundleRef )
    {
        foreach ( KeyValuePair<string, AssetRef> assetRefPair in m_contents )
        {
            // The object casts force a reference comparison, so any == operator those types
            // overload is not used.
            if ( assetRefPair.Value.m_assetBundle != null && (object)assetRefPair.Value.m_assetBundle.Ref == (object)assetBundleRef )
            {
                assetRefPair.Value.m_asset = null;                
            }
        }
    }

    /// <summary>
    /// Loads one bundle, gathers the component T from each GameObject in it into the shared list,
    /// and sets control[index] as its last step, which is the signal LoadAllAssetsWithComponent
    /// waits on.
    /// </summary>
    public static IEnumerator LoadASyncFromAssetBundle<T> ( AssetBundleCatalog.AssetBundleData assetBundleData, List<T> assets, BitFlags32 bitFlags, bool[] control, int index ) where T : MonoBehaviour
    {      
        AssetBundleHandle assetBundle = AssetBundleManager.LoadAssetBundle ( assetBundleData.BundleName );

        while ( !assetBundle.IsReady )
        {
            yield return null;
        }

        if ( bitFlags.isSet ( (int)Flags.UpdateToLatest ) )
        {            
            if ( assetBundle.IsLatestPending )
            {
                yield return AssetManager.Instance.StartCoroutine ( assetBundle.UpdateToLatest () );
            }
        }


        yield return AssetManager.Instance.StartCoroutine ( assetBundle.Load () );

        IList<string> bundleAssets = assetBundleData.Assets;                        
         

        if ( bitFlags.isSet ( (int)Flags.Async ) )
        {
            // Every request is started before any is awaited.
            List<AssetBundleRequest> requests = new List<AssetBundleRequest> ( bundleAssets.Count );
            int assetIndex = 0;
            while ( assetIndex < bundleAssets.Count )
            {
                AssetBundleRequest request = assetBundle.Bundle.LoadAsync ( bundleAssets[ assetIndex ], typeof( GameObject ) );

                requests.Add ( request );

                ++assetIndex;
            }

            while ( requests.Count > 0 )
            {
                // Only the last request is polled; the loop yields until it is done, then moves to
                // the one before it. With three assets it waits on index 2, then 1, then 0, and
                // components are added in that reverse order.
                int requestIndex = requests.Count - 1;                
                if ( requests[ requestIndex ].isDone )
                {
                    GameObject gObject = requests[ requestIndex ].asset as GameObject;
                    if ( gObject != null )
                    {
                        T section = gObject.GetComponent<T>();
                        if ( section != null )
                        {
                            assets.Add ( section );
                        }
                    }

                    requests.RemoveAt ( requestIndex );
                }
                else
                {
                    yield return null;
                }
            }
        }
        else
        {
            float startTimeAsset = Time.realtimeSinceStartup;
            Object[] objects = assetBundle.Bundle.LoadAll ( typeof( GameObject ) );
            float endTimeAsset = Time.realtimeSinceStartup;
            AssetBundleManager.Log ( string.Format ( "LoadAllAssetsOfType<{0}> LoadAll took {1} seconds to load.", typeof( T ).ToString (), ( endTimeAsset - startTimeAsset ).ToString ( "F" ) ) );

            int assetIndex = 0;
            while ( assetIndex < objects.Length )
            {
                // Objects that are not GameObjects or lack a T component are skipped without any
                // message.
                GameObject gObject = objects[ assetIndex ] as GameObject;
                if ( gObject != null )
                {
                    T section = gObject.GetComponent<T> ();
                    if ( section != null )
                    {
                        assets.Add ( section );
                    }
                }

                ++assetIndex;
            }
        }

        if ( bitFlags.isSet ( (int)Flags.UnloadAssetBundleOnComplete ) )
        {
            assetBundle.Unload ( false );
        }

        control[ index ] = true;
    }

    /// <summary>
    /// Starts one LoadASyncFromAssetBundle coroutine per bundle found for the base name, all
    /// appending to the same list. It then waits on each control flag in turn, so it completes only
    /// after every bundle has finished; with a count of 0 it completes as soon as the manager is
    /// ready. The order of entries in the list follows completion order, not bundle order.
    /// </summary>
    public static IEnumerator LoadAllAssetsWithComponent<T> ( string assetBundleName, string localFolder, List<T> assets, Flags flags ) where T: MonoBehaviour
    {
        while ( !AssetBundleManager.IsReady )
        {
            yield return null;
        }

        BitFlags32 bitFlags = (BitFlags32)(int)flags;
        
        List<AssetBundleCatalog.AssetBundleData> assetBundleData;
        int count = AssetBundleManager.GetAssetBundlesForBaseName(assetBundleName, out assetBundleData);

        bool[] controlArray = new bool[count];
        for ( int ii = 0; ii < count; ++ii )
        {
            controlArray[ ii ] = false;
            AssetManager.Instance.StartCoroutine( LoadASyncFromAssetBundle<T>( assetBundleData[ ii ], assets, bitFlags, controlArray, ii ) );            
        }

        for( int ii = 0; ii < count; ++ii )
        {
            while(!controlArray[ii])
            {
                yield return null;
            }
        }
    }


    /// <summary>
    /// Unlike LoadAllAssetsWithComponent, bundles are processed one after another inside this
    /// coroutine, and all objects of type T are collected before any is added to the list.
    /// </summary>
    public static IEnumerator LoadAllAssetsOfType<T>( string assetBundleName, string localFolder, List<T> assets, Flags flags ) where T : Object
    {
        while(!AssetBundleManager.IsReady)
        {
            yield return null;
        }

        BitFlags32 bitFlags = (BitFlags32)(int)flags;

        while ( !AssetBundleManager.IsReady )
        {
            yield return null;
        }

        List<AssetBundleCatalog.AssetBundleData> assetBundleData;
        int count = AssetBundleManager.GetAssetBundlesForBaseName(assetBundleName, out assetBundleData);
        List<Object> objectsList = new List<Object>();

        for ( int ii = 0; ii < count; ++ii )
        {            
            AssetBundleHandle assetBundle = AssetBundleManager.LoadAssetBundle(assetBundleData[ii].BundleName);

            while ( !assetBundle.IsReady )
            {
                yield return null;
            }

            if ( bitFlags.isSet ( (int)Flags.UpdateToLatest ) )
            {                
                if ( assetBundle.IsLatestPending )
                {
                    yield return AssetManager.Instance.StartCoroutine ( assetBundle.UpdateToLatest () );
                }
            }


            yield return AssetManager.Instance.StartCoroutine ( assetBundle.Load() );


            Object[] tempObjects = assetBundle.Bundle.LoadAll ( typeof( T ) );
            objectsList.AddRange ( tempObjects );

            if( bitFlags.isSet( (int)Flags.UnloadAssetBundleOnComplete ) )
            {
                assetBundle.Unload ( false );
            }
        }       

        Object[] objects = objectsList.ToArray ();

        for ( int ii = 0; ii < objects.Length; ++ii )
        {
            // Entries that are null after the cast are dropped.
            T obj = ( T )objects[ ii ];
            if ( obj != null )
            {
                assets.Add ( obj );
            }
        }       
    }
}
