/*
 * Checks the style points for launcher kills, read from StyleHUD's shown lines and total: 45 for
 * each scoring kill, and a 250 bonus paid once a burst has killed with three distinct shots.
 */
using UltrakillMglMod;
using UnityEngine;
using Xunit;

public class StyleTests : HostTest
{
    [Fact]
    public void KillsFromThreeShotsOfOneBurstScoreEachKillAndTheBonusOnce()
    {
        // Enemies stand in the line of fire at 20, 30 and 40, with the puppet in the middle. The
        // expected result is two 45-point kill lines, none for the puppet, and one bonus.
        Enemy(new Vector3(0f, 2f, 20f), 20f);
        Enemy(new Vector3(0f, 2f, 30f), 20f, puppet: true);
        Enemy(new Vector3(0f, 2f, 40f), 20f);
        Do("t", "fire1 1");
        Assert.Equal(new[] { "+45 ВЗОРВАН", "+45 ВЗОРВАН", "+250 ЕБЕЙШИЙ АИМ" }, Style.shown);
    }

    [Fact]
    public void ARemoteDetonationKillScores()
    {
        Vector3 rest = RollAndRest();
        Enemy(rest + new Vector3(2f, 0.55f, 0f), 20f);
        Do("fire2", "wait 0.2");
        Assert.Equal(new[] { "+45 ВЗОРВАН" }, Style.shown);
    }

    [Fact]
    public void TheBurstBonusNeedsThreeDistinctShotsCountsAnEnemyOnceAndIsPaidOnce()
    {
        MglBurstTracker tracker = new MglBurstTracker();
        // The first argument is the shot and the second the enemy. Shots 0 and 1 kill new enemies
        // and shot 2 repeats enemy 1, so nothing is paid. Shot 2 killing new enemy 4 pays 250, and
        // shot 3 adds nothing more.
        tracker.RegisterKill(0, 1);
        tracker.RegisterKill(0, 2);
        tracker.RegisterKill(1, 3);
        tracker.RegisterKill(2, 1);
        Assert.Equal(0, Style.total);
        tracker.RegisterKill(2, 4);
        Assert.Equal(250, Style.total);
        tracker.RegisterKill(3, 5);
        Assert.Equal(250, Style.total);
    }

    [Fact]
    public void OnlyAKillByTheMglUnderAMarkerScoresAndNotOnACorpseOrAPuppet()
    {
        // Only the last enemy's first damage meets every condition: a marker is set, the damage
        // comes from Mgl, the enemy is not a puppet, and it is not already dead.
        MglGrenadeMarker.CurrentExplodingGrenade = null;
        Enemy(Vector3.zero, 20f).DeliverDamage(20f, Mgl);
        MglGrenadeMarker.CurrentExplodingGrenade = new GameObject("Grenade").AddComponent<MglGrenadeMarker>();
        Enemy(Vector3.zero, 20f).DeliverDamage(20f, Guns.slot1[0]);
        Enemy(Vector3.zero, 20f, puppet: true).DeliverDamage(20f, Mgl);
        EnemyIdentifier enemy = Enemy(Vector3.zero, 20f);
        enemy.DeliverDamage(20f, Mgl);
        enemy.DeliverDamage(20f, Mgl);
        Assert.Equal(new[] { "+45 ВЗОРВАН" }, Style.shown);
    }
}
