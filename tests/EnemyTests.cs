using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Build;

public class EnemyTests : SceneTest
{
    /// <summary>
    /// This is the distance from the vertical axis through the origin, ignoring height. Spawn radii
    /// are checked with it.
    /// </summary>
    static float Flat(Vector3 v) => new Vector3(v.x, 0f, v.z).magnitude;

    [Fact]
    public void FlyersApproachStopKeepApartAndFaceThePlayer()
    {
        Make("Player", tag: "Player");
        // Equal min and max stop distances make the stop distance exact.
        FlyingEnemy Flyer(Vector3 at, float stop) => Add<FlyingEnemy>(Sphere(Make("Flyer", null, at, layer: EnemyLayer), 0.5f), f =>
        {
            f.speed = 10f; f.minStopDist = f.maxStopDist = stop; f.enemyLayerMask = 1 << EnemyLayer;
        });
        FlyingEnemy alone = Flyer(new Vector3(0f, 0f, 30f), 5f);
        // Started 0.5 apart with the same stop distance, the pair must separate to more than 2
        // while staying within 16 of the player.
        FlyingEnemy[] pair = { Flyer(new Vector3(20f, 0f, 0f), 15f), Flyer(new Vector3(20f, 0f, 0.5f), 15f) };
        Host.StartScene();

        Host.Run(6f);
        // Precision 0 compares after rounding to whole units.
        Assert.Equal(5f, alone.transform.position.magnitude, 0);
        Assert.True(Vector3.Dot(alone.transform.forward, -alone.transform.position.normalized) > 0.99f);
        Assert.True(Vector3.Distance(pair[0].transform.position, pair[1].transform.position) > 2f);
        Assert.True(pair.All(f => f.transform.position.magnitude < 16f));
    }

    /// <summary>
    /// Each type gets a Health with an XP orb prefab. The count is its per-level base.
    /// </summary>
    static SpawnManager Spawner(TMP_Text wave, params (string name, int count)[] types)
    {
        return Add<SpawnManager>(Make("SpawnManager"), s =>
        {
            s.minSpawnRadius = 10f;
            s.maxSpawnRadius = 20f;
            s.waveText = wave;
            foreach (var (name, count) in types)
            {
                GameObject prefab = Sphere(Make(name, tag: "Enemy", layer: EnemyLayer), 1f);
                Add<Health>(prefab, h => h.xpOrbPrefab = Prefab(Make("Orb", tag: "XP")));
                s.enemyTypes.Add(new SpawnManager.EnemyType { prefab = Prefab(prefab), baseCountPerLevel = count });
            }
        });
    }

    [Fact]
    public void SpawnerFillsTypesAroundPlayerReplacesDeadAndStops()
    {
        Make("Player", tag: "Player");
        TMP_Text wave = Text("Wave", null);
        SpawnManager spawner = Spawner(wave, ("A", 3), ("B", 2));
        Host.StartScene();
        // One frame after start fills the first wave. The text reads "LVL: level\nActive:
        // alive/target".
        Host.Frame();

        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Assert.Equal((3, 2), (enemies.Count(e => e.name == "A(Clone)"), enemies.Count(e => e.name == "B(Clone)")));
        Assert.True(enemies.All(e => Flat(e.transform.position) >= 10f && Flat(e.transform.position) <= 20f));
        Assert.True(enemies.All(e => Vector3.Dot(e.transform.forward, -e.transform.position / Flat(e.transform.position)) > 0.9f));
        Assert.Equal("LVL: 1\nActive: 5/5", wave.text);

        enemies.First(e => e.name == "B(Clone)").GetComponent<Health>().TakeDamage(100f);
        Host.Frame();
        Assert.Equal("LVL: 1\nActive: 4/5", wave.text);
        // The killed B is replaced within 4 s, bringing the counts back to 3 and 2.
        Host.Run(4f);
        enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Assert.Equal((3, 2), (enemies.Count(e => e.name == "A(Clone)"), enemies.Count(e => e.name == "B(Clone)")));

        // After StopSpawning, a death is not replaced, which leaves 4.
        spawner.StopSpawning();
        enemies[1].GetComponent<Health>().TakeDamage(100f);
        Host.Run(5f);
        Assert.Equal(4, GameObject.FindGameObjectsWithTag("Enemy").Length);

        Host.Clear();
        Make("Player", tag: "Player");
        // A type with zero chance never spawns. The 5 s timeout catches a start that keeps
        // retrying it. That type is also left out of the target, giving 2/2.
        Spawner(wave = Text("Wave", null), ("A", 2), ("Never", 3)).enemyTypes[1].spawnChance = 0f;
        Assert.True(System.Threading.Tasks.Task.Run(() => { Host.StartScene(); Host.Frame(); }).Wait(5000));
        Assert.Equal("LVL: 1\nActive: 2/2", wave.text);
    }

    [Fact]
    public void SpawnTargetsGrowWithLevelUpToBothCaps()
    {
        // The target per type is base + level - 1, capped by maxEnemiesPerType, and the sum is
        // capped by globalMaxEnemies. Arena's bases are 4 and 2. Level 3 gives 6 + 4 = 10, under
        // 50. Level 20 gives 5 + 5, capped at 8.
        foreach (var (level, perType, total, expected) in new[] { (3, 15, 50, 10), (20, 5, 8, 8) })
        {
            Host.Clear();
            Arena arena = new Arena();
            arena.upgrades.level = level;
            arena.spawner.maxEnemiesPerType = perType;
            arena.spawner.globalMaxEnemies = total;
            Host.StartScene();
            Host.Frame();

            Assert.Equal(expected, GameObject.FindGameObjectsWithTag("Enemy").Length);
            Assert.Equal(new[] { 4 + level - 1, 2 + level - 1 }.Select(t => System.Math.Min(t, perType)), arena.spawner.enemyTypes.Select(t => t.targetCount));
        }

        Host.Clear();
        Arena leveled = new Arena();
        // A 500–600 radius keeps spawned enemies far from the player.
        leveled.spawner.minSpawnRadius = 500f;
        leveled.spawner.maxSpawnRadius = 600f;
        Host.StartScene();
        Host.Frame();
        // 100 XP brings level 2, so the targets become 5 and 3. timeScale is set back to 1 so the
        // run keeps advancing after the level-up.
        UpgradeManager.AddXP(100);
        Time.timeScale = 1f;
        Host.Run(15f);
        Assert.Equal(5 + 3, GameObject.FindGameObjectsWithTag("Enemy").Length);
    }

    [Fact]
    public void SimpleHealthDropsOrbTellsSpawnerAndIsRemoved()
    {
        Make("Player", tag: "Player");
        TMP_Text wave = Text("Wave", null);
        Spawner(wave, ("A", 1));
        Host.StartScene();
        Host.Frame();

        Health enemy = Object.FindObjectOfType<Health>();
        Vector3 at = enemy.transform.position;
        // 30 damage does not drop an orb. The following 40 does, and the orb lands 0.5 below the
        // enemy.
        enemy.TakeDamage(30f);
        Assert.Null(GameObject.FindGameObjectWithTag("XP"));
        enemy.TakeDamage(20f);
        enemy.TakeDamage(20f);
        Host.Frame();
        Assert.True(enemy == null);
        Assert.Equal((at - Vector3.up * 0.5f).ToString(), Assert.Single(GameObject.FindGameObjectsWithTag("XP")).transform.position.ToString());
        // The dead enemy is not replaced within that one frame.
        Assert.Equal("LVL: 1\nActive: 0/1", wave.text);
    }
}
