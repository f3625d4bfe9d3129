/*
 * Adds an extra grenade-launcher weapon to the game's gun controller by cloning an existing
 * weapon, removing its weapon scripts, attaching an MglLauncher component and optionally swapping
 * in a model and HUD icon loaded from files beside the plugin. Awake loads those assets, hooks
 * scene loads and installs the Harmony patches, and Update toggles the weapon on the T key. Static
 * fields hold the clone, the equipped flag, the weapon to return to and cached projectile and
 * explosion prefabs that other code reads. Patches on the gun controller rebuild the clone on
 * start and on weapon reset, keep it selected each frame while equipped, and supply display text
 * for three style ids.
 */
using System;
using System.IO;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using HarmonyLib;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace UltrakillMglMod
{
    /// <summary>
    /// The same id string is given to the Harmony instance in Awake, so UnpatchSelf in OnDestroy
    /// removes only the patches made under this id.
    /// </summary>
    [BepInPlugin("com.custom.ultrakill.mgl", "MGL Grenade Launcher", "0.6.4")]
    public class MglPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Stays null when the bundle file or asset is missing, and then the clone keeps the cloned
        /// weapon's own renderers.
        /// </summary>
        public static GameObject MglModelPrefab;
        public static Sprite MglCustomIcon;
        /// <summary>
        /// The cloned weapon object, or null until created; scene loads and weapon resets clear it
        /// so the next toggle or create builds a fresh one.
        /// </summary>
        public static GameObject ActiveMglWeapon;
        /// <summary>
        /// The weapon that unequipping returns to; only a real non-MGL weapon is ever stored here.
        /// </summary>
        public static GameObject PreviousWeaponBeforeMgl;
        /// <summary>
        /// Together with gc.currentWeapon this decides which way ToggleMglWeapon goes, and the
        /// GunControl.Update postfix clears it when the game selects another weapon.
        /// </summary>
        public static bool IsMglEquipped = false;

        /// <summary>
        /// Scene loads leave these set, so WarmupPrefabs fills only the ones still null, while the
        /// Shotgun.Start patch overwrites them every time a shotgun starts.
        /// </summary>
        public static GameObject CachedGrenadePrefab;
        public static GameObject CachedExplosionPrefab;
        public static GameObject CachedSuperExplosionPrefab;

        private Harmony harmony;

        private void Awake()
        {
            // Info.Location is the path of the plugin assembly, so the bundle and icon are looked
            // up in the same folder.
            string pluginFolder = Path.GetDirectoryName(Info.Location);
            string bundlePath = Path.Combine(pluginFolder, "mgl_bundle");
            
            if (File.Exists(bundlePath))
            {
                // A failed load returns null and the model prefab simply stays unset.
                AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);
                if (bundle != null)
                {
                    MglModelPrefab = bundle.LoadAsset<GameObject>("MGL_Prefab");
                }
            }

            string iconPath = Path.Combine(pluginFolder, "mgl_icon.png");
            if (File.Exists(iconPath))
            {
                byte[] iconData = File.ReadAllBytes(iconPath);
                // The 2x2 size is only a placeholder; LoadImage resizes the texture to the PNG's
                // real dimensions.
                Texture2D iconTex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (ImageConversion.LoadImage(iconTex, iconData))
                {
                    // Point filtering keeps the icon pixels sharp instead of blurred when scaled.
                    iconTex.filterMode = FilterMode.Point;
                    // The sprite covers the whole texture, pivots at its centre and uses 100
                    // pixels per unit.
                    MglCustomIcon = Sprite.Create(iconTex, new Rect(0, 0, iconTex.width, iconTex.height), new Vector2(0.5f, 0.5f), 100f);
                }
            }

            SceneManager.sceneLoaded += OnSceneLoaded;
            
            harmony = new Harmony("com.custom.ultrakill.mgl");
            harmony.PatchAll();

            Logger.LogInfo("MGL Mod v0.6.4 loaded!");
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            if (harmony != null) harmony.UnpatchSelf();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // The clone and weapon references belong to the old scene's controller, so they are
            // dropped rather than reused.
            ActiveMglWeapon = null;
            PreviousWeaponBeforeMgl = null;
            IsMglEquipped = false;
            
            // The registries of other classes are emptied here so they do not carry objects from
            // the previous scene.
            MglGrenadeMarker.ActiveGrenades.Clear();
            MglGrenadeMarker.CurrentExplodingGrenade = null;
            MglRemoteRollingGrenade.ActiveRemoteGrenades.Clear();
            
            // Called without an argument, so it uses the GunControl singleton, which may not exist
            // yet; then only the DefaultReferenceManager fallbacks can fill the caches.
            WarmupPrefabs();
        }

        /// <summary>
        /// Fills each still-null cache in order of preference: a shotgun's bullet and explosion, a
        /// rocket's super explosion, then the DefaultReferenceManager's explosions, and finally a
        /// generated yellow-ball template built from its projectile.
        /// </summary>
        public static void WarmupPrefabs(GunControl gc = null)
        {
            if (gc == null) gc = MonoSingleton<GunControl>.Instance;
            if (gc != null && gc.allWeapons != null)
            {
                foreach (var w in gc.allWeapons)
                {
                    if (w == null) continue;
                    
                    // The shotgun search continues while either the grenade or the explosion is
                    // missing, so a later shotgun can replace a grenade already found when the
                    // explosion was still null.
                    if (CachedGrenadePrefab == null || CachedExplosionPrefab == null)
                    {
                        // Passing true includes inactive children, since most weapons in
                        // allWeapons are switched off at any moment.
                        Shotgun sg = w.GetComponentInChildren<Shotgun>(true);
                        if (sg != null && sg.bullet != null)
                        {
                            CachedGrenadePrefab = sg.bullet;
                            if (sg.explosion != null) CachedExplosionPrefab = sg.explosion;
                        }
                    }

                    if (CachedSuperExplosionPrefab == null)
                    {
                        RocketLauncher rl = w.GetComponentInChildren<RocketLauncher>(true);
                        if (rl != null && rl.rocket != null)
                        {
                            // The super explosion is read from the Grenade component on the rocket
                            // launcher's projectile prefab.
                            Grenade g = rl.rocket.GetComponent<Grenade>();
                            if (g != null && g.superExplosion != null)
                            {
                                CachedSuperExplosionPrefab = g.superExplosion;
                            }
                        }
                    }
                }
            }

            if (MonoSingleton<DefaultReferenceManager>.Instance != null)
            {
                if (CachedExplosionPrefab == null && MonoSingleton<DefaultReferenceManager>.Instance.explosion != null)
                    CachedExplosionPrefab = MonoSingleton<DefaultReferenceManager>.Instance.explosion;
                if (CachedSuperExplosionPrefab == null && MonoSingleton<DefaultReferenceManager>.Instance.superExplosion != null)
                    CachedSuperExplosionPrefab = MonoSingleton<DefaultReferenceManager>.Instance.superExplosion;
            }

            // Last resort, reached only when no shotgun bullet was found anywhere.
            if (CachedGrenadePrefab == null && MonoSingleton<DefaultReferenceManager>.Instance != null && MonoSingleton<DefaultReferenceManager>.Instance.projectile != null)
            {
                CachedGrenadePrefab = CreateStandaloneYellowBallTemplate(MonoSingleton<DefaultReferenceManager>.Instance.projectile);
            }
        }

        /// <summary>
        /// Clones the base projectile, hides every original renderer, particle system, trail and
        /// light, and adds a yellow sphere as the only visible part.
        /// </summary>
        private static GameObject CreateStandaloneYellowBallTemplate(GameObject baseProjectile)
        {
            GameObject template = UnityEngine.Object.Instantiate(baseProjectile);
            template.name = "MGL_YellowGrenade_Template";
            // Kept inactive so its scripts never run; Instantiate copies that state, so objects
            // cloned from it also start inactive.
            template.SetActive(false);
            // Persists across scene loads because the cache it is stored in is not reset on scene
            // change.
            UnityEngine.Object.DontDestroyOnLoad(template);

            Renderer[] renderers = template.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in renderers) r.enabled = false;

            ParticleSystem[] particles = template.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in particles)
            {
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                ps.gameObject.SetActive(false);
            }

            TrailRenderer[] trails = template.GetComponentsInChildren<TrailRenderer>(true);
            foreach (TrailRenderer tr in trails) tr.enabled = false;

            Light[] lights = template.GetComponentsInChildren<Light>(true);
            foreach (Light l in lights) l.enabled = false;

            GameObject ballMesh = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            ballMesh.name = "YellowBallMesh";
            ballMesh.transform.SetParent(template.transform, false);
            ballMesh.transform.localPosition = Vector3.zero;
            // The sphere is 0.35 of the projectile's size, centred on it.
            ballMesh.transform.localScale = Vector3.one * 0.35f;

            Collider col = ballMesh.GetComponent<Collider>();
            // DestroyImmediate removes the primitive's collider at once, so clones of the template
            // only carry the original projectile's colliders.
            if (col != null) UnityEngine.Object.DestroyImmediate(col);

            Renderer ballRenderer = ballMesh.GetComponent<Renderer>();
            if (ballRenderer != null)
            {
                Shader shader = Shader.Find("ULTRAKILL/Standard");
                // If the shader is not found, the primitive keeps its default shader but still
                // gets the yellow colour.
                if (shader != null) ballRenderer.material.shader = shader;
                ballRenderer.material.color = new Color(1f, 0.88f, 0.1f, 1f);
            }

            return template;
        }

        private void Update()
        {
            // No toggling while the controller is missing, deactivated or player input is locked.
            if (MonoSingleton<GunControl>.Instance == null) return;
            if (!MonoSingleton<GunControl>.Instance.activated) return;
            if (GameStateManager.Instance != null && GameStateManager.Instance.PlayerInputLocked) return;

            bool tPressed = Input.GetKeyDown(KeyCode.T);
            // The key is read through both the legacy Input class and the Input System keyboard;
            // the second check runs only when the first saw no press.
            if (!tPressed && UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.tKey.wasPressedThisFrame)
            {
                tPressed = true;
            }

            if (tPressed)
            {
                ToggleMglWeapon();
            }
        }

        /// <summary>
        /// Creates the clone on first use, then equips it if it is not the current equipped weapon,
        /// or otherwise unequips it and restores the previous weapon.
        /// </summary>
        public static void ToggleMglWeapon()
        {
            GunControl gc = MonoSingleton<GunControl>.Instance;
            if (gc == null) return;

            if (ActiveMglWeapon == null)
            {
                CreateMglWeapon(gc);
            }
            // Creation fails when no template weapon exists, and then the toggle does nothing.
            if (ActiveMglWeapon == null) return;

            if (IsMglEquipped && gc.currentWeapon == ActiveMglWeapon)
            {
                IsMglEquipped = false;
                ActiveMglWeapon.SetActive(false);

                GameObject prevWeapon = PreviousWeaponBeforeMgl;
                // With no stored weapon, it falls back to the first non-null weapon in allWeapons
                // that is not the clone.
                if (prevWeapon == null || prevWeapon == ActiveMglWeapon)
                {
                    prevWeapon = gc.allWeapons.FirstOrDefault(w => w != null && w != ActiveMglWeapon);
                }

                DeactivateAllWeapons(gc);
                
                if (prevWeapon != null)
                {
                    // The slot comes from slotDict, or 1 if unknown; for example a weapon mapped
                    // to 3 at position 2 of slot3 gives SwitchWeapon(3, 2, ...), and a weapon
                    // missing from its list uses index 0.
                    int targetSlot = (gc.slotDict != null && gc.slotDict.ContainsKey(prevWeapon)) ? gc.slotDict[prevWeapon] : 1;
                    List<GameObject> list = GetSlotList(gc, targetSlot);
                    int index = (list != null) ? list.IndexOf(prevWeapon) : 0;
                    if (index < 0) index = 0;

                    gc.SwitchWeapon(targetSlot, index, false, false, false);
                    
                    // The weapon is activated and set as current explicitly after SwitchWeapon,
                    // since all weapons were deactivated just before.
                    prevWeapon.SetActive(true);
                    gc.currentWeapon = prevWeapon;

                    WeaponIcon icon = prevWeapon.GetComponentInChildren<WeaponIcon>(true);
                    if (icon != null) icon.UpdateIcon();
                }
            }
            else
            {
                // Re-equipping while the clone is already current leaves the stored weapon
                // unchanged, so the clone never overwrites it.
                if (gc.currentWeapon != null && gc.currentWeapon != ActiveMglWeapon)
                {
                    PreviousWeaponBeforeMgl = gc.currentWeapon;
                }

                // Everything is switched off first so only the clone stays visible and active.
                DeactivateAllWeapons(gc);

                IsMglEquipped = true;
                gc.currentWeapon = ActiveMglWeapon;
                ActiveMglWeapon.SetActive(true);

                WeaponIcon icon = ActiveMglWeapon.GetComponentInChildren<WeaponIcon>(true);
                if (icon != null) icon.UpdateIcon();
            }
        }

        /// <summary>
        /// Turns off every active weapon in allWeapons and then the clone, which is checked
        /// separately in case it is not in that list.
        /// </summary>
        private static void DeactivateAllWeapons(GunControl gc)
        {
            if (gc == null || gc.allWeapons == null) return;
            foreach (GameObject w in gc.allWeapons)
            {
                if (w != null && w.activeSelf)
                {
                    w.SetActive(false);
                }
            }
            if (ActiveMglWeapon != null && ActiveMglWeapon.activeSelf)
            {
                ActiveMglWeapon.SetActive(false);
            }
        }

        /// <summary>
        /// Maps slot numbers 1 to 5 onto the controller's lists; any other number falls back to
        /// slot1.
        /// </summary>
        private static List<GameObject> GetSlotList(GunControl gc, int slotNumber)
        {
            if (gc == null) return null;
            switch (slotNumber)
            {
                case 1: return gc.slot1;
                case 2: return gc.slot2;
                case 3: return gc.slot3;
                case 4: return gc.slot4;
                case 5: return gc.slot5;
                default: return gc.slot1;
            }
        }

        /// <summary>
        /// Prefers a slot5 rocket launcher with variation 2, then any rocket launcher in slot5,
        /// then the first weapon in allWeapons without an MglLauncher, so an existing clone is
        /// never used as the template.
        /// </summary>
        private static GameObject FindAnyTemplateWeapon(GunControl gc)
        {
            if (gc == null) return null;
            
            if (gc.slot5 != null)
            {
                GameObject normalRocket = gc.slot5.FirstOrDefault(w => {
                    if (w == null) return false;
                    RocketLauncher rl = w.GetComponent<RocketLauncher>();
                    return rl != null && rl.variation == 2;
                });
                if (normalRocket != null) return normalRocket;

                GameObject anyRocket = gc.slot5.FirstOrDefault(w => w != null && w.GetComponent<RocketLauncher>() != null);
                if (anyRocket != null) return anyRocket;
            }
            
            if (gc.allWeapons != null)
            {
                return gc.allWeapons.FirstOrDefault(w => w != null && w.GetComponent<MglLauncher>() == null);
            }
            return null;
        }

        public static GameObject CreateMglWeapon(GunControl gc)
        {
            if (gc == null) return null;
            // Warmup runs first so the prefab caches are filled even when the clone already
            // exists.
            WarmupPrefabs(gc);

            if (ActiveMglWeapon != null)
            {
                // An existing clone is only kept out of slot5 and returned, so repeated calls from
                // patches and toggles do not make duplicates.
                if (gc.slot5 != null && gc.slot5.Contains(ActiveMglWeapon)) gc.slot5.Remove(ActiveMglWeapon);
                return ActiveMglWeapon;
            }

            GameObject template = FindAnyTemplateWeapon(gc);
            if (template == null) return null;

            bool wasActive = template.activeSelf;
            // The template is switched off during Instantiate so the clone is created inactive and
            // its copied weapon scripts never get a chance to run; the template's own state is
            // restored right after.
            if (wasActive) template.SetActive(false);

            // Parenting the clone next to the template puts it in the same weapon hierarchy and
            // camera space.
            GameObject mglObj = UnityEngine.Object.Instantiate(template, template.transform.parent);
            mglObj.name = "Rocket Launcher MGL";
            mglObj.SetActive(false);

            if (wasActive) template.SetActive(true);

            // Shoot point and muzzle flash are read before StripClonedWeaponScripts destroys the
            // RocketLauncher that holds them; Instantiate remaps those references to the clone's
            // own children.
            RocketLauncher originalRl = mglObj.GetComponent<RocketLauncher>();
            Transform origShootPoint = originalRl != null ? originalRl.shootPoint : mglObj.transform;
            GameObject origMuzzleFlash = originalRl != null ? originalRl.muzzleFlash : null;

            if (originalRl != null)
            {
                DisableNapalmVisuals(originalRl, mglObj);
            }

            StripClonedWeaponScripts(mglObj);

            MglLauncher mgl = mglObj.AddComponent<MglLauncher>();
            mgl.shootPoint = origShootPoint;
            mgl.muzzleFlash = origMuzzleFlash;

            mgl.aud = mglObj.GetComponent<AudioSource>();
            mgl.anim = mglObj.GetComponent<Animator>();

            // Runs after MglLauncher is added because it reads that component's base pose and may
            // replace its shoot point.
            if (MglModelPrefab != null)
            {
                ApplyCustomModel(mglObj, mgl);
            }

            if (MglCustomIcon != null)
            {
                ApplyCustomHudIcon(mglObj);
            }

            // Keeps the clone out of slot5 so normal slot selection does not reach it, while
            // allWeapons and slotDict (under slot number 4) still include it.
            if (gc.slot5 != null && gc.slot5.Contains(mglObj)) gc.slot5.Remove(mglObj);
            if (gc.allWeapons != null && !gc.allWeapons.Contains(mglObj)) gc.allWeapons.Add(mglObj);
            if (gc.slotDict != null && !gc.slotDict.ContainsKey(mglObj)) gc.slotDict[mglObj] = 4;

            ActiveMglWeapon = mglObj;
            return mglObj;
        }

        /// <summary>
        /// Removes the game's weapon behaviours from the clone and all its children, inactive ones
        /// included, so only MglLauncher drives it; DestroyImmediate makes them gone before the
        /// component is added.
        /// </summary>
        private static void StripClonedWeaponScripts(GameObject mglObj)
        {
            if (mglObj == null) return;

            RocketLauncher[] rls = mglObj.GetComponentsInChildren<RocketLauncher>(true);
            foreach (var rl in rls) UnityEngine.Object.DestroyImmediate(rl);

            Shotgun[] sgs = mglObj.GetComponentsInChildren<Shotgun>(true);
            foreach (var sg in sgs) UnityEngine.Object.DestroyImmediate(sg);

            ShotgunHammer[] hammers = mglObj.GetComponentsInChildren<ShotgunHammer>(true);
            foreach (var hammer in hammers) UnityEngine.Object.DestroyImmediate(hammer);

            Revolver[] revs = mglObj.GetComponentsInChildren<Revolver>(true);
            foreach (var rev in revs) UnityEngine.Object.DestroyImmediate(rev);

            Nailgun[] ngs = mglObj.GetComponentsInChildren<Nailgun>(true);
            foreach (var ng in ngs) UnityEngine.Object.DestroyImmediate(ng);

            Railcannon[] rcs = mglObj.GetComponentsInChildren<Railcannon>(true);
            foreach (var rc in rcs) UnityEngine.Object.DestroyImmediate(rc);
        }

        /// <summary>
        /// The descriptor is copied so the source weapon's shared descriptor keeps its own icon;
        /// only the clone's WeaponIcon points at the copy, and without a descriptor nothing
        /// changes.
        /// </summary>
        private static void ApplyCustomHudIcon(GameObject mglObj)
        {
            WeaponIcon icon = mglObj.GetComponentInChildren<WeaponIcon>(true);
            if (icon == null) return;

            if (icon.weaponDescriptor != null)
            {
                WeaponDescriptor originalDesc = icon.weaponDescriptor;
                WeaponDescriptor customDesc = UnityEngine.Object.Instantiate(originalDesc);
                customDesc.icon = MglCustomIcon;
                customDesc.glowIcon = MglCustomIcon;
                icon.weaponDescriptor = customDesc;
            }
        }

        /// <summary>
        /// Hides the cloned weapon's renderers and world UI, then places the custom model under the
        /// clone at the launcher's base local pose and 0.65 scale.
        /// </summary>
        private static void ApplyCustomModel(GameObject mglObj, MglLauncher mgl)
        {
            Renderer[] origRenderers = mglObj.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in origRenderers)
            {
                r.enabled = false;
            }

            DisableWorldIndicators(mglObj);

            // Parent cameras get a near clip plane of at most 0.01 so a model close to the view is
            // not cut off; for example 0.3 becomes 0.01, while values already at or below 0.01 are
            // left alone.
            Camera[] cams = mglObj.GetComponentsInParent<Camera>(true);
            foreach (var cam in cams)
            {
                if (cam.nearClipPlane > 0.01f) cam.nearClipPlane = 0.01f;
            }

            GameObject visual = UnityEngine.Object.Instantiate(MglModelPrefab, mglObj.transform);
            visual.name = "MGL_Visual";
            visual.transform.localPosition = mgl.baseLocalPos;
            visual.transform.localRotation = Quaternion.Euler(mgl.baseLocalRot);
            visual.transform.localScale = Vector3.one * 0.65f;
            
            mgl.visualTransform = visual.transform;

            // Every part of the model takes the clone's layer so the same camera that drew the
            // original weapon draws it.
            int layer = mglObj.layer;
            foreach (Transform t in visual.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
            }

            Shader standardShader = Shader.Find("ULTRAKILL/Standard");
            Renderer[] newRenderers = visual.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in newRenderers)
            {
                r.enabled = true;
                // Reading r.materials gives this renderer its own material instances, so the edits
                // below do not touch shared assets.
                foreach (Material mat in r.materials)
                {
                    if (mat == null) continue;

                    Texture tex = mat.mainTexture;
                    if (tex == null && mat.HasProperty("baseColorTexture")) tex = mat.GetTexture("baseColorTexture");
                    if (tex != null) tex.filterMode = FilterMode.Point;

                    if (standardShader != null)
                    {
                        // The colour is saved before the shader swap and written back afterwards,
                        // so the model keeps its tint under the new shader.
                        Color color = mat.HasProperty("_Color") ? mat.color : Color.white;
                        mat.shader = standardShader;
                        if (tex != null) mat.mainTexture = tex;
                        if (mat.HasProperty("_Color")) mat.color = color;
                    }
                }
            }

            // An optional child named ShootPoint in the model overrides the shoot point taken from
            // the cloned rocket launcher.
            Transform spPoint = visual.transform.Find("ShootPoint");
            if (spPoint != null)
            {
                mgl.shootPoint = spPoint;
            }
        }

        /// <summary>
        /// Canvas objects are deactivated and every UI Image is disabled separately, which also
        /// catches images outside any canvas.
        /// </summary>
        public static void DisableWorldIndicators(GameObject mglObj)
        {
            if (mglObj == null) return;
            
            Canvas[] canvases = mglObj.GetComponentsInChildren<Canvas>(true);
            foreach (Canvas canvas in canvases)
            {
                canvas.gameObject.SetActive(false);
            }
            
            UnityEngine.UI.Image[] images = mglObj.GetComponentsInChildren<UnityEngine.UI.Image>(true);
            foreach (UnityEngine.UI.Image img in images)
            {
                img.enabled = false;
            }
        }

        /// <summary>
        /// Uses reflection to find every RocketLauncher field whose lowercase name contains
        /// "napalm", and deactivates the referenced object only when it sits inside the clone, so
        /// shared prefabs outside it are untouched.
        /// </summary>
        private static void DisableNapalmVisuals(RocketLauncher rl, GameObject root)
        {
            if (rl != null)
            {
                FieldInfo[] fields = typeof(RocketLauncher).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                foreach (FieldInfo f in fields)
                {
                    if (f.Name.ToLower().Contains("napalm"))
                    {
                        object value = f.GetValue(rl);
                        
                        if (value is GameObject go && go != null && go.transform.IsChildOf(root.transform))
                        {
                            go.SetActive(false);
                        }
                        else if (value is Component comp && comp != null && comp.transform.IsChildOf(root.transform))
                        {
                            comp.gameObject.SetActive(false);
                        }
                    }
                }
            }

            // Every particle system in the clone is then stopped, cleared and deactivated, whether
            // or not it is tied to a napalm field.
            ParticleSystem[] particles = root.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in particles)
            {
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                ps.gameObject.SetActive(false);
            }
        }
    }

    [HarmonyPatch(typeof(Shotgun), "Start")]
    public static class ShotgunStartCachePatch
    {
        /// <summary>
        /// Overwrites the caches on every shotgun start, unlike WarmupPrefabs, which only fills
        /// empty ones.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(Shotgun __instance)
        {
            if (__instance != null && __instance.bullet != null)
            {
                MglPlugin.CachedGrenadePrefab = __instance.bullet;
                if (__instance.explosion != null) MglPlugin.CachedExplosionPrefab = __instance.explosion;
            }
        }
    }

    [HarmonyPatch(typeof(GunControl), "Start")]
    public static class GunControlStartPatch
    {
        /// <summary>
        /// Builds the clone whenever a gun controller starts; CreateMglWeapon returns the existing
        /// clone if there is one.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(GunControl __instance)
        {
            MglPlugin.CreateMglWeapon(__instance);
        }
    }

    [HarmonyPatch(typeof(GunControl), "Update")]
    public static class GunControlUpdatePatch
    {
        /// <summary>
        /// Runs after each GunControl.Update while the MGL is equipped. If the game has selected a
        /// different weapon, the flag is cleared and the clone hidden; otherwise the clone is
        /// forced back as current weapon and kept active.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(GunControl __instance)
        {
            if (__instance == null || !MglPlugin.IsMglEquipped || MglPlugin.ActiveMglWeapon == null) return;
            
            if (__instance.currentWeapon != null && __instance.currentWeapon != MglPlugin.ActiveMglWeapon)
            {
                MglPlugin.IsMglEquipped = false;
                MglPlugin.ActiveMglWeapon.SetActive(false);
            }
            else
            {
                if (__instance.currentWeapon != MglPlugin.ActiveMglWeapon)
                {
                    __instance.currentWeapon = MglPlugin.ActiveMglWeapon;
                }
                if (!MglPlugin.ActiveMglWeapon.activeSelf)
                {
                    MglPlugin.ActiveMglWeapon.SetActive(true);
                }
            }
        }
    }

    [HarmonyPatch(typeof(GunSetter), "ResetWeapons")]
    public static class GunSetterResetWeaponsPatch
    {
        /// <summary>
        /// After the game resets its weapons, the old clone reference is dropped and a new clone is
        /// built for the current controller.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix()
        {
            if (MonoSingleton<GunControl>.Instance != null)
            {
                MglPlugin.IsMglEquipped = false;
                MglPlugin.ActiveMglWeapon = null;
                MglPlugin.CreateMglWeapon(MonoSingleton<GunControl>.Instance);
            }
        }
    }

    [HarmonyPatch(typeof(StyleHUD), "GetLocalizedName")]
    public static class StyleHudGetLocalizedNamePatch
    {
        /// <summary>
        /// Returning false skips the original method and uses __result for the three MGL style ids;
        /// any other id returns true and falls through to the game's own lookup.
        /// </summary>
        [HarmonyPrefix]
        public static bool Prefix(string id, ref string __result)
        {
            if (id == "mgl.exploded")
            {
                __result = "ВЗОРВАН";
                return false;
            }
            if (id == "mgl.fireworks")
            {
                __result = "<color=#00ffffff>ФЕЙРВЕРК</color>";
                return false;
            }
            if (id == "mgl.godaim")
            {
                __result = "<color=green>ЕБЕЙШИЙ АИМ</color>";
                return false;
            }
            return true;
        }
    }
}
