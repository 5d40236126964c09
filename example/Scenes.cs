// Сцены игры, построенные в коде так, как их держали бы файлы сцены и префабов Unity.
// Арт и звуки — пустые заглушки.
using System;
using System.Collections.Generic;
using KinematicCharacterController.Examples;
using Microlight.MicroBar;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static class Build
{
    /// <summary>
    /// The Arena masks combine the two enemy layers, so (1 &lt;&lt; 8) | (1 &lt;&lt; 9) gives 768.
    /// </summary>
    public const int FlyerLayer = 8, RammerLayer = 9, VortexEnemyLayer = 6;

    /// <summary>
    /// The parent is set before localPosition, so the position is taken relative to the parent.
    /// Setting it the other way round would let the parent setter keep the world position instead.
    /// </summary>
    public static GameObject Make(string name, Transform parent = null, Vector3 position = default, string tag = "Untagged", int layer = 0)
    {
        var g = new GameObject(name) { tag = tag, layer = layer };
        g.transform.parent = parent;
        g.transform.localPosition = position;
        return g;
    }

    /// <summary>
    /// The setup delegate runs only after AddComponent has returned, so it fills in fields on the
    /// finished component and then the component is returned.
    /// </summary>
    public static T Add<T>(GameObject g, Action<T> setup = null) where T : Component
    {
        T c = g.AddComponent<T>();
        setup?.Invoke(c);
        return c;
    }

    /// <summary>
    /// Returns the same GameObject, so calls chain as in Build.Sphere(Build.Make(...), 1f).
    /// </summary>
    public static GameObject Sphere(GameObject g, float radius, bool trigger = false)
    {
        Add<SphereCollider>(g, c => { c.radius = radius; c.isTrigger = trigger; });
        return g;
    }

    /// <summary>
    /// Hands the object to Host.MakePrefab and returns it, so it can close a chain of builder
    /// calls.
    /// </summary>
    public static GameObject Prefab(GameObject g)
    {
        Host.MakePrefab(g);
        return g;
    }

    /// <summary>
    /// An effect is a bare GameObject holding only a ParticleSystem, registered as a prefab.
    /// </summary>
    public static GameObject Effect(string name)
    {
        GameObject effect = Make(name);
        Add<ParticleSystem>(effect);
        return Prefab(effect);
    }

    /// <summary>
    /// The text lives on its own child object, and the component added is a TextMeshProUGUI, which
    /// later casts rely on.
    /// </summary>
    public static TMP_Text Text(string name, Transform parent, string text = "") => Add<TextMeshProUGUI>(Make(name, parent), t => t.text = text);

    /// <summary>
    /// The label is a child named Text under the button object, and Program.Show reads that parent
    /// link to mark unavailable buttons.
    /// </summary>
    public static Button Button(string name, Transform parent, string label)
    {
        Button button = Add<Button>(Make(name, parent));
        Add<Image>(button.gameObject);
        Text("Text", button.transform, label);
        return button;
    }

    public static GameObject Bullet(GameObject hitEffect)
    {
        GameObject bullet = Make("Bullet");
        Add<Bullet>(bullet, b => { b.speed = 40f; b.lenghtRayCast = 1.5f; b.hitEffect = hitEffect; });
        Add<Rigidbody>(bullet, r => r.useGravity = false);
        return Prefab(bullet);
    }

    public static GameObject DamageText()
    {
        GameObject text = Make("damagetext");
        Add<TextMeshPro>(text);
        Add<DamagePopup>(text);
        return Prefab(text);
    }
}

// Арена: корабль-турель игрока, враги, уровни и апгрейды
public class Arena
{
    public readonly GameObject player, pausePanel, upgradePanel, deathScreen;
    public readonly FlyCamera flyCamera;
    public readonly HealthPlayer health;
    public readonly TurretManager turrets;
    public readonly UpgradeManager upgrades;
    public readonly SpawnManager spawner;
    public readonly PauseMenu pauseMenu;

