using System.Collections.Generic;
using Microlight.MicroBar;
using UnityEngine;
using Xunit;

public class TurretTests : SceneTest
{
    [Fact]
    public void CannonShootsNearestEnemyUntilItDies()
    {
        Add<SpawnManager>(Make("SpawnManager"));
        GameObject player = Sphere(Make("Player", tag: "Player"), 1f);
        GameObject cannon = Make("Cannon", Vector3.up, player.transform);
        CannonAimNearestEnemy aim = Add<CannonAimNearestEnemy>(cannon, c => c.projectilePrefab = BulletPrefab());
        Make("FirePoint", new Vector3(0f, 0f, 1.5f), cannon.transform);
        Add<TurretManager>(player, t => { t.turrets = new List<CannonAimNearestEnemy> { aim }; t.enemyLayerMask = 1 << EnemyLayer; });
        HealthEnemy enemy = Enemy(new Vector3(0f, 1f, 10f));
        MicroBar bar = enemy.GetComponentInChildren<MicroBar>();
        Host.StartScene();

        var shown = new List<float>();
        for (int i = 0; i < 250 && enemy != null; i++)
        {
            Host.Frame();
            if (shown.Count == 0 || shown[^1] != bar.CurrentValue) shown.Add(bar.CurrentValue);
        }

        Assert.True(enemy == null);
        Assert.True(shown.Count >= 4, string.Join(", ", shown));
        Assert.Equal(0f, shown[^1]);
    }
}
