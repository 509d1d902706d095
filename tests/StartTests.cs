/*
 * Loads each listed scene and checks that it starts without an exception and lists its expected
 * object. It then exercises the story text, the dropdown sample and the sound manager's pool of
 * sources.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Theory]
    [InlineData("HomeScene", "HomeManager")]
    [InlineData("SongSelectionScene", "bar(Clone)")]
    [InlineData("GameScene3D", "GameDirector")]
    [InlineData("ResultScene", "ResultManager")]
    [InlineData("ChartMaker_Home", "ChartMaker_HomeManager")]
    [InlineData("ChartMakerScene", "ChartMaker")]
    [InlineData("BPM_Counter", null)]
    [InlineData("Story", "StoryController")]
    [InlineData("DropdownSample", "DropdownSample")]
    [InlineData("Test_iwashi1", "Test_iwashi1")]
    public void EverySceneLoadsAndShowsItsObjectsWithoutException(string scene, string shown)
    {
        using (var game = new Game(scene).Do("show"))
        {
            Assert.DoesNotContain("Exception", game.Log);
            // The show log lists each object as its name followed by a space and a parenthesis;
            // BPM_Counter is checked only for exceptions.
            if (shown != null) Assert.Contains(shown + " (", game.Log);
        }
    }

    [Fact]
    public void StoryTypesEachLineOnSpaceThenShowsTheEnd()
    {
        // storyLineNum is static and outlives a scene, so reflection resets it to 0 to start the
        // story at its first line.
        typeof(StoryController).GetField("storyLineNum", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
        var lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(Game.Root, "Story.txt"));
        using (var game = new Game("Story"))
        {
            game.Do("press Space", "wait 0.3");
            // At 50 ms a character, 0.3 s types about 6 characters, fewer than the first line
            // holds.
            Assert.True(Game.Text("text").Length < lines[0].Length, "typed at 50 ms a character");
            game.Do("press Space");
            foreach (var line in lines)
            {
                if (line != lines[0]) game.Do("press Space");
                // Each line waits its length times 50 ms plus 0.5 s before its full text is
                // checked, for example 1.5 s for 20 characters.
                game.Do("wait " + (line.Length * 0.05 + 0.5));
                Assert.Equal(line, Game.Text("text"));
            }
            game.Do("press Space");
            Assert.Equal("完", Game.Text("text"));
        }
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrTheError()
    {
        using (var game = new Game("DropdownSample"))
        {
            game.Do("call DropdownSample.OnButtonClick");
            Assert.Equal("Error: Please make a selection", Game.Text("text"));
            game.Do("set dropdownWithPlaceholder 2", "set dropdownWithoutPlaceholder 1", "call DropdownSample.OnButtonClick");
            Assert.Equal("Selected values:\n1 - 2", Game.Text("text"));
        }
    }

    [Fact]
    public void SoundManagerPlaysOnAFreeSourceAndDropsTheTwentyFirst()
    {
        using (new Game("GameScene3D"))
        {
            var manager = Game.Find<SoundManager>();
            var sources = manager.gameObject.GetComponents<AudioSource>();
            // The manager owns 20 sources, and playing 20 clips fills every one of them; a 21st
            // play finds none free and is dropped rather than replacing a clip.
            Assert.Equal(20, sources.Length);
            var song = Scenes.Clip("Data/Songs/0.wav");
            var blip = Scenes.Clip("dong.wav");
            for (int i = 0; i < 20; i++) manager.Play(song);
            Assert.All(sources, s => Assert.True(s.isPlaying && s.clip == song));
            manager.Play(blip);
            Assert.DoesNotContain(sources, s => s.clip == blip);
        }
    }
}
