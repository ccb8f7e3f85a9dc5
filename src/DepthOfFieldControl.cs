/*
 * Each frame, drives the game's depth-of-field effect on CameraManager from config. It switches
 * the effect's Behaviour on or off, then sends focus, focal size and aperture through
 * CameraManager.SetDoF only when those values change. Static fields remember what this code last
 * set, so an unchanged frame costs one comparison, and Reset clears that memory when the plugin is
 * destroyed.
 */
using System;
using BepInEx.Logging;
using UnityEngine;

namespace ReLegendThirdPerson
{
    /// <summary>
    /// Gives <c>CameraManager.SetDoF</c> a caller that tracks the rig.
    /// </summary>
    internal static class DepthOfFieldControl
    {
        private static bool _lastEnabled;
        private static float _lastApplied = float.NaN;
        private static bool _warned;

        internal static void Tick()
        {
            try
            {
                if (CameraManager.instance == null)
                {
                    return;
                }

                bool wanted = Plugin.DofEnabled.Value;
                Behaviour dof = Reflect.Get<Behaviour>(typeof(CameraManager), "depthOfField",
                    CameraManager.instance);
                if (dof == null)
                {
                    // The warning is logged once; later frames return without logging.
                    if (!_warned)
                    {
                        _warned = true;
                        Plugin.Log.LogWarning("No depth-of-field effect on CameraManager; DOF control is inert.");
                    }
                    return;
                }

                // Off leaves the scene's effect alone unless this mod turned it on.
                if (dof.enabled != wanted && (wanted || _lastEnabled))
                {
                    dof.enabled = wanted;
                    _lastEnabled = wanted;
                    // Forgetting the last values makes SetDoF run again after the effect is
                    // switched back on.
                    _lastApplied = float.NaN;
                }
                if (!wanted)
                {
                    return;
                }

                float intensity = Mathf.Clamp01(Plugin.DofIntensity.Value);
                float focus = Plugin.DofAutoFocus.Value
                    ? Mathf.Max(0.1f, Plugin.Distance.Value)
                    : Plugin.DofFocalLength.Value;
                float size = Plugin.DofFocalSize.Value;
                float aperture = intensity * Mathf.Max(0f, Plugin.DofMaxAperture.Value);

                // Packs the three values into one number for change detection; e.g. auto-focus at
                // Distance 4.5, size 0.05 and aperture 0.35 × 2.5 = 0.875 gives 4500 + 5 + 0.875 =
                // 4505.875.
                float fingerprint = focus * 1000f + size * 100f + aperture;
                if (!float.IsNaN(_lastApplied) && Mathf.Approximately(fingerprint, _lastApplied))
                {
                    return;
                }
                _lastApplied = fingerprint;
                CameraManager.instance.SetDoF(focus, size, aperture);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Depth-of-field update failed: " + e);
            }
        }

        internal static void Reset()
        {
            _lastApplied = float.NaN;
            _lastEnabled = false;
        }
    }
}
