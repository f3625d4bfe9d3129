/*
 * Checks that the plugin starts and stops, what a scene load resets and fills, and how the
 * launcher weapon is built from the rocket launcher. Host.Stop and Host.Start bracket checks of
 * the Harmony patches under the id com.custom.ultrakill.mgl, and a test that stops the host starts
 * it again before it ends. The cache tests clear MglPlugin's static prefab fields, then expect
 * WarmupPrefabs, a scene load or the shotgun's Start to fill them again.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UltrakillMglMod;
using UnityEngine;
using Xunit;

public class LoadTests : HostTest
{
    [Fact]
    public void LoadReadsTheArtHooksTheSceneAndPatchesUntilDestroyed()
    {
        Host.Stop();
        // Console output is captured only around Start. The finally puts the old writer back even
        // if Start throws, so later output is not lost.
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            Host.Start();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("MGL Mod v0.6.4 loaded!", output.ToString());
        Assert.Equal("MGL_Prefab", MglPlugin.MglModelPrefab.name);
        Assert.Equal(32, MglPlugin.MglCustomIcon.texture.width);
        Assert.Equal(FilterMode.Point, MglPlugin.MglCustomIcon.texture.filterMode);
        Assert.True(Harmony.HasAnyPatches("com.custom.ultrakill.mgl"));

        Host.Stop();
        // With the patches removed, a scene load must leave IsMglEquipped as it was set. This
        // shows that the reset on load comes from the patches.
        Assert.False(Harmony.HasAnyPatches("com.custom.ultrakill.mgl"));
        MglPlugin.IsMglEquipped = true;
        Level.Load();
        Assert.True(MglPlugin.IsMglEquipped);
        // Starts the host again so the following tests find it running.
        Host.Start();
    }

    [Fact]
    public void SceneLoadResetsTheStateAndFillsTheCachesFromTheShotgunAndTheRocket()
    {
        Assert.Equal("Shotgun Projectile", MglPlugin.CachedGrenadePrefab.name);
        Assert.Equal("Explosion", MglPlugin.CachedExplosionPrefab.name);
        Assert.Equal("Super Explosion", MglPlugin.CachedSuperExplosionPrefab.name);

        // oldMgl is kept to prove that the reload builds a new launcher. After one 0.02 step, slot
        // 1's Revolver is the current weapon again.
        GameObject oldMgl = Mgl;
        Do("t");
        Level.Load();
        Assert.False(MglPlugin.IsMglEquipped);
        Assert.Null(MglPlugin.PreviousWeaponBeforeMgl);
        Do("wait 0.02");
        Assert.Equal("Revolver", Guns.currentWeapon.name);
        Assert.NotEqual(oldMgl, Mgl);
    }

    [Fact]
    public void WithoutWeaponsTheCachesComeFromTheDefaultReferences()
    {
        // With the caches nulled and allWeapons empty, WarmupPrefabs has no shotgun or rocket to
        // read from. It must fall back to DefaultReferenceManager and build its own template.
        MglPlugin.CachedGrenadePrefab = MglPlugin.CachedExplosionPrefab = MglPlugin.CachedSuperExplosionPrefab = null;
        Guns.allWeapons.Clear();
        MglPlugin.WarmupPrefabs();

        // The template is inactive. Only YellowBallMesh renders, using the game shader and no
        // collider, and every light is off.
        GameObject template = MglPlugin.CachedGrenadePrefab;
        Assert.Equal("MGL_YellowGrenade_Template", template.name);
        Assert.False(template.activeSelf);
        Transform ball = template.transform.Find("YellowBallMesh");
        Assert.Null(ball.GetComponent<Collider>());
        Assert.Equal("ULTRAKILL/Standard", ball.GetComponent<Renderer>().material.shader.name);
        Assert.All(template.GetComponentsInChildren<Renderer>(true), r => Assert.Equal(r.transform == ball, r.enabled));
        Assert.All(template.GetComponentsInChildren<Light>(true), l => Assert.False(l.enabled));
        Assert.Equal(DefaultReferenceManager.Instance.explosion, MglPlugin.CachedExplosionPrefab);
        Assert.Equal(DefaultReferenceManager.Instance.superExplosion, MglPlugin.CachedSuperExplosionPrefab);
    }

    [Fact]
    public void AShotgunStartRefillsTheCaches()
    {
        MglPlugin.CachedGrenadePrefab = MglPlugin.CachedExplosionPrefab = null;
        // Switching to slot 2 activates the shotgun, whose Start must refill both cleared caches.
        Do("2", "wait 0.02");
        Shotgun shotgun = Guns.slot2[0].GetComponent<Shotgun>();
        Assert.Equal(shotgun.bullet, MglPlugin.CachedGrenadePrefab);
        Assert.Equal(shotgun.explosion, MglPlugin.CachedExplosionPrefab);
    }

    [Fact]
    public void GunControlStartBuildsTheMglFromTheRocketLauncher()
    {
        // The launcher is added to allWeapons and mapped to 4 in slotDict but never placed in
        // slot5, and it loses the RocketLauncher script. The parts switched off and the icon
        // swapped on the copy must stay unchanged on the original rocket launcher.
        GameObject launcher = Guns.slot5.Single();
        Assert.Equal("Rocket Launcher MGL", Mgl.name);
        Assert.Contains(Mgl, Guns.allWeapons);
        Assert.Equal(4, Guns.slotDict[Mgl]);
        Assert.DoesNotContain(Mgl, Guns.slot5);
        Assert.Null(Mgl.GetComponent<RocketLauncher>());
        Assert.Equal(Mgl.transform.Find("ShootPoint"), Mgl.GetComponent<MglLauncher>().shootPoint);
        foreach (string part in new[] { "Napalm Flame", "Smoke", "Indicator" })
        {
            Assert.False(Mgl.transform.Find(part).gameObject.activeSelf, part);
            Assert.True(launcher.transform.Find(part).gameObject.activeSelf, part);
        }
        Assert.Equal(MglPlugin.MglCustomIcon, Mgl.GetComponent<WeaponIcon>().weaponDescriptor.icon);
        Assert.NotEqual(MglPlugin.MglCustomIcon, launcher.GetComponent<WeaponIcon>().weaponDescriptor.icon);
        // The visual model is scaled to 0.65 and the base renderer is hidden.
        Assert.Equal(Vector3.one * 0.65f, Mgl.transform.Find("MGL_Visual").localScale);
        Assert.False(Mgl.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void AWeaponResetBuildsAFreshMgl()
    {
        GameObject oldMgl = Mgl;
        // reset destroys the old launcher, so it tests false as a Unity object. The new launcher
        // shares slot 5's parent and becomes current after t.
        Do("t", "reset");
        Assert.False(oldMgl);
        Assert.False(MglPlugin.IsMglEquipped);
        Assert.Contains(Mgl, Guns.allWeapons);
        Assert.Equal(Guns.slot5[0].transform.parent, Mgl.transform.parent);
        Do("t");
        Assert.Equal(Mgl, Guns.currentWeapon);
    }
}
