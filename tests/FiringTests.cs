/*
 * Checks the grenade launcher's firing by passing scripted command strings to Do, then reading
 * back the launcher's AudioSource play count, the camera shake, grenade rigidbodies and enemy
 * health. The assertions expect three plays for each burst. Rolling grenades are reached through
 * the static list MglRemoteRollingGrenade.ActiveRemoteGrenades, and thrown grenades through
 * MglGrenadeMarker.ActiveGrenades. Expected damages are built from the Level blast values (25 for
 * Explosion with a radius of 4, 60 for Super Explosion with a radius of 8) times the multipliers
 * written out in each assertion.
 */
using System.Linq;
using UltrakillMglMod;
using UnityEngine;
using Xunit;

public class FiringTests : HostTest
{
    [Fact]
    public void Fire1ShootsABallisticBurstOfThreeThenCoolsDown()
    {
        EnemyIdentifier enemy = Enemy(new Vector3(0f, 2f, 20f), 20f);
        AudioSource aud = Mgl.GetComponent<AudioSource>();
        Do("t", "fire1 0.04");
        MglBallisticGrenade grenade = MglGrenadeMarker.ActiveGrenades[0].GetComponent<MglBallisticGrenade>();
        // Gravity has acted on the first grenade for 0.02 to 0.04 seconds. Its vertical speed must
        // therefore sit 0.196 to 0.392 below the launch speed of 4.5, which is a range of 4.108 to
        // 4.304.
        Assert.InRange(grenade.velocity.y, 4.5f - 9.81f * 0.04f, 4.5f - 9.81f * 0.02f);
        Do("fire1 0.36");
        Assert.Equal(3, aud.plays);
        // The burst's shakes must add up to 1.5, checked to three decimal places.
        Assert.Equal(1.5f, CameraController.Instance.shake, 3);
        Assert.True(enemy.dead);

        // After the fire1 0.5 step no new shot has sounded, so the cooldown is still running. The
        // fire1 0.7 step brings a full second burst and six plays.
        Do("fire1 0.5");
        Assert.Equal(3, aud.plays);
        Do("fire1 0.7");
        Assert.Equal(6, aud.plays);
    }

    [Fact]
    public void NothingElseFiresWhileABurstIsUnderway()
    {
        // fire2 comes in the middle of the burst, between the two fire1 steps. The burst still
        // ends at exactly three shots, and no rolling grenade appears.
        Do("t", "fire1 0.06", "fire2", "fire1 0.3");
        Assert.Equal(3, Mgl.GetComponent<AudioSource>().plays);
        Assert.Empty(MglRemoteRollingGrenade.ActiveRemoteGrenades);
    }

    [Fact]
    public void ADirectHitOnAnAirborneEnemySwapsInTheSuperExplosion()
    {
        Enemy(new Vector3(0f, 2f, 20f), 20f, airborne: true);
        // This enemy is about 6.08 units from the hit enemy at (0,2,20). That is beyond the 4-unit
        // Explosion but inside the 8-unit Super Explosion, so its death shows that the swap
        // happened.
        EnemyIdentifier beside = Enemy(new Vector3(6f, 1f, 20f), 20f);
        Do("t", "fire1 0.3");
        Assert.True(beside.dead);
        Assert.Equal("+120 ФЕЙРВЕРК", Style.shown.First());
    }

    [Fact]
    public void Fire2RollsABurstThatComesToRestAndBlocksFire1()
    {
        RollAndRest();
        foreach (MglRemoteRollingGrenade grenade in MglRemoteRollingGrenade.ActiveRemoteGrenades)
        {
            Rigidbody rb = grenade.GetComponent<Rigidbody>();
            // Each resting grenade must be stopped, carry a drag of 1.45, be solid rather than a
            // trigger, and use the physics material named MglGrenadeMat.
            Assert.Equal(Vector3.zero, rb.velocity);
            Assert.Equal(1.45f, rb.drag);
            Collider col = grenade.GetComponent<Collider>();
            Assert.False(col.isTrigger);
            Assert.Equal("MglGrenadeMat", col.material.name);
        }
        // A full second of fire1 leaves plays at the three from the fire2 burst, so resting
        // grenades keep fire1 from shooting.
        Do("fire1 1");
        Assert.Equal(3, Mgl.GetComponent<AudioSource>().plays);
    }