    /// <summary>
    /// Prefabs are made first because the enemy and cannon setups below reference bullet, rocket,
    /// deathEffect and shot.
    /// </summary>
    public Arena()
    {
        Build.DamageText();
        GameObject bullet = Build.Bullet(Build.Effect("HitEffect"));
        GameObject rocket = Build.Sphere(Build.Make("Rocket"), 0.3f);
        Build.Add<HomingMissile>(rocket, m => m.explosionPrefab = Build.Effect("Explosion"));
        Build.Add<Rigidbody>(rocket, r => r.useGravity = false);
        Build.Prefab(rocket);
        GameObject deathEffect = Build.Effect("DeathEffect");
        AudioClip shot = new AudioClip { name = "shot" };

        // The flyer is a radius 1 sphere on layer 8 tagged Enemy, with its health bar child 1.5
        // units above it.
        GameObject flyer = Build.Sphere(Build.Make("FlyingEnemy", tag: "Enemy", layer: Build.FlyerLayer), 1f);
        Build.Add<MicroBar>(Build.Make("HealthBar", flyer.transform, Vector3.up * 1.5f));
        Build.Add<HealthEnemy>(flyer, h => h.deathEffectPrefab = deathEffect);
        Build.Add<FlyingEnemy>(flyer, f => f.enemyLayerMask = (1 << Build.FlyerLayer) | (1 << Build.RammerLayer));
        Transform enemyFirePoint = Build.Make("FirePoint", flyer.transform, Vector3.forward * 1.5f).transform;
        AudioSource enemyAudio = Build.Add<AudioSource>(flyer);
        // The flyer's gun does 2 damage and uses a fire-rate range of 1.5 to 3, shooting the
        // shared bullet prefab from the FirePoint 1.5 units ahead.
        Build.Add<EnemyGun>(flyer, g =>
        {
            g.damage = 2; g.minFireRate = 1.5f; g.maxFireRate = 3f;
            g.projectilePrefab = bullet; g.firePoint = enemyFirePoint; g.audioSource = enemyAudio; g.shootSound = shot;
        });
        Build.Prefab(flyer);

        // The rammer is on layer 9 with a Rigidbody and 50 maximum health, and both stop distances
        // are set to 0.
        GameObject rammer = Build.Sphere(Build.Make("FlyingEnemyTaran", tag: "Enemy", layer: Build.RammerLayer), 1f);
        Build.Add<Rigidbody>(rammer, r => r.useGravity = false);
        Build.Add<HealthEnemy>(rammer, h => { h.maxHealth = 50f; h.deathEffectPrefab = deathEffect; });
        Build.Add<FlyingEnemyTaran>(rammer, t =>
        {
            t.damage = 10; t.minStopDist = 0f; t.maxStopDist = 0f; t.hitEffect = deathEffect;
            t.enemyLayerMask = (1 << Build.FlyerLayer) | (1 << Build.RammerLayer);
        });
        Build.Prefab(rammer);

        GameObject cloud = Build.Make("Cloud");
        Build.Add<ParticleSystem>(cloud);
        Build.Add<ParticleCloud>(cloud);
        Build.Prefab(cloud);

        // Игрок
        GameObject freeLook = Build.Make("FreeLook");
        // The player is a kinematic sphere without gravity, so nothing here gives it
        // physics-driven motion. The camera child sits 2 up and 6 behind it.
        player = Build.Sphere(Build.Make("Player", tag: "Player"), 1f);
        Build.Add<Rigidbody>(player, r => { r.isKinematic = true; r.useGravity = false; });
        Build.Add<Camera>(Build.Make("Camera", player.transform, new Vector3(0f, 2f, -6f), "MainCamera"));
        flyCamera = Build.Add<FlyCamera>(player, f => f.freeLook = freeLook);
        var cannons = new List<CannonAimNearestEnemy>();
        // Four cannons are placed 1.2 units up, down, right and left. Names use cannons.Count
        // before the add, giving Cannon0 to Cannon3.
        foreach (Vector3 offset in new[] { Vector3.up, -Vector3.up, Vector3.right, -Vector3.right })
        {
            GameObject cannon = Build.Make("Cannon" + cannons.Count, player.transform, offset * 1.2f);
            Build.Make("FirePoint", cannon.transform, Vector3.forward * 1.5f);
            ParticleSystem flash = Build.Add<ParticleSystem>(Build.Make("MuzzleFlash", cannon.transform));
            cannons.Add(Build.Add<CannonAimNearestEnemy>(cannon, c =>
            {
                c.projectilePrefab = bullet; c.rocketPrefab = rocket; c.muzzleFlash = flash;
                c.shootSoundBullet = shot; c.debugMode = false;
            }));
            // Count is read after the cannon was added, so it is 1 only for the first one: Cannon0
            // starts active and the other three start inactive.
            cannon.SetActive(cannons.Count == 1);
        }
        turrets = Build.Add<TurretManager>(player, t =>
        {
            // The turret manager gets all four cannons, inactive ones included, and the same
            // enemy-layer mask of 768.
            t.turrets = cannons; t.maxTargetRange = 1000f;
            t.enemyLayerMask = (1 << Build.FlyerLayer) | (1 << Build.RammerLayer);
        });
        CinemachineImpulseSource shake = Build.Add<CinemachineImpulseSource>(Build.Make("CameraShake"));

        Build.Make("RespawnPoint", tag: "RespawnPoint");
        // The floor is a 1000 by 1000 box 40 units below the origin, tagged Floor.
        Build.Add<BoxCollider>(Build.Make("Floor", null, Vector3.up * -40f, "Floor"), b => b.size = new Vector3(1000f, 1f, 1000f));

        // Интерфейс
        GameObject hud = Build.Make("HUD");
        Build.Add<Canvas>(hud);
        Build.Add<AutoSetWorldCamera>(hud);
        MicroBar healthBar = Build.Add<MicroBar>(Build.Make("HealthBar", hud.transform));
        TMP_Text healthText = Build.Text("HealthText", hud.transform);
        // The death screen and its countdown text are built as children of the HUD and then
        // hidden, so they stay out of Show's active text list until reactivated.
        deathScreen = Build.Make("DeathScreen", hud.transform);
        Build.Text("DeathText", deathScreen.transform, "Вы погибли");
        TMP_Text countdown = Build.Text("CountdownText", deathScreen.transform);
        deathScreen.SetActive(false);
        health = Build.Add<HealthPlayer>(player, h =>
        {
            h.healthMicroBar = healthBar; h.healthText = healthText; h.deathScreen = deathScreen;
            h.respawnCountdownText = countdown; h.playerController = flyCamera; h.impulseSource = shake;
            h.deathEffectPrefab = deathEffect;
        });

        upgradePanel = Build.Make("UpgradePanel", hud.transform);
        // The eight upgrade buttons start with empty labels and are named Upgrade0 to Upgrade7,
        // which are the names the click command expects.
        var buttons = new Button[8];
        for (int i = 0; i < buttons.Length; i++) buttons[i] = Build.Button("Upgrade" + i, upgradePanel.transform, "");
        MicroBar xpBar = Build.Add<MicroBar>(Build.Make("XPBar", hud.transform));
        TMP_Text levelText = Build.Text("LevelText", hud.transform);
        TMP_Text statsText = Build.Text("StatsText", hud.transform);
        upgrades = Build.Add<UpgradeManager>(Build.Make("UpgradeManager"), u =>
        {
            u.playerController = flyCamera; u.turretManager = turrets; u.playerHealth = health;
            u.statsText = statsText; u.xpMicroBar = xpBar; u.levelText = levelText;
            u.upgradePanel = upgradePanel; u.upgradeButtons = buttons;
        });

        TMP_Text waveText = Build.Text("WaveText", hud.transform);
        // The two enemy types have spawn chances of 70 and 30, which sum to 100, and per-level
        // base counts of 4 and 2.
        spawner = Build.Add<SpawnManager>(Build.Make("SpawnManager"), s =>
        {
            s.waveText = waveText;
            s.enemyTypes.Add(new SpawnManager.EnemyType { displayName = "Flyer", prefab = flyer, baseCountPerLevel = 4, spawnChance = 70f });
            s.enemyTypes.Add(new SpawnManager.EnemyType { displayName = "Taran", prefab = rammer, baseCountPerLevel = 2, spawnChance = 30f });
        });

        pausePanel = Build.Make("PausePanel", hud.transform);
        // The pause menu must exist before the three buttons below, because their listeners are
        // bound to its methods.
        pauseMenu = Build.Add<PauseMenu>(Build.Make("PauseMenu"), p =>
        {
            p.pausePanel = pausePanel; p.playerController = flyCamera;
            // The cast holds because Build.Text always adds a TextMeshProUGUI.
            p.textA = (TextMeshProUGUI)Build.Text("TextA", pausePanel.transform, "Пауза. Esc — продолжить");
            p.textB = (TextMeshProUGUI)Build.Text("TextB", pausePanel.transform, "W/S/A/D, Space, Ctrl — полёт, Shift — ускорение, R — сброс");
        });
        Build.Button("Resume", pausePanel.transform, "Продолжить").onClick.AddListener(pauseMenu.Resume);
        Build.Button("ToggleText", pausePanel.transform, "Управление").onClick.AddListener(pauseMenu.ToggleText);
        Build.Button("Quit", pausePanel.transform, "Выход").onClick.AddListener(pauseMenu.QuitGame);

        // The cloud spawner pools 10 clouds, keeps at most 5 active and uses a cull radius of 80.
        Build.Add<CloudSpawner>(Build.Make("CloudSpawner"), c => { c.cloudPrefab = cloud; c.cullRadius = 80f; c.poolSize = 10; c.maxActiveClouds = 5; });
        GameObject pulse = Build.Make("MagneticPulse", null, Vector3.forward * 2f);
        ParticleSystem magnet = Build.Add<ParticleSystem>(pulse);
        // The pulse mask is 1 << 8 = 256, so it covers flyers only and leaves rammers on layer 9
        // out.
        Build.Add<SuperEffects>(pulse, s => { s.radiusMagneticPulse = 12f; s.enemyLayerMask = 1 << Build.FlyerLayer; s.MagnetEffect = magnet; });
    }
}

