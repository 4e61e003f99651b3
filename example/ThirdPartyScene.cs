// The start, third-party kits: a fence laid by Simple Fence Builder over a sloping terrain, and the
// pool kit's SpawnOnTerrain dropping pooled vehicles onto the ground.
using System;
using System.Linq;
using UnityEngine;
using static Program;

public static class ThirdPartyScene
{
    public static void Run()
    {
        Console.WriteLine("== Fence building (Simple Fence Builder) ==");
        GameObject fence = Host.Prefab("Fence", null), gate = Host.Prefab("Gate", null), post = Host.Prefab("Post", null);
        SimpleFenceBuilder builder = null;
        Host.Load(() =>
        {
            Host.SetTerrainHeight(new GameObject("Terrain").AddComponent<Terrain>(), (x, z) => 0.1f * z);
            var anchor = new GameObject("FenceAnchor");
            anchor.AddComponent<MeshRenderer>();
            builder = Add<SimpleFenceBuilder>(anchor, "noOfFences", 6, "gatesEvery", 4, "FenceTurns",
                Enumerable.Range(0, 10).Select(i => new SimpleFenceBuilder._FenceTurns()).ToArray());
            var assets = anchor.GetComponent<SimpleFenceBuilderAssets>();
            assets.goodFences = new[] { new SimpleFenceBuilderAssets.Fences { fenceObject = fence, fenceLength = 2f } };
            assets.miscellany = new[] { new SimpleFenceBuilderAssets.Fences { fenceObject = gate, fenceLength = 3f, extraFencePosts = SimpleFenceBuilderAssets._posts.After } };
            assets.FencePostObject = post;
        });
        Host.Step();
        foreach (Transform piece in builder.GetComponentsInChildren<Transform>().Skip(1))
        {
            Console.WriteLine($"  {piece.name,-12} at {piece.position}");
        }
        builder.Reset();
        Host.Step();
        Console.WriteLine($"Cleared: {builder.transform.childCount} pieces left");

        Console.WriteLine("== Terrain spawning (FastSpawn) ==");
        SpawnOnTerrain spawner = null;
        Host.Load(() =>
        {
            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(128f, -1f, 128f);
            ground.transform.rotation = Quaternion.AngleAxis(5f, Vector3.right);
            ground.AddComponent<BoxCollider>().size = new Vector3(300f, 2f, 300f);
            FastSpawnObject car = Host.Prefab("SmallEnemy", go => go.AddComponent<FastSpawnObject>()).GetComponent<FastSpawnObject>();
            FastSpawnObject truck = Host.Prefab("BigEnemy", go => go.AddComponent<FastSpawnObject>()).GetComponent<FastSpawnObject>();
            spawner = Add<SpawnOnTerrain>(new GameObject("Spawner"), "poolSize", 3,
                "enemyVehicles", new SpawnOnTerrain.EnemyVehicles { smallEnemy = car, bigEnemy = truck });
        });
        Host.Run(2f, 1f / 30f);
        foreach (FastSpawnObject vehicle in spawner.GetComponentsInChildren<FastSpawnObject>())
        {
            Console.WriteLine($"  {vehicle.name,-18} at {vehicle.transform.position}, up {vehicle.transform.up}");
        }
    }
}
