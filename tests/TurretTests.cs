/*
 * Tests the turret manager and its cannons. Cannon places a cannon as a child of the player, with
 * a FirePoint 1.5 units ahead. Turrets registers the cannons with a 1000-unit range and a mask
 * holding only the enemy layer. The two tests check killing by repeated shots, then per-cannon
 * targeting and fire rates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Build;

public class TurretTests : SceneTest
{
    static CannonAimNearestEnemy Cannon(GameObject player, Vector3 offset)
    {
        GameObject cannon = Make("Cannon", player.transform, offset);
        Make("FirePoint", cannon.transform, new Vector3(0f, 0f, 1.5f));
        return Add<CannonAimNearestEnemy>(cannon, c => c.projectilePrefab = Bullet(null));
    }

    static TurretManager Turrets(GameObject player, params CannonAimNearestEnemy[] cannons) =>
        Add<TurretManager>(player, t => { t.turrets = cannons.ToList(); t.maxTargetRange = 1000f; t.enemyLayerMask = 1 << EnemyLayer; });

    [Fact]
    public void CannonShootsNearestEnemyUntilItDies()
    {
        Add<SpawnManager>(Make("SpawnManager"));
        GameObject player = Sphere(Make("Player", tag: "Player"), 1f);
        Turrets(player, Cannon(player, Vector3.up));
        HealthEnemy enemy = Enemy(new Vector3(0f, 1f, 10f));
        Microlight.MicroBar.MicroBar bar = enemy.GetComponentInChildren<Microlight.MicroBar.MicroBar>();
        Host.StartScene();

        var shown = new List<float>();
        // Frames run until the enemy is destroyed, capped at 250. Only changes in the bar value
        // are recorded, so four or more entries means several separate hits were shown before it
        // reached 0.
        for (int i = 0; i < 250 && enemy != null; i++)
        {
            Host.Frame();
            if (shown.Count == 0 || shown[^1] != bar.CurrentValue) shown.Add(bar.CurrentValue);
        }

        Assert.True(enemy == null);
        Assert.True(shown.Count >= 4, string.Join(", ", shown));
        Assert.Equal(0f, shown[^1]);
    }

    [Fact]
    public void EachCannonGetsItsOwnEnemyWithinItsRadiusAndFiresAtItsRates()
    {
        GameObject player = Make("Player", tag: "Player");
        CannonAimNearestEnemy left = Cannon(player, -Vector3.right * 2f), right = Cannon(player, Vector3.right * 2f);
        left.hasRocket = true;
        left.rocketPrefab = Prefab(Make("Rocket"));
        left.fireRateRocket = 1f;
        left.fireRate = right.fireRate = 0.5f;
        left.shootSoundBullet = right.shootSoundBullet = new AudioClip();
        left.shootSoundRocket = new AudioClip();
        left.muzzleFlash = Add<ParticleSystem>(left.gameObject);
        Turrets(player, left, right);
        // Both enemies share the left cannon's x, 40 and 70 units ahead, while the right cannon
        // sits 4 units to the side.
        Transform near = Enemy(new Vector3(-2f, 0f, 40f)).transform, beyond = Enemy(new Vector3(-2f, 0f, 70f)).transform;
        Host.StartScene();

        Host.Run(0.1f);
        Assert.Equal(near, left.currentTarget);
        Assert.Null(right.currentTarget);
        // Widening both radii lets the right cannon reach the far enemy while the left keeps the
        // near one, so the two targets are not shared.
        foreach (CannonAimNearestEnemy c in new[] { left, right }) c.detectionRadius = 1000f;
        Host.Run(0.3f);
        Assert.Equal(near, left.currentTarget);
        Assert.Equal(beyond, right.currentTarget);

        // After 3 s in total, 5 to 6 bullet sounds and 2 to 3 rocket sounds fit one bullet per 0.5
        // s and one rocket per 1 s. Both play on the left cannon's AudioSource.
        Host.Run(2.6f);
        AudioSource sound = left.GetComponent<AudioSource>();
        Assert.InRange(sound.played.Count(c => c == left.shootSoundBullet), 5, 6);
        Assert.InRange(sound.played.Count(c => c == left.shootSoundRocket), 2, 3);
        Assert.True(left.muzzleFlash.isPlaying);
    }
}
