using System;
using System.Linq;
using UltrakillMglMod;
using UnityEngine;
using Xunit;

// The patches and the hosts are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the example host afresh and stops it after.</summary>
public abstract class HostTest : IDisposable
{
    protected HostTest()
    {
        MglPlugin.CachedGrenadePrefab = MglPlugin.CachedExplosionPrefab = MglPlugin.CachedSuperExplosionPrefab = null;
        Host.Start();
    }

    public void Dispose() => Host.Stop();

    protected static GunControl Guns => MonoSingleton<GunControl>.Instance;
    protected static GameObject Mgl => MglPlugin.ActiveMglWeapon;
    protected static StyleHUD Style => MonoSingleton<StyleHUD>.Instance;

    protected static void Do(params string[] commands)
    {
        foreach (string command in commands) Assert.True(Host.Run(command), command);
    }

    /// <summary>Where the first rolling grenade rests after a rolling burst.</summary>
    protected static Vector3 RollAndRest()
    {
        Do("t", "fire2", "wait 6");
        Assert.Equal(3, MglRemoteRollingGrenade.ActiveRemoteGrenades.Count);
        return MglRemoteRollingGrenade.ActiveRemoteGrenades[0].transform.position;
    }

    protected static EnemyIdentifier Enemy(Vector3 position, float health, bool airborne = false, bool puppet = false)
    {
        EnemyIdentifier enemy = Level.PlaceEnemy(position, airborne, puppet);
        enemy.health = health;
        return enemy;
    }
}
