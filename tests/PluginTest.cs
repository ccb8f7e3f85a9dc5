using System;
using System.IO;
using ReLegendThirdPerson;
using Stubs;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test in a working directory of its own, with the plug-in loaded as the host example
    /// loads it and its log caught.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.GUID + ".cfg");
        protected readonly StringWriter Log = new StringWriter();
        protected Session Game;
        private readonly string _home = Directory.GetCurrentDirectory();
        private readonly TextWriter _console = Console.Out;
        private readonly string _dir = Directory.CreateTempSubdirectory("thirdperson").FullName;

        protected PluginTest()
        {
            Directory.SetCurrentDirectory(_dir);
            Console.SetOut(Log);
        }

        /// <summary>Loads the plug-in on a new world, with this text as its settings file where given.</summary>
        protected Session Load(string settings = null)
        {
            Game?.Dispose();
            if (settings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllText(ConfigPath, settings);
            }
            Game = new Session(typeof(Plugin).Assembly);
            return Game;
        }

        protected Transform Camera => Game.World.Camera.transform;

        protected string Marked => Game.World.Marked;

        /// <summary>From -180 to 180.</summary>
        protected static float Signed(float degrees)
        {
            return degrees > 180f ? degrees - 360f : degrees;
        }

        protected static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.x, actual.x, 2);
            Assert.Equal(expected.y, actual.y, 2);
            Assert.Equal(expected.z, actual.z, 2);
        }

        public void Dispose()
        {
            Game?.Dispose();
            Console.SetOut(_console);
            Directory.SetCurrentDirectory(_home);
            Directory.Delete(_dir, true);
        }
    }
}
