/*
 * Keeps pools of pre-instantiated GameObjects, each described by a PoolProperties entry and backed
 * by a PoolContent entry at the same list index, which a PoolIdentifier carries. A pool becomes
 * usable only once its Initialised flag is set. That happens when Start, AddPool or InitialisePool
 * loads the prefab and fills the initial instances, or on the first Spawn or Despawn under
 * OnFirstUse; asset bundle pools set it later from a coroutine. Spawn reuses an inactive instance,
 * grows the pool or recycles the oldest spawned one. Despawning deactivates and reparents
 * instances and may cull back toward m_cullSize. Delayed despawns and culls run as coroutines
 * counting scaled time or the clamped unscaled delta that Update caches each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class nwPrefabPool : MonoBehaviour
{
    /// <summary>
    /// 预制体池的初始化时间点
    /// </summary>
    private enum InitialisationPoint
    {
        /// <summary>
        /// Start initialises every configured pool right away.
        /// </summary>
        SceneLoaded,
        /// <summary>
        /// Pools start uninitialised and are set up the first time IsPrefabPoolPrepared sees them,
        /// that is on the first Spawn, identifier-based Despawn or AreAllPrefabPoolsPrepared call.
        /// </summary>
        OnFirstUse,
        /// <summary>
        /// Neither Start nor IsPrefabPoolPrepared initialises pools in this mode; only explicit
        /// InitialisePool or AddPool calls do.
        /// </summary>
        OnDemand,
    }

    /// <summary>
    /// Properties shared by all prefabs in a pool.
    /// </summary>
    [System.Serializable]
    public class PoolProperties
    {
        /// <summary>
        /// Bit flags combined in m_behaviour; each test below masks a single bit, so any
        /// combination may be set.
        /// </summary>
        [System.Flags]
        public enum Behaviour
        {
            /// <summary>
            /// When the pool is full and cannot grow, Spawn hands out again the spawned instance
            /// with the earliest birth time.
            /// </summary>
            CycleUsed = 1,
            /// <summary>
            /// Despawned instances keep their current parent instead of being moved back under this
            /// pool object.
            /// </summary>
            ExternalOwnership = 2,
            /// <summary>
            /// Lets Spawn add instances beyond m_maximumSize.
            /// </summary>
            ExpandIfFull = 4,
            /// <summary>
            /// ResetPool calls Resources.UnloadUnusedAssets after dropping a Resource or
            /// AssetBundle prefab.
            /// </summary>
            UnloadAssets = 8,
            /// <summary>
            /// Each despawn checks whether the pool should be culled back toward m_cullSize, either
            /// at once or after m_cullDelay.
            /// </summary>
            AutomaticCulling = 16,
            Expanded = 32,
            /// <summary>
            /// Delayed despawns and culls count the clamped real-time delta cached by Update
            /// instead of Time.deltaTime.
            /// </summary>
            IgnoreTimeScale = 64,
        }

        /// <summary>
        /// Chooses where InitialisePoolContent gets the prefab: the assigned m_prefab,
        /// Resources.Load on m_resourceName, or an AssetManager load on m_resourceName inside a
        /// coroutine.
        /// </summary>
        public enum Source
        {
            Prefab = 0,
            Resource = 1,
            AssetBundle = 2,
        }

        public Source m_poolSource = Source.Prefab;
        /// <summary>
        /// Matched without regard to case by GetPool and used in the names given to instances.
        /// </summary>
        public string m_poolName = string.Empty;
        /// <summary>
        /// Path for the Resource and AssetBundle sources; when it is empty, those sources fall back
        /// to whatever m_prefab already holds.
        /// </summary>
        public string m_resourceName = string.Empty;
        public GameObject m_prefab = null;
        /// <summary>
        /// Number of instances created when the pool is initialised.
        /// </summary>
        public int m_initialSize = 0;
        /// <summary>
        /// Spawn grows the pool only while the instance count is below this value, unless
        /// ExpandIfFull is set; with 0 and ExpandIfFull unset, the pool never grows past its
        /// initial instances.
        /// </summary>
        public int m_maximumSize = 0;
        public Behaviour m_behaviour = 0;
        /// <summary>
        /// Instance count that culling trims down to; culling only ever removes despawned
        /// instances.
        /// </summary>
        public int m_cullSize = 0;
        /// <summary>
        /// Seconds to wait before an automatic cull; 0 culls during the despawn itself.
        /// </summary>
        public float m_cullDelay = 0f;
    }

    /// <summary>
    /// Handle given to callers; Index points into both m_poolProperties and m_poolContent.
    /// </summary>
    public class PoolIdentifier
    {
        public PoolIdentifier(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }

    /// <summary>
    /// Runtime state of one pool. The three lists are parallel: entry i of each describes the same
    /// instance, so every add or remove must touch all three. They stay null until the pool is
    /// initialised, and become null again after ResetPool.
    /// </summary>
    private class PoolContent
    {
        [System.Flags]
        public enum PoolState
        {
            Initialised = 1,
            /// <summary>
            /// Set while DelayInstanceCulling is waiting, which blocks further automatic cull
            /// coroutines; CullExcessiveInstances clears it.
            /// </summary>
            Culling = 2,
        }

        [System.Flags]
        public enum InstanceState
        {
            Spawned = 1,
            /// <summary>
            /// Set while DelayInstanceDespawn waits; SetInstanceSpawnState clears it, which cancels
            /// the wait.
            /// </summary>
            DelayedDespawning = 2,
            IgnoreTimeScale = 4,
        }

        public List<GameObject> m_instances = null;
        /// <summary>
        /// DateTime.Now ticks of the last spawn, or 0 for an instance never spawned;
        /// SpawnOldestInstance picks the smallest value among spawned instances.
        /// </summary>
        public List<long> m_birthTime = null;
        public List<InstanceState> m_instanceState = null;
        public PoolIdentifier m_identifier = null;
        public PoolState m_poolState = 0;

        public PoolContent(int index)
        {
            m_identifier = new PoolIdentifier(index);
        }
    }

    /// <summary>
    /// Result of GetState; Unknown means no pool's instance list contains the object.
    /// </summary>
    public enum SpawnState
    {
        Spawned,
        Despawned,
        Unknown,
    }

    /// <summary>
    /// Cap in seconds on the unscaled per-frame delta, so a long hitch advances delayed timers by
    /// at most one second.
    /// </summary>
    private const float MaximumDelta = 1f;

    private List<PoolContent> m_poolContent = null;

    /// <summary>
    /// Real time at the previous Update, used to derive m_independentDelta.
    /// </summary>
    private float m_timeLastFrame = 0f;

    /// <summary>
    /// Unscaled frame delta shared by every delay coroutine, computed once per Update.
    /// </summary>
    private float m_independentDelta = 0f;

    [SerializeField]
    private InitialisationPoint m_initialisationPoint = InitialisationPoint.SceneLoaded;

    [SerializeField]
    private List<PoolProperties> m_poolProperties = new List<PoolProperties>();


    /// <summary>
    /// Appends a pool and initialises it immediately, whatever m_initialisationPoint says.
    /// m_poolContent must already exist, which Start ensures. Nothing is returned; GetPool finds
    /// the new pool by name.
    /// </summary>
    public void AddPool(PoolProperties props)
    {
        // Update the collection of pool properties. Store the index at which the entry will
        // be placed.
        m_poolProperties.Add(props);
        int poolIndex = m_poolProperties.Count - 1;

        // Create a new content entry and pass it the PoolIdentifier.
        PoolContent content = new PoolContent(poolIndex);
        m_poolContent.Add(content);

        // Immediately initialise all the pool content for this pool.
        InitialisePoolContent(new PoolIdentifier(poolIndex));
    }

    public void DeletePool(PoolIdentifier id)
    {
        // Remove child game objects that belong to this pool.
        Transform poolTransform = transform.FindChild(m_poolProperties[id.Index].m_prefab.name);
        if (poolTransform != null)
        {
            Destroy(poolTransform.gameObject);
        }

        // Despawning before culling leaves no spawned instances, so IsInstanceCullingRequired can
        // pass and the cull removes the surplus.
        DespawnPool(id);
        CullPool(id);

        // Remove the entry from the collection. The PoolIdentifier should invalidate anyway.
        m_poolProperties.RemoveAt(id.Index);
        m_poolContent.RemoveAt(id.Index);
    }

    /// <summary>
    /// Initialises each pool in turn; pools already flagged as initialised return at once inside
    /// InitialisePoolContent.
    /// </summary>
    public void InitialisePool()
    {
        for (int poolIndex = 0; poolIndex < m_poolContent.Count; poolIndex++)
        {
            InitialisePool(m_poolContent[poolIndex].m_identifier);
        }
    }

    public void InitialisePool(PoolIdentifier poolIdentifier)
    {
        InitialisePoolContent(poolIdentifier);
    }

    /// <summary>
    /// Under OnFirstUse this also initialises each unprepared pool it reaches through
    /// IsPrefabPoolPrepared. It stops at the first pool that is not ready, such as an asset bundle
    /// pool still loading.
    /// </summary>
    public bool AreAllPrefabPoolsPrepared()
    {
        for (int poolIndex = 0; poolIndex < m_poolContent.Count; poolIndex++)
        {
            if (IsPrefabPoolPrepared(m_poolContent[poolIndex].m_identifier) == false)
            {
                return false;
            }
        }

        return true;
    }

    public void ResetPool()
    {
        for (int poolIndex = 0; poolIndex < m_poolContent.Count; poolIndex++)
        {
            ResetPool(m_poolContent[poolIndex].m_identifier);
        }
    }

    /// <summary>
    /// Returns a pool to its uninitialised state so that InitialisePoolContent can rebuild it, but
    /// only when none of its instances is currently spawned.
    /// </summary>
    public void ResetPool(PoolIdentifier poolIdentifier)
    {
        // Use the pool index reference to extract a pool content and the pool properties.
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];

        // Check if there is an object currently spawned, if so exit early.
        if (poolContent.m_instanceState == null)
        {
            return;
        }

        int spawnedIndex = poolContent.m_instanceState.FindIndex(delegate (PoolContent.InstanceState entry)
        {
            return (entry & PoolContent.InstanceState.Spawned) != 0;
        });

        if (spawnedIndex != -1)
        {
            return;
        }

        // Since we are resetting, destroy everything and then reset the boolean states.
        int instanceCount = poolContent.m_instances.Count;
        for (int instanceIndex = 0; instanceIndex < instanceCount; instanceIndex++)
        {
            Destroy(poolContent.m_instances[instanceIndex]);
            poolContent.m_instances[instanceIndex] = null;
        }

        // Drop the lists for a complete clean sweep.
        poolContent.m_birthTime = null;
        poolContent.m_instances = null;
        poolContent.m_instanceState = null;

        // If required, destroy the assets stored and/or prepare for loading once again.
        if (poolProperties.m_poolSource == PoolProperties.Source.Resource)
        {
            // Clearing the prefab forces the next initialisation to load it again; Prefab-source
            // pools keep their assigned prefab.
            poolProperties.m_prefab = null;
            if ((poolProperties.m_behaviour & PoolProperties.Behaviour.UnloadAssets) != 0)
            {
                Resources.UnloadUnusedAssets();
            }
        }
        else if (poolProperties.m_poolSource == PoolProperties.Source.AssetBundle)
        {
            poolProperties.m_prefab = null;
            if ((poolProperties.m_behaviour & PoolProperties.Behaviour.UnloadAssets) != 0)
            {
                Resources.UnloadUnusedAssets();
            }
        }

        // Reset to not initialised state to allow reintialisation of the pool.
        poolContent.m_poolState &= ~PoolContent.PoolState.Initialised;
    }

    /// <summary>
    /// Culls each pool whose instance count exceeds m_cullSize and whose spawned count is at most
    /// m_cullSize.
    /// </summary>
    public void CullPool()
    {
        for (int poolIndex = 0; poolIndex < m_poolContent.Count; poolIndex++)
        {
            PoolIdentifier poolIdentifier = m_poolContent[poolIndex].m_identifier;
            if (IsInstanceCullingRequired(poolIdentifier) == true)
            {
                CullExcessiveInstances(poolIdentifier);
            }
        }
    }

    public void CullPool(PoolIdentifier poolIdentifier)
    {
        if (IsInstanceCullingRequired(poolIdentifier) == true)
        {
            CullExcessiveInstances(poolIdentifier);
        }
    }

    public void DespawnPool()
    {
        for (int poolIndex = 0; poolIndex < m_poolContent.Count; poolIndex++)
        {
            DespawnPool(m_poolContent[poolIndex].m_identifier);
        }
    }

    /// <summary>
    /// Walks backwards because each despawn can trigger an automatic cull that removes entries from
    /// the lists; the bounds check skips indices that such a cull has already removed.
    /// </summary>
    public void DespawnPool(PoolIdentifier poolIdentifier)
    {
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        // Requires an initialised pool, since m_instances is null before that.
        int instanceCount = poolContent.m_instances.Count;
        for (int instanceIndex = instanceCount - 1; instanceIndex >= 0; instanceIndex--)
        {
            if (instanceIndex >= poolContent.m_instances.Count)
            {
                continue;
            }

            if ((poolContent.m_instanceState[instanceIndex] & PoolContent.InstanceState.Spawned) != 0)
            {
                // 设置毁灭状态
                SetInstanceSpawnState(poolIdentifier, instanceIndex, false);
            }
        }
    }

    /// <summary>
    /// Returns null when no pool name matches. poolName must not be null. The comparison already
    /// ignores case, so lowering the input first does not change the result.
    /// </summary>
    public PoolIdentifier GetPool(string poolName)
    {
        // Linear search for the identifier using the given pool name, this is caller convenience.
        string poolNameLower = poolName.ToLowerInvariant();
        int poolCount = m_poolContent.Count;
        for (int poolIndex = 0; poolIndex < poolCount; poolIndex++)
        {
            if (string.Compare(poolNameLower, m_poolProperties[poolIndex].m_poolName, System.StringComparison.OrdinalIgnoreCase) != 0)
            {
                continue;
            }

            // Match found.
            return m_poolContent[poolIndex].m_identifier;
        }

        return null;
    }

    /// <summary>
    /// Returns null if the pool is not prepared, or if it has no free instance, cannot grow and
    /// lacks CycleUsed. Example: with m_maximumSize 5, five instances all spawned, ExpandIfFull
    /// unset and CycleUsed set, both expansion checks fail and the oldest spawned instance is
    /// handed out again.
    /// </summary>
    public GameObject Spawn(PoolIdentifier poolIdentifier)
    {
        if (IsPrefabPoolPrepared(poolIdentifier) == false)
        {
            return null;
        }

        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];

        // Find an instance to spawn.
        // Find a non-spawned instance and validate.
        GameObject result = SpawnFreeInstance(poolIdentifier);
        if (result == null)
        {
            // 创建新的instanceend值。
            bool canExpandViaMaxSize = poolContent.m_instances.Count < poolProperties.m_maximumSize;
            bool canExpandViaProperties = (poolProperties.m_behaviour & PoolProperties.Behaviour.ExpandIfFull) != 0;
            if (canExpandViaMaxSize == true || canExpandViaProperties == true)
            {
                result = SpawnNewInstance(poolIdentifier);
            }
            // 通过Behaviour - 成循环使用
            else if ((poolProperties.m_behaviour & PoolProperties.Behaviour.CycleUsed) != 0)
            {
                result = SpawnOldestInstance(poolIdentifier);
            }
        }

        return result;
    }

    /// <summary>
    /// Instant despawn that searches every initialised pool for the instance.
    /// </summary>
    public bool Despawn(GameObject instance)
    {
        return Despawn(instance, 0f);
    }

    public bool Despawn(PoolIdentifier poolIdentifier, GameObject instance)
    {
        return Despawn(poolIdentifier, instance, 0f);
    }

    /// <summary>
    /// Returns true for the first initialised pool that holds the instance. Only an exact 0 delay
    /// despawns directly; any other value goes through the coroutine. A negative delay skips its
    /// wait loop and despawns during StartCoroutine.
    /// </summary>
    public bool Despawn(GameObject instance, float despawnDelay)
    {
        if (instance == null)
        {
            return false;
        }

        // Iterate every pool. Spawned objects are never shared between pools.
        int poolCount = m_poolContent.Count;
        for (int poolIndex = 0; poolIndex < poolCount; poolIndex++)
        {
            // Ensure that iterated pools have been initialised.
            PoolContent poolContent = m_poolContent[poolIndex];
            if ((poolContent.m_poolState & PoolContent.PoolState.Initialised) == 0)
            {
                continue;
            }

            // Find an index match for instances.
            int instanceIndex = poolContent.m_instances.IndexOf(instance);
            if (instanceIndex == -1)
            {
                continue;
            }

            // Despawn... instantly or delayed.
            if (despawnDelay == 0f)
            {
                SetInstanceSpawnState(poolContent.m_identifier, instanceIndex, false);
            }
            else
            {
                StartCoroutine(DelayInstanceDespawn(poolContent.m_identifier, instanceIndex, despawnDelay));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike the searching overload, this one can trigger OnFirstUse initialisation through
    /// IsPrefabPoolPrepared, and it looks only in the given pool.
    /// </summary>
    public bool Despawn(PoolIdentifier poolIdentifier, GameObject instance, float despawnDelay)
    {
        if (IsPrefabPoolPrepared(poolIdentifier) == false)
        {
            return false;
        }

        if (instance == null)
        {
            return false;
        }

        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];
        int instanceIndex = poolContent.m_instances.IndexOf(instance);
        if (instanceIndex == -1)
        {
            return false;
        }

        if (despawnDelay == 0f)
        {
            SetInstanceSpawnState(poolIdentifier, instanceIndex, false);
        }
        else
        {
            StartCoroutine(DelayInstanceDespawn(poolIdentifier, instanceIndex, despawnDelay));
        }

        return true;
    }

    /// <summary>
    /// Asks each pool in turn; a pool whose lists are null answers Unknown, so the search moves on.
    /// </summary>
    public SpawnState GetState(GameObject instance)
    {
        // Iterate every pool. Loaded objects are never shared between pools.
        int poolCount = m_poolContent.Count;
        for (int poolIndex = 0; poolIndex < poolCount; poolIndex++)
        {
            // Pool specific search.
            PoolContent poolContent = m_poolContent[poolIndex];

            SpawnState result = GetState(poolContent.m_identifier, instance);
            if (result != SpawnState.Unknown)
            {
                return result;
            }
        }

        return SpawnState.Unknown;
    }

    public SpawnState GetState(PoolIdentifier poolIdentifier, GameObject instance)
    {
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        if (poolContent.m_instances == null)
        {
            return SpawnState.Unknown;
        }

        int instanceCount = poolContent.m_instances.Count;
        for (int instanceIndex = 0; instanceIndex < instanceCount; instanceIndex++)
        {
            if (poolContent.m_instances[instanceIndex] != instance)
            {
                continue;
            }

            return ((poolContent.m_instanceState[instanceIndex] & PoolContent.InstanceState.Spawned) != 0) ? SpawnState.Spawned : SpawnState.Despawned;
        }

        return SpawnState.Unknown;
    }

    /// <summary>
    /// Order matters: the content list must exist, with one entry per property at the same index,
    /// before any pool is initialised or AddPool is called.
    /// </summary>
    private void Start()
    {
        ValidatePoolProperties();
        InitialisePoolContentsList();

        // Optionally instantly initialise the prefab pools.
        if (m_initialisationPoint == InitialisationPoint.SceneLoaded)
        {
            for (int poolIndex = 0; poolIndex < m_poolProperties.Count; poolIndex++)
            {
                InitialisePoolContent(m_poolContent[poolIndex].m_identifier);
            }
        }

        // Store current frame time for time-scale independent despawns.
        m_timeLastFrame = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Example: frames at real times 10.0 and 10.02 give a delta of 0.02, while a stall from 10.0
    /// to 13.0 gives 3.0, clamped to 1.0.
    /// </summary>
    private void Update()
    {
        // Update and cache the value to be read by multiple couroutines.
        float realtimeSinceStartup = Time.realtimeSinceStartup;
        m_independentDelta = realtimeSinceStartup - m_timeLastFrame;
        m_independentDelta = Mathf.Clamp(m_independentDelta, 0f, MaximumDelta);
        m_timeLastFrame = realtimeSinceStartup;
    }

    /// <summary>
    /// Takes the lowest-index instance without the Spawned flag. This may be one waiting on a
    /// delayed despawn, whose wait is then cancelled because SetInstanceSpawnState clears
    /// DelayedDespawning.
    /// </summary>
    private GameObject SpawnFreeInstance(PoolIdentifier poolIdentifier)
    {
        // Iterate the pool collection to find an inactive element.
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        int foundIndex = poolContent.m_instanceState.FindIndex(delegate(PoolContent.InstanceState entry)
        {
            return ((entry & PoolContent.InstanceState.Spawned) == 0);
        });
        if (foundIndex == -1)
        {
            return null;
        }

        // Spawn and return the object.
        SetInstanceSpawnState(poolIdentifier, foundIndex, true);
        return poolContent.m_instances[foundIndex];
    }

    /// <summary>
    /// Only called by Spawn after the expansion checks; the new instance is appended, so its index
    /// is the last one.
    /// </summary>
    private GameObject SpawnNewInstance(PoolIdentifier poolIdentifier)
    {
        // Create a brand new instance.
        int instanceIndex = AddInstanceToPool(poolIdentifier);

        // Spawn.
        SetInstanceSpawnState(poolIdentifier, instanceIndex, true);
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        return poolContent.m_instances[instanceIndex];
    }

    /// <summary>
    /// Re-spawning stamps a fresh birth time, so repeated calls rotate through the spawned
    /// instances from oldest to newest. Example: birth times 300, 100, 200 select index 1; on equal
    /// times the earlier index wins. Returns null when nothing is spawned.
    /// </summary>
    private GameObject SpawnOldestInstance(PoolIdentifier poolIdentifier)
    {
        int oldestSpawnIndex = -1;
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        int instanceCount = poolContent.m_instances.Count;
        for (int instanceIndex = 0; instanceIndex < instanceCount; instanceIndex++)
        {
            // Only consider currently spawned instances.
            if ((poolContent.m_instanceState[instanceIndex] & PoolContent.InstanceState.Spawned) == 0)
            {
                continue;
            }

            // Check the attached birth index to take care of the swapping.
            if (oldestSpawnIndex == -1)
            {
                oldestSpawnIndex = instanceIndex;
            }
            else
            {
                long currentOldestSpawnTime = poolContent.m_birthTime[oldestSpawnIndex];
                long currentIterationSpawnTime = poolContent.m_birthTime[instanceIndex];
                if (currentIterationSpawnTime < currentOldestSpawnTime)
                {
                    oldestSpawnIndex = instanceIndex;
                }
            }
        }

        // Spawn if available.
        if (oldestSpawnIndex != -1)
        {
            SetInstanceSpawnState(poolIdentifier, oldestSpawnIndex, true);
        }

        return (oldestSpawnIndex == -1) ? null : poolContent.m_instances[oldestSpawnIndex];
    }

    /// <summary>
    /// Central state switch used by every spawn and despawn path. Spawning stamps the birth time
    /// and activates the instance. Despawning deactivates it, reparents it unless ExternalOwnership
    /// is set, and may cull. Both paths clear DelayedDespawning, which makes any pending
    /// DelayInstanceDespawn for this instance stop.
    /// </summary>
    private void SetInstanceSpawnState(PoolIdentifier poolIdentifier, int instanceIndex, bool spawned)
    {
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolContent.m_identifier.Index];

        // Instance-State - 设置杀毁状态，并依据状态进行相应的处理。
        if (spawned)
        {
            poolContent.m_instanceState[instanceIndex] |= PoolContent.InstanceState.Spawned;
            poolContent.m_birthTime[instanceIndex] = System.DateTime.Now.Ticks;
            poolContent.m_instances[instanceIndex].SetActive(true);
        }
        else
        {
            // 去掉Spawned标记
            poolContent.m_instanceState[instanceIndex] &= ~PoolContent.InstanceState.Spawned;
            poolContent.m_instances[instanceIndex].SetActive(false);

            // For non-attached gameobject instances, reset the position back to dummy.
            if ((poolProperties.m_behaviour & PoolProperties.Behaviour.ExternalOwnership) == 0)
            {
                // Moves the instance back under this pool object, where AddInstanceToPool first
                // placed it.
                poolContent.m_instances[instanceIndex].transform.parent = transform;
            }

            // Check for auto culling requirements and action.
            if ((poolProperties.m_behaviour & PoolProperties.Behaviour.AutomaticCulling) != 0 && (poolContent.m_poolState & PoolContent.PoolState.Culling) == 0)
            {
                if (IsInstanceCullingRequired(poolIdentifier) == true)
                {
                    if (poolProperties.m_cullDelay == 0f)
                    {
                        CullExcessiveInstances(poolIdentifier);
                    }
                    else
                    {
                        StartCoroutine(DelayInstanceCulling(poolIdentifier));
                    }
                }
            }
        }

        // Instance-State - 去掉迟延 - 毁灭标志。
        poolContent.m_instanceState[instanceIndex] &= ~PoolContent.InstanceState.DelayedDespawning;
    }

    /// <summary>
    /// Appends a deactivated instance under this pool object, with birth time 0 and no state flags,
    /// keeping the three lists aligned, and returns its index. The prefab must be non-null; callers
    /// reach this only after initialisation found one.
    /// </summary>
    private int AddInstanceToPool(PoolIdentifier poolIdentifier)
    {
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolContent.m_identifier.Index];

        // 加载
        GameObject prefab = poolProperties.m_prefab;
        GameObject instance = Instantiate(prefab) as GameObject;
        instance.transform.parent = this.transform;
        instance.SetActive(false);
        // Example: pool name Bullet on an object named Pools gives the instance name Bullet (via
        // 'Pools').
        string poolName = string.Format("{0} (via '{1}')", poolProperties.m_poolName, name);
        instance.name = poolName;

        poolContent.m_instances.Add(instance);
        poolContent.m_birthTime.Add(0);
        poolContent.m_instanceState.Add(0);

        return poolContent.m_instances.Count - 1;
    }

    /// <summary>
    /// Clears the Culling flag first, which also makes a waiting DelayInstanceCulling exit.
    /// Example: with 10 instances and m_cullSize 4, up to six despawned instances are destroyed,
    /// taken from the end; spawned ones are skipped, so fewer than six may go.
    /// </summary>
    private void CullExcessiveInstances(PoolIdentifier poolIdentifer)
    {
        PoolProperties poolProperties = m_poolProperties[poolIdentifer.Index];
        PoolContent poolContent = m_poolContent[poolIdentifer.Index];

        // reset the culling flag, we are culling here.
        poolContent.m_poolState &= ~PoolContent.PoolState.Culling;

        // Calculate number of instances to be removed.
        int currentExcessiveInstances = poolContent.m_instances.Count - poolProperties.m_cullSize;

        // early exit if no surplus instances.
        if (currentExcessiveInstances <= 0)
        {
            return;
        }

        // Iterate backwards to promote native array splicing based on InstanceState.
        int removedInstancesCount = 0;
        for (int index = poolContent.m_instances.Count - 1; index >= 0; index--)
        {
            // Break out from the loop if the appropriate number have been removed.
            if (removedInstancesCount >= currentExcessiveInstances)
            {
                break;
            }

            // Remove from the list only if matching instance is not spawned.
            if ((poolContent.m_instanceState[index] & PoolContent.InstanceState.Spawned) == 0)
            {
                // RemoveAt here only shifts entries above index, which the backward loop has
                // already passed.
                Destroy(poolContent.m_instances[index]);
                poolContent.m_birthTime.RemoveAt(index);
                poolContent.m_instances.RemoveAt(index);
                poolContent.m_instanceState.RemoveAt(index);
                removedInstancesCount++;
            }
        }
    }

    /// <summary>
    /// Only logs warnings and changes nothing. It counts pools with a null name, and pools that can
    /// never grow because ExpandIfFull is unset and m_maximumSize is 0.
    /// </summary>
    private void ValidatePoolProperties()
    {
        int poolsMissingNameCount = 0;
        int poolsMissingMaximumSize = 0;
        foreach (PoolProperties poolProperties in m_poolProperties)
        {
            if (poolProperties.m_poolName == null)
            {
                poolsMissingNameCount++;
            }

            if ((poolProperties.m_behaviour & PoolProperties.Behaviour.ExpandIfFull) == 0 && (poolProperties.m_maximumSize == 0))
            {
                poolsMissingMaximumSize++;
            }
        }

        if (poolsMissingNameCount != 0)
        {
            Debug.LogWarning(string.Format("There are {0} prefab pools with no assigned source on {1}", poolsMissingNameCount, name));
        }

        if (poolsMissingMaximumSize != 0)
        {
            Debug.LogWarning(string.Format("There are {0} prefab pools with a maximum size of 0 on {1}", poolsMissingMaximumSize, name));
        }
    }

    /// <summary>
    /// Rebuilds the content list from scratch, dropping any earlier content.
    /// </summary>
    private void InitialisePoolContentsList()
    {
        m_poolContent = new List<PoolContent>(m_poolProperties.Count);
        for (int poolIndex = 0; poolIndex < m_poolProperties.Count; poolIndex++)
        {
            m_poolContent.Add(new PoolContent(poolIndex));
        }
    }

    /// <summary>
    /// Sets Initialised only once a prefab is available and the initial instances exist. When the
    /// prefab is null it returns with the flag unset and the lists left null.
    /// </summary>
    private void InitialisePoolContent(PoolIdentifier poolIdentifier)
    {
        // Shorthand references.
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];

        // Check if this pool is already initialised.
        if ((poolContent.m_poolState & PoolContent.PoolState.Initialised) != 0)
        {
            return;
        }

        // If prefab has not been directly assigned, look up validity.
        if (poolProperties.m_poolSource == PoolProperties.Source.Resource && string.IsNullOrEmpty(poolProperties.m_resourceName) == false)
        {
            poolProperties.m_prefab = Resources.Load(poolProperties.m_resourceName) as GameObject;
        }

        // We are not initialising via assigned prefab or resource... load via assetbundle.
        else if (poolProperties.m_poolSource == PoolProperties.Source.AssetBundle && string.IsNullOrEmpty(poolProperties.m_resourceName) == false)
        {
            // The coroutine finishes the work and sets Initialised later, so the pool reports as
            // not prepared until the asset arrives.
            StartCoroutine(InitialisePoolContentAssetBundle(poolIdentifier));
            return;
        }

        if (poolProperties.m_prefab == null)
        {
            return;
        }

        // Create the property instances.
        int initalInstanceCount = poolProperties.m_initialSize;
        poolContent.m_instances = new List<GameObject>(initalInstanceCount);
        poolContent.m_birthTime = new List<long>(initalInstanceCount);
        poolContent.m_instanceState = new List<PoolContent.InstanceState>(initalInstanceCount);
        for (int instanceIndex = 0; instanceIndex < initalInstanceCount; instanceIndex++)
        {
            AddInstanceToPool(poolIdentifier);
        }

        // Enable spawning of instances and entire pool behaviour.
        poolContent.m_poolState |= PoolContent.PoolState.Initialised;
    }

    /// <summary>
    /// Polls the handle once per frame until IsReady, takes the asset as the prefab, then builds
    /// the initial instances the same way InitialisePoolContent does. A null handle or a
    /// non-GameObject asset ends it with the pool still uninitialised.
    /// </summary>
    private IEnumerator InitialisePoolContentAssetBundle(PoolIdentifier poolIdentifier)
    {
        // Shorthand references.
        PoolProperties thisProperties = m_poolProperties[poolIdentifier.Index];
        PoolContent thisContent = m_poolContent[poolIdentifier.Index];

        // Load the asset stored at the location specified by its bundle name.
        AssetHandle assetHandle = AssetManager.LoadAsset(thisProperties.m_resourceName, null, typeof(GameObject));
        if (assetHandle == null)
        {
            yield break;
        }

        while (assetHandle.IsReady == false)
        {
            yield return null;
        }

        // We have a GameObject back, accociate it with this new prefab.
        thisProperties.m_prefab = assetHandle.Asset as GameObject;
        assetHandle.ClearAsset(false);

        // Check for bundle format mismatch and error state.
        if (thisProperties.m_prefab == null)
        {
            yield break;
        }

        // Create the property instances.
        int initalInstanceCount = thisProperties.m_initialSize;
        thisContent.m_instances = new List<GameObject>(initalInstanceCount);
        thisContent.m_birthTime = new List<long>(initalInstanceCount);
        thisContent.m_instanceState = new List<PoolContent.InstanceState>(initalInstanceCount);
        for (int instanceIndex = 0; instanceIndex < initalInstanceCount; instanceIndex++)
        {
            AddInstanceToPool(poolIdentifier);
        }

        // Enable spawning of instances and entire pool behaviour.
        thisContent.m_poolState |= PoolContent.PoolState.Initialised;
    }

    /// <summary>
    /// True only when the pool holds more than m_cullSize instances and no more than m_cullSize of
    /// them are spawned. Example: with m_cullSize 4 and 10 instances, 3 spawned gives true and 5
    /// spawned gives false. The pool's lists must be non-null.
    /// </summary>
    private bool IsInstanceCullingRequired(PoolIdentifier poolIdentifier)
    {
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];

        // Ensure private method use is valid for the current case.
        if (poolContent.m_instances.Count <= poolProperties.m_cullSize)
        {
            return false;
        }

        // Calculate number of currently spawned instances.
        int spawnedCount = 0;
        int instanceCount = poolContent.m_instanceState.Count;
        for (int instanceIndex = 0; instanceIndex < instanceCount; instanceIndex++)
        {
            if ((poolContent.m_instanceState[instanceIndex] & PoolContent.InstanceState.Spawned) != 0)
            {
                spawnedCount++;
            }
        }

        // Check if we are able to cull further.
        if (spawnedCount > poolProperties.m_cullSize)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Under OnFirstUse this initialises the pool lazily; in the other modes it only reports the
    /// flag. Asset bundle pools still report false right after the call, since their coroutine has
    /// not finished.
    /// </summary>
    private bool IsPrefabPoolPrepared(PoolIdentifier poolIdentifier)
    {
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        if ((poolContent.m_poolState & PoolContent.PoolState.Initialised) == 0)
        {
            if (m_initialisationPoint == InitialisationPoint.OnFirstUse)
            {
                InitialisePoolContent(poolIdentifier);
            }
        }

        bool prefabPoolPrepared = (poolContent.m_poolState & PoolContent.PoolState.Initialised) != 0;
        return prefabPoolPrepared;
    }

    /// <summary>
    /// Keeps the GameObject rather than the index, because culling can shift indices; the index is
    /// looked up again each frame and after the wait. The wait ends early if the instance was
    /// removed or its DelayedDespawning flag was cleared by another spawn or despawn.
    /// </summary>
    private IEnumerator DelayInstanceDespawn(PoolIdentifier poolIdentifier, int instanceIndex, float despawnDelay)
    {
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];
        poolContent.m_instanceState[instanceIndex] |= PoolContent.InstanceState.DelayedDespawning;
        GameObject instance = poolContent.m_instances[instanceIndex];

        float timePassed = 0f;
        while (timePassed < despawnDelay)
        {
            instanceIndex = poolContent.m_instances.IndexOf(instance);
            bool stillRequiresDespawn = instanceIndex != -1 && (poolContent.m_instanceState[instanceIndex] & PoolContent.InstanceState.DelayedDespawning) != 0;
            if (stillRequiresDespawn == true)
            {
                yield return null;
            }
            else
            {
                yield break;
            }

            // Ignore time-scale or not?
            bool ignoreTimeScale = (poolProperties.m_behaviour & PoolProperties.Behaviour.IgnoreTimeScale) != 0 ? true : false;
            // Time is added after the yield, so each frame counts toward the delay only once it
            // has passed.
            timePassed += (ignoreTimeScale == true) ? m_independentDelta : Time.deltaTime;
        }

        instanceIndex = poolContent.m_instances.IndexOf(instance);
        if (instanceIndex != -1)
        {
            SetInstanceSpawnState(poolIdentifier, instanceIndex, false);
        }
    }

    /// <summary>
    /// The Culling flag doubles as a cancel signal: a direct CullExcessiveInstances call clears it
    /// and the loop exits. After the delay, the cull condition is checked again, since spawns
    /// during the wait may have changed it.
    /// </summary>
    private IEnumerator DelayInstanceCulling(PoolIdentifier poolIdentifier)
    {
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];
        poolContent.m_poolState |= PoolContent.PoolState.Culling;

        float timePassed = 0f;
        while (timePassed < poolProperties.m_cullDelay)
        {
            bool stillRequiresCulling = (poolContent.m_poolState & PoolContent.PoolState.Culling) != 0 ? true : false;
            if (stillRequiresCulling == true)
            {
                yield return null;
            }
            else
            {
                yield break;
            }

            // ignore time-scale or not?
            bool ignoreTimeScale = (poolProperties.m_behaviour & PoolProperties.Behaviour.IgnoreTimeScale) != 0 ? true : false;
            timePassed += (ignoreTimeScale == true) ? m_independentDelta : Time.deltaTime;
        }

        // Cull
        if (IsInstanceCullingRequired(poolIdentifier) == true)
        {
            CullExcessiveInstances(poolIdentifier);
        }
    }
}
