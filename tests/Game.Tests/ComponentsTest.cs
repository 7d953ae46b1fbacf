/*
 * Tests small standalone components on the engine harness without booting the game: timed word
 * highlighting, a random block texture, scene entry buttons and platform naming.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class ComponentsTest : EngineTest
    {
        [Fact]
        public void MovingTextHighlightsTheLastWordReached()
        {
            // Times are written with a dot whatever the device's culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var text = new GameObject("text").AddComponent<MovingText>();
            text.m_HighlightColor = new Color(1, 0, 0, 1);
            // Each group gives a word and the time it is reached. At 0.8, only Hello (0.5) has
            // been reached, so it alone is highlighted.
            text.Parse("([Hello][0.5])([world][1.2])");

            Assert.Equal("Hello world ", text.GenerateText(0.2f));
            Assert.Equal("<color=#FF0000FF>Hello</color> world ", text.GenerateText(0.8f));
            Assert.Equal("Hello <color=#FF0000FF>world</color> ", text.GenerateText(1.5f));
        }

        static Color[] Pixels(Texture2D t)
        {
            // Row-major order, with index y * width + x.
            var pixels = new Color[t.width * t.height];
            for (int y = 0; y < t.height; y++)
                for (int x = 0; x < t.width; x++) pixels[y * t.width + x] = t.GetPixel(x, y);
            return pixels;
        }

        [Fact]
        public void TextureTestDrawsBlocksOfOneColourAndRedrawsEachFrame()
        {
            // A fixed seed makes the random colours repeatable.
            UnityEngine.Random.InitState(7);
            var go = new GameObject("texture", typeof(SpriteRenderer));
            go.AddComponent<TextureTest>();
            Frames(1);

            Texture2D texture = go.GetComponent<SpriteRenderer>().sprite.texture;
            Assert.Equal(200, texture.width);
            Assert.Equal(200, texture.height);
            Color[] first = Pixels(texture);
            for (int y = 0; y < 200; y++)
                for (int x = 0; x < 200; x++)
                    Assert.Equal(first[(y / 20 * 20) * 200 + x / 20 * 20], first[y * 200 + x]);

            Frames(1);
            Assert.NotEqual(first, Pixels(texture));
        }

        [Fact]
        public void EntryButtonsLoadTheirScenes()
        {
            // Each pair gives a button label and the scene it should load. The entry object is
            // gone after the scene switch.
            foreach (var (button, scene) in new[] { ("AnalyticsEntry", "AnalyticsEntry"), ("Push", "PushDemo"), ("Social", "SocialDemo") })
            {
                new GameObject("entry").AddComponent<Entry>();
                Frames(1);
                GUI.Click(button);
                Frames(1);
                Assert.Equal(scene, SceneManager.GetActiveScene().name);
                Assert.Null(GameObject.Find("entry"));
            }
        }

        [Fact]
        public void SollaTraPlatformNamesThePlatform()
        {
            Application.platform = RuntimePlatform.Android;
            // Each platform value maps to the name that CurrentPlatform reports for it.
            Assert.Equal("Android", SollaTraPlatform.CurrentPlatform());
            Application.platform = RuntimePlatform.IPhonePlayer;
            Assert.Equal("IPhone", SollaTraPlatform.CurrentPlatform());
            Application.platform = RuntimePlatform.WindowsEditor;
            Assert.Equal("Editor", SollaTraPlatform.CurrentPlatform());
        }
    }
}
