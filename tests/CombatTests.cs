using Microlight.MicroBar;
using TMPro;
using UnityEngine;
using Xunit;
using static Build;

public class CombatTests : SceneTest
{
    /// <summary>
    /// The kinematic body keeps the player in place while bullets hit it. The child bar is what
    /// Shown reads.
    /// </summary>
    static HealthPlayer Player(Vector3 position)
    {
        GameObject player = Sphere(Make("Player", null, position, "Player"), 1f);
        Add<Rigidbody>(player, r => r.isKinematic = true);
        MicroBar bar = Add<MicroBar>(Make("PlayerBar", player.transform));
        return Add<HealthPlayer>(player, h => h.healthMicroBar = bar);
    }

    /// <summary>
    /// Shots start at the origin, facing the given direction. Initialize is skipped for prefabs
    /// without a Bullet, such as rockets.
    /// </summary>
    static GameObject Fire(GameObject prefab, Vector3 direction, int damage = 0)
    {
        GameObject shot = Object.Instantiate(prefab, Vector3.zero, Quaternion.LookRotation(direction));
        shot.GetComponent<Bullet>()?.Initialize(damage);
        return shot;
    }

    [Fact]
    public void BulletsDamageWhatTheyMeetOrExpire()
    {
        DamageText();
        GameObject bullet = Bullet(null);
        HealthEnemy enemy = Enemy(new Vector3(0f, 0f, 10f));
        HealthPlayer player = Player(new Vector3(0f, 0f, -10f));
        Host.StartScene();

        // The enemy starts at 100, so a 20-damage hit should leave its bar near 80.
        GameObject shot = Fire(bullet, Vector3.forward, 20);
        RunUntil(() => shot == null, 1f);
        Assert.InRange(Shown(enemy), 75f, 85f);
        Assert.NotNull(Object.FindObjectOfType<DamagePopup>());
        float before = Shown(enemy);
        // A bullet initialized with 0 damage is still expected to take exactly 1 point.
        Fire(bullet, Vector3.forward, 0);
        Host.Run(1f);
        Assert.Equal(before - 1f, Shown(enemy));

        // Fired back toward the player at z = -10, a 20-damage hit must leave exactly 80.
        Fire(bullet, -Vector3.forward, 20);
        Host.Run(1f);
        Assert.Equal(80f, Shown(player));

        // A shot that meets nothing must still exist at 2.9 s and be gone by 3.1 s.
        shot = Fire(bullet, Vector3.up, 20);
        Host.Run(2.9f);
        Assert.True(shot != null);
        Host.Run(0.2f);
        Assert.True(shot == null);
    }

    [Fact]
    public void DamageNumberRisesFallsFacesCameraAndFades()
    {
        GameObject camera = Make("Camera", tag: "MainCamera");
        // A 45° yaw makes the facing check differ from the default forward.
        camera.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
        Add<Camera>(camera);
        DamageText();
        Host.StartScene();

        DamagePopup popup = DamagePopup.Create(Vector3.zero, 150);
        TextMeshPro text = popup.GetComponent<TextMeshPro>();
        // 150 is shown in yellow and 50 in white. The popup appears 2 units above the spawn point.
        Assert.Equal(("150", Color.yellow, 2f), (text.text, text.color, popup.transform.position.y));
        Assert.Equal(Color.white, DamagePopup.Create(Vector3.zero, 50).GetComponent<TextMeshPro>().color);
        Host.Run(0.5f);
        float top = popup.transform.position.y;
        Assert.True(top > 2f);
        // ToString rounds the vectors, so tiny float differences do not fail the check.
        Assert.Equal(camera.transform.forward.ToString(), popup.transform.forward.ToString());
        Host.Run(0.3f);
        Assert.True(popup.transform.position.y < top && text.color.a < 1f);
        RunUntil(() => popup == null, 1f);
        Assert.True(popup == null);
    }

    [Fact]
    public void DamageNumberWithoutResourceLogsErrorAndIsNull()
    {
        // DamageText() is not called here, so the popup resource is absent and Create returns null
        // after logging.
        Host.StartScene();
        DamagePopup popup = null;
        Assert.Contains("[error] Префаб 'damagetext'", Log(() => popup = DamagePopup.Create(Vector3.zero, 10)));
        Assert.Null(popup);
    }

