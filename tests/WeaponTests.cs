/*
 * Drives the host with keys and waits through Do ("t" toggles the MGL, "2" is the game's own
 * weapon switch). It then checks MglPlugin's flags and remembered previous weapon against the gun
 * control's current weapon, active objects, icon and walking bob. Sway steps EngineLoop frames
 * directly to measure the bob.
 */
using System;
using System.Linq;
using System.Reflection;
using UltrakillMglMod;
using UnityEngine;
using Xunit;

public class WeaponTests : HostTest
{
    [Fact]
    public void TEquipsTheMglWithItsEaseAndTBringsBackThePreviousWeapon()
    {
        // The shotgun is current when "t" is pressed, so it becomes the previous weapon. The short
        // wait leaves the equip ease unfinished, so the visual is still off its base position
        // until the longer wait.
        Do("2", "t", "wait 0.02");
        Assert.True(MglPlugin.IsMglEquipped);
        Assert.Equal(Mgl, Guns.currentWeapon);
        Assert.True(Mgl.activeSelf);
        Assert.All(Guns.allWeapons.Where(w => w != Mgl), w => Assert.False(w.activeSelf));
        Assert.Equal(MglPlugin.MglCustomIcon, WeaponIcon.shown);
        Assert.Equal("Shotgun", MglPlugin.PreviousWeaponBeforeMgl.name);
        MglLauncher mgl = Mgl.GetComponent<MglLauncher>();
        Assert.NotEqual(mgl.baseLocalPos, mgl.visualTransform.localPosition);
        Do("wait 0.22");
        Assert.Equal(mgl.baseLocalPos, mgl.visualTransform.localPosition);

        Do("t");
        AssertMglLeftFor("Shotgun");
    }

    [Fact]
    public void WithNoPreviousWeaponTGoesBackToTheFirstOtherWeapon()
    {
        Do("2", "t");
        // With no remembered weapon, the second "t" must fall back, and the test expects the
        // revolver.
        MglPlugin.PreviousWeaponBeforeMgl = null;
        Do("t");
        Assert.Equal("Revolver", Guns.currentWeapon.name);
    }

    [Fact]
    public void TEquipsAgainWhenTheFlagAndTheCurrentWeaponDisagree()
    {
        Do("t");
        // The flag still says equipped but another weapon is current, so "t" must equip again and
        // record the nailgun.
        Guns.currentWeapon = Guns.slot3[0];
        Do("t");
        Assert.True(MglPlugin.IsMglEquipped);
        Assert.Equal(Mgl, Guns.currentWeapon);
        Assert.Equal("Nailgun", MglPlugin.PreviousWeaponBeforeMgl.name);
    }

    /// <summary>The MGL is put away and the named weapon is in hand.</summary>
    private static void AssertMglLeftFor(string weapon)
    {
        Assert.False(MglPlugin.IsMglEquipped);
        Assert.False(Mgl.activeSelf);
        Assert.Equal(weapon, Guns.currentWeapon.name);
        Assert.True(Guns.currentWeapon.activeSelf);
    }

    [Fact]
    public void TheGamesWeaponSwitchLeavesTheMgl()
    {
        Do("t", "2");
        AssertMglLeftFor("Shotgun");
    }

    [Fact]
    public void WhileEquippedTheMglIsKeptCurrentUntilTheGameMakesAnotherWeaponCurrent()
    {
        Do("t");
        // While equipped, a cleared current weapon and a hidden MGL are restored within a frame or
        // two. Only a real other weapon made current ends the equipped state.
        Guns.currentWeapon = null;
        Mgl.SetActive(false);
        Do("wait 0.02");
        Assert.Equal(Mgl, Guns.currentWeapon);
        Assert.True(Mgl.activeSelf);

        Guns.currentWeapon = Guns.slot3[0];
        Do("wait 0.02");
        Assert.False(MglPlugin.IsMglEquipped);
        Assert.False(Mgl.activeSelf);
    }

    [Fact]
    public void WithTheMglTheBobIsDampedTo35PercentAndTheEndpointsAreRestored()
    {
        WalkingBob bob = Guns.GetComponent<WalkingBob>();
        FieldInfo right = typeof(WalkingBob).GetField("rightPos", BindingFlags.NonPublic | BindingFlags.Instance);
        // Unequipped sway peaks near 0.1; damped to 35 percent it is near 0.035. The lower bound
        // allows for sampling just off the peak.
        Assert.InRange(Sway(1f), 0.099f, 0.1001f);
        Do("t", "wait 1");
        Assert.InRange(Sway(2f), 0.025f, 0.0351f);
        Assert.Equal(new Vector3(0.1f, 0f, 0f), (Vector3)right.GetValue(bob));
        Do("t", "wait 1");
        Assert.InRange(Sway(1f), 0.099f, 0.1001f);
    }

    /// <summary>The largest sideways offset of the weapon holder over that time.</summary>
    private static float Sway(float seconds)
    {
        float most = 0f;
        // Runs seconds / FrameTime frames, rounded up by the strict comparison.
        for (int i = 0; i < seconds / EngineLoop.FrameTime; i++)
        {
            EngineLoop.Frame();
            // Absolute value so swings to either side count.
            most = Math.Max(most, Math.Abs(Guns.transform.localPosition.x));
        }
        return most;
    }
}
