using System.IO;
using UnityEngine;
using Xunit;

namespace StarTaker.Tests
{
    public class LevelObjectTests
    {
        private const string c_doorOpen = @"{ ""current-level"": ""level1"", ""starting-portal"": ""Start"", ""levels"": { ""level1"": {
            ""targets"": [ { ""name"": ""Target_Door"", ""state"": ""Off"" } ],
            ""triggers"": [ { ""name"": ""Trigger_Lever"", ""state"": ""On"" }, { ""name"": ""Trigger_Pad"", ""state"": ""Off"" } ] } } }";

        [Fact]
        public void LeverTogglesTheDoorOnlyWhenTouchedAndThePlayerWalksThroughTheOpenDoor()
        {
            World.Start();
            var door = GameObject.Find("Target_Door");
            World.Key(KeyCode.E);
            Assert.True(door.GetComponent<BoxCollider2D>().enabled);

            World.Hold("Horizontal", 1, 40);
            World.Key(KeyCode.E);
            Assert.False(door.GetComponent<BoxCollider2D>().enabled);
            Assert.False(door.GetComponent<SpriteRenderer>().enabled);
            World.Key(KeyCode.E);
            Assert.True(door.GetComponent<BoxCollider2D>().enabled);
            World.Key(KeyCode.E);
            World.Hold("Horizontal", 1, 40);
            Assert.True(World.Player.transform.position.x > 8.0f);
        }

        [Fact]
        public void PressurePadRunsItsPlatformOnlyWhilePressed()
        {
            World.Start(c_doorOpen);
            var lift = GameObject.Find("Moving_Lift").transform;
            var pad = GameObject.Find("Trigger_Pad").GetComponent<Trigger>();
            World.Place(8.5f, 1.0f);
            World.Run(10);
            Assert.Equal(4.0f, lift.position.y);

            World.Hold("Horizontal", 1, 20);
            World.Run(10);
            Assert.Equal("On", pad.SaveToState().State);
            Assert.True(lift.position.y > 4.1f);

            World.Hold("Horizontal", 1, 20);
            Assert.Equal("Off", pad.SaveToState().State);
            var stopped = lift.position.y;
            World.Run(10);
            Assert.Equal(stopped, lift.position.y);
        }

        [Fact]
        public void PlatformWithNoTriggerGoesBackAndForthAndThePlayerCanStandOnIt()
        {
            World.Start();
            var platform = GameObject.Find("Moving_Platform").transform;
            World.Place(17.2f, 3.2f);
            World.Run(8);
            Assert.Equal(3.0f, World.Player.transform.position.y, 1);

            World.Run(140);
            var end = platform.position.x;
            Assert.Equal(20.0f, end, 1);
            World.Run(10);
            Assert.True(platform.position.x < end - 0.1f);
        }

        [Fact]
        public void TriggerChangeSavesTheLevelAndARestartRestoresIt()
        {
            World.Start();
            World.Hold("Horizontal", 1, 40);
            World.Key(KeyCode.E);

            var save = File.ReadAllText(World.SaveFile);
            Assert.Contains("\"current-level\": \"level1\"", save);
            Assert.Contains("\"starting-portal\": \"Start\"", save);
            Assert.Matches("\"Target_Door\",\\s+\"state\": \"Off\"", save);
            Assert.Matches("\"Trigger_Lever\",\\s+\"state\": \"On\"", save);

            Engine.Reset();
            Host.Program.Boot();
            Assert.False(GameObject.Find("Target_Door").GetComponent<BoxCollider2D>().enabled);
        }

        [Fact]
        public void TargetWithAMissingTriggerIsSkippedWithAnErrorAndTheLevelLoads()
        {
            var save = World.LevelSave("broken", "level1", "value=\"Trigger_Lever\"", "value=\"Trigger_Nothing\"", "Start");
            var log = World.Log(() => World.Start(save));

            Assert.Contains("Error: Failed to locate target's trigger object 'Trigger_Nothing'.", log);
            Assert.Null(GameObject.Find("Target_Door").GetComponent<OnOffTarget>());
            Assert.NotNull(GameObject.Find("ToLevel2").GetComponent<Portal>());
            Assert.Equal(2.0f, World.Player.transform.position.x);
        }
    }
}
