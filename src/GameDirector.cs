/*
 * Loads the chosen chart into notes, spawns their objects hidden, and runs play. Start reads song
 * data from GameData, scans the chart file to the selected difficulty, and turns each measure line
 * into Note objects timed in seconds from initialNoteTime. Update launches the group of notes with
 * the earliest launch time once the DSP clock reaches it, ticks the auto-play sound as note times
 * pass, and handles pause. Note controllers report hits through UpdateScore, which scales the
 * running score against totalscore. When every note is launched and the music has stopped, the
 * counts go back into GameData and the scene changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Media;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using UnityEngine.Networking;

public class GameDirector : MonoBehaviour
{
    public string songID;
    public string title;
    public string composer;
    public string chartEditor;
    public string illustrator;
    public string difficulty;
    public int level;
    public string pngPath;
    public int score;
    public int combo;
    public int maxCombo;
    private int totalscore;
    private int actualScore;
    private int perfectCount;
    private int greatCount;
    private int goodCount;
    private int missCount;
    private int badCount;
    private int fastCount;
    private int lateCount;
    public float bpm;
    private int beat;
    private float offset;
    private float songVol;
    private string waveFile;
    private string[] measures;
    public Note[,] notes;
    public GameObject floorNote1;
    public GameObject skyNote1;
    public GameObject floorNote2;
    public GameObject skyNote2;
    public GameObject longNote;
    public double initialNoteTime;
    public float fps;
    /// <summary>
    /// Spawn positions by gate: indices 0 to 3 lie on the floor row and 4 to 7 on a raised row, all
    /// at z 100; motion paths are built around these.
    /// </summary>
    private Vector3[] instantiatePos = new Vector3[8];
    private int perfectScore = 100;
    private int greatScore = 98;
    private int goodScore = 50;
    private AudioSource bgm;
    public double audioTimer;
    private double initialdspTime;
    /// <summary>
    /// Chart file name or path, taken from GameData in Start and joined to the songs folder except
    /// in edit and test-play modes.
    /// </summary>
    public string chart;
    public float defaultJudgeCalibration;
    public bool autoPlay;
    public List<Note> notesList = new List<Note>();
    /// <summary>
    /// The notes that launch next, all sharing the smallest remaining launch time; refilled by
    /// GetNextNotes after each launch.
    /// </summary>
    private Note[] nextNotes;
    SoundPlayer[] se = new SoundPlayer[2];
    public GameObject pausePanel;
    public bool pause;
    public bool play;
    public bool finished;
    /// <summary>
    /// Notes not yet launched; GetNextNotes searches only this list, and Update removes notes as
    /// they go out.
    /// </summary>
    private List<Note> notesList_notLaunched = new List<Note>();
    /// <summary>
    /// Index into notesList of the next note whose judgment time drives the auto-play sound.
    /// </summary>
    int noteCounter;
    
    // Start is called before the first frame update
    void Start()
    {
        // Added into offset below, together with the user's calibration setting.
        defaultJudgeCalibration = -0.12f;
        se[0] = new SoundPlayer(Application.dataPath + "/ChartMaker/Woodblock.wav");
        se[1] = new SoundPlayer(Application.dataPath + "/ChartMaker/Woodblock.wav");
        instantiatePos[0] = new Vector3(-1.5f, 0.01f, 100f);
        instantiatePos[1] = new Vector3(-0.5f, 0.01f, 100f);
        instantiatePos[2] = new Vector3(0.5f, 0.01f, 100f);
        instantiatePos[3] = new Vector3(1.5f, 0.01f, 100f);
        instantiatePos[4] = new Vector3(-1.125f, 1, 100f);
        instantiatePos[5] = new Vector3(-0.375f, 1, 100f);
        instantiatePos[6] = new Vector3(0.375f, 1, 100f);
        instantiatePos[7] = new Vector3(1.125f, 1, 100f);

        #region ゲーム開始初期化
        perfectScore = 100;
        greatScore = 98;
        goodScore = 50;
        pause = false;
        play = false;
        finished = false;
        #endregion

        #region 曲初期化
        // An empty songID means no chart was chosen before this scene, so a sample chart and the
        // NORMAL difficulty are filled in.
        if(GameData.chart.songID == ""){
            GameData.chart = new Chart{
                songID = "0", songTitle = "トロピカル無職", composer = "サンプル作曲者", chartEditor = "サンプル譜面師", illustrator = "サンプル絵師", chartFile = "0.chart", bpm = 120, offset = -0.64f, beat = 4, songVol = 0.8f, jacketPath = Application.dataPath + "/Data/Songs/NoImage.png"
            };
            GameData.chart.level[1] = 8;
            GameData.difficulty = "NORMAL";

            GameData.token = "YOUR_TOKEN_HERE";
            GameData.player_name = "developer";
        }
        songID = GameData.chart.songID;
        title = GameData.chart.songTitle;
        composer = GameData.chart.composer;
        chartEditor = GameData.chart.chartEditor;
        illustrator = GameData.chart.illustrator;
        
        string[] difficulties = {"EASY", "NORMAL", "HARD"};
        difficulty = GameData.difficulty;
        // The difficulty name picks the index into level: EASY 0, NORMAL 1, HARD 2. The sample
        // chart gives NORMAL level 8.
        level = GameData.chart.level[Array.IndexOf(difficulties, difficulty)];

        bpm = GameData.chart.bpm;
        // offset moves both the music start and the note clock; a chart offset of -0.64 plus the
        // -0.12 default and a zero setting gives -0.76.
        offset = GameData.chart.offset + defaultJudgeCalibration + SaveDataManager.saveData.settings.judgeCalibration;
        beat = GameData.chart.beat;
        songVol = GameData.chart.songVol;
        chart = GameData.chart.chartFile;
        waveFile = Application.dataPath + "/Data/Songs/" + songID + ".wav";
        pngPath = Application.dataPath + "/Data/Songs/" + songID + ".png";
        if(!File.Exists(pngPath)){
            pngPath = Application.dataPath + "/Data/Songs/" + "NoImage.png";
        }
        // Edit and test-play modes take the audio path stored in the chart; otherwise the file is
        // named after songID in the songs folder.
        if(GameData.editMode || GameData.testPlay){
            waveFile = GameData.chart.wav;
        }

        Debug.Log(GameData.chart.offset);
        Debug.Log(defaultJudgeCalibration);
        Debug.Log(SaveDataManager.saveData.settings.judgeCalibration);
        #endregion
        //譜面読み込み

        string chartPath = "";
        // Same rule for the chart file: a full path in edit and test-play modes, otherwise a file
        // name in the songs folder.
        if(GameData.editMode || GameData.testPlay){
            chartPath = chart;
        }else{
            chartPath = Application.dataPath + "/Data/Songs/" + chart;
        }
        StreamReader sr = new StreamReader(chartPath);
        while (!sr.EndOfStream)
        {
            string line = sr.ReadLine();
            while (line != null && line.Contains("//"))
            {
                line = sr.ReadLine();
            }
            if (line == null)
            {
                break;
            }
            // The header scan stops on the line holding both the chosen difficulty and its level,
            // as in DIFFICULTY:NORMAL,8, so the measure lines read next belong to that difficulty.
            // Without a match the reader reaches the end and no notes are read.
            if (line.Contains(string.Format("DIFFICULTY:{0},{1}", difficulty, level)))
            {
                break;
            }
        }
        
        // Starting mid-chart drops one line after the difficulty line, then reads and throws away
        // startMeasure measure lines. Comment and directive lines met while skipping are consumed
        // without being applied, and delay still starts at zero, so the first kept measure plays
        // at note time 0.
        if(GameData.debugMode){  
            sr.ReadLine();
            for (int i = 0; i < GameData.startMeasure && !sr.EndOfStream; i++)
            {
                Debug.Log("hello");
                string line = sr.ReadLine();
                while (line != null && (line.Contains("//") || line.Contains("#")))
                {
                    line = sr.ReadLine();
                }
            }
        }
        // delay is the start time in seconds of the current measure, summed over the measures read
        // so far plus any #DELAY values. scrollTime is a note's default travel time until a
        // directive changes it.
        float delay = 0;
        float scrollTime = 1;
        while (!sr.EndOfStream)
        {
            string line = sr.ReadLine();

            #region CHARTファイル読み込み

            while (line != null && line.Contains("//"))
            {
                line = sr.ReadLine();
            }
            // #END closes this difficulty's block, so later difficulties in the same file are
            // never read.
            if (line == null || line == "#END")
            {
                break;
            }
            // Directive lines change values for the measures after them: #DELAY adds seconds,
            // #SCROLLTIME sets travel time, and #SCROLLSPEED sets it to the reciprocal (speed 2
            // gives 0.5). #BEAT and #BPMCHANGE change the next measure's length. A '#' line
            // matching none of these, such as #START, is ignored.
            if (line.Contains("#"))
            {
                if (line.Contains("#DELAY"))
                {
                    delay += float.Parse(line.Replace("#DELAY ", ""), CultureInfo.InvariantCulture);
                }
                else if (line.Contains("#SCROLLTIME"))
                {
                    scrollTime = float.Parse(line.Replace("#SCROLLTIME ", ""), CultureInfo.InvariantCulture);
                }
                else if (line.Contains("#SCROLLSPEED"))
                {
                    scrollTime = 1 / float.Parse(line.Replace("#SCROLLSPEED ", ""), CultureInfo.InvariantCulture);
                }
                else if (line.Contains("#BEAT"))
                {
                    beat = int.Parse(line.Replace("#BEAT ", ""));
                }
                else if (line.Contains("#BPMCHANGE")){
                    bpm = float.Parse(line.Replace("#BPMCHANGE ", ""), CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // For example bpm 120 and beat 4 give 2 seconds per measure.
                float measureTime = 60 / bpm * beat; //1小節の時間
                float subDelay = 0;
                // Commas inside braces become ';' so that the split on ',' below keeps a motion
                // list such as {(1,2,3)} in one subdivision as {(1;2;3)}.
                if (line.Contains("{") && line.Contains("}")){
                    string[] modList = extract(line, "{}");
                    for(int j = 0; j < modList.Length;j++){
                        line = line.Replace("{" + modList[j] +  "}", "{" + modList[j].Replace(",", ";")  +  "}");
                    }
                }
                // Each comma-separated entry is one equal subdivision of the measure: four entries
                // at 2 seconds per measure start 0, 0.5, 1 and 1.5 seconds in.
                string[] ary_line = line.Split(',');

                for (int i = 0; i < ary_line.Length; i++)
                {
                    // "0" marks an empty subdivision. It still moves subDelay forward.
                    if (ary_line[i] != "0")
                    {
                        // '&' joins notes that share one subdivision, as in 1:1&2:5. Each piece is
                        // type:gate, and both are stored one lower, so 2:5 becomes type 1 at gate
                        // 4.
                        string[] measureTypeGateLine = ary_line[i].Split('&');
                        for (int j = 0; j < measureTypeGateLine.Length; j++){
                            // A piece starting with '3' and holding braces is a long note whose
                            // braces hold its length in beats, as in 3:2{2}.
                            if(measureTypeGateLine[j][0] == '3' && measureTypeGateLine[j].Contains("{") && measureTypeGateLine[j].Contains("}")){ //長押しのとき
                                Note note = new Note();
                                string strR = extract(measureTypeGateLine[j], "{}")[0];
                                float beatNum = float.Parse(strR, CultureInfo.InvariantCulture);
                                note.longBeatNum = beatNum;
                                measureTypeGateLine[j] = measureTypeGateLine[j].Replace("{" + strR + "}", ""); //{strn}の削除
                                string[] typeGate = measureTypeGateLine[j].Split(':');
                                note.time = delay + subDelay;
                                note.type = int.Parse(typeGate[0]) - 1;
                                note.gate = int.Parse(typeGate[1]) - 1;
                                note.scrollTime = scrollTime / SaveDataManager.saveData.settings.scrollSpeed;
                                List<double> noteTimes = new List<double>();
                                double n = 0;
                                // Tick times follow the head every 30/bpm seconds, half a beat,
                                // with (int)(2*beatNum)-2 ticks; at bpm 120 and beatNum 2 that
                                // gives two ticks at +0.25 and +0.5 s. Each tick adds one perfect
                                // score to totalscore.
                                for (int k = 0; k < (int)(2 * beatNum) - 2; k++)
                                {
                                    n += 30/bpm;
                                    noteTimes.Add(note.time + n);
                                    totalscore += perfectScore;
                                }
                                note.longNoteTimes = noteTimes.ToArray();
                                notesList.Add(note);
                            }else if (measureTypeGateLine[j].Contains("{") && measureTypeGateLine[j].Contains("}")){ //SUDDEN・HIDDEN
                                Note note = new Note();
                                string strM = extract(measureTypeGateLine[j], "{}")[0];
                                measureTypeGateLine[j] = measureTypeGateLine[j].Replace("{" + strM + "}", ""); //{strn}の削除
                                string[] typeGate = measureTypeGateLine[j].Split(':');
                                note.time = delay + subDelay;
                                note.type = int.Parse(typeGate[0]) - 1;
                                note.gate = int.Parse(typeGate[1]) - 1;
                                note.scrollTime = scrollTime / SaveDataManager.saveData.settings.scrollSpeed;
                                string[] motionLines = extract(strM, "()");
                                List<Vector3> tempmotionLines = new List<Vector3>();
                                Vector3 temp = instantiatePos[note.gate];
                                for (int j2 = 0; j2 < motionLines.Length;j2++){
                                    int j3 = 0;
                                    // An empty () point is filled by stepping evenly toward the
                                    // next given point. With the last point at 0 and two empties
                                    // before 6, the first empty gets (2*0+6)/3=2 and the second
                                    // (1*2+6)/2=4. With no later point, the target is the spawn
                                    // position moved 100 back in z.
                                    if (motionLines[j2] == ""){
                                        Vector3 after = instantiatePos[note.gate] + new Vector3(0, 0, -100);
                                        for (; j3 + j2 < motionLines.Length; j3++){
                                            if(motionLines[j3 + j2] != ""){
                                                string[] xyz = motionLines[j3 + j2].Split(';');
                                                after = new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture));
                                                break;
                                            }
                                        }
                                        Vector3 tempmotion = (j3 * temp + after)/(j3 + 1);
                                        temp = tempmotion;
                                        tempmotionLines.Add(tempmotion);
                                    }else{
                                        string[] xyz = motionLines[j2].Split(';');
                                        Vector3 tempmotion = new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture));
                                        temp = tempmotion;
                                        tempmotionLines.Add(tempmotion);
                                    }
                                }
                                // Every path ends at the spawn position moved 100 back in z.
                                tempmotionLines.Add(instantiatePos[note.gate] + new Vector3(0, 0, -100));
                                note.motionProperty = tempmotionLines.ToArray();
                                notesList.Add(note);
                            }else{ //普通のとき
                                Note note = new Note();
                                string[] typeGate = measureTypeGateLine[j].Split(':');
                                note.time = delay + subDelay;
                                note.type = int.Parse(typeGate[0]) - 1;
                                note.gate = int.Parse(typeGate[1]) - 1;
                                note.scrollTime = scrollTime / SaveDataManager.saveData.settings.scrollSpeed;
                                notesList.Add(note);
                            }
                        }
                    }
                    subDelay += measureTime / ary_line.Length;
                }
                delay += measureTime;
            }
            #endregion
        }
        sr.Close();


        // Adds one perfect score per note to the tick scores added above, so totalscore is the
        // score of an all-perfect play and the denominator in UpdateScore.
        for (int i = 0; i < notesList.Count; i++)
        {
            totalscore += perfectScore;
        }

        #region notesの交通
        //notes[gate, index]
        int[] gateCounter = new int[8];
        // notes[gate, index] lists each gate's notes in chart order; the second dimension is the
        // largest gate count plus one.
        for (int i = 0; i < notesList.Count; i++)
        {
            for (int j = 0; j<8; j++)
            {
                if(notesList[i].gate == j)
                {
                    gateCounter[j]++;
                }
            }
        }
        int maxGateCount = gateCounter.Max();
        notes = new Note [8, maxGateCount + 1];
        gateCounter.Initialize();
        // A fresh array restarts the counters at zero for the fill pass.
        gateCounter = new int[8];
        for (int i = 0; i < notesList.Count; i++)
        {
            notes[notesList[i].gate, gateCounter[notesList[i].gate]] = notesList[i];
            gateCounter[notesList[i].gate]++;
        }
        #endregion

        //開始時刻
        if (offset < 0)
        {
            // Notes start 3 seconds ahead, and a negative offset pushes them later by its size so
            // that the music, scheduled at initialNoteTime + offset, starts no earlier than now +
            // 3. With offset -0.76 notes are anchored at now + 3.76 and the music starts at now +
            // 3.
            initialNoteTime = AudioSettings.dspTime - offset + 3;
        }
        else
        {
            initialNoteTime = AudioSettings.dspTime + 3;
        }

        #region ノーツ生成、初期化
        for (int i = 0; i < notesList.Count; i++)
        {
            // Every note object is created up front and left inactive until its launch.
            notesList[i].instance = Instantiate_Note(notesList[i]);
        }

        for (int i = 0; i < notesList.Count; i++)
        {
            // A note launches scrollTime seconds before its judgment time; launchTime is relative
            // to initialNoteTime.
            notesList[i].launchTime = notesList[i].time - notesList[i].scrollTime;
        }
        #endregion

        #region interval
        for (int i = 0; i < notesList.Count; i++){
            notesList_notLaunched.Add(notesList[i]);
        }

        nextNotes = GetNextNotes();
        // If the earliest launch already lies in the past, initialNoteTime moves later so that it
        // falls one second from now. For launchTime -5 with initialNoteTime at now + 3, the shift
        // is 3 and the launch lands at now + 1.
        if (nextNotes.Length > 0 && nextNotes[0].launchTime + initialNoteTime - AudioSettings.dspTime < 0){
            
            double add = -nextNotes[0].launchTime - initialNoteTime + AudioSettings.dspTime + 1;
            initialNoteTime += add;
            for (int i = 0; i < notesList.Count; i++){
                notesList[i].launchTime = notesList[i].time - notesList[i].scrollTime;
            }

        }
        // PlayBGM schedules the music against initialNoteTime, so it has to start after the shift
        // above.
        StartCoroutine(PlayBGM(waveFile));
        play = true;
        #endregion
    }

    // Update is called once per frame
    void Update()
    {
        #region interval
        fps = 1 / Time.deltaTime;

        if (pause)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Resume();
            }
        }else{
            // Results are written only after the last launch and once the music has stopped; the
            // mode flags pick the next scene.
            if (!bgm.isPlaying && finished)
            {
                GameData.score = score;
                GameData.combo = maxCombo;
                GameData.perfectCount = perfectCount;
                GameData.greatCount = greatCount;
                GameData.goodCount = goodCount;
                GameData.badCount = badCount;
                GameData.missCount = missCount;
                GameData.fastCount = fastCount;
                GameData.lateCount = lateCount;
                if(!GameData.debugMode){
                    SceneManager.LoadScene("ResultScene");
                }
                if(GameData.editMode){
                    SceneManager.LoadScene("ChartMakerScene");
                }
                if(GameData.testPlay){
                    SceneManager.LoadScene("ChartMaker_Home");
                }
            }
            // Escape pauses the music and shows the panel; Resume re-anchors note timing.
            if(Input.GetKeyDown(KeyCode.Escape)){
                bgm.Pause();
                pausePanel.SetActive(true);
                pause = true;
            }

            if (!finished)
            {
                // All notes that share the earliest launch time go out together. An empty result
                // means every note has been launched (from the start, for a chart with no notes).
                if (nextNotes.Length == 0 || nextNotes[0].launchTime + initialNoteTime - AudioSettings.dspTime <= 0)
                {
                    for (int i = 0; i < nextNotes.Length; i++)
                    {
                        nextNotes[i].instance.SetActive(true);
                        nextNotes[i].instance.GetComponent<NoteController>().StartCoroutine("Go");
                        notesList_notLaunched.Remove(nextNotes[i]);
                    }
                    nextNotes.Initialize();
                    nextNotes = GetNextNotes();
                    if (nextNotes.Length == 0)
                    {
                        // finished means every note has been launched, not that every note has
                        // been judged.
                        finished = true;
                    }
                }
            }
            // Advances at most one note per frame, in notesList order, once its judgment time
            // passes; with autoPlay on, each step plays the sound loaded in Start.
            if (noteCounter < notesList.Count && (initialNoteTime + notesList[noteCounter].time - AudioSettings.dspTime <= 0))
            {
                if (autoPlay)
                {
                    se[0].Play();
                }
                noteCounter++;
            }
            // F1 toggles autoPlay at any time while not paused.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                autoPlay = !autoPlay;
                Debug.Log(string.Format("autoPlay:{0}", autoPlay));
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Picks the prefab by note type and gate. Type 2 always uses the long note, gates 0 to 3 use
    /// floor prefabs and 4 to 7 sky prefabs, and type 0 or 1 chooses the variant. Any other type
    /// gets an empty object.
    /// </summary>
    private GameObject Instantiate_Note(Note note)
    {
        GameObject prefab = null;
        if(note.type == 2){
            prefab = longNote;
        }else if (note.gate < 4)
        {
            if (note.type == 0)
            {
                prefab = floorNote1;
            }else if (note.type == 1)
            {
                prefab = floorNote2;
            }
        }else
        {
            if (note.type == 0)
            {
                prefab = skyNote1;
            }else if (note.type == 1)
            {
                prefab = skyNote2;
            }
        }
        if (prefab == null)
        {
            prefab = new GameObject(); //どのパターンにも合致しないときダミー
        }
        GameObject instance = Instantiate(prefab, instantiatePos[note.gate], Quaternion.identity); //音符を生成する
        // The controller gets the travel time and motion path; long notes also get their length in
        // beats and an absolute judgment time on the DSP clock.
        instance.GetComponent<NoteController>().sec = note.scrollTime;
        instance.GetComponent<NoteController>().motionProperty = note.motionProperty;
        instance.GetComponent<NoteController>().gameDirector = GetComponent<GameDirector>();
        if(note.type == 2){
            instance.GetComponent<NoteController>().type = note.type;

            instance.GetComponent<LongNoteController>().beat = note.longBeatNum;
            instance.GetComponent<LongNoteController>().gate = note.gate;
            instance.GetComponent<LongNoteController>().scrollTime = note.scrollTime;
            instance.GetComponent<LongNoteController>().gameDirector = GetComponent<GameDirector>();
            instance.GetComponent<LongNoteController>().judgeTiming = note.time + initialNoteTime;
        }
        // Stays inactive until Update launches it.
        instance.SetActive(false);
        return instance;
    }
    /// <summary>
    /// Returns every unlaunched note tied at the smallest remaining launch time, which is negative
    /// for notes already due; an empty list gives an empty array. nowTime is read once so that the
    /// equality test in the last loop matches the values found earlier.
    /// </summary>
    private Note[] GetNextNotes()
    {
        double mintime = 0;
        double nowTime = AudioSettings.dspTime;
        List<Note> tempArray = new List<Note>();
        for (int i = 0; i < notesList_notLaunched.Count; i++)
        {
            double launchTime = notesList_notLaunched[i].launchTime + initialNoteTime - nowTime;
            // This loop only seeds mintime; the next loop lowers it to the true minimum over the
            // list.
            if (launchTime > 0)
            {
                mintime = launchTime;
                break;
            }
        }
        for (int i = 0; i < notesList_notLaunched.Count; i++)
        {
            double launchTime = notesList_notLaunched[i].launchTime + initialNoteTime - nowTime;
            if (launchTime < mintime)
            {
                mintime = launchTime;
            }
        }
        for (int i = 0; i < notesList_notLaunched.Count; i++)
        {
            if (notesList_notLaunched[i].launchTime + initialNoteTime - nowTime == mintime)
            {
                tempArray.Add(notesList_notLaunched[i]);
            }
        }

        Note[] tempNotes = new Note[tempArray.Count];
        for (int i = 0; i < tempArray.Count; i++)
        {
            tempNotes[i] = tempArray[i];
        }
        return tempNotes;
    }
    /// <summary>
    /// perfect, great and good add points and extend the combo; bad and miss clear it. fast or late
    /// timing is counted separately, and other strings add nothing.
    /// </summary>
    public void UpdateScore(string judge, string timing)
    {
        if (judge == "perfect")
        {
            actualScore += perfectScore;
            perfectCount++;
            combo++;
        }
        else if (judge == "great")
        {
            actualScore += greatScore;
            greatCount++;
            combo++;
        }
        else if (judge == "good")
        {
            actualScore += goodScore;
            goodCount++;
            combo++;
        }
        else if (judge == "bad")
        {
            badCount++;
            combo = 0;
        }
        else if (judge == "miss")
        {
            missCount++;
            combo = 0;
        }

        if(timing == "fast"){
            fastCount++;
        }else if(timing == "late"){
            lateCount++;
        }

        if (combo > maxCombo)
        {
            maxCombo = combo;
        }

        // Scales the score to a million against the all-perfect total, using long arithmetic so
        // that the product does not overflow int: 980 points of a 1000 total give 980000.
        score = (int)(1000000L * actualScore / totalscore);

    }
    /// <summary>
    /// Returns the text between each opening symbol and the next closing one, in order:
    /// extract("3:1{2}", "{}") gives ["2"], and "()" yields an empty string. An opening with no
    /// closing after it adds nothing, and a symbol string not two characters long gives a single
    /// empty string.
    /// </summary>
    private string[] extract(string str, string symbol)
    {
        List<string> returnStrTemp = new List<string>();
        if(symbol.Length != 2){
            return new string[]{""};
        }else{
            for (int i = 0; i <  str.Length; i ++)
            {
                if (str[i] == symbol[0])
                {
                    i++;
                    string temp = "";
                    for (int j = i; j < str.Length; j ++)
                    {
                        if (str[j] == symbol[1])
                        {
                            returnStrTemp.Add(temp);
                            break;
                        }
                        else
                        {
                            temp += str[j];
                            i++;
                        }
                    }
                }
            }
        }
        return returnStrTemp.ToArray();
    }

    /// <summary>
    /// Loads the WAV through a file URL, then schedules playback on the DSP clock at
    /// initialNoteTime + offset, where note time 0 meets the audio. Only a connection error is
    /// logged; otherwise the clip is taken from the response. In debug mode playback begins
    /// bgmStartTime seconds into the clip.
    /// </summary>
    IEnumerator PlayBGM(string path)
    {
        bgm = GameObject.Find("Audio").GetComponent<AudioSource>();
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file:///" + path, AudioType.WAV))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.Log(www.error);
            }
            else
            {
                bgm.clip = DownloadHandlerAudioClip.GetContent(www);
            }
        }
        if(GameData.debugMode){
            bgm.time = GameData.bgmStartTime;
        }
        bgm.PlayScheduled(initialNoteTime + offset);
        bgm.volume = songVol * SaveDataManager.saveData.settings.bgmVol;
    }

    /// <summary>
    /// Re-anchors the note clock to where the music stands. Afterwards now - (initialNoteTime +
    /// offset) equals bgm.time less the seconds of the skipped startMeasure measures, so notes
    /// resume in step with the audio.
    /// </summary>
    public void Resume(){
        double nowTime = AudioSettings.dspTime;
        initialNoteTime += nowTime - (initialNoteTime + offset) - bgm.time + 60 * beat * GameData.startMeasure / bpm;
        bgm.Play();
        pausePanel.SetActive(false);
        pause = false;
    }
    /// <summary>
    /// GameData still holds the chart and difficulty, so the same song restarts.
    /// </summary>
    public void Retry(){
        SceneManager.LoadScene("GameScene3D");
    }
    /// <summary>
    /// Returns to the editor, the editor home or song selection, chosen by the mode flags.
    /// </summary>
    public void Quit(){
        if(GameData.editMode){
            SceneManager.LoadScene("ChartMakerScene");
        }else if(GameData.testPlay){
            SceneManager.LoadScene("ChartMaker_Home");
        }
        else{
            SceneManager.LoadScene("SongSelectionScene");
        }
    }
}
