/*
 * A Harmony postfix on MinimapCamera.Update sets MinimapCamera.yRot back to zero whenever the
 * third-person rig is active and the mod is enabled, so the minimap does not turn.
 */
using HarmonyLib;
using UnityEngine;

namespace ReLegendThirdPerson
{
    /// <summary>
    /// Keeps the minimap from turning with the third-person camera.
    /// </summary>
    [HarmonyPatch]
    internal static class CameraPatches
    {
        [HarmonyPatch(typeof(MinimapCamera), "Update")]
        [HarmonyPostfix]
        private static void MinimapCamera_Update_Postfix()
        {
            if (!ThirdPersonRig.Active)
            {
                return;
            }
            if (!Plugin.Enabled.Value)
            {
                return;
            }
            MinimapCamera.yRot = 0f;
        }
    }
}
