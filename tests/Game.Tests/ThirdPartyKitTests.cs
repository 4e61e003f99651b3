/*
 * Drives SimpleFenceBuilder and SpawnOnTerrain inside a scene host and checks what they place in
 * the scene. The helpers build prefabs and fence entries, and set up either a configured fence
 * anchor or a tilted ground with a spawner inside Host.Load. Each test then advances frames with
 * Host.Step or Host.Run and asserts the names, positions and orientations of the resulting
 * children. Component fields are set by name through Host.Set, so every name/value pair must match
 * a field's name and type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Piece = SimpleFenceBuilderAssets.Fences;
using Axis = SimpleFenceBuilderAssets._primaryAxis;
using Posts = SimpleFenceBuilderAssets._posts;

public class ThirdPartyKitTests : SceneTest
{
    /// <summary>
    /// Prefabs get no setup callback; the builder's copies show up under the anchor with the
    /// "(Clone)" suffix that the name checks match.
    /// </summary>
    static GameObject Piece(string name) { return Host.Prefab(name, null); }

    /// <summary>
    /// The defaults give a piece laid along z with no extra posts and maxNoAvailable 0; the tests
    /// only vary the prefab and the length.
    /// </summary>
    static Piece Fence(GameObject prefab, float length, Axis axis = Axis.zAxis, Posts posts = Posts.None, int max = 0)
    {
        return new Piece { fenceObject = prefab, fenceLength = length, primaryAxis = axis, extraFencePosts = posts, maxNoAvailable = max };
    }

    /// <summary>A fence anchor as the scene holds it: its mesh, the builder and its assets, set up by their fields.</summary>
    static SimpleFenceBuilder Anchor(Vector3 position, float heading, int pieces, System.Action<SimpleFenceBuilderAssets> assets, params object[] fields)
    {
        SimpleFenceBuilder builder = null;
        // The builder is captured from inside the Load callback so it can be returned once setup
        // has run.
        Host.Load(() =>
        {
            var go = new GameObject("FenceAnchor");
            go.transform.position = position;
            // The heading is a yaw only: 90 degrees turns the +z forward to +x, which the first
            // test relies on.
            go.transform.eulerAngles = new Vector3(0f, heading, 0f);
            go.AddComponent<MeshRenderer>();
            builder = go.AddComponent<SimpleFenceBuilder>();
            // The assets component is taken from the same anchor after the builder is added, and
            // the caller's callback fills in its piece lists.
            assets(go.GetComponent<SimpleFenceBuilderAssets>());
            // The default is ten turn entries, each a fresh instance rather than null; a caller
            // can replace the whole array through fields.
            var turns = new SimpleFenceBuilder._FenceTurns[10];
            for (int i = 0; i < turns.Length; i++) turns[i] = new SimpleFenceBuilder._FenceTurns();
            Host.Set(builder, "FenceTurns", turns);
            Host.Set(builder, "noOfFences", pieces);
            // The fields array holds name/value pairs and must have an even length. They are
            // applied last, so they override the defaults set above.
            for (int i = 0; i < fields.Length; i += 2) Host.Set(builder, (string)fields[i], fields[i + 1]);
        });
        return builder;
    }

    static List<Transform> Laid(Component root)
    {
        // GetComponentsInChildren includes the root's own transform, so it is filtered out. The
        // rest come in depth-first hierarchy order, which the tests read as laying order.
        return root.GetComponentsInChildren<Transform>().Where(t => t != root.transform).ToList();
    }

    [Fact]
    public void FenceBuilderLaysPiecesAlongItsHeadingEndsWithAPostAndClears()
    {
        GameObject fence = Piece("Fence"), post = Piece("Post");
        SimpleFenceBuilder builder = Anchor(new Vector3(10f, 0f, 5f), 90f, 4, sfb =>
        {
            sfb.goodFences = new[] { Fence(fence, 2f) };
            sfb.FencePostObject = post;
        });
        Host.Step();

        List<Transform> laid = Laid(builder);
        Assert.Equal(new[] { "Fence(Clone)", "Fence(Clone)", "Fence(Clone)", "Fence(Clone)", "Post(Clone)" }, laid.Select(t => t.name));
        // There are four 2-unit pieces starting at x=10, so i runs from 0 to 4 and the post lands
        // at 10+2*4=18, where the last piece ends.
        for (int i = 0; i < laid.Count; i++) Near(new Vector3(10f + 2f * i, 0f, 5f), laid[i].position);
        // The anchor's own mesh is hidden once the fence is laid.
        Assert.False(builder.GetComponent<MeshRenderer>().enabled);

        // Reset followed by one frame must remove every laid child.
        builder.Reset();
        Host.Step();
        Assert.Equal(0, builder.transform.childCount);
    }

    [Fact]
    public void PatternModeLaysPiecesInTurnEachAlongItsOwnAxisAndTurnsAfterTheSetLength()
    {
        GameObject fence = Piece("Fence"), rail = Piece("Rail"), post = Piece("Post");
        // designMode 1 lays the repeating pattern in turn. turnsAtSetTimes, with fenceTurnsSize 1
        // and afterLength 4, turns the run 90 degrees once 4 units are laid.
        SimpleFenceBuilder builder = Anchor(Vector3.zero, 0f, 4, sfb =>
        {
            sfb.repeatingPattern = new[]
            {
                new SimpleFenceBuilderAssets.FencesRepeated { fenceObject = fence, fenceLength = 2f, primaryAxis = Axis.zAxis },
                new SimpleFenceBuilderAssets.FencesRepeated { fenceObject = rail, fenceLength = 2f, primaryAxis = Axis.xAxis },
            };
            sfb.FencePostObject = post;
        }, "designMode", 1, "turnsAtSetTimes", true, "fenceTurnsSize", 1, "FenceTurns", new[]
        {
            new SimpleFenceBuilder._FenceTurns { afterLength = 4, turnAngle = 90f }, new SimpleFenceBuilder._FenceTurns(),
        });
        Host.Step();

        List<Transform> laid = Laid(builder);
        Assert.Equal(new[] { "Fence(Clone)", "Rail(Clone)", "Fence(Clone)", "Rail(Clone)", "Post(Clone)" }, laid.Select(t => t.name));
        // Trace: Fence at z=0, Rail at z=2, and reaching length 4 turns the run to +x. That puts
        // Fence at (0,0,4), Rail at (2,0,4) and the closing post at (4,0,4).
        Vector3[] at = { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 2f), new Vector3(0f, 0f, 4f), new Vector3(2f, 0f, 4f), new Vector3(4f, 0f, 4f) };
        for (int i = 0; i < at.Length; i++) Near(at[i], laid[i].position);
        // Rail's primary axis is x, so its right vector, not its forward, points along the run: +z
        // before the turn and +x after. Fence's forward follows the run.
        Near(Vector3.forward, laid[1].right);
        Near(Vector3.right, laid[2].forward);
        Near(Vector3.right, laid[3].right);
    }

    [Fact]
    public void RandomModeSetsAGapWithAPostEveryFewPiecesAndFollowsTheTerrainHeight()
    {
        // The terrain height is half of z, so every laid piece must have y = z*0.5, whatever the
        // anchor's own y of 7.
        Host.Load(() => Host.SetTerrainHeight(new GameObject("Terrain").AddComponent<Terrain>(), (x, z) => z * 0.5f));
        GameObject fence = Piece("Fence"), gap = Piece("Gap"), post = Piece("Post");
        SimpleFenceBuilder builder = Anchor(new Vector3(0f, 7f, 0f), 0f, 4, sfb =>
        {
            sfb.goodFences = new[] { Fence(fence, 2f) };
            sfb.miscellany = new[] { Fence(gap, 1f) };
            sfb.FencePostObject = post;
        }, "gatesEvery", 3);
        Host.Step();

        List<Transform> laid = Laid(builder);
        // With gatesEvery 3, the third of the four pieces is the 1-unit Gap, and a post is set at
        // that same spot first. A closing post follows the last Fence.
        Assert.Equal(new[] { "Fence(Clone)", "Fence(Clone)", "Post(Clone)", "Gap(Clone)", "Fence(Clone)", "Post(Clone)" }, laid.Select(t => t.name));
        // The Fences at z 0 and 2 end at 4, where the post and the Gap both sit. The Gap's length
        // of 1 puts the last Fence at 5 and the end post at 7, where y is 3.5.
        float[] z = { 0f, 2f, 4f, 4f, 5f, 7f };
        for (int i = 0; i < z.Length; i++) Near(new Vector3(0f, z[i] * 0.5f, z[i]), laid[i].position);
    }

    /// <summary>Ground sloping up along x (a tilted slab under 0..256), the spawner and its two vehicle prefabs.</summary>
    static SpawnOnTerrain Spawner(Quaternion slope, int poolSize, bool onePrefab = false)
    {
        FastSpawnObject small = Host.Prefab("Small", go => go.AddComponent<FastSpawnObject>()).GetComponent<FastSpawnObject>();
        // onePrefab makes small and big the same prefab, so both spawn kinds draw on it.
        FastSpawnObject big = onePrefab ? small : Host.Prefab("Big", go => go.AddComponent<FastSpawnObject>()).GetComponent<FastSpawnObject>();
        SpawnOnTerrain spawner = null;
        Host.Load(() =>
        {
            var ground = new GameObject("Terrain");
            // The 2-unit-thick box is centred at y=-1, so its top face passes through the centre
            // plus one unit of its normal. Spanning 400 units around 128, it reaches from -72 to
            // 328.
            ground.transform.position = new Vector3(128f, -1f, 128f);
            ground.transform.rotation = slope;
            ground.AddComponent<BoxCollider>().size = new Vector3(400f, 2f, 400f);
            spawner = new GameObject("Spawner").AddComponent<SpawnOnTerrain>();
            Host.Set(spawner, "enemyVehicles", new SpawnOnTerrain.EnemyVehicles { smallEnemy = small, bigEnemy = big });
            Host.Set(spawner, "poolSize", poolSize);
        });
        return spawner;
    }

    static List<FastSpawnObject> Spawned(Component spawner)
    {
        return spawner.GetComponentsInChildren<FastSpawnObject>(true).Where(o => o.gameObject.activeSelf).ToList();
    }

    [Fact]
    public void SpawnOnTerrainSpawnsPooledVehiclesOnTheGroundTiltedToItEveryTenthFrame()
    {
        Quaternion slope = Quaternion.AngleAxis(-10f, Vector3.forward);
        SpawnOnTerrain spawner = Spawner(slope, 5);
        // This runs 30 one-second frames; spawning every tenth frame gives three spawns.
        Host.Run(30, 1f);

        // A pool size of 5 for each of the two prefabs gives ten pooled objects under the spawner,
        // active or not.
        Assert.Equal(10, spawner.GetComponentsInChildren<FastSpawnObject>(true).Length);
        List<FastSpawnObject> spawned = Spawned(spawner);
        Assert.Equal(3, spawned.Count);
        Vector3 normal = slope * Vector3.up;
        foreach (FastSpawnObject vehicle in spawned)
        {
            Vector3 p = vehicle.transform.position;
            // Spawn points stay 24 units inside the 0..256 square.
            Assert.InRange(p.x, 24f, 232f);
            Assert.InRange(p.z, 24f, 232f);
            // Subtracting the centre and one normal (half the thickness) must leave a vector lying
            // in the top face, to three decimal places.
            Assert.Equal(0f, Vector3.Dot(p - new Vector3(128f, -1f, 128f) - normal, normal), 3);
            Near(normal, vehicle.transform.up);
        }
    }

    [Fact]
    public void ASpawnFailsQuietlyWhenThePoolIsUsedUpAndWithALogWhereThereIsNoGround()
    {
        SpawnOnTerrain spawner = Spawner(Quaternion.identity, 2, true);
        // Fifty frames would make five spawns, but both kinds share one prefab with a pool of two,
        // so only two become active.
        Host.Run(50, 1f);
        Assert.Equal(2, Spawned(spawner).Count);

        // Freeing one pooled object leaves room for exactly one more.
        Spawned(spawner)[0].gameObject.SetActive(false);
        // (500,500) lies past the ground's edge at 328, so nothing is placed, a message is logged
        // and the freed object stays inactive.
        spawner.SpawnEnemyToPosition(spawner.enemyVehicles.smallEnemy, 500f, 500f);
        Assert.Single(Spawned(spawner));
        Assert.Contains(Host.Logs, l => l.StartsWith("No ground found for position"));
        // Over ground the freed object is reused, which brings the count back to two.
        spawner.SpawnEnemyToPosition(spawner.enemyVehicles.smallEnemy, 100f, 100f);
        Assert.Equal(2, Spawned(spawner).Count);
    }
}
