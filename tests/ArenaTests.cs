using System.Linq;
using Microlight.MicroBar;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Build;

// Арена из example/, как её собирает сцена
public class ArenaTests : SceneTest
{
    readonly Arena arena;

    public ArenaTests() => arena = new Arena();

    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    static CannonAimNearestEnemy[] Cannons() => Object.FindObjectsOfType<CannonAimNearestEnemy>();

    void Start(bool resume = true)
    {
        Host.StartScene();
        Host.Frame();
        if (resume) Host.Click(Find<Button>("Resume"));
    }

    [Fact]
    public void PauseMenuStartsPausedAndTogglesWithEscapeAndButtons()
    {
        Start(false);
        Assert.True(arena.pausePanel.activeSelf);
        Assert.Equal((0f, CursorLockMode.None, true), (Time.timeScale, Cursor.lockState, Cursor.visible));

        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.False(arena.pausePanel.activeSelf);
        Assert.Equal((1f, CursorLockMode.Locked, false), (Time.timeScale, Cursor.lockState, Cursor.visible));
        Host.Press(KeyCode.Escape);
        Host.Frame();
        Assert.True(arena.pausePanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        Host.Click(Find<Button>("ToggleText"));
        Assert.False(arena.pauseMenu.textA.gameObject.activeSelf);
        Assert.True(arena.pauseMenu.textB.gameObject.activeSelf);
        Host.Click(Find<Button>("Resume"));
        Assert.False(arena.pausePanel.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Host.Press(KeyCode.Escape);
        Host.Frame();
        Host.Click(Find<Button>("Quit"));
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void EnemyDeathShowsOnBarGivesXpAndTellsSpawner()
    {
        Start(false);
        HealthEnemy enemy = Object.FindObjectOfType<FlyingEnemy>().GetComponent<HealthEnemy>();
        enemy.TakeDamage(30);
        Assert.Equal(70f, Shown(enemy));
        enemy.TakeDamage(70);
        enemy.TakeDamage(50);
        Host.Frame();

        Assert.True(enemy == null);
        Assert.Equal(10f, Find<MicroBar>("XPBar").CurrentValue);
        Assert.NotNull(GameObject.Find("DeathEffect(Clone)"));
        Assert.Equal("LVL: 1\nActive: 5/6", Find<TMP_Text>("WaveText").text);
    }

    [Fact]
    public void PlayerIsHurtShakenRegeneratesDiesAndRespawns()
    {
        arena.spawner.minSpawnRadius = 500f;
        arena.spawner.maxSpawnRadius = 600f;
        PlayerPrefs.SetFloat("Upgrade_3_Multiplier", 1.1f);
        Start();
        TMP_Text text = Find<TMP_Text>("HealthText");
        CinemachineImpulseSource shake = Object.FindObjectOfType<CinemachineImpulseSource>();
        arena.health.TakeDamage(10);
        Assert.Equal(("90 / 100", 90f), (text.text, Find<MicroBar>("HealthBar").CurrentValue));
        float weak = shake.LastImpulse.magnitude;
        arena.health.TakeDamage(30);
        Assert.True(shake.LastImpulse.magnitude > weak);
        Host.Run(2.5f);
        Assert.Equal("60 / 100", text.text);
        Host.Run(1.5f);
        Assert.NotEqual("60 / 100", text.text);

        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (CannonAimNearestEnemy c in Cannons()) c.damage = 1f;
        arena.player.transform.position = new Vector3(10f, 0f, 0f);
        arena.health.TakeDamage(1000);
        Assert.False(arena.player.activeSelf || arena.flyCamera.enabled);
        Assert.True(arena.deathScreen.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("Player_Level"));
        Host.Run(1.1f);
        Assert.Equal("Возрождение через 3...", Find<TMP_Text>("CountdownText").text);

        Host.Run(4f);
        Assert.True(arena.player.activeSelf && arena.flyCamera.enabled && !arena.deathScreen.activeSelf);
        Assert.Equal(Vector3.zero.ToString(), arena.player.transform.position.ToString());
        Assert.Equal("100 / 100", text.text);
        Assert.Equal(25f, Cannons()[0].damage);
        Assert.Equal(0.3f / 1.1f, Cannons()[0].fireRate, 5);
        Assert.True(enemies.All(e => e == null));
        Assert.Equal(6, GameObject.FindGameObjectsWithTag("Enemy").Length);
    }

    [Fact]
    public void LevelUpPausesAndOffersUpgradesThatApply()
    {
        Start();
        UpgradeManager.AddXP(100);
        Assert.Equal((2, 0f, CursorLockMode.None), (arena.upgrades.level, Time.timeScale, Cursor.lockState));
        Assert.True(arena.upgradePanel.activeSelf);
        Assert.Equal((0f, 160f), (Find<MicroBar>("XPBar").CurrentValue, Find<MicroBar>("XPBar").MaxValue));
        Assert.Contains("Урон: 25 → <color=#00FF00>50", Find<TMP_Text>("Text").text);

        for (int i = 0; i < 8; i++)
        {
            if (i > 0) UpgradeManager.AddXP(arena.upgrades.xpToNext);
            Host.Click(Find<Button>("Upgrade" + i));
            Assert.False(arena.upgradePanel.activeSelf);
            Assert.Equal((1f, CursorLockMode.Locked), (Time.timeScale, Cursor.lockState));
        }

        Assert.True(Cannons().All(c => c.damage == 50f && c.detectionRadius == 150f && c.hasRocket));
        Assert.True(arena.turrets.turrets[1].gameObject.activeSelf);
        Assert.Equal(0.3f / 1.1f, Cannons()[0].fireRate, 5);
        Assert.Equal("200 / 200", Find<TMP_Text>("HealthText").text);
        Assert.Equal(5f, arena.health.regenAmountPerSecond);
        Assert.Equal(60f, arena.flyCamera.acceleration, 3);
        Assert.Equal("Пушки: 2\nУрон: 50\nДальность: 150\nСкорострельность: 1.10x\nМакс. HP: 200\nРеген: 5.0/сек\nСкорость: 60.0\nРакеты: Да",
            Find<TMP_Text>("StatsText").text);
    }

    [Fact]
    public void MaxedAndLockedUpgradesAreGreyAndDoNothing()
    {
        Start();
        for (int i = 0; i < 4; i++)
        {
            UpgradeManager.AddXP(arena.upgrades.xpToNext);
            Host.Click(Find<Button>("Upgrade0"));
        }
        UpgradeManager.AddXP(arena.upgrades.xpToNext);
        Button maxed = Find<Button>("Upgrade0");
        Assert.False(maxed.interactable);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.7f), maxed.GetComponent<Image>().color);
        Host.Click(maxed);
        Assert.True(arena.upgradePanel.activeSelf);
        Assert.Equal(125f, Cannons()[0].damage);

        Host.Clear();
        PlayerPrefs.DeleteAll();
        new Arena();
        Start();
        UpgradeManager.AddXP(100);
        Button rockets = Find<Button>("Upgrade7");
        Assert.False(rockets.interactable);
        Assert.Equal(0.5f, rockets.GetComponent<Image>().color.r);
        Host.Click(rockets);
        Assert.False(Cannons()[0].hasRocket);
    }

    [Fact]
    public void XpPastTwoThresholdsRaisesTwoLevels()
    {
        Start();
        UpgradeManager.AddXP(100 + 160 + 5);
        Assert.Equal((3, 5, 220), (arena.upgrades.level, arena.upgrades.xp, arena.upgrades.xpToNext));
        Assert.Equal("LVL 3", Find<TMP_Text>("LevelText").text);
    }

    [Fact]
    public void ProgressIsSavedLoadedAtStartAndReset()
    {
        Start();
        UpgradeManager.AddXP(100);
        Host.Click(Find<Button>("Upgrade0"));
        UpgradeManager.AddXP(160);
        Host.Click(Find<Button>("Upgrade1"));
        UpgradeManager.AddXP(220);
        Host.Click(Find<Button>("Upgrade7"));
        UpgradeManager.AddXP(30);
        Assert.Equal((1, 4, 30), (PlayerPrefs.GetInt("Upgrade_0_Level"), PlayerPrefs.GetInt("Player_Level"), PlayerPrefs.GetInt("Player_XP")));

        Host.Clear();
        Arena restarted = new Arena();
        Start();
        Assert.Equal((4, 30), (restarted.upgrades.level, restarted.upgrades.xp));
        Assert.True(Cannons().Length == 2 && Cannons().All(c => c.damage == 50f && c.hasRocket));
        Assert.Contains("Урон: 50", Find<TMP_Text>("StatsText").text);

        UpgradeManager.ResetProgress();
        Assert.Equal((1, 0), (restarted.upgrades.level, restarted.upgrades.xp));
        Host.Press(KeyCode.R);
        Host.Frame();
        Assert.True(Cannons().Single() is { damage: 25f, hasRocket: false });
        Assert.Equal(-1, PlayerPrefs.GetInt("Player_Level", -1));
    }

    [Fact]
    public void CanvasGetsWorldSpaceAndThePlayersCamera()
    {
        Start(false);
        Canvas canvas = Find<Canvas>("HUD");
        Assert.Equal(RenderMode.WorldSpace, canvas.renderMode);
        Assert.Same(arena.player.GetComponentInChildren<Camera>(), canvas.worldCamera);
        Assert.Equal(Vector3.one * 0.01f, canvas.transform.localScale);
    }
}
