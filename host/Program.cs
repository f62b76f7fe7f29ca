// The host: does the part of the Unity editor's scene for StarTaker and no more. It creates the scene's objects, runs
// frames on the Unity stand-in, and turns commands on standard input into held or pressed input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace StarTaker.Host
{
    public static class Program
    {
        /// <summary>Creates the scene's objects and runs a first frame, in which the Game component starts the game.</summary>
        public static Game Boot()
        {
            new GameObject("Scene");
            new GameObject("Main Camera").AddComponent<Camera>();
            var game = new GameObject("Game").AddComponent<Game>();
            Engine.RunFrame();
            return game;
        }

        /// <summary>Holds the axis at the value for the frames, then lets it go.</summary>
        public static void Hold(string axis, float value, int frames)
        {
            Input.Hold(axis, value);
            RunFrames(frames);
            Input.Hold(axis, 0);
        }

        public static void RunFrames(int frames)
        {
            for (var frame = 0; frame < frames; frame++)
            {
                Engine.RunFrame();
            }
        }

        public static string Status(Game game)
        {
            var player = game.Scene?.GetPlayerGameObject();
            var position = player != null ? string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00})", player.transform.position.x, player.transform.position.y) : "none";
            return string.Format(CultureInfo.InvariantCulture, "map {0}, player {1}, state {2}, input {3}",
                game.Map?.Name ?? "none", position, game.Player?.State.ToString() ?? "none", game.Input?.Mode.ToString() ?? "none");
        }

        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                Application.dataPath = Path.GetFullPath(args[0]);
            }

            var game = Boot();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                var count = words.Length > 1 && int.TryParse(words[1], out var number) ? number : 1;
                switch (words[0])
                {
                    case "left":
                    case "right":
                        Hold("Horizontal", words[0] == "left" ? -1 : 1, count);
                        break;
                    case "up":
                    case "down":
                        Hold("Vertical", words[0] == "down" ? -1 : 1, count);
                        break;
                    case "jump":
                        Input.PressButton("Jump");
                        Engine.RunFrame();
                        break;
                    case "key" when words.Length > 1 && Enum.TryParse<KeyCode>(words[1], out var key):
                        Input.ReleaseKey(key);
                        Engine.RunFrame();
                        break;
                    case "wait":
                        RunFrames(count);
                        break;
                    case "quit":
                        return;
                    default:
                        Console.WriteLine("Unknown command '" + line + "': left N, right N, up N, down N, jump, key NAME, wait N, quit.");
                        continue;
                }

                Console.WriteLine(Status(game));
            }
        }
    }
}
