/*
 * Gives every scene test the same starting state and shared helpers. Both the constructor and
 * Dispose clear Host, so objects do not carry over between tests. A fixed Random seed and empty
 * PlayerPrefs keep runs repeatable. Parallel runs are disabled, which stops the global Host state
 * and the Console.Out swap in Log from overlapping.
 */
using System;
using System.IO;
using Microlight.MicroBar;
using UnityEngine;
using Xunit;
using static Build;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Общая основа тестов: пустая сцена, чистые PlayerPrefs, постоянный Random; объекты строит Build из example/
public abstract class SceneTest : IDisposable
{
    protected const int EnemyLayer = FlyerLayer;

    protected SceneTest()
    {
        Host.Clear();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(7);
    }

    public void Dispose() => Host.Clear();

    protected static HealthEnemy Enemy(Vector3 position, float health = 100f)
    {
        GameObject enemy = Sphere(Make("Enemy", null, position, "Enemy", EnemyLayer), 1f);
        Add<MicroBar>(Make("Bar", enemy.transform));
        return Add<HealthEnemy>(enemy, h => h.maxHealth = health);
    }

    protected static float Shown(Component c) => c.GetComponentInChildren<MicroBar>().CurrentValue;

    protected static void RunUntil(Func<bool> done, float seconds)
    {
        // Allows at most 50 frames per requested second, for example 150 for 3 s, and stops early
        // once done returns true.
        for (int i = 0; i < seconds * 50 && !done(); i++) Host.Frame();
    }

    protected static string Log(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        // The finally block restores the console even if the action throws.
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }
}
