using System;
using System.IO;
using System.Runtime.CompilerServices;
using StarTaker.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StarTaker.Tests
{
    /// <summary>The world the tests play in: one engine, static state, so the tests run one at a time.</summary>
    internal static class World
    {
        /// <summary>
        /// The built Assets folder is only read from, so it keeps the shipped files for every test.
        /// </summary>
        private static readonly string s_shippedAssets = Path.Combine(AppContext.BaseDirectory, "Assets");

        public static string StreamingAssets
        {
            get { return Application.streamingAssetsPath; }
        }

        public static string SaveFile
        {
            get { return Path.Combine(StreamingAssets, "Configuration", "save.json"); }
        }

        public static GameObject Player
        {
            get { return Game.Instance.Scene.GetPlayerGameObject(); }
        }

        /// <summary>Copies the built Assets folder to a fresh folder and points the engine there, before any game class is touched.</summary>
        [ModuleInitializer]
        internal static void CopyAssets()
        {
            // A new folder on each run, so runs never share files and tests never change the built
            // folder.
            var target = Path.Combine(Path.GetTempPath(), "startaker-tests-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(s_shippedAssets, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, Path.GetRelativePath(s_shippedAssets, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                // File.Copy does not overwrite here, which holds only because the target folder is
                // new.
                File.Copy(file, copy);
            }

            // Set after the copy, so the engine never sees a half-filled folder.
            Application.dataPath = target;
        }

        /// <summary>Starts the world over with the shipped save file, or the given one, and starts the game as the host does.</summary>
        public static Game Start(string save = null)
        {
            Engine.Reset();
            // The shipped save is read from the built folder, because earlier tests overwrite the
            // copy.
            File.WriteAllText(SaveFile, save ?? File.ReadAllText(Path.Combine(s_shippedAssets, "StreamingAssets", "Configuration", "save.json")));
            var screenshots = Path.Combine(StreamingAssets, "Screenshots");
            if (Directory.Exists(screenshots))
            {
                // Screenshots left by earlier tests are removed, so a test sees only its own.
                Directory.Delete(screenshots, true);
            }

            return Program.Boot();
        }

        public static void Run(int frames)
        {
            Program.RunFrames(frames);
        }

        public static void Hold(string axis, float value, int frames)
        {
            Program.Hold(axis, value, frames);
        }

        public static void Key(KeyCode key)
        {
            Input.ReleaseKey(key);
            Engine.RunFrame();
        }

        public static void Jump()
        {
            Input.PressButton("Jump");
            Engine.RunFrame();
        }

        /// <summary>Puts the player at a place, standing still, as a shortcut to where a test plays.</summary>
        public static void Place(float x, float y)
        {
            Player.transform.position = new Vector3(x, y, 0);
            Player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            Run(2);
        }

        /// <summary>What the game logged while the action ran.</summary>
        public static string Log(Action action)
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so an action that throws does not leave later output
                // captured.
                Console.SetOut(console);
            }

            return log.ToString();
        }

        /// <summary>A level made from a shipped one with one text replaced, saved beside it, and a save file that starts there.</summary>
        public static string LevelSave(string level, string shipped, string oldText, string newText, string startingPortal)
        {
            var levels = Path.Combine(StreamingAssets, "Levels");
            // Replace changes every match; if oldText is absent, the level is a plain copy.
            File.WriteAllText(Path.Combine(levels, level + ".tmx"), File.ReadAllText(Path.Combine(levels, shipped + ".tmx")).Replace(oldText, newText));
            // The names go into the JSON unescaped, so they must hold no quotes or backslashes.
            return "{ \"current-level\": \"" + level + "\", \"starting-portal\": \"" + startingPortal + "\", \"levels\": { \"" + level + "\": { \"targets\": [], \"triggers\": [] } } }";
        }

        public static T Field<T>(object obj, string name)
        {
            // Finds only fields declared on the object's own type, not private fields of base
            // types.
            return (T)obj.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(obj);
        }
    }
}
