using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Общая основа тестов: пустая сцена, чистые PlayerPrefs, постоянный Random
public abstract class SceneTest : IDisposable
{
    protected const int EnemyLayer = 8;

    protected SceneTest()
    {
        Host.Clear();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(7);
    }

    public void Dispose() => Host.Clear();

    protected static GameObject Make(string name, Vector3 position = default, Transform parent = null, string tag = "Untagged", int layer = 0)
    {
        var g = new GameObject(name) { tag = tag, layer = layer };
        g.transform.parent = parent;
        g.transform.localPosition = position;
        return g;
    }

    protected static T Add<T>(GameObject g, Action<T> setup = null) where T : Component
    {
        T c = g.AddComponent<T>();
        setup?.Invoke(c);
        return c;
    }

    protected static GameObject Sphere(GameObject g, float radius)
    {
        Add<SphereCollider>(g, c => c.radius = radius);
        return g;
    }

    protected static GameObject BulletPrefab(float speed = 20f)
    {
        GameObject bullet = Make("Bullet");
        Add<Bullet>(bullet, b => { b.speed = speed; b.lenghtRayCast = 1f; });
        Add<Rigidbody>(bullet, r => r.useGravity = false);
        Host.MakePrefab(bullet);
        return bullet;
    }

    protected static HealthEnemy Enemy(Vector3 position, float health = 100f)
    {
        GameObject enemy = Sphere(Make("Enemy", position, tag: "Enemy", layer: EnemyLayer), 1f);
        Add<Microlight.MicroBar.MicroBar>(Make("Bar", Vector3.up, enemy.transform));
        return Add<HealthEnemy>(enemy, h => h.maxHealth = health);
    }

    protected static void RunUntil(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 50 && !done(); i++) Host.Frame();
    }
}
