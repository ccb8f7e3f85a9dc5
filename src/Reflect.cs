/*
 * Reads, writes and invokes non-public game members by name through HarmonyLib's AccessTools.
 * Field lookups go through Find, which caches each result, including misses, under a "Type::name"
 * key. Get and Set turn a missing field or a failed access into a default value or a no-op plus a
 * log line. This means callers such as ShouldTurn and DepthOfFieldControl get no exception from
 * here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;

namespace ReLegendThirdPerson
{
    /// <summary>
    /// Thin wrapper over <see cref="AccessTools"/> so the rest of the mod reads
    /// as plain calls instead of repeating the same cache-and-report dance.
    ///
    /// Missing members are reported once, not every frame. If the game is
    /// updated and a field disappears, the log says so rather than the mod
    /// silently doing nothing.
    /// </summary>
    internal static class Reflect
    {
        private static readonly Dictionary<string, FieldInfo> Cache = new Dictionary<string, FieldInfo>();
        private static readonly HashSet<string> Reported = new HashSet<string>();

        private static FieldInfo Find(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            if (Cache.TryGetValue(key, out FieldInfo cached))
            {
                return cached;
            }

            FieldInfo f = AccessTools.Field(type, name);
            // Null is cached too, so a missing field costs one lookup and later calls return null
            // straight from the dictionary.
            Cache[key] = f;
            if (f == null && Reported.Add(key))
            {
                Plugin.Log.LogError("Field not found: " + key + ". The game may have been updated.");
            }
            return f;
        }

        internal static T Get<T>(Type type, string name, object instance)
        {
            FieldInfo f = Find(type, name);
            if (f == null) return default(T);
            try
            {
                // The pattern match also maps a null value, or a field of another type, to
                // default(T), e.g. false for bool.
                return f.GetValue(instance) is T value ? value : default(T);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Reading " + type.Name + "." + name + " failed: " + e.Message);
                return default(T);
            }
        }

        internal static void Set(Type type, string name, object instance, object value)
        {
            FieldInfo f = Find(type, name);
            if (f == null) return;
            try
            {
                f.SetValue(instance, value);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Writing " + type.Name + "." + name + " failed: " + e.Message);
            }
        }

        internal static bool Invoke(Type type, string name, object instance)
        {
            // Method lookups are neither cached nor de-duplicated, so a missing method is looked
            // up and logged on every call; the method is invoked with no arguments.
            MethodInfo m = AccessTools.Method(type, name);
            if (m == null)
            {
                Plugin.Log.LogError("Method not found: " + type.FullName + "::" + name);
                return false;
            }
            try
            {
                m.Invoke(instance, null);
                return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Invoking " + type.Name + "." + name + " failed: " + e.Message);
                return false;
            }
        }
    }
}
