/*
 * Loads the prefabs, skybox, lighting and music for one zone at a time and builds a named prefab
 * pool for every track piece, obstacle and scenic segment. LoadZone reads the common zone data
 * once and keeps its pools, then reads the chosen zone's data, merges the piece and obstacle
 * lists, starts the skybox, lighting and music setup and fills the pools. UnLoadZone deletes only
 * the zone's pools and releases its assets. Start publishes the instance and the two pool holders
 * as statics and loads zone 0, so other code should wait for IsLoaded before reading Pieces,
 * Obstacles or the pools. UnLoadZone needs a zone to be loaded, because it reads m_zoneData to
 * find which pools to delete.
 */
using System.Collections;
using System.Collections.Generic;
using SonicDash.Audio;
using SonicDash.Skybox;
using SonicDash.Sprites;
using UnityEngine;

namespace SonicDash.Track
{
    public class TrackResourcesManager : MonoBehaviour
    {
        public static TrackResourcesManager Instance { get; private set; }

        public static nwPrefabPool TrackPools { get; private set; }
        public static nwPrefabPool ObjectPools { get; private set; }

        public static bool IsLoaded { get; private set; }

        public const string PooledPiecePoolName = "PooledPiece";
        public const string PooledObstaclePoolName = "PooledObstacle";

        public const string PooledSegmentPoolName = "PooledSegment";
        public const string PooledSectionPoolName = "PooledSection";

        public const string CommonResourcesPath = "Assets/Dash Assets/Zones/Common/Prefabs/";
        public const string DebugResourcesPath = "Assets/Dash Assets/Zones/Debug/Prefabs/";
        public const string EnemiesResourcePath = "Assets/Dash Assets/Zones/Common/Prefabs/Objects/Enemies/";
        public const string SectionTemplatesPath = "Assets/Dash Assets/Prefabs/Track/SectionTemplates/";

        public const string TrackTemplatesMainAssetBundleName = "TrackTemplatesMain";
        public const string TrackTemplatesEnerbeamAssetBundleName = "TrackTemplatesEnerbeam";
        public const string TrackTemplatesRailsAssetBundleName = "TrackTemplatesRails";
        public const string TrackTemplatesJunctionsAssetBundleName = "TrackTemplatesJunctions";

        /// <summary>
        /// Formatted with the zone ID, so "Zone1" becomes "Zone1_data", which is then loaded from
        /// Resources under "zones/".
        /// </summary>
        public const string ZoneDataNameTemplate = "{0}_data";
        public const string ZoneCommonAssetBundleName = "ZoneCommon";

        /// <summary>
        /// m_commonData is loaded once and kept, while m_zoneData holds only the current zone and
        /// is null after UnLoadZone.
        /// </summary>
        private TrackResourcesZoneData m_commonData, m_zoneData;

        [SerializeField]
        private TrackObstacle m_pooledObstacle;
        [SerializeField]
        private nwPrefabPool m_trackPools;
        [SerializeField]
        private nwPrefabPool m_objectPools;

        private List<TrackPiece> m_allPieces;
        private List<TrackObstacle> m_allObstacles;

        private SkyboxController m_skybox = null;

        public TrackObstacle PooledObstacle { get { return m_pooledObstacle; } }
        public List<TrackPiece> Pieces { get { return m_allPieces; } }
        public List<TrackObstacle> Obstacles { get { return m_allObstacles; } }
        public ScenicSegment[] ZoneScenicPieces { get { return m_zoneData.Scenics; } }

        private int m_zoneIndex;
        public int CurrentZone { get { return m_zoneIndex; } }

        /// <summary>
        /// Zone indices address this array, so the valid values are 0 and 1. CurrentZoneID and
        /// LoadZone throw an index exception for any other value.
        /// </summary>
        private readonly string[] m_zonesOrder = { "Zone1", "Zone3" };
        public string CurrentZoneID { get { return m_zonesOrder[m_zoneIndex]; } }

