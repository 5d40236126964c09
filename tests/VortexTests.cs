using KinematicCharacterController.Examples;
using UnityEngine;
using Xunit;

public class VortexTests : SceneTest
{
    [Fact]
    public void HoldingMouseSpinsPullsKillsAndCollectsOrb()
    {
        GameObject player = Sphere(Make("Player"), 1.5f);
        player.GetComponent<SphereCollider>().isTrigger = true;
        Add<Rigidbody>(player, r => r.isKinematic = true);
        ParticleSystem vortex = Add<ParticleSystem>(Make("Vortex", Vector3.zero, player.transform));
        ExampleCharacterController character = Add<ExampleCharacterController>(player);
        PlayerSpinController spin = Add<PlayerSpinController>(player, s => s.moveSpinSpeed = 20f);
        Host.SetField(spin, "ps", vortex);
        Host.SetField(spin, "exampleCharacterController", character);

        GameObject orb = Sphere(Make("XPOrb", tag: "XP"), 0.3f);
        orb.GetComponent<SphereCollider>().isTrigger = true;
        Host.MakePrefab(orb);
        GameObject enemy = Sphere(Make("Enemy", new Vector3(2.3f, 0f, 0f), layer: 6), 0.5f);
        Add<Rigidbody>(enemy, r => r.useGravity = false);
        Add<Health>(enemy, h => { h.maxHP = 5f; h.xpOrbPrefab = orb; });
        Host.StartScene();

        Host.Hold(KeyCode.Mouse0);
        Host.Run(0.5f);
        Assert.Equal(spin.spinSpeedAttack, vortex.main.simulationSpeed);
        Assert.Equal(20f, character.MaxStableMoveSpeed);
        Assert.True(vortex.transform.localScale.x > 1.8f);
        Assert.True(enemy.transform.position.x < 2.3f);

        RunUntil(() => enemy == null, 5f);
        Assert.True(enemy == null);
        GameObject dropped = GameObject.FindGameObjectWithTag("XP");
        Assert.NotNull(dropped);
        player.transform.position = dropped.transform.position;
        Host.Run(0.1f);
        Assert.True(dropped == null);

        Host.Release(KeyCode.Mouse0);
        Host.Run(1f);
        Assert.Equal(spin.spinSpeed, vortex.main.simulationSpeed);
        Assert.Equal(10f, character.MaxStableMoveSpeed);
        Assert.True(vortex.transform.localScale.x < 1.1f);
    }
}
