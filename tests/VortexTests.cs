/*
 * Tests the spinning vortex attack and the chasing enemies. The first test connects
 * PlayerSpinController to its particle system and character controller through private fields,
 * then holds the left mouse button. It checks spin, speed, pull, kill, orb pickup and recovery
 * after release. The second test builds the Vortex scene and checks the walker's distance and the
 * chasers' speed and spacing.
 */
using System.Linq;
using KinematicCharacterController.Examples;
using UnityEngine;
using Xunit;
using static Build;

public class VortexTests : SceneTest
{
    [Fact]
    public void HoldingMouseSpinsPullsKillsAndCollectsOrb()
    {
        GameObject player = Sphere(Make("Player"), 1.5f, true);
        Add<Rigidbody>(player, r => r.isKinematic = true);
        ParticleSystem vortex = Add<ParticleSystem>(Make("Vortex", player.transform));
        ExampleCharacterController character = Add<ExampleCharacterController>(player);
        PlayerSpinController spin = Add<PlayerSpinController>(player, s => s.moveSpinSpeed = 20f);
        Host.SetField(spin, "ps", vortex);
        Host.SetField(spin, "exampleCharacterController", character);

        GameObject orb = Prefab(Sphere(Make("XPOrb", tag: "XP"), 0.3f, true));
        GameObject enemy = Sphere(Make("Enemy", null, new Vector3(2.3f, 0f, 0f), layer: 6), 0.5f);
        Add<Rigidbody>(enemy, r => r.useGravity = false);
        Add<Health>(enemy, h => { h.maxHP = 5f; h.xpOrbPrefab = orb; });
        Host.StartScene();

        Host.Hold(KeyCode.Mouse0);
        Host.Run(0.5f);
        // While the button is held, the particles run at spinSpeedAttack and the move speed
        // becomes the moveSpinSpeed of 20. The enemy starting 2.3 units away must also have been
        // pulled closer.
        Assert.Equal(spin.spinSpeedAttack, vortex.main.simulationSpeed);
        Assert.Equal(20f, character.MaxStableMoveSpeed);
        Assert.True(vortex.transform.localScale.x > 1.8f);
        Assert.True(enemy.transform.position.x < 2.3f);

        // With 5 HP the enemy must die within 250 frames and leave behind an orb tagged XP.
        RunUntil(() => enemy == null, 5f);
        Assert.True(enemy == null);
        GameObject dropped = GameObject.FindGameObjectWithTag("XP");
        Assert.NotNull(dropped);
        // Moving the player onto the orb must collect it within 0.1 s.
        player.transform.position = dropped.transform.position;
        Host.Run(0.1f);
        Assert.True(dropped == null);

        Host.Release(KeyCode.Mouse0);
        Host.Run(1f);
        // One second after release the particles are back at spinSpeed, the move speed is back at
        // 10 and the vortex scale is back below 1.1.
        Assert.Equal(spin.spinSpeed, vortex.main.simulationSpeed);
        Assert.Equal(10f, character.MaxStableMoveSpeed);
        Assert.True(vortex.transform.localScale.x < 1.1f);
    }

    [Fact]
    public void ChasersWalkOrArePushedToThePlayerApartAndUnderMaxSpeed()
    {
        Vortex scene = new Vortex();
        Rigidbody[] pair = new[] { 0f, 0.5f }.Select(z =>
        {
            GameObject chaser = Sphere(Make("Chaser", null, new Vector3(0f, 5f, 20f + z), "Enemy", VortexEnemyLayer), 0.1f);
            Add<EnemyPhysicsAI>(chaser, a => a.maxSpeed = 1f);
            return Add<Rigidbody>(chaser, r => r.useGravity = false);
        }).ToArray();
        Transform walker = GameObject.Find("Walker").transform;
        Host.StartScene();

        Host.Run(1f);
        // Precision 1 means the walker must be 4.0 units from the player, to one decimal place.
        Assert.Equal(4f, Vector3.Distance(walker.position, scene.player.transform.position), 1);
        // A maxSpeed of 1 plus a 0.2 margin caps both chasers' speed. pair[1], which starts at
        // z=20.5, must have moved toward lower z. A gap above the starting 0.5 shows the pair
        // pushed apart.
        Assert.True(pair.All(r => r.linearVelocity.magnitude < 1.2f && r.transform.position.z < 20.5f));
        Assert.True(pair[1].transform.position.z - pair[0].transform.position.z > 0.6f);
    }
}
