// The example host: does the loader's part (creates MglPlugin on a kept object) and the game's part
// (loads the level, runs frames, presses keys and buttons), and no more.
using System;
using System.Globalization;
using System.Linq;
using UltrakillMglMod;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
    private static GameObject loader;

    /// <summary>Creates the plugin as the loader would, then loads the level and runs one frame.</summary>
    public static void Start()
    {
        loader = new GameObject("Plugin Loader");
        Object.DontDestroyOnLoad(loader);
        loader.AddComponent<MglPlugin>();
        Level.Load();
        EngineLoop.Frame();
    }

    /// <summary>Destroys the plugin, as the loader does on shutdown.</summary>
    public static void Stop() => Object.DestroyImmediate(loader);

    /// <summary>Runs one command; false for one it does not know.</summary>
    public static bool Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        InputActionState fire1 = InputManager.Instance.InputSource.Fire1, fire2 = InputManager.Instance.InputSource.Fire2;
        switch (words.FirstOrDefault())
        {
            case "t":
                EngineLoop.Press(KeyCode.T);
                EngineLoop.Frame();
                return true;
            case "1": case "2": case "3": case "4": case "5":
                EngineLoop.Press(KeyCode.Alpha1 + int.Parse(words[0]) - 1);
                EngineLoop.Frame();
                return true;
            case "fire1" when words.Length == 2:
                fire1.IsPressed = true;
                EngineLoop.Run(Number(words[1]));
                fire1.IsPressed = false;
                return true;
            case "fire2":
                fire2.WasPerformedThisFrame = true;
                EngineLoop.Frame();
                fire2.WasPerformedThisFrame = false;
                return true;
            case "wait" when words.Length == 2:
                EngineLoop.Run(Number(words[1]));
                return true;
            case "reset":
                MonoSingleton<GunControl>.Instance.GetComponent<GunSetter>().ResetWeapons();
                EngineLoop.Frame();
                return true;
            case "enemy" when words.Length >= 4:
                Level.PlaceEnemy(new Vector3(Number(words[1]), Number(words[2]), Number(words[3])), words.Contains("air"), words.Contains("puppet"));
                return true;
        }
        return false;
    }

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// <summary>Current weapon, MGL on/off, rolling grenades waiting, enemies alive of placed, style total, weapon bob offset.</summary>
    public static string Status()
    {
        GunControl gc = MonoSingleton<GunControl>.Instance;
        int alive = Level.Enemies.Count(e => e && !e.dead);
        float bob = gc.transform.localPosition.x;
        return string.Format(CultureInfo.InvariantCulture, "weapon={0} mgl={1} rolling={2} enemies={3}/{4} style={5} bob={6:0.000}",
            gc.currentWeapon ? gc.currentWeapon.name : "none", MglPlugin.IsMglEquipped ? "on" : "off",
            MglRemoteRollingGrenade.ActiveRemoteGrenades.Count(g => g), alive, Level.Enemies.Count, MonoSingleton<StyleHUD>.Instance.total, bob);
    }
}
