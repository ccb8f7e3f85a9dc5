// Stand-in for the two members of BepInEx's HarmonyX fork that the served Lib.Harmony lacks; both
// hand on to Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Applies the patches of that one class.</summary>
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }

        /// <summary>Removes only this instance's patches.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
