/*
 * Checks that the magnetic pulse disables a flyer inside its 10-unit radius and lets it fall to
 * the floor. That flyer must then be removed about five seconds after landing, while a flyer 40
 * units away stays enabled and keeps closing in.
 */
using UnityEngine;
using Xunit;
using static Build;

public class PulseTests : SceneTest
{
    static FlyingEnemy Flyer(Vector3 position) => Add<FlyingEnemy>(Sphere(Make("Flyer", null, position, layer: 9), 0.5f));

    [Fact]
    public void PulseDropsEnemiesInRadiusAndRemovesThemAfterLanding()
    {
        Make("Player", tag: "Player");
        BoxCollider floor = Add<BoxCollider>(Make("Floor", null, new Vector3(0f, -5f, 0f), "Floor"), b => b.size = new Vector3(100f, 1f, 100f));
        FlyingEnemy near = Flyer(new Vector3(0f, 5f, 5f));
        FlyingEnemy far = Flyer(new Vector3(0f, 5f, 40f));
        GameObject pulse = Make("Pulse");
        ParticleSystem effect = Add<ParticleSystem>(pulse);
        Add<SuperEffects>(pulse, s => { s.radiusMagneticPulse = 10f; s.MagnetEffect = effect; });
        Host.StartScene();

        Host.Frame();
        Assert.False(near.enabled);
        Assert.True(effect.isPlaying);
        Assert.Null(floor.GetComponent<Rigidbody>());
        RunUntil(() => near.transform.position.y <= -4f, 3f);
        Assert.True(near.transform.position.y <= -4f);

        // Still present 4.8 s after landing but gone by 5.1 s, which brackets the removal delay.
        Host.Run(4.8f);
        Assert.True(near != null);
        Host.Run(0.3f);
        Assert.True(near == null);
        Assert.True(far != null && far.enabled);
        Assert.True(far.transform.position.z < 30f);
    }
}