        /// <summary>
        /// Deletes the zone pools in three batches (scenics, obstacles, then track pieces),
        /// yielding a frame between batches unless blocking is set; the common pools are left
        /// alone. Even when blocking, the coroutine yields once before releasing unused assets, and
        /// it waits for that release only when not blocking.
        /// </summary>
        public IEnumerator UnLoadZone(bool blocking)
        {
            // Cleared first, so IsLoaded reads false for the whole time the pools are being
            // deleted.
            IsLoaded = false;

            // The scenic list comes from m_zoneData, so these deletions must run before m_zoneData
            // is cleared below.
            for (int i = ZoneScenicPieces.Length - 1; i >= 0; i--)
            {
                TrackPools.DeletePool(TrackPools.GetPool(ZoneScenicPieces[i].name));
            }
            if (!blocking)
            {
                yield return null;
            }

            for (int i = m_zoneData.Obstacles.Length - 1; i >= 0; i--)
            {
                TrackPools.DeletePool(TrackPools.GetPool(m_zoneData.Obstacles[i].name));
            }
            if (!blocking)
            {
                yield return null;
            }

            for (int i = m_zoneData.TrackPieces.Length - 1; i >= 0; i--)
            {
                TrackPools.DeletePool(TrackPools.GetPool(m_zoneData.TrackPieces[i].name));
            }
            if (!blocking)
            {
                yield return null;
            }

            m_allPieces.Clear();
            m_allObstacles.Clear();

            TrackSegment.RemoveReferenceToTrackPrefabs();

            if (m_skybox != null)
            {
                Destroy(m_skybox.gameObject);
            }

            // From here on, ZoneScenicPieces and a second UnLoadZone have no zone data to work on
            // until LoadZone runs again.
            m_zoneData = null;

            yield return null;

            // Unload the resources from memory
            if (!blocking)
            {
                yield return Resources.UnloadUnusedAssets();
            }
            else
            {
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// The common data and its pools are created only on the first call, and later calls reuse
        /// them. The skybox is created at once, but lighting and music run as separate coroutines
        /// that are not waited for, so IsLoaded can become true before they are applied.
        /// </summary>
        public IEnumerator LoadZone(int zoneIndex, bool blocking)
        {
            if (m_commonData == null)
            {
                m_commonData = Resources.Load("zones/Common_data") as TrackResourcesZoneData;

                CreateCommonSplinesPools();
                CreateCommonObstaclesPools();
            }

            // An index outside m_zonesOrder throws at the lookup on the next line.
            m_zoneIndex = zoneIndex;
            string zone = m_zonesOrder[m_zoneIndex];

            string filename = string.Format(ZoneDataNameTemplate, zone);
            m_zoneData = Resources.Load("zones/" + filename, typeof(TrackResourcesZoneData)) as TrackResourcesZoneData;
            LoadZonePieces(m_zoneData);
            LoadZoneObstacles(m_zoneData);
            LoadSkybox(m_zoneData);
            StartCoroutine(LoadLighting(m_zoneData));
            StartCoroutine(LoadMusic(m_zoneData));

            CreateZoneSplinesPools();
            CreateZoneObstaclesPools();
            CreateScenicsPool();
            ScenicGenerator.Instance.GenerateCurrentSegments(true, true, null);

            // IsLoaded is set only once the object pools report ready, which can take several
            // frames.
            while (!ObjectPools.AreAllPrefabPoolsPrepared())
            {
                yield return null;
            }

            IsLoaded = true;
            yield break;
        }

        private void LoadZonePieces(TrackResourcesZoneData zonedata)
        {
            // Common entries come first, then the zone's, and the list is rebuilt on each load
            // instead of being appended to.
            m_allPieces = new List<TrackPiece>(zonedata.TrackPieces.Length + m_commonData.TrackPieces.Length);
            m_allPieces.AddRange(m_commonData.TrackPieces);
            m_allPieces.AddRange(zonedata.TrackPieces);
        }

        private void LoadZoneObstacles(TrackResourcesZoneData zonedata)
        {
            m_allObstacles = new List<TrackObstacle>(zonedata.Obstacles.Length + m_commonData.Obstacles.Length);
            m_allObstacles.AddRange(m_commonData.Obstacles);
            m_allObstacles.AddRange(zonedata.Obstacles);
        }

        private void LoadSkybox(TrackResourcesZoneData zonedata)
        {
            // Without the skybox feature no skybox is created, and m_skybox keeps whatever it held
            // before.
            if (SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.SkyboxEnabled))
            {
                m_skybox = Instantiate(zonedata.SkyBox) as SkyboxController;
                m_skybox.name = "Skybox";
            }
        }

        private IEnumerator LoadLighting(TrackResourcesZoneData zonedata)
        {
            // The lighting manager may not exist yet when the zone loads, so this polls every
            // frame and applies the lighting as soon as the manager appears.
            while (LightingManager.Instance == null)
            {
                yield return null;
            }

            LightingManager.Instance.LoadZoneLighting(zonedata.Lighting);
        }

        private IEnumerator LoadMusic(TrackResourcesZoneData zonedata)
        {
            // Same wait as in LoadLighting, this time for the music manager, before setting the
            // slow and normal clips.
            while (MusicManager.Instance == null)
            {
                yield return null;
            }

            MusicManager.Instance.SetZoneClips(zonedata.SlowMusic, zonedata.NormalMusic);
        }

        /// <summary>
        /// Returns the next zone index and wraps to 0: with two zones, 0 gives 1 and 1 gives 0. No
        /// random value is drawn.
        /// </summary>
        public int GetRandomZone()
        {
            int iRandom = m_zoneIndex + 1;
            if (iRandom >= m_zonesOrder.Length)
            {
                iRandom = 0;
            }

            return iRandom;
        }

        private void Start()
        {
            // The statics are published before LoadZone starts, because pool creation inside it
            // reaches TrackPools through the static.
            Instance = this;

            TrackPools = m_trackPools;
            ObjectPools = m_objectPools;

            StartCoroutine(LoadZone(0, false));
        }

        /// <summary>
        /// Gives each common track piece one template copy under TrackPools and a pool with an
        /// initial size of 20 that grows when full. The copy is renamed to the prefab's name, which
        /// drops the suffix Instantiate adds. The pool name is that name trimmed and lowercased, so
        /// " Loop_A" is pooled as "loop_a".
        /// </summary>
        private void CreateCommonSplinesPools()
        {
            for (int i = 0; i < m_commonData.TrackPieces.Length; i++)
            {
                GameObject ppPiece = Instantiate(m_commonData.TrackPieces[i].gameObject) as GameObject;
                ppPiece.name = m_commonData.TrackPieces[i].name;
                ppPiece.transform.parent = TrackPools.transform;

                nwPrefabPool.PoolProperties pool = new nwPrefabPool.PoolProperties();

                pool.m_behaviour |= nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
                pool.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
                pool.m_prefab = ppPiece;
                pool.m_initialSize = 20;

                string name = string.Format("{0}", ppPiece.name);

                pool.m_poolName = name.Trim().ToLowerInvariant();
                TrackPools.AddPool(pool);
                // The template is disabled after it is added, so the copy kept under TrackPools is
                // not active in the scene.
                ppPiece.SetActive(false);
            }
        }

        /// <summary>
        /// Same as the common version, except that rotation is reset to identity and each pool
        /// starts with 10 copies.
        /// </summary>
        private void CreateZoneSplinesPools()
        {
            for (int i = 0; i < m_zoneData.TrackPieces.Length; i++)
            {
                GameObject ppPiece = Instantiate(m_zoneData.TrackPieces[i].gameObject) as GameObject;
                ppPiece.transform.rotation = Quaternion.identity;

                ppPiece.name = m_zoneData.TrackPieces[i].name;
                ppPiece.transform.parent = TrackPools.transform;

                nwPrefabPool.PoolProperties pool = new nwPrefabPool.PoolProperties();

                pool.m_behaviour |= nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
                pool.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
                pool.m_prefab = ppPiece;
                pool.m_initialSize = 10;

                string name = string.Format("{0}", ppPiece.name);

                pool.m_poolName = name.Trim().ToLowerInvariant();
                TrackPools.AddPool(pool);
                ppPiece.SetActive(false);
            }
        }

        /// <summary>
        /// Common obstacle pools start with 10 copies each; the zone obstacle pools below start
        /// with 20.
        /// </summary>
        private void CreateCommonObstaclesPools()
        {
            for (int i = 0; i < m_commonData.Obstacles.Length; i++)
            {
                GameObject ppItem = Instantiate(m_commonData.Obstacles[i].gameObject) as GameObject;
                ppItem.name = m_commonData.Obstacles[i].name;
                ppItem.transform.parent = TrackPools.transform;

                nwPrefabPool.PoolProperties pool = new nwPrefabPool.PoolProperties();

                pool.m_behaviour |= nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
                pool.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
                pool.m_prefab = ppItem;
                pool.m_initialSize = 10;

                string name = string.Format("{0}", ppItem.name);

                pool.m_poolName = name.Trim().ToLowerInvariant();
                TrackPools.AddPool(pool);
                ppItem.SetActive(false);
            }
        }

        private void CreateZoneObstaclesPools()
        {
            for (int i = 0; i < m_zoneData.Obstacles.Length; i++)
            {
                GameObject ppItem = Instantiate(m_zoneData.Obstacles[i].gameObject) as GameObject;
                ppItem.name = m_zoneData.Obstacles[i].name;
                ppItem.transform.parent = TrackPools.transform;

                nwPrefabPool.PoolProperties pool = new nwPrefabPool.PoolProperties();

                pool.m_behaviour |= nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
                pool.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
                pool.m_prefab = ppItem;
                pool.m_initialSize = 20;

                string name = string.Format("{0}", ppItem.name);

                pool.m_poolName = name.Trim().ToLowerInvariant();
                TrackPools.AddPool(pool);
                ppItem.SetActive(false);
            }
        }

        /// <summary>
        /// Removes, depth first, every descendant that ends up with no children and whose layer
        /// number ANDed with layerMask is zero. The root is never destroyed. Children are visited
        /// from last to first, so removing one does not shift the indices still to be visited.
        /// </summary>
        private void DestroyChildren(Transform parent, int layerMask, bool root)
        {
            for (int i = parent.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = parent.transform.GetChild(i);
                DestroyChildren(child, layerMask, false);
            }

            if (!root && parent.childCount == 0 && (parent.gameObject.layer & layerMask) == 0)
            {
                // Destroy is deferred to the end of the frame, so the node is detached first.
                // Detaching lowers the parent's childCount at once, which lets the parent qualify
                // for removal in the same pass.
                parent.parent = null;
                Destroy(parent.gameObject);
            }
        }

        private void CreateScenicsPool()
        {
            for (int i = 0; i < ZoneScenicPieces.Length; i++)
            {
                GameObject ppItem = Instantiate(ZoneScenicPieces[i].gameObject) as GameObject;

                // The stripping is applied to the template before it becomes the pool prefab, so
                // every pooled copy inherits the reduced hierarchy.
                if (!SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.DenseScenics))
                {
                    int layerMask = LayerMask.NameToLayer("ScenicFloor") | LayerMask.NameToLayer("Track") | LayerMask.NameToLayer("JunctionTrack");
                    DestroyChildren(ppItem.transform, layerMask, true);
                }

                ppItem.name = ZoneScenicPieces[i].name;
                ppItem.transform.parent = TrackPools.transform;

                nwPrefabPool.PoolProperties pool = new nwPrefabPool.PoolProperties();

                pool.m_behaviour |= nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
                pool.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
                pool.m_prefab = ppItem;
                // Floor segments start with 4 copies and every other scenic type with 1; all of
                // these pools grow when full.
                pool.m_initialSize = ZoneScenicPieces[i].m_type == ScenicSegment.Type.Floor ? 4 : 1;

                string name = string.Format("{0}", ppItem.name);

                pool.m_poolName = name.Trim().ToLowerInvariant();
                TrackPools.AddPool(pool);
                ppItem.SetActive(false);
            }
        }
    }
}