    [Fact]
    public void ContactsInTheFirstSixHundredthsOfASecondDoNotSlowARollingGrenade()
    {
        // early starts 0.2 up and touches the ground almost at once. late falls from 1.5 for
        // roughly half a second. Only late's contact comes after the first 0.06 seconds, so only
        // late's drag rises from 0.08 to 1.45.
        Rigidbody early = Drop(new Vector3(10f, 0.2f, 0f)), late = Drop(new Vector3(-10f, 1.5f, 0f));
        Do("wait 1");
        Assert.Equal(0.08f, early.drag);
        Assert.Equal(1.45f, late.drag);
    }

    private static Rigidbody Drop(Vector3 position)
    {
        // A copy of the cached grenade prefab with its Projectile removed immediately, so only the
        // rolling behaviour acts on it in the frames that follow.
        GameObject grenade = Object.Instantiate(MglPlugin.CachedGrenadePrefab, position, Quaternion.identity);
        Object.DestroyImmediate(grenade.GetComponent<Projectile>());
        grenade.SetActive(true);
        grenade.AddComponent<MglRemoteRollingGrenade>();
        return grenade.GetComponent<Rigidbody>();
    }

    [Fact]
    public void Fire2AgainDetonatesTheRollingGrenadesOneByOneWithStrongerExplosions()
    {
        Vector3 rest = RollAndRest();
        EnemyIdentifier enemy = Enemy(rest + new Vector3(5f, 0.55f, 0f), 100f);
        // fire2 takes one grenade off the list at once. Its blast lands on the next 0.02 step and
        // deals 25 × 1.4 × 1.4 = 49, leaving 51 health.
        Do("fire2");
        Assert.Equal(2, MglRemoteRollingGrenade.ActiveRemoteGrenades.Count);
        Do("wait 0.02");
        Assert.Equal(100f - 25 * 1.4f * 1.4f, enemy.health, 3);
        Do("wait 0.02");
        // The count stays at 2 after the second step and drops to 1 only after the third, so the
        // detonations are spaced more than one step apart.
        Assert.Equal(2, MglRemoteRollingGrenade.ActiveRemoteGrenades.Count);
        Do("wait 0.02");
        Assert.Single(MglRemoteRollingGrenade.ActiveRemoteGrenades);
    }

    [Fact]
    public void AnAirborneEnemyNearARollingGrenadeGetsTheSuperExplosion()
    {
        Vector3 rest = RollAndRest();
        EnemyIdentifier enemy = Enemy(rest + new Vector3(0f, 3f, 0f), 200f, airborne: true);
        Do("fire2", "wait 0.02");
        // 60 × 1.4 × 1.4 = 117.6 from the Super Explosion, leaving 82.4 health.
        Assert.Equal(200f - 60 * 1.4f * 1.4f, enemy.health, 3);
    }

    [Fact]
    public void AGrenadeIsNeverDetonatedTwice()
    {
        Vector3 rest = RollAndRest();
        EnemyIdentifier enemy = Enemy(rest + new Vector3(2f, 0.55f, 0f), 100f);
        MglRemoteRollingGrenade grenade = MglRemoteRollingGrenade.ActiveRemoteGrenades[0];
        // A second RemoteDetonate on the same grenade must add nothing: health falls by one
        // 49-point blast only.
        grenade.RemoteDetonate();
        grenade.RemoteDetonate();
        Do("wait 0.02");
        Assert.Equal(100f - 25 * 1.4f * 1.4f, enemy.health, 3);
    }
}
