/*
 * A Harmony postfix on MovementPlayer.MovementDirection turns the player's body toward the
 * horizontal movement direction the game just computed, at a capped turn rate. It runs only when
 * the mod is on, facing-follow is enabled and the rig is active. It skips frames where right mouse
 * is orbiting the camera if both the freeze option and hold-to-rotate are on. ShouldTurn blocks
 * the turn during attacks, mining, rolling, watering, hoeing, swimming or riding, so those actions
 * keep the facing they started with.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ReLegendThirdPerson
{
    /// <summary>
    /// Turns the character to face the direction it is moving.
    /// </summary>
    [HarmonyPatch]
    internal static class FacingPatches
    {
        [HarmonyPatch(typeof(MovementPlayer), "MovementDirection")]
        [HarmonyPostfix]
        private static void MovementDirection_Postfix(MovementPlayer __instance)
        {
            if (!Plugin.Enabled.Value)
            {
                return;
            }
            if (!Plugin.FacingFollowsInput.Value)
            {
                return;
            }
            if (!ThirdPersonRig.Active)
            {
                return;
            }
            if (Plugin.FacingFreezeWhileOrbiting.Value
                && Plugin.RequireRightMouse.Value
                && Input.GetMouseButton(1))
            {
                return;
            }

            try
            {
                Apply(__instance);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Facing update failed: " + e);
            }
        }

        private static void Apply(MovementPlayer move)
        {
            Vector3 direction = move._moveDirection;
            // Dropping the vertical part makes the body only yaw; LookRotation of a vector with
            // height would tilt it.
            direction.y = 0f;
            // The test is on squared length, so any direction shorter than 0.01 units counts as no
            // input.
            if (direction.sqrMagnitude < 0.0001f)
            {
                return; // Standing still: leave the body where the last keypress put it.
            }

            PlayerHandler hero = GameManager.instance != null ? GameManager.instance.player : null;
            if (hero == null)
            {
                return;
            }
            if (!ShouldTurn(hero))
            {
                return;
            }

            Transform body = hero.transform;

            Quaternion desired = Quaternion.LookRotation(direction.normalized);
            // The turn rate is clamped to at least 1 degree per second and scaled by frame time;
            // at the default 720 and 60 fps one frame turns at most 12 degrees, so a 180-degree
            // reversal takes 15 frames.
            float maxStep = Mathf.Max(1f, Plugin.FacingTurnSpeed.Value) * Time.deltaTime;
            body.rotation = Quaternion.RotateTowards(body.rotation, desired, maxStep);
        }

        /// <summary>
        /// States where the character owns the facing and should not be
        /// re-pointed mid-action.
        /// </summary>
        private static bool ShouldTurn(PlayerHandler hero)
        {
            try
            {
                AttackPlayer attack = hero.Attack;
                if (attack != null)
                {
                    if (attack.isAttacking)
                    {
                        return false;
                    }
                    // Read through Reflect, so a missing field yields false and this check lets
                    // the turn through.
                    if (Reflect.Get<bool>(typeof(AttackPlayer), "isMining", attack))
                    {
                        return false;
                    }
                    if (Reflect.Get<bool>(typeof(AttackPlayer), "isRolling", attack))
                    {
                        return false;
                    }
                }

                FarmActionPlayer farm = hero.farmAction;
                if (farm != null)
                {
                    if (farm.IsWatering || farm.IsHoe)
                    {
                        return false;
                    }
                }

                MovementPlayer move = hero.Movement;
                if (move != null && move.isSwim)
                {
                    return false;
                }

                TamingPlayer taming = hero.Taming;
                if (taming != null && taming.isMounted)
                {
                    return false;
                }
            }
            catch
            {
                // A missing member should never cost us movement entirely.
                return false;
            }
            return true;
        }
    }
}
