// Stand-in for the Unity engine's frame loop and the game's scene, with the script that drives
// them: what the host example and the tests share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Stubs
{
    public static class Engine
    {
        /// <summary>
        /// Time advances by 1/60 s, every enabled behaviour of an active object gets Update, then
        /// LateUpdate, and then the frame's input is cleared.
        /// </summary>
        public static void Frame()
        {
            Time.deltaTime = 1f / 60f;
            Time.unscaledTime += Time.deltaTime;
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                {
                    if (b != null && b.enabled)
                    {
                        b.Send(message);
                    }
                }
            }
            Input.Clear();
        }
    }

    /// <summary>The game manager with the player and its parts, the main camera with the camera manager and its effect, the minimap camera, and monsters.</summary>
    public sealed class World
    {
        public readonly PlayerHandler Player;
        public readonly Camera Camera;
        public readonly CameraManager CameraManager;
        public readonly List<MonsterDamage> Monsters = new List<MonsterDamage>();

        public World()
        {
            GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
            GameObject player = new GameObject("Player");
            Player = player.AddComponent<PlayerHandler>();
            Player.Movement = player.AddComponent<MovementPlayer>();
            Player.Attack = player.AddComponent<AttackPlayer>();
            Player.farmAction = player.AddComponent<FarmActionPlayer>();
            Player.Taming = player.AddComponent<TamingPlayer>();
            Player.Stat = player.AddComponent<StatPlayer>();
            manager.player = Player;
            GameObject camera = new GameObject("Main Camera");
            Camera = camera.AddComponent<Camera>();
            CameraManager = camera.AddComponent<CameraManager>();
            CameraManager.depthOfField = camera.AddComponent<DepthOfFieldEffect>();
            new GameObject("Minimap Camera").AddComponent<MinimapCamera>();
        }

        public void AddMonster(string name, float x, float z, bool tamed, bool party, bool dead)
        {
            GameObject monster = new GameObject(name);
            monster.transform.position = new Vector3(x, 0f, z);
            MonsterDamage damage = monster.AddComponent<MonsterDamage>();
            damage.Monster = monster.AddComponent<MonsterHandler>();
            damage.Monster.tamed = tamed;
            damage.deadMotionStart = dead;
            if (party)
            {
                Player.Taming.partyMonsterSlot = Player.Stat.currentPetStat.Count;
                Player.Stat.currentPetStat.Add(damage.Monster);
            }
            Monsters.Add(damage);
        }

        /// <summary>The names of the monsters whose marker shows, joined by commas.</summary>
        public string Marked
        {
            get { return string.Join(",", Monsters.Where(m => m.Monster.markerShown).Select(m => m.name)); }
        }

        /// <summary>Sets the bool field of that name on whichever part of the player has it.</summary>
        internal void Set(string field, bool value)
        {
            foreach (Component part in Player.gameObject.components)
            {
                part.GetType().GetField(field)?.SetValue(part, value);
            }
        }
    }

    /// <summary>
    /// The world with the plug-in loaded as the loader loads it, run from a script: one frame a
    /// line, see README.md.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public readonly World World = new World();
        /// <summary>Where the state line of each frame goes.</summary>
        public TextWriter Out = TextWriter.Null;
        private readonly List<BaseUnityPlugin> _plugins;
        private int _frame;

        public Session(Assembly plugin)
        {
            _plugins = Chainloader.Load(plugin);
        }

        /// <summary>Destroys the plug-in's object, so that its OnDestroy runs.</summary>
        public void Unload()
        {
            foreach (BaseUnityPlugin p in _plugins)
            {
                Object.Destroy(p.gameObject);
            }
        }

        public void Run(string script)
        {
            foreach (string line in script.Split('\n'))
            {
                int hash = line.IndexOf('#');
                string[] tokens = (hash < 0 ? line : line.Substring(0, hash)).Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0 && hash >= 0)
                {
                    continue;
                }
                if (tokens.Length > 0 && tokens[0] == "monster")
                {
                    World.AddMonster(tokens[1], Number(tokens[2]), Number(tokens[3]), tokens.Contains("tamed"), tokens.Contains("party"), tokens.Contains("dead"));
                    continue;
                }
                string repeat = tokens.LastOrDefault(t => t.Length > 1 && t[0] == 'x' && char.IsDigit(t[1]));
                for (int i = repeat == null ? 1 : int.Parse(repeat.Substring(1)); i > 0; i--)
                {
                    foreach (string token in tokens.Where(t => t != repeat))
                    {
                        Press(token);
                    }
                    Engine.Frame();
                    _frame++;
                    Out.WriteLine(State());
                }
            }
        }

        private void Press(string token)
        {
            string[] parts = token.Split(':', 2);
            string[] pair = parts.Length > 1 ? parts[1].Split(',', '=') : null;
            switch (parts[0])
            {
                case "rmb":
                    Input.RightMouse = true;
                    break;
                case "hold":
                    Input.Held.Add(Enum.Parse<KeyCode>(parts[1]));
                    break;
                case "mouse":
                    Input.Axes["Mouse X"] = Number(pair[0]);
                    Input.Axes["Mouse Y"] = Number(pair[1]);
                    break;
                case "wheel":
                    Input.Axes["Mouse ScrollWheel"] = Number(parts[1]);
                    break;
                case "move":
                    Input.Axes["Horizontal"] = Number(pair[0]);
                    Input.Axes["Vertical"] = Number(pair[1]);
                    break;
                case "set":
                    World.Set(pair[0], bool.Parse(pair[1]));
                    break;
                default:
                    Input.Down.Add(Enum.Parse<KeyCode>(token));
                    break;
            }
        }

        /// <summary>The frame; the camera; the Distance setting; the minimap; the player; the marked monsters; the depth-of-field effect.</summary>
        public string State()
        {
            Transform cam = World.Camera.transform;
            Transform player = World.Player.transform;
            DepthOfFieldEffect dof = World.CameraManager.depthOfField;
            float distance = ((ConfigEntry<float>)_plugins[0].Config.Entries.First(e => e.Key == "Distance")).Value;
            string marked = World.Marked;
            return string.Format(CultureInfo.InvariantCulture,
                "frame {0}: camera {1} yaw {2:0.#} pitch {3:0.#} fov {4:0.#} | distance {5:0.##} | minimap {6:0.#} | player {7} yaw {8:0.#} | marked {9} | dof {10} {11:0.###} {12:0.###} {13:0.###}",
                _frame, Point(cam.position), Angle(cam.eulerAngles.y), Angle(cam.eulerAngles.x), World.Camera.fieldOfView,
                distance, MinimapCamera.yRot, Point(player.position), Angle(player.eulerAngles.y),
                marked.Length > 0 ? marked : "-", dof.enabled ? "on" : "off", dof.focalLength, dof.focalSize, dof.aperture);
        }

        /// <summary>Ends the world, so that the next session starts on a clean engine.</summary>
        public void Dispose()
        {
            foreach (GameObject g in GameObject.All.ToArray())
            {
                Object.Destroy(g);
            }
            Input.Clear();
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Point(Vector3 p)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", p.x, p.y, p.z);
        }

        /// <summary>From -180 to 180, so that a look upwards reads as a negative pitch.</summary>
        private static float Angle(float degrees)
        {
            float a = degrees > 180f ? degrees - 360f : degrees;
            return MathF.Round(a, 1) + 0f;
        }
    }
}
