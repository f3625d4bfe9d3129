// Stand-in for the game the plugin patches: its weapons, enemies, style HUD, input and the other
// classes the plugin calls, each doing the plain least the plugin needs. Not the real game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Weapons live in five slot lists that GunSetter.ResetWeapons refills from its prefabs, one
/// instance per slot, also recording each in allWeapons and slotDict, and then it selects slot 1.
/// GunControl.SwitchWeapon clamps the index, does nothing for an empty slot, and otherwise turns
/// every other weapon off and the chosen one on. Damage runs from a touched Projectile to
/// EnemyIdentifier.DeliverDamage and to any Explosion it spawns; the projectile passes its
/// sourceWeapon on to that explosion, which hits each living enemy in range once. MonoSingleton
/// keeps whichever instance woke last. StyleHUD only adds up points and records each printed line.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; private set; }

    protected virtual void Awake() => Instance = (T)this;
}

public class GunControl : MonoSingleton<GunControl>
{
    public bool activated = true;
    public List<GameObject> slot1 = new List<GameObject>(), slot2 = new List<GameObject>(), slot3 = new List<GameObject>(), slot4 = new List<GameObject>(), slot5 = new List<GameObject>();
    public List<GameObject> allWeapons = new List<GameObject>();
    public Dictionary<GameObject, int> slotDict = new Dictionary<GameObject, int>();
    public GameObject currentWeapon;

    public List<GameObject> Slot(int number) => new[] { slot1, slot2, slot3, slot4, slot5 }[number - 1];

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() => SwitchWeapon(1, 0, false, false, false);

    /// <summary>The slot keys 1-5 switch weapons.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        for (int slot = 1; slot <= 5; slot++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + slot - 1)) SwitchWeapon(slot, 0, false, false, false);
        }
    }

    /// <summary>Turns the other weapons off and makes the chosen one current and active.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchWeapon(int targetSlot, int targetIndex, bool keepVariation, bool cycleSlot, bool cycleVariation)
    {
        List<GameObject> slot = Slot(targetSlot);
        if (slot.Count == 0) return;
        GameObject chosen = slot[Math.Clamp(targetIndex, 0, slot.Count - 1)];
        foreach (GameObject w in allWeapons) if (w && w != chosen) w.SetActive(false);
        currentWeapon = chosen;
        chosen.SetActive(true);
    }
}

public class GunSetter : MonoBehaviour
{
    /// <summary>One weapon prefab a slot, slot 1 first.</summary>
    public List<GameObject> prefabs = new List<GameObject>();

    /// <summary>Destroys the weapons and builds them anew from the prefabs, then selects slot 1.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetWeapons()
    {
        GunControl gc = GetComponent<GunControl>();
        foreach (GameObject w in gc.allWeapons) Object.Destroy(w);
        gc.allWeapons.Clear();
        gc.slotDict.Clear();
        for (int slot = 1; slot <= prefabs.Count; slot++)
        {
            GameObject w = Object.Instantiate(prefabs[slot - 1], transform);
            w.name = prefabs[slot - 1].name;
            w.SetActive(false);
            gc.Slot(slot).Clear();
            gc.Slot(slot).Add(w);
            gc.allWeapons.Add(w);
            gc.slotDict[w] = slot;
        }
        gc.SwitchWeapon(1, 0, false, false, false);
    }
}

public class WalkingBob : MonoBehaviour
{
    public float speed = 0.5f;
    private Vector3 originalPos, rightPos, leftPos, target;

    private void Awake()
    {
        originalPos = transform.localPosition;
        rightPos = originalPos + new Vector3(0.1f, 0f, 0f);
        leftPos = originalPos - new Vector3(0.1f, 0f, 0f);
        target = rightPos;
    }

    /// <summary>Moves toward target; on arrival target swaps between rightPos and leftPos.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, speed * Time.deltaTime);
        if (transform.localPosition == target) target = target == rightPos ? leftPos : rightPos;
    }
}

public class EnemyGroundCheck : MonoBehaviour
{
    public bool onGround = true;
}

public class EnemyIdentifier : MonoBehaviour
{
    public float health = 20f;
    public bool dead, puppet;
    public EnemyGroundCheck gce;

    /// <summary>Lowers health; at 0 the enemy is dead and its object destroyed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeliverDamage(float damage, GameObject sourceWeapon)
    {
        if (dead) return;
        health = Math.Max(0f, health - damage);
        if (health > 0f) return;
        dead = true;
        Object.Destroy(gameObject);
    }
}

public class EnemyIdentifierIdentifier : MonoBehaviour
{
    public EnemyIdentifier eid;
}

public class StyleHUD : MonoSingleton<StyleHUD>
{
    public int total;
    public List<string> shown = new List<string>();

