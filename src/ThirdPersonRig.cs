using UnityEngine;

namespace ReLegendThirdPerson
{
    /// <summary>
    /// Takes the main camera from the game's own controller and places it behind the player's
    /// shoulder, with wheel zoom, mouse orbit and framing of the Tab target.
    /// </summary>
    internal static class ThirdPersonRig
    {
        /// <summary>
        /// The camera that was taken, so Teardown gives the field of view back to that one even if
        /// another has become main since.
        /// </summary>
        private static Camera _camera;
        private static float _ownFov;
        private static float _yaw;
        /// <summary>
        /// Positive looks down, as Euler's x angle does.
        /// </summary>
        private static float _pitch;

        /// <summary>
        /// True while the rig holds the camera. The patches read it so that they only act while
        /// the game's own camera is out of play.
        /// </summary>
        internal static bool Active { get; private set; }

        internal static void Tick()
        {
            Camera cam = Camera.main;
            PlayerHandler hero = GameManager.instance != null ? GameManager.instance.player : null;
            // Off, or nothing to frame: the game keeps its own camera.
            if (!Plugin.Enabled.Value || cam == null || hero == null)
            {
                Teardown();
                return;
            }

            if (!Active)
            {
                _camera = cam;
                _ownFov = cam.fieldOfView;
                // Disabled rather than patched, so the controller stops placing the camera and
                // picks up again untouched on Teardown.
                if (CameraManager.instance != null)
                {
                    CameraManager.instance.enabled = false;
                }
                // Start behind the player's facing, so taking the camera does not swing the view.
                _yaw = hero.transform.eulerAngles.y;
                _pitch = Plugin.Pitch.Value;
                Active = true;
            }

            Zoom();
            Look();

            // Framing wins over the mouse yaw, so the player and the target stay in view together.
            Transform target = Targeting.CurrentTransform;
            if (target != null)
            {
                Vector3 toTarget = target.position - hero.transform.position;
                _yaw = Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg;
            }

            Vector3 pivot = hero.transform.position + Vector3.up * Plugin.ShoulderHeight.Value;
            Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);
            cam.transform.rotation = rotation;
            cam.transform.position = pivot + rotation * new Vector3(Plugin.ShoulderOffset.Value, 0f, -Plugin.Distance.Value);
            cam.fieldOfView = Plugin.Fov.Value;
        }

        /// <summary>
        /// Each frame with wheel input is one notch, whatever its size, so a fast spin and a slow
        /// one step the same.
        /// </summary>
        private static void Zoom()
        {
            float wheel = Input.GetAxis("Mouse ScrollWheel");
            if (wheel == 0f)
            {
                return;
            }
            if (Plugin.ZoomIgnoreCtrl.Value
                && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                return;
            }
            // Wheel forward brings the camera in.
            float step = wheel > 0f ? -Plugin.ZoomStep.Value : Plugin.ZoomStep.Value;
            float distance = Mathf.Clamp(Plugin.Distance.Value + step, Plugin.DistanceMin.Value, Plugin.DistanceMax.Value);
            if (distance != Plugin.Distance.Value)
            {
                Plugin.Distance.Value = distance;
                Plugin.SaveConfig();
            }
        }

        private static void Look()
        {
            if (!Plugin.RequireRightMouse.Value || Input.GetMouseButton(1))
            {
                _yaw += Input.GetAxis("Mouse X") * Plugin.SensitivityX.Value;
                // Mouse up gives a positive Y, and looking up is a smaller pitch.
                float dy = Input.GetAxis("Mouse Y") * Plugin.SensitivityY.Value;
                _pitch += Plugin.InvertY.Value ? dy : -dy;
            }
            // Clamped every frame, so a changed range applies without mouse input.
            _pitch = Mathf.Clamp(_pitch, Plugin.PitchMin.Value, Plugin.PitchMax.Value);
        }

        /// <summary>
        /// Gives the camera back. Called every frame while the rig is off, so it does nothing
        /// unless the rig is active.
        /// </summary>
        internal static void Teardown()
        {
            if (!Active)
            {
                return;
            }
            Active = false;
            if (_camera != null)
            {
                _camera.fieldOfView = _ownFov;
            }
            if (CameraManager.instance != null)
            {
                CameraManager.instance.enabled = true;
            }
            _camera = null;
        }
    }
}
