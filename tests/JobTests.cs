/*
 * Checks three features of the ReLegendThirdPerson plug-in through the PluginTest helpers: turning
 * the player towards its movement, driving the scene's depth-of-field effect from the camera
 * distance, and Tab targeting of monsters. Each test loads the plug-in from a config text and runs
 * script lines through Game.Run, then reads the world or the plug-in's settings. Later Run calls
 * carry on from the state the earlier ones left. The asserted numbers show that each script line
 * is one frame of 1/60 s and that "x9" repeats a line nine times.
 */
using ReLegendThirdPerson;
using Xunit;

namespace Tests
{
    public class FacingTests : PluginTest
    {
        private float PlayerYaw => Signed(Game.World.Player.transform.eulerAngles.y);

        [Fact]
        public void TurnsTowardsTheMovementAtTurnSpeedAndKeepsItStandingStill()
        {
            // The first frame's movement comes before the rig takes the camera.
            Load().Run("\nmove:1,0");
            // 720 degrees a second over 1/60 s.
            Assert.Equal(12f, PlayerYaw, 2);
            // Nine more frames at 12 degrees would reach 120, so the assertion of 90 shows that
            // the turn stops at the movement's direction: (1, 0) is +x, which is yaw 90 in the
            // stub's Euler convention.
            Game.Run("move:1,0 x9\n");
            Assert.Equal(90f, PlayerYaw, 2);
        }

        [Fact]
        public void KeepsTheFacingWhileOrbitingOrBusy()
        {
            // Movement given while the right mouse is held leaves the yaw at 0.
            Load().Run("\nrmb move:1,0");
            Assert.Equal(0f, PlayerYaw, 2);
            foreach (string state in new[] { "isAttacking", "isMining", "isRolling", "IsWatering", "IsHoe", "isSwim", "isMounted" })
            {
                // Each busy flag is true for exactly one frame that also carries movement, then it
                // is cleared, so every flag is tested alone.
                Game.Run("set:" + state + "=true move:1,0\nset:" + state + "=false");
                Assert.Equal(0f, PlayerYaw, 2);
            }
        }
    }

    public class DepthOfFieldTests : PluginTest
    {
        [Fact]
        public void FollowsTheZoomAndSkipsUnchangedFrames()
        {
            Load("[DepthOfField]\nEnabled = true").Run("");
            DepthOfFieldEffect dof = Game.World.CameraManager.depthOfField;
            Assert.True(dof.enabled);
            // The focal length follows the camera distance: 4.5 at the default, and 3.4 after one
            // wheel step, the same value RigTests reads from Plugin.Distance.
            Assert.Equal(4.5f, dof.focalLength, 3);
            Assert.Equal(0.05f, dof.focalSize, 3);
            Assert.Equal(0.35f * 2.5f, dof.aperture, 3);

            Game.Run("wheel:1");
            Assert.Equal(3.4f, dof.focalLength, 3);
            // Nothing changed, so SetDoF is not called and the hand-set value stays.
            dof.focalLength = 0f;
            Game.Run("");
            Assert.Equal(0f, dof.focalLength);
        }

        [Fact]
        public void ManualFocusAndSwitchingOff()
        {
            // A scene whose own effect is off: the mod turns it on, and off again when switched off.
            Load("[DepthOfField]\nEnabled = true\nAutoFocusPlayer = false\nFocalLength = 7");
            Game.World.CameraManager.depthOfField.enabled = false;
            // The wheel step changes the zoom, but manual focus keeps the configured focal length
            // of 7.
            Game.Run("wheel:1");
            Assert.True(Game.World.CameraManager.depthOfField.enabled);
            Assert.Equal(7f, Game.World.CameraManager.depthOfField.focalLength, 3);

            Plugin.DofEnabled.Value = false;
            Game.Run("");
            Assert.False(Game.World.CameraManager.depthOfField.enabled);

            // Off from the start leaves the scene's own effect as it is.
            Load("[DepthOfField]\nEnabled = false").Run("");
            Assert.True(Game.World.CameraManager.depthOfField.enabled);
        }
    }

    public class TargetingTests : PluginTest
    {
        [Fact]
        public void TabStepsNearestFirstThenToNoTargetAndEscapeDrops()
        {
            // Monsters are given by name and two coordinates. The first Tab picks the nearest at
            // 4, then each Tab steps outward, and after the farthest it steps to no target.
            Load("[Targeting]\nEnabled = true").Run("monster Far 0 12\nmonster Near 0 4\nmonster Mid 0 8\nTab");
            Assert.Equal("Near", Marked);
            Game.Run("Tab");
            Assert.Equal("Mid", Marked);
            Game.Run("Tab");
            Assert.Equal("Far", Marked);
            Game.Run("Tab");
            Assert.Equal("", Marked);
            // Tab brings back a target and Escape in the next frame drops it.
            Game.Run("Tab\nEscape");
            Assert.Equal("", Marked);
        }

        [Fact]
        public void NeverPicksThePartyTamedFarOffScreenOrDying()
        {
            Load("[Targeting]\nEnabled = true").Run(
                "monster Party 0 3 party\nmonster Tamed 0 4 tamed\nmonster Far 0 30\nmonster Behind 0 -5\nmonster Dying 0 6 dead\nTab");
            Assert.Equal("", Marked);
            Assert.Contains("No targets in range.", Log.ToString());

            // Party at 3 is nearer than Tamed at 4, so picking Tamed shows that IncludeAllies
            // still leaves party members out.
            Load("[Targeting]\nEnabled = true\nIncludeAllies = true").Run("monster Party 0 3 party\nmonster Tamed 0 4 tamed\nTab");
            Assert.Equal("Tamed", Marked);
        }

        [Fact]
        public void DropsATargetThatStartsDyingAndAllOnSwitchingOff()
        {
            Load("[Targeting]\nEnabled = true").Run("monster A 0 4\nmonster B 0 6\nTab");
            // Monsters[0] is A, the first one added, so the current target starts dying and is
            // dropped on the next frame.
            Game.World.Monsters[0].deadMotionStart = true;
            Game.Run("");
            Assert.Equal("", Marked);

            Game.Run("Tab");
            // A is dying and can't be picked, so Tab goes to B.
            Assert.Equal("B", Marked);
            Plugin.TargetingEnabled.Value = false;
            Game.Run("");
            Assert.Equal("", Marked);
        }
    }
}
