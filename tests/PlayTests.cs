/*
 * Drives the game's scenes frame by frame through the Game test harness, pressing lane keys at
 * times taken from the audio DSP clock and checking judgments, score, result labels and scene
 * changes. Until and Press turn a chart time into frames and single-frame key taps. TestPlayHard
 * writes a chart file and starts it from the chart editor. DecimalComma runs a test under a German
 * culture. The tests read their results from the static GameData, so each one asserts only after
 * its own play reaches the result or home scene.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
    /// <summary>
    /// Indexed by a note's gate: gates 0 to 3 map to D F J K and gates 4 to 7 to E R U I, so
    /// Lane[n.gate] is the key that hits note n.
    /// </summary>
    static readonly KeyCode[] Lane = { KeyCode.D, KeyCode.F, KeyCode.J, KeyCode.K, KeyCode.E, KeyCode.R, KeyCode.U, KeyCode.I };

    /// <summary>Chooses the sample song's NORMAL chart on the song selection screen and plays it.</summary>
    static Game PlaySample()
    {
        // Bar i of the song list sits at y = 4.5 - 1.5 * i, as the empty chart test computes, so
        // clicking y 4.5 picks the first bar before a difficulty is chosen and played.
        return new Game("SongSelectionScene").Do("click 0 4.5", "call SS_UImanager.level_normal", "call SS_UImanager.play");
    }

    /// <summary>Runs frames up to the one nearest to that dspTime.</summary>
    static void Until(double time)
    {
        while (AudioSettings.dspTime + 1.5 / 60 < time) PlayerLoop.Frame();
    }

    /// <summary>
    /// Waits with Until, holds the keys down for exactly one frame and then releases them, so each
    /// call is a single tap the game sees in that frame; a time of 0 is already past, so the tap
    /// happens on the next frame.
    /// </summary>
    static void Press(double time, params KeyCode[] keys)
    {
        // Until stops once dspTime is within 1.5 / 60 = 0.025 s of the time, so the tap frame is
        // the 60 fps frame nearest to it rather than one after it.
        Until(time);
        foreach (var k in keys) Input.SetKey(k, true);
        PlayerLoop.Frame();
        foreach (var k in keys) Input.SetKey(k, false);
    }

    /// <summary>Test-plays, from the editor's home, a HARD chart of the sample wav with these note lines.</summary>
    static GameDirector TestPlayHard(Game game, string lines)
    {
        // The chart is written into the game's data folder, and its header points WAVE at the
        // sample wav by absolute path at 120 BPM, so a beat lasts 0.5 s; the lines passed in must
        // end with a newline to sit between #START and #END.
        var chart = System.IO.Path.Combine(game.Data, "test.chart");
        System.IO.File.WriteAllText(chart, "ID:8\nWAVE:" + System.IO.Path.Combine(game.Data, "Data/Songs/0.wav") + "\nBPM:120\nOFFSET:0\nBEAT:4\n" +
            "DIFFICULTY:HARD,3\n#START\n" + lines + "#END\n");
        // TestPlay reads the path held in ifChartPath, so the field is set first, and only then is
        // the new GameDirector looked up.
        game.Do("set ifChartPath " + chart, "call ChartMaker_HomeManager.TestPlay HARD");
        return Game.Find<GameDirector>();
    }

    /// <summary>Runs the test under a culture that writes decimals with a comma.</summary>
    static void DecimalComma(System.Action test)
    {
        // The previous culture is restored in finally, so a failed assertion does not leave later
        // tests parsing with a decimal comma.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { test(); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void SongListShowsTitlesLevelsAndJacketAndPlaysOnlyAChartThatExists() => DecimalComma(() =>
    {
        // Runs under a comma culture, so the -0.64 offset and 0.8 volume checked at the end show
        // that the chart's decimals still parse under it.
        using (var game = new Game("SongSelectionScene"))
        {
            Assert.Equal("トロピカル無職", Game.Text("bar_text(Clone)"));
            Assert.Equal(7, PlayerLoop.Objects.Count(o => o.name == "bar(Clone)"));
            // An unplayed chart reports a score of -1, and the sample song starts unlocked.
            Assert.Equal((-1, false), (SaveDataManager.GetScore("0", "EASY"), SaveDataManager.saveData.score_data["0"].isLocked));
            game.Do("click 0 4.5");
            // The sample shows level 0 for easy and hard and 8 for normal, and easy has no chart,
            // as the refused play below shows.
            Assert.Equal(("0", "8", "0"), (Game.Text("easy_Btn_text"), Game.Text("normal_Btn_text"), Game.Text("hard_Btn_text")));
            Assert.Equal(16, Game.Object("Jacket_image").GetComponent<UnityEngine.UI.Image>().sprite.texture.width);
            game.Do("call SS_UImanager.level_easy", "call SS_UImanager.play");
            // Playing a missing chart only logs a message and stays on the song selection screen.
            Assert.Contains("There is no easy chart of this song.", game.Log);
            Assert.NotNull(Game.Find<SS_UImanager>());
            game.Do("call SS_UImanager.level_normal", "call SS_UImanager.play");
            Assert.NotNull(Game.Find<GameDirector>());
            Assert.Equal(("NORMAL", "0.chart", -0.64f, 0.8f), (GameData.difficulty, GameData.chart.chartFile, GameData.chart.offset, GameData.chart.songVol));
        }
    });

    [Fact]
    public void AChartWithNoNotesForTheDifficultyEndsAtTheResult()
    {
        using (var game = new Game("BPM_Counter"))
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(game.Data, "Data/Songs/8.chart"), "ID:8\nTITLE:Empty\nBPM:120\nOFFSET:0\nBEAT:4\n\nDIFFICULTY:HARD,2\n#START\n#END\n");
            game.Do("load SongSelectionScene");
            // The new chart's bar index depends on where song 8 lands in the list, so it is looked
            // up instead of fixed.
            int bar = Game.Find<SongSelectionManager>().charts.FindIndex(c => c.songID == "8");
            // Invariant formatting keeps the y coordinate written as 1.5 for bar 2, whatever the
            // current culture.
            game.Do(System.FormattableString.Invariant($"click 0 {4.5 - 1.5 * bar}"), "call SS_UImanager.level_hard", "call SS_UImanager.play");
            Game.FramesUntil<ResultManager>(5);
            Assert.DoesNotContain("Exception", game.Log);
            // An empty chart gives zero judgments and still reaches the result screen, labelled
            // FAILED.
            Assert.Equal(("FAILED", "< HARD:>Empty"), (Game.Text("ResultUI"), Game.Text("TitleUI")));
        }
    }

    [Fact]
    public void EveryNoteOnTimeIsAllPerfect()
    {
        using (var game = PlaySample())
        {
            var director = Game.Find<GameDirector>();
            Assert.Equal(15, director.notesList.Count);
            Assert.Equal(new[] { 0, 1, 2 }, director.notesList.Select(n => n.type).Distinct().OrderBy(t => t));
            Assert.Contains(director.notesList, n => n.motionProperty != null);
            // Notes sharing a time form a chord and are pressed in the same frame; a type 1 note
            // in the chord also needs Space.
            foreach (var chord in director.notesList.GroupBy(n => n.time))
            {
                var keys = chord.Select(n => Lane[n.gate]).ToList();
                if (chord.Any(n => n.type == 1)) keys.Add(KeyCode.Space);
                var hold = chord.FirstOrDefault(n => n.type == 2);
                if (hold == null) Press(director.initialNoteTime + chord.Key, keys.ToArray());
                else
                {
                    // A held note is pressed at its time and kept down until 0.1 s past its last
                    // tick in longNoteTimes.
                    Until(director.initialNoteTime + chord.Key);
                    Input.SetKey(Lane[hold.gate], true);
                    PlayerLoop.Frame();
                    Assert.Equal("touchedMatl", hold.instance.GetComponent<MeshRenderer>().material.name);
                    // The held mesh length is 6000 / 120 / scrollTime, checked to 3 decimals, for
                    // example 6000 / 120 / 1 = 50 at scrollTime 1.
                    Assert.Equal(6000f / 120 / hold.scrollTime, hold.instance.GetComponent<MeshFilter>().mesh.vertices[2].z, 3);
                    Until(director.initialNoteTime + hold.longNoteTimes.Last() + 0.1);
                    Input.SetKey(Lane[hold.gate], false);
                }
            }
            Game.FramesUntil<ResultManager>(30);
            // The 15 notes yield 17 perfect judgments and a combo of 17, so some notes are judged
            // more than once; all perfect gives 1000000.
            Assert.Equal((1000000, 17, 17, 0, 0, 0, 0), (GameData.score, GameData.perfectCount, GameData.combo, GameData.greatCount, GameData.goodCount, GameData.badCount, GameData.missCount));
            Assert.Equal("ALL_PERFECT", Game.Text("ResultUI"));
            game.Do("click Retry");
            Assert.NotNull(Game.Find<GameDirector>());
        }
    }

    [Fact]
    public void NothingPressedIsEveryNoteMissedAndFailed()
    {
        using (var game = PlaySample())
        {
            Game.FramesUntil<ResultManager>(30);
            // With no input, every one of the 15 notes is a miss and the score is 0.
            Assert.Equal((0, 15, 0), (GameData.score, GameData.missCount, GameData.perfectCount));
            Assert.Equal(("FAILED", "MIss:15", "< NORMAL:>トロピカル無職"), (Game.Text("ResultUI"), Game.Text("MissUI"), Game.Text("TitleUI")));
            game.Do("click SongSelect");
            Assert.NotNull(Game.Find<SS_UImanager>());
        }
    }

    [Fact]
    public void ChartDirectivesChangeTheNoteTimesAndScroll() => DecimalComma(() =>
    {
        using (var game = new Game("ChartMaker_Home"))
        {
            // The expected times trace as follows: 120 BPM in 4 beats makes the first measure 2 s,
            // so its note is at 0; 60 BPM in 2 beats keeps measures at 2 s, putting the next two
            // notes at 2 and 3; DELAY 0.5 moves the last note from 4 to 4.5, and SCROLLTIME 2
            // applies only to that note.
            var notes = TestPlayHard(game, "1:1\n#BPMCHANGE 60\n#BEAT 2\n1:2,1:3\n#DELAY 0.5\n#SCROLLTIME 2\n3{3}:4\n").notesList;
            Assert.Equal(new[] { 0, 2, 3, 4.5 }, notes.Select(n => n.time));
            Assert.Equal(new[] { 1f, 1, 1, 2 }, notes.Select(n => n.scrollTime));
            // The held note's ticks follow every 0.5 s, from 5 to 6.5.
            Assert.Equal(new[] { 5, 5.5, 6, 6.5 }, notes[3].longNoteTimes);
        }
    });

    [Fact]
    public void JudgingWindowsGNoteCapLongNoteTicksAndLaneLights()
    {
        using (var game = new Game("GameScene3D"))
        {
            var director = Game.Find<GameDirector>();
            var notes = director.notesList;
            double at(int i) => director.initialNoteTime + notes[i].time;
            var lane0 = Game.Object("lane0").GetComponent<MeshRenderer>().material;
            // An idle lane glows with an emission green of 0.1.
            Assert.Equal(0.1f, lane0.GetColor("_EmissionColor").g, 3);

            // A press 50 ms early is judged great and fast, lights the lane and spawns a great
            // effect; both the effect and the lane light are gone 0.35 s later.
            Press(at(0) - 0.050, KeyCode.D);
            Assert.Equal("fast", notes[0].fast_or_late);
            Assert.NotNull(GameObject.Find("great(Clone)"));
            Assert.True(lane0.GetColor("_EmissionColor").g > 0.1f);
            Game.Frames(0.35);
            Assert.Null(GameObject.Find("great(Clone)"));
            Assert.Equal(0.1f, lane0.GetColor("_EmissionColor").g, 3);

            // A press 83 ms late still counts and makes the combo 2, while the press 112 ms early
            // below breaks the combo and empties its text.
            Press(at(1) + 0.083, KeyCode.F);
            Assert.Equal("late", notes[1].fast_or_late);
            Assert.Equal("2", Game.Text("Combo"));
            Press(at(2) - 0.112, KeyCode.J);
            Assert.Equal("", Game.Text("Combo"));
            // Note 3 gets no press, and note 4 is hit on time with E, showing a good effect within
            // 0.1 s.
            Press(at(4), KeyCode.E);
            Game.Frames(0.1);
            Assert.NotNull(GameObject.Find("good(Clone)"));
            for (int i = 5; i < 8; i++) Press(at(i), Lane[notes[i].gate]);
            // D is held for 1 s from note 8's time, and then nothing more is pressed until the
            // result.
            Until(at(8));
            Input.SetKey(KeyCode.D, true);
            Game.Frames(1);
            Input.SetKey(KeyCode.D, false);
            Game.FramesUntil<ResultManager>(30);
            // The 17 judgments split into 6 perfect, 1 great, 2 good, 1 bad and 7 miss, with 2
            // fast and 1 late.
            Assert.Equal((6, 1, 2, 1, 7, 2, 1), (GameData.perfectCount, GameData.greatCount, GameData.goodCount, GameData.badCount, GameData.missCount, GameData.fastCount, GameData.lateCount));
            // Integer division gives 798 * 1000000 / 1700 = 469411.
            Assert.Equal(798 * 1000000 / 1700, GameData.score);
        }
    }

    [Fact]
    public void SimultaneousNotesTakeSpaceInTheNextFrameAndKeepABadAsBad()
    {
        using (var game = new Game("ChartMaker_Home"))
        {
            var director = TestPlayHard(game, "2:1,2:2,2:2,0\n");
            double at(int i) => director.initialNoteTime + director.notesList[i].time;
            // Space is tapped on the frame right after D, showing that the Space part of a
            // simultaneous note is still taken one frame later.
            Press(at(0), KeyCode.D);
            Press(0, KeyCode.Space);
            // A press 115 ms late on note 1 gives a bad, and the later F plus Space must not turn
            // that bad into a better judgment.
            Press(at(1) + 0.115, KeyCode.F);
            Game.Frames(0.1);
            Press(at(2), KeyCode.F, KeyCode.Space);
            // Test play returns to the chart editor home when the chart ends.
            Game.FramesUntil<ChartMaker_HomeManager>(20);
            Assert.DoesNotContain("Exception", game.Log);
            Assert.Equal((2, 0, 1, 0), (GameData.perfectCount, GameData.goodCount, GameData.badCount, GameData.missCount));
        }
    }

    [Fact]
    public void PauseResumesInStepWithTheSongAndRetryQuitAndAutoplayWork()
    {
        using (var game = new Game("GameScene3D"))
        {
            var director = Game.Find<GameDirector>();
            var bgm = GameObject.Find("Audio").GetComponent<AudioSource>();
            Game.Frames(4);
            // step is the gap between the DSP clock and the song position, measured from
            // initialNoteTime; resuming must restore it to 2 decimals, so notes stay in step with
            // the audio.
            var step = AudioSettings.dspTime - director.initialNoteTime - bgm.time;
            game.Do("press Escape");
            Assert.True(director.pause && Game.Shows("pausePanel") && !bgm.isPlaying);
            // While paused, the song position must not advance over a further second.
            var position = bgm.time;
            Game.Frames(1);
            Assert.Equal(position, bgm.time);
            game.Do("press Escape");
            Assert.True(!director.pause && !Game.Shows("pausePanel") && bgm.isPlaying);
            Assert.Equal(step, AudioSettings.dspTime - director.initialNoteTime - bgm.time, 2);
            // Escape pauses again, and Resume unpauses without a second Escape.
            game.Do("press Escape", "call GameDirector.Resume");
            Assert.True(!director.pause && bgm.isPlaying);

            // F1 turns autoplay on and logs the new value.
            game.Do("press F1");
            Assert.True(director.autoPlay);
            Assert.Contains("autoPlay:True", game.Log);
            game.Do("call GameDirector.Retry");
            // Retry builds a new GameDirector, and Quit returns to song selection.
            Assert.NotSame(director, Game.Find<GameDirector>());
            game.Do("call GameDirector.Quit");
            Assert.NotNull(Game.Find<SS_UImanager>());
        }
    }
}
