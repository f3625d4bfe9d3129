// Stand-in for the game's level: the one scene the example and the tests load (ground, player,
// camera, the gun holder with its weapons, the HUD and managers), and the enemies the host places.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Load builds the scene in order: ground, the player with camera and gun holder, the HUD and input
/// singletons, the explosion and projectile assets, then five weapon prefabs (revolver, shotgun,
/// nailgun, railcannon, rocket launcher). GunSetter receives these prefabs, and ResetWeapons
/// instantiates them before the root is switched on. Enemies is cleared on each Build, and
/// PlaceEnemy appends to it.
/// </summary>
public static class Level
{
    /// <summary>The enemies placed since the level was loaded.</summary>
    public static readonly List<EnemyIdentifier> Enemies = new List<EnemyIdentifier>();

    public static void Load() => SceneManager.LoadScene("Level", Build);

    private static void Build()
    {
        Enemies.Clear();
        new Shader("ULTRAKILL/Standard");
        // The scene's objects wake together once they are all built.
        GameObject root = new GameObject("Level");
        root.SetActive(false);

        GameObject ground = Child(root, "Ground", new Vector3(0f, -0.5f, 0f));
        ground.AddComponent<BoxCollider>().size = new Vector3(1000f, 1f, 1000f);

        GameObject player = Child(root, "Player", new Vector3(0f, 1f, 0f));
        player.AddComponent<NewMovement>();
        player.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);

        GameObject cam = Child(player, "Main Camera", new Vector3(0f, 0.5f, 0f));
        cam.AddComponent<Camera>();
        cam.AddComponent<CameraController>();
        cam.AddComponent<CameraFrustumTargeter>();

        GameObject guns = Child(cam, "Guns", Vector3.zero);
        guns.AddComponent<WalkingBob>();
        guns.AddComponent<GunControl>();
        GunSetter setter = guns.AddComponent<GunSetter>();

        Child(root, "Style HUD", Vector3.zero).AddComponent<StyleHUD>();
        Child(root, "Input Manager", Vector3.zero).AddComponent<InputManager>();

        GameObject explosion = Blast("Explosion", 25, 4f);
        GameObject superExplosion = Blast("Super Explosion", 60, 8f);
        GameObject bullet = Ball("Shotgun Projectile");

        DefaultReferenceManager refs = Child(root, "Default References", Vector3.zero).AddComponent<DefaultReferenceManager>();
        refs.explosion = explosion;
        refs.superExplosion = superExplosion;
        refs.projectile = Ball("Projectile");
        GameObject glow = Child(refs.projectile, "Glow", Vector3.zero);
        glow.AddComponent<ParticleSystem>();
        glow.AddComponent<Light>();
        glow.AddComponent<TrailRenderer>();

        Shotgun shotgun = Weapon<Shotgun>("Shotgun");
        shotgun.bullet = bullet;
        shotgun.explosion = explosion;

        GameObject rocket = GameObject.CreateAsset("Rocket");
        rocket.AddComponent<Grenade>().superExplosion = superExplosion;
        RocketLauncher rl = Weapon<RocketLauncher>("Rocket Launcher");
        GameObject launcher = rl.gameObject;
        rl.variation = 2;
        rl.rocket = rocket;
        rl.shootPoint = Child(launcher, "ShootPoint", new Vector3(0f, 0f, 0.5f)).transform;
        rl.muzzleFlash = Child(launcher, "Muzzle Flash", Vector3.zero);
        rl.napalmFlame = Child(launcher, "Napalm Flame", Vector3.zero);
        Child(launcher, "Smoke", Vector3.zero).AddComponent<ParticleSystem>();
        GameObject indicator = Child(launcher, "Indicator", Vector3.zero);
        indicator.AddComponent<Canvas>();
        indicator.AddComponent<UnityEngine.UI.Image>();
        launcher.AddComponent<AudioSource>();
        launcher.AddComponent<Animator>();

        setter.prefabs.AddRange(new[] { Weapon<Revolver>("Revolver").gameObject, shotgun.gameObject, Weapon<Nailgun>("Nailgun").gameObject, Weapon<Railcannon>("Railcannon").gameObject, launcher });
        setter.ResetWeapons();
        root.SetActive(true);
    }

    /// <summary>Places an enemy, standing or airborne, with a 1x2x1 body centered on the position.</summary>
    public static EnemyIdentifier PlaceEnemy(Vector3 position, bool airborne, bool puppet)
    {
        GameObject go = new GameObject("Enemy");
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        EnemyIdentifier enemy = go.AddComponent<EnemyIdentifier>();
        enemy.puppet = puppet;
        enemy.gce = go.AddComponent<EnemyGroundCheck>();
        enemy.gce.onGround = !airborne;
        go.AddComponent<EnemyIdentifierIdentifier>().eid = enemy;
        Enemies.Add(enemy);
        return enemy;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private static GameObject Blast(string name, int damage, float maxSize)
    {
        Explosion ex = GameObject.CreateAsset(name).AddComponent<Explosion>();
        ex.damage = damage;
        ex.maxSize = maxSize;
        return ex.gameObject;
    }

    private static GameObject Ball(string name)
    {
        GameObject go = GameObject.CreateAsset(name);
        go.AddComponent<Projectile>();
        go.AddComponent<Rigidbody>().useGravity = false;
        SphereCollider col = go.AddComponent<SphereCollider>();
        col.radius = 0.25f;
        col.isTrigger = true;
        go.AddComponent<Renderer>();
        return go;
    }

    /// <summary>A weapon prefab with its icon, position and renderer, and its weapon script.</summary>
    private static T Weapon<T>(string name) where T : Component, new()
    {
        GameObject go = GameObject.CreateAsset(name);
        Sprite icon = Sprite.Create(new Texture2D(32, 32, TextureFormat.RGBA32, false), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f);
        WeaponDescriptor descriptor = new WeaponDescriptor { name = name, icon = icon, glowIcon = icon };
        go.AddComponent<WeaponIcon>().weaponDescriptor = descriptor;
        go.AddComponent<WeaponPos>();
        go.AddComponent<Renderer>();
        return go.AddComponent<T>();
    }
}
