using HarmonyLib;
using UnityEngine;

namespace UltrakillMglMod
{
    /// <summary>
    /// Void prefix, so SwitchWeapon itself always still runs afterwards.
    /// </summary>
    [HarmonyPatch(typeof(GunControl), "SwitchWeapon")]
    public static class GunControlSwitchWeaponPatch
    {
        /// <summary>
        /// Prefix on GunControl.SwitchWeapon(): when another weapon is being
        /// switched to we must turn off the MGL.
        /// </summary>
        [HarmonyPrefix]
        public static void Prefix()
        {
            // If the object is null, the equipped flag stays set.
            if (MglPlugin.IsMglEquipped && MglPlugin.ActiveMglWeapon != null)
            {
                MglPlugin.IsMglEquipped = false;
                MglPlugin.ActiveMglWeapon.SetActive(false);
            }
        }
    }
}
