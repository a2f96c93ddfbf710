using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs several coroutines side by side against one nwPrefabPool. Each looks up its pool by name,
/// so the names must match the component's configuration.
/// </summary>
public class ex_nwPrefabPool_Spawn : MonoBehaviour
{
    #region Unity methods
    void Start ()
    {
        nwPrefabPool pool = GetComponent<nwPrefabPool>();
        // Must happen before the coroutines call GetPool a frame later.
        pool.InitialisePool();

        // Spawn using fixed pool
        StartCoroutine(CycleSpawnPoolSpawning(pool, "Fixed Prefab Pool", 0.6f, false));
        
        // Spawn using an infinite pool
        StartCoroutine(CycleSpawnPoolSpawning(pool, "Infinite Prefab Pool", 0.6f, false));

        // Spawn using cycled pool
        StartCoroutine(CycleSpawnPoolSpawning(pool, "Cycled Prefab Pool", 0.7f, true));

        // Spawn using a pool that loads objects from resources
        StartCoroutine(CycleSpawnPoolSpawning(pool, "Resource Prefab Pool", 0.5f, false));

        // Spawn delayed objects within a pool
        StartCoroutine(CycleSpawnPoolDelayedSpawn(pool));

        // Cull objects within a pool
        StartCoroutine(CycleSpawnPoolCulling(pool));
    }
    #endregion

    #region Other methods
    /// <summary>
    /// Spawn can return null when a pool has nothing free, so null is ignored. Values from 0 to 1
    /// can place the texture anywhere on screen.
    /// </summary>
    private void PositionGuiTexture(GameObject instance)
    {
        if (instance == null)
        {
            return;
        }

        // Assign a random position to the gui texture
        GUITexture guiTexture = instance.GetComponent<GUITexture>();
        
        Vector3 texturePosition = guiTexture.transform.position;
        texturePosition.x = Random.Range(0.0f, 1.0f);
        texturePosition.y = Random.Range(0.0f, 1.0f);
        guiTexture.transform.position = texturePosition;
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// Spawns and despawns a random number of instances to the current pool with a random chance
    /// </summary>
    IEnumerator CycleSpawnPoolSpawning(nwPrefabPool prefabPool, string poolName, float spawnChance, bool reparentInstance)
    {
        // Wait until the end of the frame so that the network message handlers can initialise their pools.
        yield return null;

        List<GameObject> spawnedList = new List<GameObject>();

        nwPrefabPool.PoolIdentifier poolIdentifier = prefabPool.GetPool(poolName);

        // Track for the reset
        float resetTime = 0.0f;

        while(true)
        { 
			float waitTime = Random.Range(0.05f, 0.4f);
			yield return new WaitForSeconds(waitTime);
		
            // Just make a random chance of choosing to spawn or despawn
            bool spawn = (Random.value <= spawnChance) ? true : false;

            if (spawn)
            {
                GameObject spawnedObject = prefabPool.Spawn(poolIdentifier);

                if (spawnedObject != null)
                {
                    // Add the spawned object
                    spawnedList.Add(spawnedObject);

                    // Write some random data to the object
                    PositionGuiTexture(spawnedObject);

                    // Occasionally parent the instance outside of the network instance
                    if (reparentInstance)
                    {
                        // Moves the instance out of its spawned hierarchy, so Despawn later
                        // receives it from there.
                        spawnedObject.transform.parent = null;
                    }
                }
            }
            else
            {
                // If there is at least one object in the List then despawn it
                if (spawnedList.Count > 0)
                {
                    // Despawn a random instance of the pool
                    int indexToDespawn = Random.Range(0, spawnedList.Count - 1);
                    GameObject objectToDespawn = spawnedList[indexToDespawn];

                    prefabPool.Despawn(objectToDespawn);
                    spawnedList.RemoveAt(indexToDespawn);
                }
            }

			// Example: waits averaging 0.225 s, plus short frames, reach 4 s after about 17
			// passes. The reset's own pauses are not counted.
			resetTime += (Time.deltaTime + waitTime);

            // Check for pool reset
            if (resetTime >= 4.0f)
            {
                // Every tracked instance goes back and the list is cleared before ResetPool, so no
                // old reference is despawned after the reset.
                foreach (GameObject thisInstance in spawnedList)
                {
                    prefabPool.Despawn(thisInstance);
                }

                spawnedList.Clear();

                // Reset the pool
                prefabPool.ResetPool(poolIdentifier);
                yield return new WaitForSeconds(1.0f);

                // Initialise the pool again
                prefabPool.InitialisePool(poolIdentifier);
    
                // Clear the count
                resetTime = 0.0f;

                // The pool will be empty for a short while
                yield return new WaitForSeconds(1.0f);
            }
        }
    }

    /// <summary>
    /// Spawns and despawns using delayed spawning.
    /// </summary>
    IEnumerator CycleSpawnPoolDelayedSpawn(nwPrefabPool prefabPool)
    {
        // Wait until the end of the frame so that the network message handlers can initialise their pools.
        yield return null;

        nwPrefabPool.PoolIdentifier poolIdentifier = prefabPool.GetPool("Delayed Prefab Pool");

        while (true)
        {
            GameObject spawnedInstance = prefabPool.Spawn(poolIdentifier);
            PositionGuiTexture(spawnedInstance);
            // Frees the instance only after 2 s, so the polling below sees null until then.
            prefabPool.Despawn(spawnedInstance, 2.0f);

            // The pool should be empty now
            do
            {
                // Polls once per frame and ends only when Spawn succeeds.
                yield return null;

                // Keep checking whether a new instance can be retrieved
                spawnedInstance = prefabPool.Spawn(poolIdentifier);

            } while (spawnedInstance == null);

            prefabPool.Despawn(spawnedInstance);
        }
    }


    /// <summary>
    /// Tests culling to cull one out of four objects
    /// </summary>
    IEnumerator CycleSpawnPoolCulling(nwPrefabPool prefabPool)
    {
        // Wait until the end of the frame so that the network message handlers can initialise their pools.
        yield return null;

        nwPrefabPool.PoolIdentifier poolIdentifier = prefabPool.GetPool("Culled Prefab Pool");

        while(true)
        { 
            // Despawn all instances and spawn up to 10
            prefabPool.DespawnPool(poolIdentifier);
            yield return new WaitForSeconds(3.0f);

            List<GameObject> spawnedList = new List<GameObject>();

            for (int i = 0; i < 10; i++)
            {
                GameObject spawnedInstance = prefabPool.Spawn(poolIdentifier);
                // Nulls from an exhausted pool are added too, so indices keep following spawn
                // order.
                spawnedList.Add(spawnedInstance);
                PositionGuiTexture(spawnedInstance);
            }

            yield return new WaitForSeconds(3.0f);

            // Despawn three out of every four instances
            for (int i = 0; i < spawnedList.Count; i++)
            {
                // With 10 entries this despawns indices 1, 2, 3, 5, 6, 7 and 9, leaving 0, 4 and 8
                // visible.
                if ((i % 4) != 0)
                {
                    // Despawn using an index
                    prefabPool.Despawn(poolIdentifier, spawnedList[i]);
                }
            }

            yield return new WaitForSeconds(5.0f);
        }
    }

    #endregion
}
