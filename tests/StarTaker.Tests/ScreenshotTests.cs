using System.IO;
using UnityEngine;
using Xunit;

namespace StarTaker.Tests
{
    public class ScreenshotTests
    {
        [Fact]
        public void TakeScreenshotKeyWritesTheNextNumberedPngOfTheConfiguredSize()
        {
            World.Start();
            World.Key(KeyCode.F12);
            World.Key(KeyCode.F12);

            var texture = new Texture2D(0, 0);
            Assert.True(texture.LoadImage(File.ReadAllBytes(Path.Combine(World.StreamingAssets, "Screenshots", "screenshot_1.png"))));
            Assert.Equal((640, 480), (texture.width, texture.height));

            File.Delete(Path.Combine(World.StreamingAssets, "Screenshots", "screenshot_0.png"));
            World.Key(KeyCode.F5);
            World.Key(KeyCode.F12);
            Assert.True(File.Exists(Path.Combine(World.StreamingAssets, "Screenshots", "screenshot_2.png")));
        }

        [Fact]
        public void ViewingModeDrawsTheScreenshotsInTurnAndIgnoresMovement()
        {
            var game = World.Start();
            Assert.DoesNotContain("Error", World.Log(() =>
            {
                World.Key(KeyCode.Tab);
                World.Key(KeyCode.LeftArrow);
                World.Key(KeyCode.RightArrow);
                World.Key(KeyCode.Tab);
            }));

            World.Key(KeyCode.F12);
            World.Key(KeyCode.F12);
            World.Key(KeyCode.Tab);
            Assert.Equal(InputSystem.InputMode.Screenshot, game.Input.Mode);
            Assert.Equal(640, World.Field<Texture2D>(game, "m_currentScreenshotTexture").width);

            var steps = new[] { (KeyCode.RightArrow, 1), (KeyCode.RightArrow, 0), (KeyCode.LeftArrow, 1) };
            foreach (var (key, shown) in steps)
            {
                var texture = World.Field<Texture2D>(game, "m_currentScreenshotTexture");
                World.Key(key);
                Assert.Equal(shown, World.Field<int>(game.Input, "m_currentScreenshot"));
                Assert.NotSame(texture, World.Field<Texture2D>(game, "m_currentScreenshotTexture"));
            }

            World.Hold("Horizontal", 1, 10);
            Assert.Equal(2.0f, World.Player.transform.position.x);
            World.Key(KeyCode.Tab);
            Assert.Equal(InputSystem.InputMode.Normal, game.Input.Mode);
        }

        [Fact]
        public void ReloadRebuildsTheGameFromTheSaveWithOnePlayerAndOneMap()
        {
            var game = World.Start();
            var player = World.Player;
            var map = GameObject.Find("level1");
            var music = GameObject.Find("Music");
            World.Hold("Horizontal", 1, 20);
            World.Key(KeyCode.F5);

            Assert.True(player == null && map == null && music == null);
            Assert.Equal(2.0f, World.Player.transform.position.x);
            Assert.NotNull(GameObject.Find("level1"));
            Assert.NotNull(GameObject.Find("Music"));
            Assert.Equal(World.Player, GameObject.Find("Player"));
            Assert.True(GameObject.Find("Target_Door").GetComponent<BoxCollider2D>().enabled);
        }
    }
}
