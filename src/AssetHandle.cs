/*
 * Wraps one shared AssetManager.AssetRef so callers can poll, load, refresh and release a single
 * cached asset. Every handle created for the same asset name sees the same AssetRef, so clearing
 * through one handle clears it for all of them.
 */
using UnityEngine;
using System.Collections;

public class AssetHandle
{
    private AssetManager.AssetRef m_ref;
    public AssetHandle ( AssetManager.AssetRef assetBundleRef )
    {
        m_ref = assetBundleRef;
    }

    public bool IsReady
    {
        get { return m_ref.m_asset != null;}
    }

    public Object Asset
    {
        get{ return m_ref.m_asset; }
    }

    public bool IsLatest
    {
        get 
        {
            // Up to date only if the bundle reports itself latest and the asset was loaded from
            // the bundle's current CRC. An asset loaded at CRC 5 after the bundle moved to 7
            // counts as stale.
            return m_ref.m_assetBundle.IsLatest && m_ref.m_assetBundle.CRC == m_ref.m_loadedCRC;
        }
    }

    public bool IsLatestPending
    {
        get { return m_ref.m_assetBundle.IsLatestPending; }
    }

    public IEnumerator Load()
    {                
        yield return AssetManager.Instance.StartCoroutine( AssetManager.Load( m_ref ) );
    }

    public void UnloadBundle ()
    {
        AssetManager.UnloadBundle ( m_ref );
    }

    public IEnumerator UpdateToLatest ()
    {
        if ( !IsLatest && IsLatestPending )
        {
            yield return AssetManager.Instance.StartCoroutine ( AssetManager.Reload ( m_ref ) );
        }
    }

    public void ClearAsset(bool unloadAsset)
    {
        if(unloadAsset)
        {
            AssetManager.UnloadBundle ( m_ref );
        }
        else
        {
            m_ref.m_asset = null;
        }
    }
}
