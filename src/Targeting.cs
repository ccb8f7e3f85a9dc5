using System;
using System.Collections.Generic;
using UnityEngine;

namespace ReLegendThirdPerson
{
    /// <summary>
    /// Lock-on selection and camera framing. It deliberately does <b>not</b>
    /// redirect attacks.
    /// </summary>
    internal static class Targeting
    {
        private static readonly List<MonsterDamage> Candidates = new List<MonsterDamage>();
        private static MonsterDamage _current;
        /// <summary>
        /// The last chosen position, or -1 with no target. Advance recomputes the position from
        /// _current instead of reading this.
        /// </summary>
        private static int _index = -1;
        /// <summary>
        /// Compared against unscaled time, so the throttle keeps running while the game is paused
        /// or slowed.
        /// </summary>
        private static float _nextRefresh;

        internal static MonsterDamage Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Transform of the current target, or null with no target or
        /// targeting disabled.
        /// </summary>
        internal static Transform CurrentTransform
        {
            get
            {
                if (!Plugin.TargetingEnabled.Value)
                {
                    return null;
                }
                if (_current == null)
                {
                    return null;
                }
                return _current.transform;
            }
        }

        internal static void Tick()
        {
            // While disabled, this clears every frame without logging, so turning targeting off
            // drops the target and its marker.
            if (!Plugin.TargetingEnabled.Value)
            {
                Clear(false);
                return;
            }

            try
            {
                // Clear is checked first and returns, so it wins over Next when both are pressed
                // in the same frame.
                if (Plugin.TargetClearKey.Value.MainKey != KeyCode.None
                    && Plugin.TargetClearKey.Value.IsDown())
                {
                    Clear(true);
                    return;
                }

                if (Plugin.TargetNextKey.Value.MainKey != KeyCode.None
                    && Plugin.TargetNextKey.Value.IsDown())
                {
                    Advance();
                }

                // Release if the target has gone away, so the camera never
                // keeps aiming at a corpse or a destroyed object.
                if (_current != null && !IsValid(_current))
                {
                    Clear(true);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Targeting failed: " + e);
                // Any error also drops the target, so the camera is not left framing stale state.
                Clear(false);
            }
        }

        private static void Advance()
        {
            Refresh(true);
            // With no candidates, a press clears an existing target; with no target, it only logs.
            if (Candidates.Count == 0)
            {
                if (_current != null)
                {
                    Clear(true);
                    return;
                }
                Plugin.Log.LogInfo("No targets in range.");
                return;
            }

            // First press takes the nearest; after that step toward the far end
            // and, past it, drop back to nothing selected. Wrapping would leave
            // the mod owning the camera indefinitely, which is not what the key says.
            int from = _current != null ? Candidates.IndexOf(_current) : -1;
            // Example: with 3 candidates and the current one at index 1, next is 2. The next press
            // gives 3, past the end, so the target clears. A target missing from the refreshed
            // list has IndexOf -1, so the nearest one is picked.
            int next = from + 1;
            if (next >= Candidates.Count)
            {
                Clear(true);
                return;
            }

            _index = next;
            SetTarget(Candidates[next]);
            // The log uses 1-based positions.
            Plugin.Log.LogInfo("Target " + (next + 1) + "/" + Candidates.Count + ": " + Describe(Candidates[next]));
        }

        private static void SetTarget(MonsterDamage target)
        {
            // Hide the old marker before swapping, so only the current target shows one.
            ShowIndicator(_current, false);
            _current = target;
            ShowIndicator(_current, true);
        }

        private static void Clear(bool log)
        {
            ShowIndicator(_current, false);
            _current = null;
            _index = -1;
            if (log)
            {
                Plugin.Log.LogInfo("Target cleared.");
            }
        }

        /// <summary>
        /// Shows or hides the game's own marker over a target.
        /// </summary>
        private static void ShowIndicator(MonsterDamage target, bool show)
        {
            try
            {
                if (target == null)
                {
                    return;
                }
                MonsterHandler monster = target.Monster;
                if (monster == null)
                {
                    return;
                }
                monster.DisplayTarget(show);
            }
            catch
            {
                // One failed marker must not take selection down with it.
            }
        }

        private static void Refresh(bool force)
        {
            // Non-forced calls reuse a non-empty list for 0.5 seconds; Advance always forces.
            if (!force && Time.unscaledTime < _nextRefresh && Candidates.Count > 0)
            {
                return;
            }
            _nextRefresh = Time.unscaledTime + 0.5f;

            // Cleared before the player check, so with no player the list ends up empty.
            Candidates.Clear();

            PlayerHandler hero = GameManager.instance != null ? GameManager.instance.player : null;
            if (hero == null)
            {
                return;
            }

            // FindObjectsOfType scans the whole scene and skips inactive objects. Refresh is only
            // reached from Advance, so this runs on a key press, not every frame.
            MonsterDamage[] all = UnityEngine.Object.FindObjectsOfType<MonsterDamage>();
            if (all == null)
            {
                return;
            }

            Vector3 origin = hero.transform.position;
            for (int i = 0; i < all.Length; i++)
            {
                if (IsValid(all[i]))
                {
                    Candidates.Add(all[i]);
                }
            }

            // Squared distance gives the same order as distance without a square root. The origin
            // is the player position captured before sorting.
            Candidates.Sort(delegate (MonsterDamage a, MonsterDamage b)
            {
                float da = (a.transform.position - origin).sqrMagnitude;
                float db = (b.transform.position - origin).sqrMagnitude;
                return da.CompareTo(db);
            });
        }

        private static bool IsValid(MonsterDamage m)
        {
            if (m == null)
            {
                return false;
            }
            // A monster drops out as soon as its death motion starts, before the object goes away.
            if (m.deadMotionStart)
            {
                return false;
            }
            if (!m.gameObject.activeInHierarchy)
            {
                return false;
            }

            PlayerHandler hero = GameManager.instance != null ? GameManager.instance.player : null;
            if (hero == null)
            {
                return false;
            }

            // Keep the magnus in your party out of the cycle. It follows you
            // everywhere, so it is almost always the nearest thing, which made it
            // the default lock-on.
            if (IsExcludedMagnus(hero, m))
            {
                return false;
            }

            Vector3 offset = m.transform.position - hero.transform.position;
            float max = Plugin.TargetMaxRange.Value;
            // Compared squared: with MaxRange 25, the limit is 625.
            if (offset.sqrMagnitude > max * max)
            {
                return false;
            }

            // Checked last, since it needs a camera projection.
            if (Plugin.TargetRequireOnScreen.Value && !IsOnScreen(m.transform.position))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whether this monster should be skipped by the cycle.
        /// </summary>
        /// <remarks>
        /// The party magnus is the character's own ally, tracked through the
        /// taming player's <c>partyMonsterSlot</c>. A tamed wild magnus is a
        /// separate case and governed by <see cref="Plugin.TargetIncludeAllies"/>.
        /// </remarks>
        private static bool IsExcludedMagnus(PlayerHandler hero, MonsterDamage m)
        {
            try
            {
                MonsterHandler monster = m.Monster;
                if (monster == null)
                {
                    return false;
                }

                // The party check comes first and excludes regardless of IncludeAllies.
                if (Plugin.TargetExcludeParty.Value && IsPartyMagnus(hero, monster))
                {
                    return true;
                }

                if (!Plugin.TargetIncludeAllies.Value && monster.IsTamed())
                {
                    return true;
                }
            }
            catch
            {
                // If the check cannot be made, include the target rather than
                // silently shrinking the list on a transient read failure.
                return false;
            }
            return false;
        }

        private static bool IsPartyMagnus(PlayerHandler hero, MonsterHandler monster)
        {
            try
            {
                TamingPlayer taming = hero.Taming;
                // A negative slot means there is no party magnus.
                if (taming == null || taming.partyMonsterSlot < 0)
                {
                    return false;
                }

                StatPlayer stat = hero.Stat;
                if (stat == null || stat.currentPetStat == null)
                {
                    return false;
                }
                // Keeps the list indexer from being handed a slot past the end.
                if (taming.partyMonsterSlot >= stat.currentPetStat.Count)
                {
                    return false;
                }

                MonsterHandler inSlot = stat.currentPetStat[taming.partyMonsterSlot];
                if (inSlot == null)
                {
                    return false;
                }

                // Reference equality, so only this exact instance counts as the party magnus.
                return object.ReferenceEquals(inSlot, monster);
            }
            catch
            {
                // If the lookup throws, any tamed monster is treated as the party one. If IsTamed
                // also throws, the caller's catch includes the target.
                return monster.IsTamed();
            }
        }

        private static string Describe(MonsterDamage m)
        {
            try
            {
                MonsterHandler h = m.Monster;
                string tag = h != null && h.IsTamed() ? " (ally)" : "";
                return m.gameObject.name + tag;
            }
            catch
            {
                return "?";
            }
        }

        private static bool IsOnScreen(Vector3 worldPos)
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                // With no main camera nothing can be tested, so every position counts as on
                // screen.
                return true;
            }
            Vector3 vp = cam.WorldToViewportPoint(worldPos);
            // z > 0 rejects points behind the camera, which can otherwise project inside the 0 to
            // 1 range.
            return vp.z > 0f && vp.x >= 0f && vp.x <= 1f && vp.y >= 0f && vp.y <= 1f;
        }
    }
}
