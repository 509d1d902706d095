/*
 * Checks the chart editor by driving its scenes through the string commands of game.Do, then
 * reading back on-screen texts, panel visibility, GameData and the chart files written under
 * game.Data. Most tests start from NewChart, which fills in the info panel for song ID 9 (BPM 120,
 * volume 80, offset 0, beat 4, the sample wav) and closes it into edit mode on measure 1. A save
 * with M from there lands in Data/Songs/9.chart. Row turns a gate index into the y coordinate used
 * by grid clicks, and each test disposes its Game when its using block ends.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ChartMakerTests
{
    /// <summary>
    /// Gives the path of the sample song's wav inside the test's data folder. NewChart uses it as
    /// the default wave file, and saved charts are expected to carry it on their WAVE line.
    /// </summary>
    static string Wav(Game game) => Path.Combine(game.Data, "Data/Songs/0.wav");

    /// <summary>A new chart for the sample song's wav: the info panel filled in, then editing.</summary>
    static Game NewChart(string wav = null)
    {
        var game = new Game("ChartMakerScene");
        // ID 9 becomes both the saved file's name and its ID line. Every field, beat included, is
        // set before DisplayInfoPanel False, because a missing beat keeps the info panel open, as
        // NewChartNeedsBpmVolumeOffsetAndBeat shows.
        return game.Do("call ChartMaker.CloseInitialPanel newChart", "set ifID 9", "set ifTitle Re:Nine", "set ifBPM_InfoPanel 120", "set ifVol 80",
            "set ifOffset 0", "set ifBeat_InfoPanel 4", "set ifWav " + (wav ?? Wav(game)), "call ChartMaker.DisplayInfoPanel False");
    }

    /// <summary>
    /// Rows 0 to 7 spread over 8.33 units downward from 4.78, about 1.19 apart. For example, Row(0)
    /// is 4.78, Row(3) is 4.78 - 24.99/7 ≈ 1.21, and Row(7) is -3.55.
    /// </summary>
    static float Row(int gate) => 4.78f - 8.33f * gate / 7;

    [Fact]
    public void HomeOpensTheEditorAndTestPlaysAChartBackToHome()
    {
        using (var game = new Game("ChartMaker_Home"))
        {
            game.Do("call ChartMaker_HomeManager.OnClick MakeChart");
            Assert.NotNull(Game.Find<ChartMaker>());
            game.Do("call ChartMaker.BackToHome", "call ChartMaker_HomeManager.OnClick BPM");
            // After BackToHome, the BPM button leaves the home scene, so no home manager is found.
            Assert.Null(Game.Find<ChartMaker_HomeManager>());
            game.Do("load ChartMaker_Home", "call ChartMaker_HomeManager.OnClick TestPlay");
            Assert.True(Game.Shows("testPlayPanel"));
            // Cancel hides the panel, and TestPlay with no chart path set leaves the game on the
            // home scene, as the next two asserts check.
            game.Do("call ChartMaker_HomeManager.OnClick TestPlay_Cancel", "call ChartMaker_HomeManager.TestPlay NORMAL");
            Assert.False(Game.Shows("testPlayPanel"));
            Assert.NotNull(Game.Find<ChartMaker_HomeManager>());

            var chart = Path.Combine(game.Data, "test.chart");
            // The test chart is the sample chart with a WAVE line for the sample wav put first and
            // a line starting with // appended. Loading it must still give 15 notes and the header
            // values checked below.
            File.WriteAllText(chart, "WAVE:" + Wav(game) + "\n" + game.Read("Data/Songs/0.chart") + "// the end\n");
            game.Do("set ifChartPath " + chart, "call ChartMaker_HomeManager.TestPlay NORMAL");
            Assert.Equal(15, Game.Find<GameDirector>().notesList.Count);
            // Index 1 of level is read as the NORMAL level, matching dDifficulty 1 meaning NORMAL
            // in the tests below.
            Assert.True(GameData.testPlay && GameData.chart.songTitle == "トロピカル無職" && GameData.chart.level[1] == 8 && GameData.chart.songVol == 0.8f);
            // The test play ends and goes back to the home scene with no further input; 20 is the
            // limit given to FramesUntil.
            Game.FramesUntil<ChartMaker_HomeManager>(20);
            Assert.NotNull(Game.Find<ChartMaker_HomeManager>());
        }
    }

    [Fact]
    public void NewChartNeedsBpmVolumeOffsetAndBeat()
    {
        using (var game = new Game("ChartMakerScene"))
        {
            game.Do("call ChartMaker.CloseInitialPanel newChart");
            Assert.True(Game.Shows("infoPanel") && !Game.Shows("initialPanel"));
            game.Do("set ifBPM_InfoPanel 120", "set ifVol 80", "set ifOffset 0", "call ChartMaker.DisplayInfoPanel False");
            // BPM, volume and offset alone are not enough. While the beat is still empty, the info
            // panel stays open and editMode stays false.
            Assert.True(Game.Shows("infoPanel") && !Game.Find<ChartMaker>().editMode);
            game.Do("set ifBeat_InfoPanel 4", "call ChartMaker.DisplayInfoPanel False");
            Assert.True(Game.Shows("mainUI") && !Game.Shows("infoPanel") && Game.Find<ChartMaker>().editMode);
            // The new chart has a single measure, and the info panel values are copied into the
            // editor's own fields.
            Assert.Equal(("1小節目(全1小節)", "120", "4"), (Game.Text("tMeasure"), Game.Text("ifBPM"), Game.Text("ifBeat")));
            // The working directory is process-wide state. It is pointed at the data folder here
            // so the save below lands where the assert looks, and it stays changed afterwards.
            Environment.CurrentDirectory = game.Data;
            game.Do("press D", "press M");
            Assert.True(File.Exists(Path.Combine(game.Data, "NewChart.chart")), "a chart with no wav is saved in the working directory");
        }
    }

    [Fact]
    public void KeysAndGridClicksPutNotes()
    {
        using (var game = NewChart())
        {
            game.Do("press D");
            Assert.Equal("1:1", Game.Text("tMeasureCode"));
            // After Shift+J, panelLong is open and waits for a long-note length.
            game.Do("press D", "press LeftControl+F", "press LeftShift+J");
            Assert.True(Game.Shows("panelLong"));
            // A length of 0 is refused, and ConfirmLong leaves the panel open. The 2 given next is
            // accepted and shows up in braces in the measure code.
            game.Do("press K", "set ifLong 0", "call ChartMaker.ConfirmLong");
            Assert.True(Game.Shows("panelLong"));
            game.Do("set ifLong 2", "call ChartMaker.ConfirmLong");
            Assert.False(Game.Shows("panelLong"));
            Assert.Equal("2:2&3{2}:3", Game.Text("tMeasureCode"));

            // The middle-button click and the Shift-held left click each wait for a length in
            // ConfirmLong. Their lengths, 1 and 0.5, appear in braces in the expected code, which
            // has grown to two comma-separated entries.
            game.Do("press UpArrow", $"click 0.4 {Row(3)} Left", $"click -9.1 {Row(0)} Right", $"click 0.4 {Row(5)} Middle", "set ifLong 1", "call ChartMaker.ConfirmLong",
                "hold LeftShift", $"click -9.1 {Row(7)} Left", "release LeftShift", "set ifLong 0.5", "call ChartMaker.ConfirmLong");
            Assert.Equal("2:1&3{0.5}:8,1:4&3{1}:6", Game.Text("tMeasureCode"));
        }
    }

    [Fact]
    public void MeasuresStepsAndTheirSettingsAreSavedAndOpenAgainTheSame()
    {
        using (var game = NewChart())
        {
            // LPB 4 gives each measure four steps (shown as 1/4). RightArrow, RightArrow,
            // LeftArrow leave the cursor on step 2, where K puts the note later seen as the second
            // entry of 0,1:4,0,0. Shift+RightArrow then opens measure 2, still empty (code 0).
            game.Do("set ifLPB 4", "press RightArrow", "press RightArrow", "press LeftArrow", "press K", "press LeftShift+RightArrow");
            Assert.Equal(("2小節目(全2小節)", "1/4", "0"), (Game.Text("tMeasure"), Game.Text("tBeat"), Game.Text("tMeasureCode")));
            // The values typed on measure 2 end up in the file as #SCROLLSPEED, #BPMCHANGE, #BEAT
            // and #DELAY lines just ahead of that measure's data, and iflevel 7 becomes the EASY
            // level.
            game.Do("set ifBPM 150", "set ifSpeed 2", "set ifBeat 3", "set ifDelay 0.5", "set iflevel 7", "press E", "press LeftShift+LeftArrow");
            Assert.Equal(("1小節目(全2小節)", "0,1:4,0,0"), (Game.Text("tMeasure"), Game.Text("tMeasureCode")));
            // Moving the scrollbar to 1 jumps to the last measure, which shows the BPM 150 set
            // there.
            game.Do("set scrollbar 1");
            Assert.Equal(("2小節目(全2小節)", "150"), (Game.Text("tMeasure"), Game.Text("ifBPM")));
            // Switching to difficulty 1 (NORMAL) reports the switch in the dialog and shows that
            // difficulty on its own, with a single measure.
            game.Do("call ChartMaker.UpdateMeasure 0", "set dDifficulty 1");
            Assert.Equal(("NORMALの編集に切り替えました。", "1小節目(全1小節)"), (Game.Text("tDialog"), Game.Text("tMeasure")));
            game.Do("call ChartMaker.CloseDialog", "press I", "press M");

            var path = Path.Combine(game.Data, "Data/Songs/9.chart");
            Assert.Equal(path + "に上書き保存しました", Game.Text("tInfo"));
            var saved = File.ReadAllText(path);
            // The file is a header of key:value lines followed by one DIFFICULTY block per edited
            // difficulty. Each block sits between #START and #END, with one line per measure and
            // that measure's steps separated by commas.
            Assert.Equal("ID:9\nTITLE:Re:Nine\nWAVE:" + Wav(game) + "\nBPM:120\nSONGVOL:80\nOFFSET:0\nBEAT:4\n\n" +
                "DIFFICULTY:EASY,7\n#START\n0,1:4,0,0\n#SCROLLSPEED 2\n#BPMCHANGE 150\n#BEAT 3\n#DELAY 0.5\n1:5,0,0,0\n#END\n\n" +
                "DIFFICULTY:NORMAL,0\n#START\n1:8\n#END\n\n\n", saved);

            game.Do("load ChartMakerScene", "set ifChartPath " + path, "call ChartMaker.CloseInitialPanel openChartFile");
            Assert.True(Game.Shows("infoPanel") && Game.Text("ifTitle") == "Re:Nine");
            game.Do("call ChartMaker.DisplayInfoPanel False", "press M");
            // Opening the saved file and saving again with no edits writes the same text, so
            // reading and writing agree for this chart.
            Assert.Equal(saved, File.ReadAllText(path));
        }
    }

    [Fact]
    public void AFileThatFailsTheCheckShowsTheDialogAndLoadsNothing()
    {
        using (var game = NewChart())
        {
            var bad = Path.Combine(game.Data, "bad.chart");
            // A BPM value that is not a number makes the file fail the check.
            File.WriteAllText(bad, "BPM:fast\n");
            game.Do("press D", "set ifChartPath " + bad, "call ChartMaker.ReLoadChartFile");
            Assert.True(Game.Shows("dialogPanel"));
            Assert.Equal("譜面データに問題があるため読み込めませんでした。", Game.Text("tDialog"));
            // The notes already in the editor are kept: the measure code is still the 1:1 from the
            // earlier D.
            Assert.Equal("1:1", Game.Text("tMeasureCode"));
            game.Do("call ChartMaker.CloseDialog");
            Assert.False(Game.Shows("dialogPanel"));

            game.Do("load ChartMakerScene", "set ifChartPath " + bad, "call ChartMaker.CloseInitialPanel openChartFile");
            // From the initial panel, the bad file also shows the dialog and keeps the initial
            // panel up. The editor never enters edit mode, so the D afterwards puts no note and
            // the measure code stays empty.
            Assert.True(Game.Shows("dialogPanel") && Game.Shows("initialPanel"));
            game.Do("call ChartMaker.CloseDialog", "press D");
            Assert.Equal("", Game.Text("tMeasureCode"));
            // ReLoadChartFile still works from this state and loads the sample chart.
            game.Do("set ifChartPath " + Path.Combine(game.Data, "Data/Songs/0.chart"), "call ChartMaker.ReLoadChartFile");
            Assert.Equal(("トロピカル無職", Path.Combine(game.Data, "Data/Songs/0.chart") + "を読み込みました。"), (Game.Text("ifTitle"), Game.Text("tInfo")));
        }
    }

    [Fact]
    public void BgmPreviewFollowsTheMusicAndComesBackToItsMeasure()
    {
        using (var game = NewChart())
        {
            // These steps leave three measures with LPB 2 and the cursor on measure 2, where Space
            // starts playback with frontPanel shown.
            game.Do("set ifLPB 2", "press LeftShift+RightArrow", "press D", "press LeftShift+RightArrow", "press LeftShift+LeftArrow", "press Space");
            Assert.True(Game.Shows("frontPanel") && Game.Object("se").GetComponent<AudioSource>().isPlaying);
            // The asserts match a 2-unit measure (120 BPM, 4 beats) split into two steps of 1,
            // counted from the start of measure 2. At 1.2 the cursor is in step 2/2, at 3.2 it is
            // in measure 3, and at 5.2 playback is past the last measure.
            Game.Frames(1.2);
            Assert.Equal(("2小節目(全3小節)", "2/2"), (Game.Text("tMeasure"), Game.Text("tBeat")));
            Game.Frames(2);
            Assert.Equal("3小節目(全3小節)", Game.Text("tMeasure"));
            Game.Frames(2);
            // Once playback has passed the last measure, the cursor is back on measure 2, step
            // 1/2, where it started, and the front panel is hidden.
            Assert.Equal(("2小節目(全3小節)", "1/2"), (Game.Text("tMeasure"), Game.Text("tBeat")));
            Assert.False(Game.Shows("frontPanel"));

            // A png given as the wav is refused when Space tries to play it, and the dialog asks
            // for a valid wav path.
            game.Do("call ChartMaker.DisplayInfoPanel True", "set ifWav " + Path.Combine(game.Data, "Data/Songs/NoImage.png"), "call ChartMaker.DisplayInfoPanel False", "press Space");
            Assert.Equal("有効なwavファイルパスを指定してください。", Game.Text("tDialog"));
        }
    }

    [Fact]
    public void TestPlayFromTheEditorComesBackToTheSameChartDifficultyAndMeasure()
    {
        // NewChart followed by M saves Data/Songs/9.chart. That file is then moved to
        // sub/other.chart, so the later asserts can show the editor keeps the path it opened
        // instead of the songs folder.
        using (var game = NewChart().Do("press M"))
        {
            var songs = Path.Combine(game.Data, "Data/Songs/9.chart");
            var other = Path.Combine(game.Data, "sub/other.chart");
            Directory.CreateDirectory(Path.GetDirectoryName(other));
            File.Move(songs, other);
            game.Do("load ChartMakerScene", "set ifChartPath " + other, "call ChartMaker.CloseInitialPanel openChartFile", "call ChartMaker.DisplayInfoPanel False");
            // dDifficulty 2 picks HARD. D on measure 1 and F on measure 2 put one note each before
            // TestPlay.
            game.Do("set dDifficulty 2", "call ChartMaker.CloseDialog", "press D", "press LeftShift+RightArrow", "press F", "call ChartMaker.TestPlay");
            // startMeasure is 1 while the editor showed measure 2, and only one of the two notes
            // reaches notesList.
            Assert.True(GameData.editMode && GameData.debugMode && GameData.startMeasure == 1 && GameData.difficulty == "HARD");
            Assert.Single(Game.Find<GameDirector>().notesList);
            // The test play comes back to the editor on its own, restoring the measure, its code
            // and the HARD selection (dropdown value 2).
            Game.FramesUntil<ChartMaker>(20);
            Assert.Equal(("2小節目(全2小節)", "1:2", 2), (Game.Text("tMeasure"), Game.Text("tMeasureCode"), Game.Object("dDifficulty").GetComponent<TMPro.TMP_Dropdown>().value));
            Assert.Equal(other, Game.Text("ifChartPath"));
            game.Do("press M");
            // Saving overwrites the opened file and does not recreate 9.chart in the songs folder.
            Assert.True(Game.Text("tInfo") == other + "に上書き保存しました" && !File.Exists(songs));
        }
    }
}
