/*
 * Tests that boot the game through World.Start from a save text and then check the player, the map
 * and object states, or check how loading configuration, maps and input key names handles bad
 * input. Each test resets the shared static engine, so they run one after another.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace StarTaker.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsInTheSavedLevelAtTheSavedPortalWithTheSavedStates()
        {
            // The save names the level, the portal to spawn at, and a saved state for each target
            // and trigger.
            var game = World.Start(@"{ ""current-level"": ""level1"", ""starting-portal"": ""ToLevel2"", ""levels"": { ""level1"": {
                ""targets"": [ { ""name"": ""Target_Door"", ""state"": ""Off"" } ],
                ""triggers"": [ { ""name"": ""Trigger_Lever"", ""state"": ""On"" }, { ""name"": ""Trigger_Pad"", ""state"": ""Off"" } ] } } }");
            // Five frames pass so the restored states and the spawn take effect before anything is
            // checked.
            World.Run(5);

            Assert.Equal("level1", game.Map.Name);
            Assert.Equal(29.0f, World.Player.transform.position.x, 2);
            Assert.Equal(1.0f, World.Player.transform.position.y, 1);
            // A door saved as Off is expected to have its collider disabled.
            Assert.False(GameObject.Find("Target_Door").GetComponent<BoxCollider2D>().enabled);
            Assert.Equal("On", GameObject.Find("Trigger_Lever").GetComponent<Trigger>().SaveToState().State);
        }

        [Fact]
        public void MissingConfigurationFileIsAnArgumentException()
        {
            Assert.Throws<ArgumentException>(() => Configuration.MainConfiguration.Load("missing.json"));
        }

        [Fact]
        public void MapLoadRefusesOtherVersionsOrientationsAndTileShapes()
        {
            // Each case holds text found in level2.tmx, its replacement, and a word the exception
            // message must contain.
            var cases = new[]
            {
                ("map version=\"1.0\"", "map version=\"1.2\"", "version"),
                ("orientation=\"orthogonal\"", "orientation=\"isometric\"", "Orientation"),
                ("tilewidth=\"16\" tileheight=\"16\">\n <prop", "tilewidth=\"16\" tileheight=\"8\">\n <prop", "square"),
            };
            var level = File.ReadAllText(Path.Combine(World.StreamingAssets, "Levels", "level2.tmx"));
            var path = Path.Combine(World.StreamingAssets, "Levels", "refused.tmx");
            foreach (var (oldText, newText, reason) in cases)
            {
                // Each case overwrites the same refused.tmx, built from the untouched level text,
                // so only one change is tested at a time.
                File.WriteAllText(path, level.Replace(oldText, newText));
                Assert.Contains(reason, Assert.Throws<ArgumentException>(() => Map.Load(path)).Message);
            }
        }

        [Fact]
        public void ATileColliderOfAnUnsupportedShapeIsSkippedAndTheOtherTilesKeepTheirs()
        {
            // Tile 9, with an ellipse collider, is inserted before tile 0 of a copy of level1.
            var save = World.LevelSave("ellipse", "level1", "<tile id=\"0\">",
                "<tile id=\"9\"><objectgroup><object id=\"1\" width=\"16\" height=\"16\"><ellipse/></object></objectgroup></tile><tile id=\"0\">", "Start");
            Assert.Contains("'Ellipse', which is unsupported", World.Log(() => World.Start(save)));
            World.Run(5);
            // The player still stands near y = 1, so the other tiles kept their colliders.
            Assert.Equal(1.0f, World.Player.transform.position.y, 1);
        }

        [Fact]
        public void MapLoadOfAMissingFileIsNull()
        {
            // A missing map returns null, while a missing configuration file throws.
            Assert.Null(Map.Load("Levels/missing.tmx"));
        }

        [Fact]
        public void InvalidKeyNameMakesNoInputSystem()
        {
            var config = new Configuration.Input
            {
                ActivateTriggerKey = "E", NextScreenshotKey = "RightArrow", PreviousScreenshotKey = "LeftArrow",
                ReloadKey = "NoSuchKey", TakeScreenshotKey = "F12", ToggleScreenshotViewingModeKey = "Tab",
            };
            // One unknown key name is enough for Create to return null.
            Assert.Null(InputSystem.Create(config));
        }
    }
}
