/*
 * Adds a burst-firing grenade launcher weapon, plus Harmony patches that change the game's own
 * classes while it is held. MglLauncher reads input each frame and does one of three things: fires
 * a burst of ballistic grenades on the primary input, lays a burst of rolling remote grenades on
 * the secondary input, or detonates the rolling grenades already out. Each burst shares one
 * MglBurstTracker, and every grenade carries its shot index so kills can be credited per shot. A
 * grenade marker publishes itself through a static field as it explodes, and the DeliverDamage
 * patch reads that field to award style points on a killing blow. The WalkingBob patch softens the
 * view bob only while this weapon is the current one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UltrakillMglMod
{
    /// <summary>
    /// Wraps WalkingBob.Update so the bob swing is shrunk while the launcher is equipped. The
    /// prefix temporarily rewrites the bob's private endpoints, and the postfix puts them back, so
    /// the component's stored state is unchanged between frames.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(WalkingBob), "Update")]
    public static class WalkingBobPatch
    {
        /// <summary>
        /// Carries data from Prefix to Postfix through Harmony's __state. It records the real
        /// endpoints and the position before Update, so the postfix can undo the prefix exactly.
        /// </summary>
        public struct BobState
        {
            public bool modified;
            public Vector3 origRight;
            public Vector3 origLeft;
            public Vector3 posBeforeUpdate;
        }

        /// <summary>
        /// Each of these lookups yields null if WalkingBob has no private instance field of that
        /// name. Prefix bails out when any of the three position fields is missing, and the target
        /// field is treated as optional.
        /// </summary>
        private static readonly System.Reflection.FieldInfo RightPosField = typeof(WalkingBob).GetField("rightPos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static readonly System.Reflection.FieldInfo LeftPosField = typeof(WalkingBob).GetField("leftPos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static readonly System.Reflection.FieldInfo OriginalPosField = typeof(WalkingBob).GetField("originalPos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static readonly System.Reflection.FieldInfo TargetField = typeof(WalkingBob).GetField("target", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        [HarmonyLib.HarmonyPrefix]
        public static void Prefix(WalkingBob __instance, out BobState __state)
        {
            // State starts unmodified, so every early return leaves Postfix with nothing to undo.
            __state = new BobState { modified = false };
            if (__instance == null || RightPosField == null || LeftPosField == null || OriginalPosField == null)
                return;

            bool isMglActive = MglPlugin.ActiveMglWeapon != null &&
                               MonoSingleton<GunControl>.Instance != null &&
                               MonoSingleton<GunControl>.Instance.currentWeapon == MglPlugin.ActiveMglWeapon;

            if (!isMglActive)
                return;

            // Reads the private fields before changing them so the postfix can restore the exact
            // originals.
            Vector3 original = (Vector3)OriginalPosField.GetValue(__instance);
            Vector3 right = (Vector3)RightPosField.GetValue(__instance);
            Vector3 left = (Vector3)LeftPosField.GetValue(__instance);

            __state.modified = true;
            __state.origRight = right;
            __state.origLeft = left;
            __state.posBeforeUpdate = __instance.transform.localPosition;

            // Pulls each endpoint toward the rest position, keeping 35% of its offset. Example:
            // original (0,0,0) and right (1,0,0) give newRight (0.35,0,0).
            float dampFactor = 0.35f;
            Vector3 newRight = original + ((right - original) * dampFactor);
            Vector3 newLeft = original + ((left - original) * dampFactor);

            RightPosField.SetValue(__instance, newRight);
            LeftPosField.SetValue(__instance, newLeft);

            // If Update is currently heading for one of the real endpoints, the target is switched
            // to the damped copy; otherwise Update would still travel the full distance. Unity's
            // Vector3 == compares approximately, so tiny float drift still matches.
            if (TargetField != null)
            {
                Vector3 target = (Vector3)TargetField.GetValue(__instance);
                if (target == right)
                    TargetField.SetValue(__instance, newRight);
                else if (target == left)
                    TargetField.SetValue(__instance, newLeft);
            }
        }

        [HarmonyLib.HarmonyPostfix]
        public static void Postfix(WalkingBob __instance, BobState __state)
        {
            // Runs only when the prefix actually changed the fields, so the bob of other weapons
            // is untouched.
            if (!__state.modified || __instance == null)
                return;

            float dampFactor = 0.35f;
            // Keeps 35% of the movement Update made this frame. Example: moving from (0,0,0) to
            // (0.2,0,0) ends at (0.07,0,0).
            Vector3 dampedVisual = Vector3.Lerp(__state.posBeforeUpdate, __instance.transform.localPosition, dampFactor);
            __instance.transform.localPosition = dampedVisual;

            // Restores the real endpoints so the next frame's prefix again damps from true values
            // instead of compounding 0.35 × 0.35.
            RightPosField.SetValue(__instance, __state.origRight);
            LeftPosField.SetValue(__instance, __state.origLeft);

            if (TargetField != null)
            {
                Vector3 currentTarget = (Vector3)TargetField.GetValue(__instance);
                Vector3 orig = (Vector3)OriginalPosField.GetValue(__instance);

                // Rebuilds the damped endpoints from the restored originals. If Update left the
                // target on one of them, it is mapped back to the matching real endpoint.
                Vector3 modifRight = orig + ((__state.origRight - orig) * dampFactor);
                Vector3 modifLeft = orig + ((__state.origLeft - orig) * dampFactor);

                if (currentTarget == modifRight)
                    TargetField.SetValue(__instance, __state.origRight);
                else if (currentTarget == modifLeft)
                    TargetField.SetValue(__instance, __state.origLeft);
            }
        }
    }

    /// <summary>
    /// Detects killing blows from this launcher by comparing the enemy's state before and after
    /// DeliverDamage runs.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(EnemyIdentifier), "DeliverDamage")]
    public static class EnemyDeliverDamagePatch
    {
        [HarmonyLib.HarmonyPrefix]
        public static void Prefix(EnemyIdentifier __instance, ref bool __state)
        {
            // True only if the enemy was alive going in. Together with the postfix's dead check,
            // this means only the hit that kills counts, and hits on already-dead bodies never
            // score.
            __state = __instance != null && !__instance.dead && __instance.health > 0f;
        }

        [HarmonyLib.HarmonyPostfix]
        public static void Postfix(EnemyIdentifier __instance, GameObject sourceWeapon, bool __state)
        {
            if (!__state)
                return;

            if (__instance == null || !__instance.dead)
                return;

            // Damage from any other weapon is ignored; the game passes the weapon that dealt the
            // damage in as sourceWeapon.
            if (MglPlugin.ActiveMglWeapon == null || sourceWeapon != MglPlugin.ActiveMglWeapon)
                return;

            // Only damage delivered while a grenade marker is registered here is credited to a
            // shot. Other damage from the launcher earns nothing. The marker registers itself as it
            // is destroyed, so the reference is checked, not Unity's null for a destroyed object.
            var g = MglGrenadeMarker.CurrentExplodingGrenade;
            if (ReferenceEquals(g, null))
                return;

            StyleHUD style = MonoSingleton<StyleHUD>.Instance;
            // Puppets get no style points, but their kill is still passed to the burst tracker
            // below. Example: an airborne-triggered grenade gives 120 points per kill, and a
            // normal one gives 45.
            if (style != null && !__instance.puppet)
            {
                if (g.triggeredFireworks)
                {
                    style.AddPoints(120, "mgl.fireworks", MglPlugin.ActiveMglWeapon, __instance, -1, "", "");
                }
                else
                {
                    style.AddPoints(45, "mgl.exploded", MglPlugin.ActiveMglWeapon, __instance, -1, "", "");
                }
            }

            if (g.burstTracker != null)
            {
                g.burstTracker.RegisterKill(g.shotIndex, __instance.GetInstanceID());
            }
        }
    }

    /// <summary>
    /// Counts how many shots of one burst scored kills, to grant a one-time bonus. FireBurst
    /// creates one tracker and shares it among all grenades of that burst.
    /// </summary>
    public class MglBurstTracker
    {
        private readonly HashSet<int> shotsWithKills = new HashSet<int>();
        private readonly HashSet<int> countedEnemyIds = new HashSet<int>();
        private bool bonusAwarded = false;

        /// <summary>
        /// An enemy already counted is ignored, so one enemy killed through two paths adds only
        /// once. Example: shots 0, 1 and 2 each killing one enemy reach three shots and award 250
        /// points. Shot 0 alone killing three enemies fills only one shot slot and awards nothing.
        /// </summary>
        public void RegisterKill(int shotIndex, int enemyInstanceId)
        {
            if (bonusAwarded || countedEnemyIds.Contains(enemyInstanceId))
                return;

            countedEnemyIds.Add(enemyInstanceId);
            shotsWithKills.Add(shotIndex);

            if (shotsWithKills.Count >= 3)
            {
                // The flag is set before the HUD check, so the bonus is spent even if no StyleHUD
                // exists at that moment.
                bonusAwarded = true;
                StyleHUD style = MonoSingleton<StyleHUD>.Instance;
                if (style != null && MglPlugin.ActiveMglWeapon != null)
                {
                    style.AddPoints(250, "mgl.godaim", MglPlugin.ActiveMglWeapon, null, -1, "", "");
                }
            }
        }
    }

    /// <summary>
    /// Tags a grenade with its burst and shot, upgrades its explosion when it directly hits an
    /// airborne enemy, and announces itself as the exploding grenade when destroyed.
    /// </summary>
    public class MglGrenadeMarker : MonoBehaviour
    {
        /// <summary>
        /// Read by EnemyDeliverDamagePatch to credit kills. It is written by OnDestroy here and by
        /// MglRemoteRollingGrenade.RemoteDetonate.
        /// </summary>
        public static MglGrenadeMarker CurrentExplodingGrenade;
        public static readonly List<MglGrenadeMarker> ActiveGrenades = new List<MglGrenadeMarker>();

        public MglBurstTracker burstTracker;
        public int shotIndex;
        public GameObject normalExplosion;
        public GameObject superExplosion;

        public bool triggeredFireworks = false;
        private bool hasDetonated = false;

        /// <summary>
        /// The Contains check prevents duplicate entries across repeated enable/disable cycles.
        /// </summary>
        private void OnEnable()
        {
            if (!ActiveGrenades.Contains(this))
                ActiveGrenades.Add(this);
        }

        private void OnDisable()
        {
            ActiveGrenades.Remove(this);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (hasDetonated || other == null) return;
            CheckAirborneDirectHit(other);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (hasDetonated || collision == null) return;
            CheckAirborneDirectHit(collision.collider);
        }

        /// <summary>
        /// Resolves the hit collider to an enemy, either through an EnemyIdentifierIdentifier on
        /// the collider or by searching its parents. Only live enemies with health left count.
        /// </summary>
        private void CheckAirborneDirectHit(Collider col)
        {
            if (col == null) return;
            EnemyIdentifierIdentifier eii = col.GetComponent<EnemyIdentifierIdentifier>();
            EnemyIdentifier enemy = eii != null ? eii.eid : col.GetComponentInParent<EnemyIdentifier>();

            if (enemy != null && !enemy.dead && enemy.health > 0f)
            {
                bool isAirborne = false;
                // An enemy counts as airborne when its ground check reports not on ground. With no
                // ground check, it counts when a gravity-using Rigidbody moves vertically faster
                // than 1.2 units per second, either up or down.
                if (enemy.gce != null && !enemy.gce.onGround)
                {
                    isAirborne = true;
                }
                else
                {
                    Rigidbody rb = enemy.GetComponent<Rigidbody>();
                    if (rb != null && rb.useGravity && Mathf.Abs(rb.velocity.y) > 1.2f)
                    {
                        isAirborne = true;
                    }
                }

                if (isAirborne)
                {
                    // Marks the shot as fireworks so its kills score 120 instead of 45, and swaps
                    // the Projectile's explosion for the super version when both exist.
                    triggeredFireworks = true;
                    Projectile proj = GetComponent<Projectile>();
                    if (proj != null && superExplosion != null)
                    {
                        proj.explosionEffect = superExplosion;
                    }
                }
            }
        }

        private void OnDestroy()
        {
            ActiveGrenades.Remove(this);
            // Only the first destruction publishes the marker. hasDetonated stays true afterwards,
            // so this grenade cannot publish itself twice.
            if (!hasDetonated)
            {
                hasDetonated = true;
                CurrentExplodingGrenade = this;
            }
        }
    }

    /// <summary>
    /// A grenade that bounces and rolls under real physics until RemoteDetonate is called. While
    /// any of these exist, the launcher's secondary input detonates them instead of firing.
    /// </summary>
    public class MglRemoteRollingGrenade : MonoBehaviour
    {
        public static readonly List<MglRemoteRollingGrenade> ActiveRemoteGrenades = new List<MglRemoteRollingGrenade>();

        public Vector3 initialVelocity;
        public GameObject normalExplosion;
        public GameObject superExplosion;
        public MglBurstTracker burstTracker;
        public int shotIndex;
        /// <summary>
        /// Scales explosion damage, enemy damage multiplier, and nothing else. FireSingleGrenade
        /// sets it to 1.4 explicitly.
        /// </summary>
        public float explosionDamageMultiplier = 1.4f;

        private Rigidbody rb;
        private bool hasTouchedGround = false;
        private bool hasDetonated = false;
        private float lifeTimer = 0f;
        // The materials made in Start belong to this grenade alone and are destroyed with it.
        private readonly List<PhysicMaterial> ownMaterials = new List<PhysicMaterial>();

        private void OnEnable()
        {
            if (!ActiveRemoteGrenades.Contains(this))
                ActiveRemoteGrenades.Add(this);
        }

        private void OnDisable()
        {
            ActiveRemoteGrenades.Remove(this);
        }

        private void Start()
        {
            // Player colliders are collected so every grenade collider can ignore them; this stops
            // the player from bumping or standing on their own grenades.
            NewMovement player = MonoSingleton<NewMovement>.Instance;
            Collider[] playerColliders = player != null ? player.GetComponentsInChildren<Collider>(true) : null;

            Collider[] grenadeColliders = GetComponentsInChildren<Collider>(true);
            foreach (Collider col in grenadeColliders)
            {
                // Colliders are made solid so the grenade bounces off geometry instead of passing
                // through as a trigger.
                col.isTrigger = false;

                // A separate material per collider: low friction so the grenade keeps rolling, and
                // high bounce. The Minimum and Maximum combine modes let these values win over the
                // surface's own.
                PhysicMaterial mat = new PhysicMaterial("MglGrenadeMat");
                mat.bounciness = 0.55f;
                mat.dynamicFriction = 0.08f;
                mat.staticFriction = 0.1f;
                mat.frictionCombine = PhysicMaterialCombine.Minimum;
                mat.bounceCombine = PhysicMaterialCombine.Maximum;
                col.material = mat;
                ownMaterials.Add(mat);

                if (playerColliders != null)
                {
                    foreach (Collider pCol in playerColliders)
                    {
                        if (pCol != null)
                            Physics.IgnoreCollision(col, pCol, true);
                    }
                }
            }

            rb = GetComponent<Rigidbody>();
            if (rb == null)
                rb = gameObject.AddComponent<Rigidbody>();

            rb.isKinematic = false;
            rb.useGravity = true;
            rb.drag = 0.08f;
            rb.angularDrag = 0.25f;
            // Continuous dynamic detection keeps the fast launch (about 80 units per second) from
            // tunnelling through thin walls.
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            rb.velocity = initialVelocity;
        }

        private void FixedUpdate()
        {
            if (hasDetonated || rb == null) return;
            lifeTimer += Time.fixedDeltaTime;

            // After the first ground contact, horizontal speed bleeds off linearly and vertical
            // speed is left to gravity. Example: with a 0.02 s step, each step removes 0.028 units
            // per second. Below 0.25 units per second the horizontal motion is zeroed outright.
            if (hasTouchedGround)
            {
                Vector3 horizontalVel = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
                if (horizontalVel.magnitude > 0.25f)
                {
                    Vector3 reduced = Vector3.MoveTowards(horizontalVel, Vector3.zero, Time.fixedDeltaTime * 1.4f);
                    rb.velocity = new Vector3(reduced.x, rb.velocity.y, reduced.z);
                }
                else
                {
                    rb.velocity = new Vector3(0f, rb.velocity.y, 0f);
                }
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (hasDetonated || collision == null) return;
            // Collisions in the first 0.06 s are ignored, so contact right at the spawn point does
            // not count as landing.
            if (lifeTimer < 0.06f) return;

            if (!hasTouchedGround)
            {
                // The first real contact raises drag from 0.08 to 1.45 and angular drag from 0.25
                // to 2.2, so the grenade settles instead of bouncing on.
                hasTouchedGround = true;
                if (rb != null)
                {
                    rb.drag = 1.45f;
                    rb.angularDrag = 2.2f;
                }
            }
        }

        public void RemoteDetonate()
        {
            // The flag makes detonation one-shot. The grenade leaves the active list at once, so
            // the launcher stops treating it as pending.
            if (hasDetonated) return;
            hasDetonated = true;
            ActiveRemoteGrenades.Remove(this);

            bool targetAirborne = false;
            GameObject chosenExplosion = normalExplosion;

            // Upgrades to the super explosion if any live enemy within 5 units is off the ground
            // by its ground check. Unlike the marker's direct-hit test, there is no Rigidbody
            // fallback here.
            Collider[] nearbyColliders = Physics.OverlapSphere(transform.position, 5f);
            foreach (var col in nearbyColliders)
            {
                if (col == null) continue;
                EnemyIdentifierIdentifier eii = col.GetComponent<EnemyIdentifierIdentifier>();
                EnemyIdentifier enemy = eii != null ? eii.eid : col.GetComponentInParent<EnemyIdentifier>();

                if (enemy != null && !enemy.dead && enemy.health > 0f && enemy.gce != null && !enemy.gce.onGround)
                {
                    targetAirborne = true;
                    if (superExplosion != null) chosenExplosion = superExplosion;
                    break;
                }
            }

            // A marker is attached to carry this grenade's burst tracker, shot index and fireworks
            // flag into the damage patch.
            MglGrenadeMarker marker = gameObject.AddComponent<MglGrenadeMarker>();
            marker.burstTracker = burstTracker;
            marker.shotIndex = shotIndex;
            marker.triggeredFireworks = targetAirborne;
            // The marker is published as the current exploding grenade for the span of the
            // explosion's Instantiate call and cleared right after.
            MglGrenadeMarker.CurrentExplodingGrenade = marker;

            if (chosenExplosion != null)
            {
                // Every Explosion under the spawned effect is credited to the launcher and
                // strengthened. Example: damage 10 becomes RoundToInt(14) = 14; the reach grows by
                // 25% and the expansion speed by 15%.
                GameObject exp = Object.Instantiate(chosenExplosion, transform.position, Quaternion.identity);
                foreach (Explosion ex in exp.GetComponentsInChildren<Explosion>(true))
                {
                    ex.sourceWeapon = MglPlugin.ActiveMglWeapon;
                    ex.damage = Mathf.RoundToInt(ex.damage * explosionDamageMultiplier);
                    ex.enemyDamageMultiplier *= explosionDamageMultiplier;
                    ex.maxSize *= 1.25f;
                    ex.speed *= 1.15f;
                }
            }

            MglGrenadeMarker.CurrentExplodingGrenade = null;
            Object.Destroy(gameObject);
        }

        private void OnDestroy()
        {
            ActiveRemoteGrenades.Remove(this);
            foreach (PhysicMaterial mat in ownMaterials)
                Object.Destroy(mat);
        }
    }

    /// <summary>
    /// The held weapon itself. It animates the viewmodel (equip ease and recoil), handles fire
    /// input, and spawns grenades in timed bursts through coroutines.
    /// </summary>
    public class MglLauncher : MonoBehaviour
    {
        public Vector3 baseLocalPos = new Vector3(0.15f, -0.145f, 0.08f);
        public Vector3 baseLocalRot = new Vector3(-1.5f, -3.5f, 0f);
        public int burstCount = 3;
        public float timeBetweenShots = 0.13f;
        public float burstCooldown = 0.85f;
        public float launchSpeed = 80f;
        public float upwardArc = 4.5f;
        public float grenadeDamage = 13.5f;

        public Transform shootPoint;
        public GameObject muzzleFlash;
        public AudioSource aud;
        public Animator anim;
        public Transform visualTransform;

        private bool isFiring = false;
        private float cooldownTimer = 0f;
        private Vector3 currentRecoilPos = Vector3.zero;
        private Vector3 currentRecoilRot = Vector3.zero;
        /// <summary>
        /// Runs 0 to 1 over about 0.22 s after each enable, driving the raise-into-view animation
        /// in Update.
        /// </summary>
        private float equipProgress = 1f;

        private void OnEnable()
        {
            isFiring = false;
            currentRecoilPos = Vector3.zero;
            currentRecoilRot = Vector3.zero;
            equipProgress = 0f;
            // Resets firing and recoil state and restarts the equip ease. The cached prefabs are
            // warmed if missing, so a burst can fire on the first frame.
            MglPlugin.DisableWorldIndicators(gameObject);

            if (MglPlugin.CachedGrenadePrefab == null || MglPlugin.CachedExplosionPrefab == null)
            {
                MglPlugin.WarmupPrefabs(MonoSingleton<GunControl>.Instance);
            }

            WeaponIcon icon = GetComponentInChildren<WeaponIcon>(true);
            if (icon != null) icon.UpdateIcon();

            WeaponPos wp = GetComponent<WeaponPos>();
            if (wp != null) wp.CheckPosition();

            if (anim != null) anim.Play("Equip", -1, 0f);
        }

        private void OnDisable()
        {
            isFiring = false;
            // Stopping the coroutines ends any burst or staggered detonation in progress, and
            // isFiring is reset so the weapon is not left locked when re-enabled.
            StopAllCoroutines();
        }

        private void Update()
        {
            if (cooldownTimer > 0f) cooldownTimer = Mathf.MoveTowards(cooldownTimer, 0f, Time.deltaTime);

            if (equipProgress < 1f)
            {
                equipProgress = Mathf.MoveTowards(equipProgress, 1f, Time.deltaTime / 0.22f);
            }

            // Recoil added per shot decays toward zero at a rate of 16 per second, and it is added
            // on top of the base pose and the equip offset.
            currentRecoilPos = Vector3.Lerp(currentRecoilPos, Vector3.zero, Time.deltaTime * 16f);
            currentRecoilRot = Vector3.Lerp(currentRecoilRot, Vector3.zero, Time.deltaTime * 16f);

            if (visualTransform != null)
            {
                // A cubic ease-out. Example: at equipProgress 0.5, ease = 1 − 0.5³ = 0.875, so the
                // weapon has already risen 87.5% of the way from 0.35 below and 35° tilted.
                float easeProgress = 1f - Mathf.Pow(1f - equipProgress, 3f);
                Vector3 easeOffsetPos = Vector3.Lerp(new Vector3(0f, -0.35f, -0.15f), Vector3.zero, easeProgress);
                Vector3 easeOffsetRot = Vector3.Lerp(new Vector3(35f, 0f, 0f), Vector3.zero, easeProgress);

                visualTransform.localPosition = baseLocalPos + easeOffsetPos + currentRecoilPos;
                visualTransform.localRotation = Quaternion.Euler(baseLocalRot + easeOffsetRot + currentRecoilRot);
            }

            if (MonoSingleton<GunControl>.Instance != null && MonoSingleton<GunControl>.Instance.activated && !GameStateManager.Instance.PlayerInputLocked)
            {
                // Destroyed grenades compare equal to null under Unity's rules and are purged
                // first, so the count reflects grenades that still exist.
                MglRemoteRollingGrenade.ActiveRemoteGrenades.RemoveAll(g => g == null);
                bool hasActiveGrenades = MglRemoteRollingGrenade.ActiveRemoteGrenades.Count > 0;

                // The secondary input is context-sensitive. With remote grenades out it detonates
                // them, ignoring cooldown; otherwise it fires a remote burst once the cooldown has
                // run out.
                if (MonoSingleton<InputManager>.Instance.InputSource.Fire2.WasPerformedThisFrame && !isFiring)
                {
                    if (hasActiveGrenades)
                    {
                        StartCoroutine(DetonateStaggered());
                    }
                    else if (cooldownTimer <= 0f)
                    {
                        if (MglPlugin.CachedGrenadePrefab == null) MglPlugin.WarmupPrefabs(null);
                        if (MglPlugin.CachedGrenadePrefab != null) StartCoroutine(FireBurst(true));
                    }
                }

                // Holding the primary input auto-repeats bursts, but only when no remote grenades
                // are out, no burst is running and the cooldown is finished.
                if (!hasActiveGrenades && !isFiring && cooldownTimer <= 0f && MonoSingleton<InputManager>.Instance.InputSource.Fire1.IsPressed)
                {
                    if (MglPlugin.CachedGrenadePrefab == null) MglPlugin.WarmupPrefabs(null);
                    if (MglPlugin.CachedGrenadePrefab != null) StartCoroutine(FireBurst(false));
                }
            }
        }

        private IEnumerator DetonateStaggered()
        {
            if (aud != null)
            {
                aud.SetPitch(1.45f);
                aud.Play(true);
            }
            currentRecoilPos += new Vector3(0f, 0.025f, -0.02f);
            currentRecoilRot += new Vector3(-4f, 0f, 0f);

            // The list is copied because RemoteDetonate removes each grenade from the live list
            // while it is iterated. Grenades detonate 0.045 s apart, with no wait after the last.
            List<MglRemoteRollingGrenade> snapshot = MglRemoteRollingGrenade.ActiveRemoteGrenades.ToList();
            for (int i = 0; i < snapshot.Count; i++)
            {
                if (snapshot[i] != null)
                {
                    snapshot[i].RemoteDetonate();
                    if (i < snapshot.Count - 1)
                    {
                        yield return new WaitForSeconds(0.045f);
                    }
                }
            }
        }

        private IEnumerator FireBurst(bool remoteMode)
        {
            // isFiring blocks new bursts while this coroutine yields between shots. Example with
            // defaults: three shots at 0 s, 0.13 s and 0.26 s, and the 0.85 s cooldown starts only
            // after the last shot.
            isFiring = true;
            // One tracker per burst, so the three-shot kill bonus can only combine grenades fired
            // together.
            MglBurstTracker tracker = new MglBurstTracker();

            for (int i = 0; i < burstCount; i++)
            {
                FireSingleGrenade(tracker, i, remoteMode);
                if (i < burstCount - 1)
                    yield return new WaitForSeconds(timeBetweenShots);
            }

            cooldownTimer = burstCooldown;
            isFiring = false;
        }

        private void FireSingleGrenade(MglBurstTracker tracker, int shotIndex, bool remoteMode)
        {
            CameraController cam = MonoSingleton<CameraController>.Instance;

            if (aud != null)
            {
                aud.SetPitch(UnityEngine.Random.Range(0.95f, 1.1f));
                aud.Play(true);
            }

            if (anim != null) anim.Play("Fire", -1, 0f);

            currentRecoilPos += new Vector3(0f, 0.015f, -0.07f);
            currentRecoilRot += new Vector3(-6.5f, 0f, 0f);

            // Spawns one unit in front of the camera, facing where it looks. If auto-aim has a
            // target, the grenade is turned toward the target's aim point instead.
            Vector3 spawnPos = cam.transform.position + cam.transform.forward * 1.0f;
            GameObject grenade = UnityEngine.Object.Instantiate(MglPlugin.CachedGrenadePrefab, spawnPos, cam.transform.rotation);
            grenade.SetActive(true);
            
            if (MonoSingleton<CameraFrustumTargeter>.Instance != null)
            {
                if (MonoSingleton<CameraFrustumTargeter>.Instance.CurrentTarget && MonoSingleton<CameraFrustumTargeter>.Instance.IsAutoAimed)
                {
                    grenade.transform.LookAt(MonoSingleton<CameraFrustumTargeter>.Instance.CurrentTargetAimPosition);
                }
            }

            // Launch velocity is taken from the grenade's facing after any auto-aim turn, plus a
            // fixed upward lift. Example: 80 forward plus 4.5 up.
            Vector3 dir = grenade.transform.forward * launchSpeed + Vector3.up * upwardArc;
            grenade.transform.localScale *= 1.8f;

            if (remoteMode)
            {
                Projectile proj = grenade.GetComponent<Projectile>();
                if (proj != null)
                {
                    // The Projectile is removed immediately rather than at frame end, so it cannot
                    // run its own movement or hit logic on this rolling grenade.
                    UnityEngine.Object.DestroyImmediate(proj);
                }
                
                MglRemoteRollingGrenade rolling = grenade.AddComponent<MglRemoteRollingGrenade>();
                rolling.initialVelocity = dir;
                rolling.normalExplosion = MglPlugin.CachedExplosionPrefab;
                rolling.superExplosion = MglPlugin.CachedSuperExplosionPrefab;
                rolling.burstTracker = tracker;
                rolling.shotIndex = shotIndex;
                rolling.explosionDamageMultiplier = 1.4f;
            }
            else
            {
                Projectile proj = grenade.GetComponent<Projectile>();
                if (proj != null)
                {
                    proj.sourceWeapon = MonoSingleton<GunControl>.Instance.currentWeapon;
                    proj.playerBullet = true;
                    proj.friendly = true;
                    proj.boosted = false;
                    proj.weaponType = "";
                    proj.bulletType = "mgl_grenade";
                    proj.damage = grenadeDamage;
                    // Speed is zero so the Projectile does not move the grenade;
                    // MglBallisticGrenade drives its flight instead, while the Projectile still
                    // handles hits and the explosion.
                    proj.speed = 0f;
                    proj.ignoreExplosions = true;
                    proj.undeflectable = true;
                    proj.breakable = false;
                    proj.precheckForCollisions = true;

                    if (MglPlugin.CachedExplosionPrefab != null)
                        proj.explosionEffect = MglPlugin.CachedExplosionPrefab;
                }

                MglGrenadeMarker marker = grenade.AddComponent<MglGrenadeMarker>();
                marker.burstTracker = tracker;
                marker.shotIndex = shotIndex;
                marker.normalExplosion = MglPlugin.CachedExplosionPrefab;
                marker.superExplosion = MglPlugin.CachedSuperExplosionPrefab;

                MglBallisticGrenade ballistic = grenade.AddComponent<MglBallisticGrenade>();
                ballistic.velocity = dir;
            }

            cam.CameraShake(0.5f);
        }
    }

    /// <summary>
    /// Moves a grenade along a gravity arc by integrating velocity itself each physics step, with
    /// the Rigidbody's own gravity switched off.
    /// </summary>
    public class MglBallisticGrenade : MonoBehaviour
    {
        public Vector3 velocity;
        private Rigidbody rb;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.useGravity = false;
                rb.velocity = velocity;
            }
        }

        private void FixedUpdate()
        {
            if (rb == null) return;
            // Explicit Euler integration: gravity is added to the stored velocity, which then
            // overwrites the Rigidbody's velocity. Forces from collisions are therefore replaced
            // the following step.
            velocity += Physics.gravity * Time.fixedDeltaTime;
            rb.velocity = velocity;
            
            // The grenade is turned to face its direction of travel, skipped near zero speed where
            // the direction is undefined.
            if (velocity.sqrMagnitude > 0.01f)
                transform.rotation = Quaternion.LookRotation(velocity.normalized);
        }
    }
}