// Прототип-вихрь: игрок крутится и затягивает врагов
public class Vortex
{
    public readonly GameObject player;
    public readonly PlayerSpinController spin;

    public Vortex()
    {
        // The XP orb is a small trigger sphere tagged XP and kept as a prefab for Health to drop.
        // The player here is a kinematic trigger sphere of radius 2.
        GameObject orb = Build.Prefab(Build.Sphere(Build.Make("XPOrb", tag: "XP"), 0.3f, true));
        player = Build.Sphere(Build.Make("Player", tag: "Player"), 2f, true);
        Build.Add<Rigidbody>(player, r => r.isKinematic = true);
        ParticleSystem vortex = Build.Add<ParticleSystem>(Build.Make("Vortex", player.transform));
        ExampleCharacterController character = Build.Add<ExampleCharacterController>(player);
        spin = Build.Add<PlayerSpinController>(player);
        // These fields are filled by their string names through Host.SetField rather than through
        // the component's public members.
        Host.SetField(spin, "ps", vortex);
        Host.SetField(spin, "exampleCharacterController", character);

        // Six enemies stand on a circle of radius 6 at 60 degree steps on layer 6. For i = 1 the
        // angle is 60 degrees, giving position (3, 0, 5.20).
        for (int i = 0; i < 6; i++)
        {
            float angle = i * 60f * Mathf.Deg2Rad;
            Vector3 position = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 6f;
            GameObject enemy = Build.Sphere(Build.Make(i % 2 == 0 ? "Walker" : "Chaser", null, position, "Enemy", Build.VortexEnemyLayer), 0.5f);
            Build.Add<Health>(enemy, h => { h.maxHP = 20f; h.xpOrbPrefab = orb; });
            // Even indices become Walkers with a NavMeshAgent and SimpleEnemy at speed 2, and odd
            // ones become Chasers with a gravity-free Rigidbody and EnemyPhysicsAI.
            if (i % 2 == 0)
            {
                Build.Add<NavMeshAgent>(enemy);
                Host.SetField(Build.Add<SimpleEnemy>(enemy), "speed", 2f);
            }
            else
            {
                Build.Add<Rigidbody>(enemy, r => r.useGravity = false);
                Build.Add<EnemyPhysicsAI>(enemy);
            }
        }
    }
}
