/*
 * Entry point for the BepInEx plugin. Awake binds every setting under the General, Rig, Look,
 * Facing, DepthOfField and Targeting sections, then applies the Harmony patches in CameraPatches
 * and FacingPatches. Each frame, Update handles the toggle key and then ticks the camera rig,
 * targeting and depth-of-field in that order. OnDestroy reverses this by tearing the rig down,
 * resetting depth-of-field state and removing the patches. Other classes read settings through the
 * static ConfigEntry fields, which are set only once Awake has run.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ReLegendThirdPerson
{
    /// <summary>
    /// GUID is also the Harmony instance id, so UnpatchSelf removes only the patches made under it.
    /// </summary>
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "com.community.relegend.thirdperson";
        public const string NAME = "Re:Legend Third Person";
        public const string VERSION = "0.3.1";

        /// <summary>
        /// Log and Instance are assigned first in Awake; SaveConfig, Reflect and the patches depend
        /// on them, so they are null until the plugin wakes.
        /// </summary>
        internal static ManualLogSource Log;
        internal static Plugin Instance;
        private Harmony _harmony;

        // ---------------------------------------------------------------
        // Config
        // ---------------------------------------------------------------

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;

        internal static ConfigEntry<float> ShoulderOffset;
        internal static ConfigEntry<float> ShoulderHeight;
        /// <summary>
        /// DepthOfFieldControl uses this as its focus distance when auto-focus is on, clamped to at
        /// least 0.1.
        /// </summary>
        internal static ConfigEntry<float> Distance;
        internal static ConfigEntry<float> DistanceMin;
        internal static ConfigEntry<float> DistanceMax;
        internal static ConfigEntry<float> ZoomStep;
        /// <summary>
        /// Pitch angles are in degrees with positive looking down, so PitchMin -25 is the upward
        /// limit and PitchMax 70 the downward one.
        /// </summary>
        internal static ConfigEntry<float> Pitch;
        internal static ConfigEntry<float> PitchMin;
        internal static ConfigEntry<float> PitchMax;
        internal static ConfigEntry<float> Fov;
        internal static ConfigEntry<bool> ZoomIgnoreCtrl;

        internal static ConfigEntry<float> SensitivityX;
        internal static ConfigEntry<float> SensitivityY;
        internal static ConfigEntry<bool> InvertY;
        /// <summary>
        /// Also read by FacingPatches: facing freezes during orbit only when this and
        /// FreezeWhileOrbiting are both on.
        /// </summary>
        internal static ConfigEntry<bool> RequireRightMouse;

        internal static ConfigEntry<bool> FacingFollowsInput;
        internal static ConfigEntry<float> FacingTurnSpeed;
        internal static ConfigEntry<bool> FacingFreezeWhileOrbiting;

        /// <summary>
        /// DepthOfFieldControl reads all of these fresh each frame; the aperture it sends is
        /// Intensity clamped to 0..1 times MaxAperture, e.g. 0.35 × 2.5 = 0.875.
        /// </summary>
        internal static ConfigEntry<bool> DofEnabled;
        internal static ConfigEntry<float> DofIntensity;
        internal static ConfigEntry<bool> DofAutoFocus;
        internal static ConfigEntry<float> DofFocalLength;
        internal static ConfigEntry<float> DofFocalSize;
        internal static ConfigEntry<float> DofMaxAperture;

        /// <summary>
        /// Targeting reads these in its Tick; while Enabled is off it clears any selection every
        /// frame and CurrentTransform returns null.
        /// </summary>
        internal static ConfigEntry<bool> TargetingEnabled;
        internal static ConfigEntry<KeyboardShortcut> TargetNextKey;
        internal static ConfigEntry<KeyboardShortcut> TargetClearKey;
        internal static ConfigEntry<float> TargetMaxRange;
        internal static ConfigEntry<bool> TargetRequireOnScreen;
        internal static ConfigEntry<bool> TargetExcludeParty;
        internal static ConfigEntry<bool> TargetIncludeAllies;

        /// <summary>
        /// Config.Bind creates each entry with its default when the file lacks it and otherwise
        /// loads the saved value, so the defaults here apply only to a fresh config file.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Log = Logger;

            Enabled = Config.Bind("General", "Enabled", true,
                "Master switch. Turning this off hands the camera straight back to the game.");
            ToggleKey = Config.Bind("General", "ToggleKey",
                new KeyboardShortcut(KeyCode.F5),
                "Switches between third person and the vanilla camera in-game.");

            ShoulderOffset = Config.Bind("Rig", "ShoulderOffset", 0.6f,
                "Sideways offset from the player. Positive is over the right shoulder,\n" +
                "negative the left, 0 is centred behind.");
            ShoulderHeight = Config.Bind("Rig", "ShoulderHeight", 1.6f,
                "Height of the look-at pivot above the player's feet, roughly head height.");
            Distance = Config.Bind("Rig", "Distance", 4.5f,
                "Current camera distance. Updated as you zoom.");
            DistanceMin = Config.Bind("Rig", "DistanceMin", 1.2f,
                "Closest zoom. Around 1.2 is close over-the-shoulder.");
            DistanceMax = Config.Bind("Rig", "DistanceMax", 18f,
                "Furthest zoom. Large values approach the vanilla pulled-back feel.");
            ZoomStep = Config.Bind("Rig", "ZoomStep", 1.1f,
                "Distance change per mouse-wheel notch.");
            Pitch = Config.Bind("Rig", "Pitch", 18f,
                "Starting downward pitch in degrees.");
            PitchMin = Config.Bind("Rig", "PitchMin", -25f,
                "Highest the camera can look up.");
            PitchMax = Config.Bind("Rig", "PitchMax", 70f,
                "Lowest the camera can look down. Steep values approach a top-down view.");
            Fov = Config.Bind("Rig", "FieldOfView", 55f,
                "Vertical field of view for the third-person camera.");
            ZoomIgnoreCtrl = Config.Bind("Rig", "ZoomIgnoreCtrl", true,
                "Do not zoom while Ctrl is held. Ctrl + scroll cycles the tool belt in the QOL\n" +
                "pack, and both acting on the same input made scrolling do two things at once.");

            SensitivityX = Config.Bind("Look", "SensitivityX", 3.2f, "Horizontal look speed.");
            SensitivityY = Config.Bind("Look", "SensitivityY", 2.2f, "Vertical look speed.");
            InvertY = Config.Bind("Look", "InvertY", false, "Invert vertical look.");
            RequireRightMouse = Config.Bind("Look", "HoldRightMouseToRotate", true,
                "Rotate only while right mouse is held. Turning this off gives free look,\n" +
                "which conflicts with cursor-driven aiming and menu clicks.");

            FacingFollowsInput = Config.Bind("Facing", "FollowMovementInput", true,
                "Turn the character to face the movement keys, independently of the camera.\n" +
                "Camera orbit on its own never changes facing; only pressing a direction does.");
            FacingTurnSpeed = Config.Bind("Facing", "TurnSpeed", 720f,
                "Degrees per second. Vanilla lerps at rotateRate 3, which visibly lags behind\n" +
                "the keys once the camera can swing freely. Lower this for a heavier feel.");
            FacingFreezeWhileOrbiting = Config.Bind("Facing", "FreezeWhileOrbiting", true,
                "While right mouse is held the camera orbits and the character keeps its\n" +
                "facing. Movement input is camera-relative, so without this holding a\n" +
                "direction key while orbiting drags the body around with the camera.");

            DofEnabled = Config.Bind("DepthOfField", "Enabled", false,
                "Take over the game's depth-of-field effect. Off leaves the scene's own\n" +
                "settings completely untouched.");
            DofIntensity = Config.Bind("DepthOfField", "Intensity", 0.35f,
                "0 to 1. Scales the aperture, which is what controls how strongly the\n" +
                "background blurs.");
            DofAutoFocus = Config.Bind("DepthOfField", "AutoFocusPlayer", true,
                "Track focal length to the current camera distance so the character stays\n" +
                "sharp as you zoom. Turn off to set the focal length by hand.");
            DofFocalLength = Config.Bind("DepthOfField", "FocalLength", 4.5f,
                "Manual focus distance, used only when AutoFocusPlayer is off.");
            DofFocalSize = Config.Bind("DepthOfField", "FocalSize", 0.05f,
                "Size of the in-focus band. Larger keeps more of the scene sharp.");
            DofMaxAperture = Config.Bind("DepthOfField", "MaxAperture", 2.5f,
                "Aperture at Intensity 1.0. Raise for a more extreme blur ceiling.");

            TargetingEnabled = Config.Bind("Targeting", "Enabled", false,
                "Tab targeting. Selection and camera framing only - it does not redirect\n" +
                "attacks, because melee resolves through the game's own collider volumes and\n" +
                "is sensitive to approach angle.\n" +
                "Tab steps nearest-first and then off the end back to no target, so the camera\n" +
                "cannot end up permanently locked on.");
            TargetExcludeParty = Config.Bind("Targeting", "ExcludePartyMagnus", true,
                "Never target the magnus in your party. It follows you everywhere and is\n" +
                "therefore almost always the nearest thing, which made it the default lock-on.");
            TargetIncludeAllies = Config.Bind("Targeting", "IncludeAllies", false,
                "Include other tamed magnus in the cycle. Off by default so Tab finds enemies.");
            TargetNextKey = Config.Bind("Targeting", "NextTargetKey",
                new KeyboardShortcut(KeyCode.Tab), "Cycle to the next valid target.");
            TargetClearKey = Config.Bind("Targeting", "ClearTargetKey",
                new KeyboardShortcut(KeyCode.Escape), "Drop the current target.");
            TargetMaxRange = Config.Bind("Targeting", "MaxRange", 25f,
                "Maximum distance for a target to be selectable.");
            TargetRequireOnScreen = Config.Bind("Targeting", "RequireOnScreen", true,
                "Only cycle through targets currently visible on screen.");

            // ---------------------------------------------------------------
            // Patch
            // ---------------------------------------------------------------

            _harmony = new Harmony(GUID);
            // A patching failure is logged instead of ending Awake; the entries above are already
            // bound, so Update still runs when no patch applied.
            try
            {
                // Each patch class is patched by its type rather than by scanning the whole
                // assembly.
                _harmony.PatchAll(typeof(CameraPatches));
                _harmony.PatchAll(typeof(FacingPatches));
                // The log line records the BepInEx and Harmony assembly versions that were
                // actually loaded.
                Log.LogInfo(NAME + " " + VERSION + " loaded. BepInEx " +
                    typeof(BaseUnityPlugin).Assembly.GetName().Version + ", Harmony " +
                    typeof(Harmony).Assembly.GetName().Version + ".");
            }
            catch (Exception e)
            {
                Log.LogError("Patching failed, mod is inert: " + e);
            }
        }

        private void OnDestroy()
        {
            // Release control on unload so the game's own camera comes back.
            ThirdPersonRig.Teardown();
            // Clearing the cached values makes the next session resend depth-of-field settings
            // instead of assuming the old ones still apply.
            DepthOfFieldControl.Reset();
            // Null-conditional because _harmony is only assigned in Awake.
            _harmony?.UnpatchSelf();
        }

        private void Update()
        {
            try
            {
                // A shortcut bound to None is treated as unbound, so IsDown is never checked for
                // it.
                if (ToggleKey.Value.MainKey != KeyCode.None && ToggleKey.Value.IsDown())
                {
                    // The flip is saved at once, and the patches check Enabled on every call, so
                    // the change takes effect on the next frame.
                    Enabled.Value = !Enabled.Value;
                    SaveConfig();
                    Log.LogInfo("Third person " + (Enabled.Value ? "enabled." : "disabled."));
                }

                // Within a frame the rig updates first, then targeting, then depth-of-field, which
                // reads Distance after the rig has had its turn. Because all three share one try
                // block, an exception in the rig skips targeting and depth-of-field for that
                // frame.
                ThirdPersonRig.Tick();
                Targeting.Tick();
                DepthOfFieldControl.Tick();
            }
            catch (Exception e)
            {
                Log.LogError("Update failed: " + e);
            }
        }

        /// <summary>
        /// Yields the seven boolean switches with display labels in a fixed order. It is lazy, so
        /// each enumeration reads the current static fields and must not run before Awake has bound
        /// them.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, ConfigEntry<bool>>> Features()
        {
            yield return new KeyValuePair<string, ConfigEntry<bool>>("Third person camera", Enabled);
            yield return new KeyValuePair<string, ConfigEntry<bool>>("Invert vertical look", InvertY);
            yield return new KeyValuePair<string, ConfigEntry<bool>>("Hold RMB to rotate", RequireRightMouse);
            yield return new KeyValuePair<string, ConfigEntry<bool>>("Facing follows movement", FacingFollowsInput);
            yield return new KeyValuePair<string, ConfigEntry<bool>>("Freeze facing while orbiting", FacingFreezeWhileOrbiting);
            yield return new KeyValuePair<string, ConfigEntry<bool>>("Depth of field", DofEnabled);
            yield return new KeyValuePair<string, ConfigEntry<bool>>("Tab targeting", TargetingEnabled);
        }

        /// <summary>
        /// Depends on Instance, so it works only after Awake; a save failure is logged and the
        /// in-memory values stay as they are.
        /// </summary>
        internal static void SaveConfig()
        {
            // Persist immediately so toggles and wheel zoom survive an unclean exit.
            try
            {
                Instance.Config.Save();
            }
            catch (Exception e)
            {
                Log.LogError("Could not save config: " + e);
            }
        }
    }
}
