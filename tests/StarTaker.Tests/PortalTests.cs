using System.IO;
using UnityEngine;
using Xunit;

namespace StarTaker.Tests
{
    public class PortalTests
    {
        /// <summary>Walks until the level changes, and stops there.</summary>
        private static void WalkInto(Game game, string level, float direction)
        {
            Input.Hold("Horizontal", direction);
            for (var frame = 0; frame < 200 && game.Map.Name != level; frame++)
            {
                World.Run(1);
            }

            Input.Hold("Horizontal", 0);
            Assert.Equal(level, game.Map.Name);
        }

        private static void WalkIntoTheNextLevel(Game game)
        {
            World.Place(27.0f, 1.0f);
            WalkInto(game, "level2", 1);
        }

        private static AudioSource Music()
        {
            return GameObject.Find("Music").GetComponent<AudioSource>();
        }

        [Fact]
        public void WalkingIntoThePortalLoadsTheNextLevelAtTheNamedPortalAndSaves()
        {
            var game = World.Start();
            WalkIntoTheNextLevel(game);

            Assert.Equal(2.0f, World.Player.transform.position.x);
            var save = File.ReadAllText(World.SaveFile);
            Assert.Contains("\"current-level\": \"level2\"", save);
            Assert.Contains("\"starting-portal\": \"Arrival\"", save);
        }

        [Fact]
        public void ArrivalPortalWaitsOutItsCooldownAndThePortalBackReturnsToTheNamedPortal()
        {
            var game = World.Start();
            WalkIntoTheNextLevel(game);
            World.Hold("Horizontal", -1, 5);
            Assert.Equal("level2", game.Map.Name);
            Assert.Contains("\"starting-portal\": \"Arrival\"", File.ReadAllText(World.SaveFile));

            World.Run(50);
            WalkInto(game, "level1", 1);
            Assert.Equal(2.0f, World.Player.transform.position.x);
        }

        [Fact]
        public void ThePortalBackIntoALevelAppliesItsSavedState()
        {
            var game = World.Start();
            World.Hold("Horizontal", 1, 40);
            World.Key(KeyCode.E);
            WalkIntoTheNextLevel(game);
            World.Run(50);
            WalkInto(game, "level1", -1);

            Assert.False(GameObject.Find("Target_Door").GetComponent<BoxCollider2D>().enabled);
            var save = File.ReadAllText(World.SaveFile);
            Assert.Matches("\"Target_Door\",\\s+\"state\": \"Off\"", save);
            Assert.Matches("\"Trigger_Lever\",\\s+\"state\": \"On\"", save);
        }

        [Fact]
        public void RestartStartsInTheSavedLevelAtTheSavedPortal()
        {
            WalkIntoTheNextLevel(World.Start());

            Engine.Reset();
            var game = Host.Program.Boot();
            Assert.Equal("level2", game.Map.Name);
            Assert.Equal(2.0f, World.Player.transform.position.x);
        }

        [Fact]
        public void EachLevelPlaysItsOwnMusicOnALoop()
        {
            var game = World.Start();
            Assert.True(Music().isPlaying && Music().loop && Music().clip.name == "level1");

            WalkIntoTheNextLevel(game);
            Assert.True(Music().isPlaying && Music().clip.name == "level2");
        }

        [Fact]
        public void PortalWithABadDestinationOrDirectionIsNotCreatedAndTheLevelLoads()
        {
            var cases = new[]
            {
                ("value=\"level2.tmx#Arrival\"", "value=\"level2.tmx\"", "destination 'level2.tmx' is invalid"),
                ("value=\"Right\"", "value=\"Sideways\"", "('Sideways') is not a valid direction"),
            };
            foreach (var (oldText, newText, error) in cases)
            {
                var save = World.LevelSave("broken", "level1", oldText, newText, "Start");
                var log = World.Log(() => World.Start(save));

                Assert.Contains(error, log);
                Assert.Null(GameObject.Find("ToLevel2").GetComponent<Portal>());
                Assert.Equal(2.0f, World.Player.transform.position.x);
            }
        }
    }
}