    static GameObject Rocket(float turnSpeed)
    {
        // Gravity is off, so the rocket's path comes only from its own steering.
        GameObject rocket = Sphere(Make("Rocket"), 0.3f);
        Add<HomingMissile>(rocket, m => { m.damage = 40; m.turnSpeed = turnSpeed; });
        Add<Rigidbody>(rocket, r => r.useGravity = false);
        return Prefab(rocket);
    }

    [Fact]
    public void RocketHomesOnNearestEnemyAndExplodes()
    {
        DamageText();
        GameObject prefab = Rocket(5f);
        HealthEnemy target = Enemy(new Vector3(0f, 0f, 15f)), beside = Enemy(new Vector3(0f, 0f, 18f)), farther = Enemy(new Vector3(0f, 0f, -40f));
        Host.StartScene();

        // Fired sideways, the rocket must turn to the nearest enemy at z = 15. The one at 18 loses
        // exactly 20 and the one at -40 stays full.
        GameObject rocket = Fire(prefab, Vector3.right);
        RunUntil(() => rocket == null, 3f);
        Assert.True(rocket == null);
        Assert.InRange(Shown(target), 30f, 50f);
        Assert.Equal((80f, 100f), (Shown(beside), Shown(farther)));
        Assert.NotNull(Object.FindObjectOfType<DamagePopup>());
    }

    [Fact]
    public void RocketThatPassesItsTargetStopsHoming()
    {
        // A turn speed of 1 is too low to reach a target 3 units off the line, so the rocket
        // overshoots it.
        GameObject prefab = Rocket(1f);
        Transform target = Sphere(Make("Target", null, new Vector3(3f, 0f, 10f), "Enemy"), 0.1f).transform;
        Host.StartScene();

        GameObject rocket = Fire(prefab, Vector3.forward);
        // Once the rocket is past the target at z = 10, its heading must stay fixed.
        RunUntil(() => rocket.transform.position.z > 12f, 2f);
        Host.Run(0.2f);
        Quaternion heading = rocket.transform.rotation;
        Host.Run(0.5f);
        Assert.Equal(heading, rocket.transform.rotation);
        Assert.True(Vector3.Distance(rocket.transform.position, target.position) > 15f);
    }

    [Fact]
    public void EnemyGunShootsFromFirePointWithSound()
    {
        Make("Player", tag: "Player");
        GameObject gunner = Make("Gunner", null, new Vector3(0f, 0f, 20f));
        Transform firePoint = Make("FirePoint", gunner.transform, new Vector3(0f, 0f, -1.5f)).transform;
        AudioSource audio = Add<AudioSource>(gunner);
        Add<EnemyGun>(gunner, g =>
        {
            g.minFireRate = 0.5f; g.maxFireRate = 1f; g.firePoint = firePoint;
            g.projectilePrefab = Bullet(null); g.audioSource = audio; g.shootSound = new AudioClip();
        });
        Host.StartScene();

        // With Random seeded to 7 and rates of 0.5–1, the first shot comes within 1.1 s. By the
        // end of the next 3 s, 4 to 7 sounds have played in total.
        RunUntil(() => Object.FindObjectOfType<Bullet>() != null, 1.1f);
        Assert.Equal(firePoint.position.ToString(), Object.FindObjectOfType<Bullet>().transform.position.ToString());
        Host.Run(3f);
        Assert.InRange(audio.played.Count, 4, 7);
    }

    [Fact]
    public void RammerHurtsPlayerAndDestroysItself()
    {
        Add<SpawnManager>(Make("SpawnManager"));
        HealthPlayer player = Player(Vector3.zero);
        GameObject rammer = Sphere(Make("Taran", null, new Vector3(0f, 0f, 10f), "Enemy", RammerLayer), 1f);
        Add<Rigidbody>(rammer, r => r.useGravity = false);
        Add<HealthEnemy>(rammer);
        // Zero stop distances make the rammer fly into the player, and 100 - 15 leaves 85.
        Add<FlyingEnemyTaran>(rammer, t => { t.damage = 15; t.minStopDist = t.maxStopDist = 0f; });
        Host.StartScene();

        RunUntil(() => rammer == null, 5f);
        Assert.True(rammer == null);
        Assert.Equal(85f, Shown(player));
    }
}
