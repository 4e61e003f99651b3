/*
 * Spawns a random enemy vehicle every tenth frame at a random horizontal point, dropped onto the
 * surface found by a downward raycast and tilted to its normal; Start must load both prefabs
 * first.
 */
using UnityEngine;

public class SpawnOnTerrain : FastSpawnManager
{
    [System.Serializable]
    public class EnemyVehicles
    {
        public FastSpawnObject smallEnemy, bigEnemy;
    }

    public EnemyVehicles enemyVehicles;

    public float rayCastStartY = 100.0f;
    public float rayCastEndY = -50.0f;

    private void Start()
    {
        LoadObjects(enemyVehicles);
    }

    private void Update()
    {
        // Spawn rate follows frame rate: at 60 fps this is six spawns a second.
        if (Time.frameCount % 10 == 0)
        {
            SpawnRandomEnemyToRandomPosition();
        }
    }

    public void SpawnRandomEnemyToRandomPosition()
    {
        float x = Random.Range(24.0f, 232.0f);
        float z = Random.Range(24.0f, 232.0f);

        FastSpawnObject enemyPrefab;

        // Range(0,100) yields 0 to 99, so 49 of 100 values pick smallEnemy and 51 pick bigEnemy.
        if (Random.Range(0,100) > 50)
            enemyPrefab = enemyVehicles.smallEnemy;
        else
            enemyPrefab = enemyVehicles.bigEnemy;

        SpawnEnemyToPosition(enemyPrefab, x, z);
    }


    public void SpawnEnemyToPosition(FastSpawnObject prefab, float x, float z)
    {
        Vector3 spawnPosition = Vector3.zero;
        spawnPosition.x = x;
        spawnPosition.z = z;

        RaycastHit hit;
        
        // With the defaults the ray starts at height 100 and reaches 150 units down, to -50.
        if (Physics.Raycast(spawnPosition + Vector3.up * rayCastStartY, Vector3.down, out hit, Mathf.Abs(rayCastEndY-rayCastStartY)))
        {
            spawnPosition.y = hit.point.y;

            FastSpawnObject spawnObject = SpawnObject(prefab, spawnPosition, Quaternion.identity);
            
            // Orientation is skipped when SpawnObject returns null.
            if (spawnObject != null)
            {
                spawnObject.transform.up = hit.normal;
            }
        }
        else
        {
            Debug.Log("No ground found for position " + spawnPosition);
        }
    }
}
