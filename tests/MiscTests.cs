/*
 * Exercises the fly camera, the canvas camera setup, the cloud spawner and the object pool, with
 * one test each. Every test builds its objects with Build helpers and starts the scene through
 * Host. It then advances simulated time and checks positions, log text or active instances.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Build;

public class MiscTests : SceneTest
{
    [Fact]
    public void FlyingAcceleratesSprintsDampsFacesFreeLookAndStopsWhenPaused()
    {
        GameObject look = Make("FreeLook");
        GameObject player = Make("Player", tag: "Player");
        FlyCamera fly = Add<FlyCamera>(player, f => f.freeLook = look);
        Host.StartScene();

        // Holds the keys, releases them, then runs three more seconds. Any coasting is counted in
        // the result and has ended before the next call measures from the new position.
        Vector3 Fly(float seconds, params KeyCode[] keys)
        {
            Vector3 start = player.transform.position;
            foreach (KeyCode k in keys) Host.Hold(k);
            Host.Run(seconds);
            foreach (KeyCode k in keys) Host.Release(k);
            Host.Run(3f);
            return player.transform.position - start;
        }

        Vector3 walk = Fly(0.2f, KeyCode.W);
        Assert.True(walk.z > 0f && System.Math.Abs(walk.x) < 1e-4f);
        // Shift must cover four times the walking distance; precision 1 means the ratio must round
        // to 4.0.
        Assert.Equal(4f, Fly(0.2f, KeyCode.W, KeyCode.LeftShift).z / walk.z, 1);
        Assert.True(Fly(0.2f, KeyCode.Space).y > 0f && Fly(0.2f, KeyCode.LeftControl).y < 0f);
        // With no key held the position must not change, compared as printed strings so
        // differences below their rounding are ignored.
        Vector3 before = player.transform.position;
        Host.Run(0.2f);
        Assert.Equal(before.ToString(), player.transform.position.ToString());

        // Turning the free look 90 degrees about Y makes W move the player along +x.
        look.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Assert.True(Fly(0.2f, KeyCode.W).x > 0f);
        Assert.Equal(look.transform.rotation, player.transform.rotation);

        fly.PauseGameAndUnlockCursor();
        // Restoring Time.timeScale to 1 means the zero displacement cannot come from a zero time
        // scale.
        Time.timeScale = 1f;
        Assert.Equal(Vector3.zero.ToString(), Fly(0.5f, KeyCode.D, KeyCode.S).ToString());
    }

    [Fact]
    public void CanvasSetupLogsWhatIsMissing()
    {
        GameObject noCanvas = Make("NoCanvas");
        Add<AutoSetWorldCamera>(noCanvas);
        // Earlier objects stay in the scene and keep logging, so each stage uses Contains to look
        // for the one new error it causes.
        Assert.Contains("[error] Компонент Canvas не найден на NoCanvas", Log(() => { Host.StartScene(); Host.Frame(); }));

        GameObject hud = Make("HUD");
        Add<Canvas>(hud);
        Add<AutoSetWorldCamera>(hud);
        Assert.Contains("[error] Объект с тегом 'Player' не найден", Log(() => Host.Frame()));

        Make("Player", tag: "Player");
        Add<AutoSetWorldCamera>(Add<Canvas>(Make("HUD2")).gameObject);
        Assert.Contains("[error] Камера не найдена в объекте 'Player'", Log(() => Host.Frame()));
    }

    [Fact]
    public void CloudsComeFromPoolUpToMaxAndReturnBeyondCullRadius()
    {
        GameObject cloud = Make("Cloud");
        Add<ParticleSystem>(cloud);
        Add<ParticleCloud>(cloud);
        CloudSpawner spawner = Add<CloudSpawner>(Make("Clouds"), s =>
        {
            // One spawn per 0.5 s, at most 3 active from a pool of 5, with clouds beyond 100 units
            // returned.
            s.cloudPrefab = Prefab(cloud); s.spawnInterval = 0.5f; s.maxActiveClouds = 3; s.poolSize = 5; s.cullRadius = 100f;
        });
        Host.StartScene();
        var seen = new HashSet<ParticleCloud>();
        // FindObjectsOfType returns only active clouds; each one found is also added to seen.
        ParticleCloud[] Active() { ParticleCloud[] a = Object.FindObjectsOfType<ParticleCloud>(); seen.UnionWith(a); return a; }

        Host.Run(1.2f);
        Assert.Equal(2, Active().Length);
        Host.Run(2f);
        Assert.Equal(3, Active().Length);
        Assert.True(Active().All(c => c.GetComponent<ParticleSystem>().isPlaying));
        spawner.SetMaxClouds(4);
        spawner.SetSpawnRadius(1f);
        Host.Run(0.5f);
        Assert.Equal(4, Active().Length);

        // Moving 1000 units away puts every existing cloud beyond the cull radius. The survivors
        // must therefore be new ones within 1 unit of x=1000, and seen must stop at the pool size
        // of 5.
        spawner.transform.position = new Vector3(1000f, 0f, 0f);
        Host.Run(1.1f);
        Assert.InRange(Active().Length, 2, 3);
        Assert.True(Active().All(c => System.Math.Abs(c.transform.position.x - 1000f) <= 1f));
        Assert.Equal(5, seen.Count);
    }

    [Fact]
    public void PoolHandsOutActiveCopiesAndTakesThemBack()
    {
        ObjectPool pool = Add<ObjectPool>(Make("Pool"), p => { p.prefab = Prefab(Make("Item")); p.poolSize = 2; });
        Host.StartScene();
        Host.Frame();
        // GameObject.Find sees only active objects, so the prefilled copies must start inactive.
        Assert.Null(GameObject.Find("Item(Clone)"));

        // The third Get exceeds poolSize 2 yet must still yield a distinct active copy.
        GameObject first = pool.Get(), second = pool.Get(), extra = pool.Get();
        Assert.True(new[] { first, second, extra }.All(g => g.activeSelf) && extra != first && extra != second);
        pool.Return(first);
        Assert.False(first.activeSelf);
        Assert.Same(first, pool.Get());
    }
}
