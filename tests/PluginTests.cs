/*
 * Checks the plug-in's lifecycle. Loading must write every ConfigEntry field to the config file
 * and patch MinimapCamera.Update and MovementPlayer.MovementDirection under Plugin.GUID. The
 * toggle key must hand the camera back to the game and save that choice, and unloading must
 * restore the game camera and remove every patch.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using ReLegendThirdPerson;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PluginTests : PluginTest
    {
        /// <summary>Where the game's own camera puts itself for a player at the origin.</summary>
        private static readonly Vector3 GameCamera = new Vector3(0f, 8f, -10f);

        [Fact]
        public void LoadingSavesEverySettingAndAppliesBothPatchClasses()
        {
            Load();
            // Counts the static non-public ConfigEntry<> fields of Plugin. Each needs one "key =
            // value" line outside comments, so a setting that is bound but never saved, or saved
            // twice, fails here.
            int bound = typeof(Plugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                .Count(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(ConfigEntry<>));
            string[] lines = File.ReadAllLines(ConfigPath);
            Assert.Equal(bound, lines.Count(l => !l.StartsWith("#") && l.Contains(" = ")));
            Assert.Contains("ToggleKey = F5", lines);
            Assert.Contains(Plugin.GUID, Harmony.GetPatchInfo(AccessTools.Method(typeof(MinimapCamera), "Update")).Owners);
            Assert.Contains(Plugin.GUID, Harmony.GetPatchInfo(AccessTools.Method(typeof(MovementPlayer), "MovementDirection")).Owners);
        }

        [Fact]
        public void ToggleKeyHandsBackTheGameCameraAndTheNextLoadKeepsItOff()
        {
            // F5 in the second frame returns the camera to the game's spot, the stub's default
            // field of view of 60 and an enabled CameraManager.
            Load().Run("\nF5");
            Near(GameCamera, Camera.position);
            Assert.Equal(60f, Game.World.Camera.fieldOfView);
            Assert.True(Game.World.CameraManager.enabled);

            // A fresh Load reads the saved Enabled = false, so the game camera stays. F5 then
            // turns the rig on again with its 55-degree field of view.
            Load().Run("");
            Assert.False(Plugin.Enabled.Value);
            Near(GameCamera, Camera.position);
            Game.Run("F5");
            Assert.Equal(55f, Game.World.Camera.fieldOfView);
        }

        [Fact]
        public void ToggleKeySetToNoneNeverToggles()
        {
            Load("[General]\nToggleKey = None").Run("F5");
            Assert.True(Plugin.Enabled.Value);
            Assert.Equal(55f, Game.World.Camera.fieldOfView);
        }

        [Fact]
        public void UnloadingGivesBackTheGameCameraAndRemovesThePatches()
        {
            Load().Run("");
            Game.Unload();
            Game.Run("");
            Near(GameCamera, Camera.position);
            Assert.Equal(60f, Game.World.Camera.fieldOfView);
            Assert.False(Harmony.HasAnyPatches(Plugin.GUID));
        }
    }
}
