/*
 * Checks where the plug-in's rig puts the camera. It covers shoulder offset, height and distance,
 * orbiting with the right mouse only, zoom limits and saving, pitch limits and inversion, turning
 * to a Tab target, and keeping the minimap north-up.
 */
using System.IO;
using ReLegendThirdPerson;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RigTests : PluginTest
    {
        [Fact]
        public void PlacesTheCameraOverTheShoulderAndOrbitsOnlyWithRightMouse()
        {
            // At pitch 0 and yaw 0 the camera sits at (ShoulderOffset, ShoulderHeight, -Distance)
            // from the player at the origin. Mouse movement without the right button doesn't
            // orbit.
            Load("[Rig]\nShoulderOffset = -1\nShoulderHeight = 2\nDistance = 5\nPitch = 0\nFieldOfView = 70").Run("mouse:10,0");
            Near(new Vector3(-1f, 2f, -5f), Camera.position);
            Assert.Equal(70f, Game.World.Camera.fieldOfView);

            Game.Run("rmb mouse:10,0");
            // Ten units of Mouse X with the right button held turn the camera 32 degrees.
            Assert.Equal(32f, Camera.eulerAngles.y, 2);
            // Euler(0, 32, 0) turns the offset (-1, 0, -5) about the pivot.
            Near(new Vector3(-0.848f - 2.650f, 2f, 0.530f - 4.240f), Camera.position);
        }

        [Fact]
        public void ZoomStaysInRangeIgnoresCtrlAndIsSaved()
        {
            Load().Run("wheel:1");
            // One wheel step zooms from the default 4.5 to 3.4 and writes the new distance to the
            // config at once.
            Assert.Equal(3.4f, Plugin.Distance.Value, 3);
            Assert.Contains("Distance = 3.4", File.ReadAllLines(ConfigPath));

            Game.Run("hold:LeftControl wheel:1\nhold:RightControl wheel:-1");
            Assert.Equal(3.4f, Plugin.Distance.Value, 3);
            // Five more steps stop at the floor of 1.2, and twenty small steps outward stop at the
            // ceiling of 18.
            Game.Run("wheel:1 x5");
            Assert.Equal(1.2f, Plugin.Distance.Value, 3);
            Game.Run("wheel:-0.1 x20");
            Assert.Equal(18f, Plugin.Distance.Value, 3);
        }

        [Fact]
        public void PitchStaysInRangeAndInvertYFlipsIt()
        {
            Load().Run("rmb mouse:0,1");
            // The default pitch is 18. One unit of Mouse Y lowers it by 2.2, and 100 units either
            // way clamp it to -25 or 70.
            Assert.Equal(18f - 2.2f, Signed(Camera.eulerAngles.x), 2);
            Game.Run("rmb mouse:0,100");
            Assert.Equal(-25f, Signed(Camera.eulerAngles.x), 2);
            Game.Run("rmb mouse:0,-100");
            Assert.Equal(70f, Signed(Camera.eulerAngles.x), 2);

            Load("[Look]\nInvertY = true").Run("rmb mouse:0,1");
            Assert.Equal(18f + 2.2f, Signed(Camera.eulerAngles.x), 2);
        }

        [Fact]
        public void TurnsToFrameTheTabTarget()
        {
            Load("[Targeting]\nEnabled = true").Run("monster Slime 5 5\nTab\n");
            // A monster at (5, 5) from the player lies at atan2(5, 5), which is 45 degrees of yaw.
            Assert.Equal(45f, Camera.eulerAngles.y, 2);
        }

        [Fact]
        public void MinimapStaysNorthUpWhileTheCameraTurns()
        {
            Load().Run("rmb mouse:10,0\n");
            Assert.Equal(32f, Camera.eulerAngles.y, 2);
            // yRot stays 0 although the camera turned 32 degrees.
            Assert.Equal(0f, MinimapCamera.yRot);
        }
    }
}