    /// <summary>Adds to the style total and shows "+points name", without the name's rich-text tags.</summary>
    public void AddPoints(int points, string pointID, GameObject sourceWeapon, EnemyIdentifier eid, int count, string prefix, string postfix)
    {
        total += points;
        string line = $"+{points} {Regex.Replace(GetLocalizedName(pointID), "<[^>]*>", "")}";
        shown.Add(line);
        Console.WriteLine(line);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetLocalizedName(string id) => id;
}

/// <summary>
/// Remembers what it touched (an enemy, or solid ground); in that frame's Update it damages a hit
/// enemy, spawns its explosion with its own sourceWeapon, and destroys itself.
/// </summary>
public class Projectile : MonoBehaviour
{
    public GameObject sourceWeapon, explosionEffect;
    public bool playerBullet, friendly, boosted, ignoreExplosions, undeflectable, breakable = true, precheckForCollisions;
    public string weaponType, bulletType;
    public float damage, speed;
    private bool touched;
    private EnemyIdentifier touchedEnemy;

    private void OnTriggerEnter(Collider other) => Touch(other);

    private void OnCollisionEnter(Collision collision) => Touch(collision.collider);

    private void Touch(Collider other)
    {
        EnemyIdentifier enemy = other.GetComponentInParent<EnemyIdentifier>();
        if (enemy) touchedEnemy = enemy;
        touched |= enemy || (!other.isTrigger && !other.GetComponentInParent<NewMovement>());
    }

    private void Update()
    {
        if (!touched) return;
        touched = false;
        if (touchedEnemy) touchedEnemy.DeliverDamage(damage, sourceWeapon);
        if (explosionEffect)
        {
            GameObject exp = Object.Instantiate(explosionEffect, transform.position, Quaternion.identity);
            foreach (Explosion ex in exp.GetComponentsInChildren<Explosion>(true)) ex.sourceWeapon = sourceWeapon;
        }
        Object.Destroy(gameObject);
    }
}

/// <summary>When it starts, damages each living enemy within maxSize once.</summary>
public class Explosion : MonoBehaviour
{
    public GameObject sourceWeapon;
    public int damage;
    public float enemyDamageMultiplier = 1f, maxSize, speed = 1f;

    private void Start()
    {
        HashSet<EnemyIdentifier> hit = new HashSet<EnemyIdentifier>();
        foreach (Collider c in Physics.OverlapSphere(transform.position, maxSize))
        {
            EnemyIdentifier enemy = c.GetComponentInParent<EnemyIdentifier>();
            if (enemy && !enemy.dead && hit.Add(enemy)) enemy.DeliverDamage(damage * enemyDamageMultiplier, sourceWeapon);
        }
        Object.Destroy(gameObject);
    }
}

public class Grenade : MonoBehaviour
{
    public GameObject superExplosion;
}

public class RocketLauncher : MonoBehaviour
{
    public int variation;
    public GameObject rocket, muzzleFlash, napalmFlame;
    public Transform shootPoint;
}

public class Shotgun : MonoBehaviour
{
    public GameObject bullet, explosion;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public class ShotgunHammer : MonoBehaviour
{
}

public class Revolver : MonoBehaviour
{
}

public class Nailgun : MonoBehaviour
{
}

public class Railcannon : MonoBehaviour
{
}

public class WeaponDescriptor : ScriptableObject
{
    public Sprite icon, glowIcon;
}

public class WeaponIcon : MonoBehaviour
{
    /// <summary>The icon the HUD shows.</summary>
    public static Sprite shown;
    public WeaponDescriptor weaponDescriptor;

    public void UpdateIcon() => shown = weaponDescriptor ? weaponDescriptor.icon : null;
}

public class WeaponPos : MonoBehaviour
{
    private Vector3 defaultPos;

    private void Awake() => defaultPos = transform.localPosition;

    public void CheckPosition() => transform.localPosition = defaultPos;
}

public class GameStateManager
{
    public static GameStateManager Instance { get; } = new GameStateManager();
    public bool PlayerInputLocked;
}

public class InputActionState
{
    public bool IsPressed, WasPerformedThisFrame;
}

public class PlayerInput
{
    public InputActionState Fire1 = new InputActionState(), Fire2 = new InputActionState();
}

public class InputManager : MonoSingleton<InputManager>
{
    public PlayerInput InputSource = new PlayerInput();
}

public class CameraController : MonoSingleton<CameraController>
{
    public float shake;

    public void CameraShake(float amount) => shake += amount;
}

public class CameraFrustumTargeter : MonoSingleton<CameraFrustumTargeter>
{
    public Collider CurrentTarget;
    public bool IsAutoAimed;

    public Vector3 CurrentTargetAimPosition => CurrentTarget ? CurrentTarget.transform.position : Vector3.zero;
}

public class NewMovement : MonoSingleton<NewMovement>
{
}

public class DefaultReferenceManager : MonoSingleton<DefaultReferenceManager>
{
    public GameObject explosion, superExplosion, projectile;
}

public static class AudioSourceExtensions
{
    public static void SetPitch(this AudioSource source, float pitch)
    {
    }

    public static void Play(this AudioSource source, bool tracked) => source.Play();
}
