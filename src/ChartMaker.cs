/*
 * Edits a rhythm-game chart held as three lists of measures, one per difficulty (EASY, NORMAL,
 * HARD), where each measure holds one list of notes per subdivision. While editMode is true,
 * Update polls the input fields and keyboard each frame and writes changes into the selected
 * measure and beat. MakeChart turns the measures into chart text and writes it to disk;
 * LoadChartFile parses such a file back, creates a hidden marker object for every note, and
 * ValidateChartFile runs the same parse on throwaway variables to check the file first. The fields
 * lpb, bpm, speed and beat mirror the selected measure and its input fields, so code that changes
 * selectedMeasure calls Clear_Markers on the old measure and ReDraw on the new one. Measure start
 * times are running sums, recomputed whenever a BPM, beat count or delay changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Globalization;
using static System.FormattableString;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// The scene component behind the editor screen; its public fields are wired to UI objects and
/// prefabs in the Inspector.
/// </summary>
public class ChartMaker: MonoBehaviour{
    /// <summary>
    /// One bar of one difficulty, with its own tempo, beat count, scroll speed, delay and note
    /// grid.
    /// </summary>
    class Measure{
        public int beat;
        public float bpm;
        public float scrollSpeed;
        public float delay; //直前の小節からの変化分
        /// <summary>
        /// Filled as previous time + 60 / previous bpm * previous beat + own delay, starting at 0;
        /// with bpm 120, beat 4 and no delays the times run 0, 2, 4 seconds.
        /// </summary>
        public float time; //小節の開始時刻
        /// <summary>
        /// The outer index is the subdivision inside the measure, so its count is the measure's own
        /// lpb, and the inner list holds the notes at that subdivision. An empty subdivision is
        /// kept as one note of type 0, never as an empty list, because AddNote, ToString and
        /// PlayBGM read element [0].
        /// </summary>
        public List<List<ChartNote>> simulNotes; //同時ノーツを格納。[拍][ゲート]→0:ノーツなし 1:(通常ノーツ) 2:Gノーツ 3:ロングノーツ
        

        /// <summary>
        /// Builds the measure's line for the chart file: subdivisions joined by "," and notes in
        /// one subdivision joined by "&amp;". Example: subdivisions [normal on gate 0], [empty],
        /// [long 0.5 on gate 2 and G on gate 4] give "1:1,0,3{0.5}:3&amp;2:5".
        /// </summary>
        public override string ToString()
        {
            string str = "";
            List<string> strs = new List<string>();
            for (int i = 0; i < simulNotes.Count; i++)
            {
                List<string> t = new List<string>();
                foreach (var j in simulNotes[i])
                {
                    if (j.type == 0)
                    {
                        t.Add("0");//ノーツが存在しない場合のみ行末に0を表示する
                    }
                    else if (j.type == 1 || j.type == 2)
                    {
                        // Gates are stored from 0 and written from 1, so gate 0 appears as ":1".
                        t.Add($"{j.type}:{j.gate + 1}");
                    }
                    else if (j.type == 3)
                    {
                        // Invariant keeps "." as the decimal point of longBeat, matching the
                        // InvariantCulture parse in the loader; the doubled braces print literal
                        // "{" and "}".
                        t.Add(Invariant($"{j.type}{{{j.longBeat}}}:{j.gate + 1}"));
                    }
                }
                strs.Add(String.Join("&", t));
                // Rebuilt on every pass, so only the join after the last subdivision counts.
                str = String.Join(",", strs);
            }
            if (str == "") str = "0";
            // A measure whose code has no 1, 2 or 3 holds only placeholders, so "0,0,0,0" for an
            // empty lpb 4 measure is shortened to the single "0" that MakeChart and GetLine treat
            // as an empty measure.
            if (!(str.Contains("1") || str.Contains("2") || str.Contains("3")))
            {
                str = "0";
            }
            return str;
        }

        /// <summary>
        /// A new measure has one empty subdivision and scroll speed 1; bpm and beat stay 0 unless
        /// the creator sets them.
        /// </summary>
        public Measure(){
            scrollSpeed = 1;
            simulNotes = new List<List<ChartNote>> {
                    new List<ChartNote> {
                        new ChartNote { type = 0 }
                    }
                };
        }
    }

    /// <summary>
    /// One note, or a type 0 placeholder for an empty subdivision.
    /// </summary>
    class ChartNote{
        public int type; //1:通常 2:G 3:ロングノーツ
        /// <summary>
        /// Zero-based gate, 0 to 7, equal to the index of the key in keys that placed it.
        /// </summary>
        public int gate;
        public float longBeat; //ロングノーツの場合の終了時刻。ノーツの場合の開始時刻は小節下の共通仕様。
        /// <summary>
        /// The scene object drawn for the note; null for placeholders and for notes not yet drawn.
        /// </summary>
        public GameObject noteMarker;
    }

    /// <summary>
    /// Song metadata and per-difficulty levels; level is indexed by the same 0 to 2 difficulty
    /// numbers as measures.
    /// </summary>
    Chart chart = new Chart();
    /// <summary>
    /// Outer index is the difficulty, inner list the measures in order. Start and LoadChartFile
    /// each leave every inner list holding at least one measure, which the many [0] lookups rely
    /// on.
    /// </summary>
    List<List<Measure>> measures = new List<List<Measure>>();
    int difficulty; //0:Easy 1:Normal 2:Hard
    /// <summary>
    /// Maps difficulty numbers to the names used in DIFFICULTY lines, in GameData.difficulty and in
    /// dialog text.
    /// </summary>
    Dictionary<int, string> strDifficulties = new Dictionary<int, string> { { 0, "EASY" }, { 1, "NORMAL" }, { 2, "HARD" } };
    KeyCode[] keys = { KeyCode.D, KeyCode.F, KeyCode.J, KeyCode.K, KeyCode.E, KeyCode.R, KeyCode.U, KeyCode.I };


    [SerializeField] EventSystem eventSystem;
    public GameObject line; //ビートグリッド線のプレハブ

    public GameObject note1;
    public GameObject note2;
    public GameObject note3;

    public GameObject panelLong; //ロングノーツを入力した時表示するパネル
    public GameObject frontPanel; //BGM再生中の操作不能パネル
    public GameObject mainUI;
    public GameObject infoPanel;
    public GameObject initialPanel;
    public GameObject chartArea;
    public GameObject dialogPanel;
    /// <summary>
    /// One grid line object per subdivision of the shown measure; the index matches selectedBeat,
    /// and the line at selectedBeat is drawn green as the cursor.
    /// </summary>
    List<GameObject> lines = new List<GameObject>();
    List<GameObject> presentMarkers = new List<GameObject>();
    /// <summary>
    /// Note prefabs indexed by note type minus 1, filled in Start in the order note1, note2, note3.
    /// </summary>
    List<GameObject> Markers = new List<GameObject>();
    
    public TMP_InputField ifLPB;
    public TMP_InputField ifLong; //ロングノーツの長さを入力
    public TMP_InputField ifBPM; //ユーザーによるBPM入力
    public TMP_InputField ifSpeed; //ユーザーによるスクロールスピード入力
    public TMP_InputField ifBeat;
    public TMP_InputField iflevel;
    public TMP_InputField ifDelay;
    public TMP_Dropdown dDifficulty;
    public Scrollbar scrollbar;
    public TMP_Text tMeasure; // 現在の小節を表示する
    public TMP_Text tMeasureCode; //譜面コードを表示する
    public TMP_Text tBeat; // 現在の拍を表示する
    public TMP_Text tLine; // 現在の行(譜面コードが表示されている先頭から×行目)
    public TMP_Text tDialog;
    public TMP_Text tInfo; // 「保存しました」的な情報通知

    
    public TMP_InputField ifID;
    public TMP_InputField ifTitle;
    public TMP_InputField ifCompose;
    public TMP_InputField ifIllust;
    public TMP_InputField ifEdit;
    public TMP_InputField ifBPM_InfoPanel;
    public TMP_InputField ifVol;
    public TMP_InputField ifOffset;
    public TMP_InputField ifBeat_InfoPanel;

    public TMP_InputField ifWav;
    public TMP_InputField ifChartPath;
    
    public AudioSource bgm;
    public AudioSource se; //ノーツを打ったときの音


    
    /// <summary>
    /// Kept equal to the shown measure's simulNotes.Count; ReDraw, NextMeasure and UpdateMeasure
    /// reread it from the measure.
    /// </summary>
    public int lpb = 1; //Line Per Beat -> 拍を何分割するか
    float bpm;
    float speed = 1;
    int beat;

    /// <summary>
    /// DrawLines resets it to 0 whenever the grid is rebuilt.
    /// </summary>
    int selectedBeat; //拍を選択するために用いる 最小0, 最大lpbー1
    public int selectedMeasure; //ノーツを編集するときに使う。Measureインスタンスのリストとのインデックスとして用いる。
    /// <summary>
    /// Gates all keyboard and field polling in Update; panels and dialogs turn it off and their
    /// handlers turn it back on.
    /// </summary>
    public bool editMode;


    // Start is called before the first frame update
    void Start(){
        // Each difficulty starts with one empty measure. bpm and beat are still 0 here, and
        // DisplayInfoPanel fills in the header values later when it finds the first measure's bpm
        // at 0.
        for(int i = 0; i < 3; i++){
            measures.Add(new List<Measure>());
            measures[i].Add(new Measure{bpm = bpm, beat = beat, scrollSpeed = speed});
        }
        panelLong.SetActive(false);
        frontPanel.SetActive(false);
        Markers.Add(note1);
        Markers.Add(note2);
        Markers.Add(note3);
        // Writing lpb into the field first keeps Update from treating the Inspector value as a
        // user edit.
        ifLPB.text = lpb.ToString(); //Inspector上でのLPBの初期値を設定できるように
        DrawLines(lpb);

        // Set by TestPlay before it leaves the scene, so this branch runs when returning from a
        // test play. It is cleared at once so it runs only that one time.
        if(GameData.editMode){
            GameData.editMode = false;
            LoadChartFile(GameData.chart.chartFile);
            ifChartPath.text = GameData.chart.chartFile;
            switch(GameData.difficulty){
                case "EASY":
                    difficulty = 0; break;
                case "NORMAL":
                    difficulty = 1; break;
                case "HARD":
                    difficulty = 2; break;
            }
            // difficulty is set before the dropdown, so Update sees equal values and does not run
            // its difficulty-switch branch.
            dDifficulty.value = difficulty;

            // Copies the info fields that LoadChartFile just filled back into chart and opens the
            // edit screen.
            DisplayInfoPanel(false);
            // Jumps back to the measure the test play started from.
            UpdateMeasure(GameData.startMeasure);
            initialPanel.SetActive(false); 
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Every frame, each input field is compared with the stored value and only a difference is
        // applied, so writing the same value back into a field changes nothing.
        if(editMode){
            //共通譜面設定
        if(ifLPB.text != "" && ifLPB.text != "-"){
            // Zero or negative LPB is clamped to 1, since DrawLines needs at least one line.
            if(int.Parse(ifLPB.text) <= 0){
                ifLPB.text = "1";
            }
            // A new LPB rebuilds the selected measure through UpdateLPB, which replaces all of
            // that measure's subdivisions with empty ones, so its notes are discarded.
            if(int.Parse(ifLPB.text) != lpb){
                lpb = int.Parse(ifLPB.text);
                UpdateLPB();
                DrawLines(lpb);
            }
        }

        // The BPM field edits only the selected measure, but every later measure's start time
        // depends on it, so all times of this difficulty are recomputed from measure 0. Example:
        // three measures at bpm 120, beat 4 have times 0, 2, 4; setting measure 1 to 60 makes
        // measure 2 start at 2 + 60 / 60 * 4 = 6.
        if(ifBPM.text != "" && float.Parse(ifBPM.text) != bpm){
            bpm = float.Parse(ifBPM.text);
            measures[difficulty][selectedMeasure].bpm = bpm;
            
            //update time
            measures[difficulty][0].time = 0;
            for(int i = 0; i < measures[difficulty].Count()-1; i++){
                measures[difficulty][i+1].time = measures[difficulty][i].time + 60 / measures[difficulty][i].bpm * measures[difficulty][i].beat + measures[difficulty][i+1].delay;
            }
        }
        // Scroll speed affects no time, so no recompute is needed.
        if(ifSpeed.text != "" && float.Parse(ifSpeed.text) != speed){
            speed = float.Parse(ifSpeed.text);
            measures[difficulty][selectedMeasure].scrollSpeed = speed;
        }

        // The beat count changes a measure's length, so times are recomputed just as for BPM.
        if(ifBeat.text != "" && int.Parse(ifBeat.text) != beat){ //拍数
            beat = int.Parse(ifBeat.text);
            measures[difficulty][selectedMeasure].beat = beat;
            
            //update time
            measures[difficulty][0].time = 0;
            for(int i = 0; i < measures[difficulty].Count()-1; i++){
                measures[difficulty][i+1].time = measures[difficulty][i].time + 60 / measures[difficulty][i].bpm * measures[difficulty][i].beat + measures[difficulty][i+1].delay;
            }
        }

        // The dropdown changed: the old measure's markers are hidden before difficulty changes,
        // then the cursor goes to the new difficulty's first measure.
        if(dDifficulty.value != difficulty){ //難易度切り替え
            Debug.Log(strDifficulties[dDifficulty.value] + "の編集に切り替えます");
            ShowDialog(strDifficulties[dDifficulty.value] + "の編集に切り替えました。");
            Clear_Markers(measures[difficulty][selectedMeasure]);
            difficulty = dDifficulty.value;
            selectedMeasure = 0;
            selectedBeat = 0;
            ReDraw(measures[difficulty][0]);
            tMeasure.text = $"{selectedMeasure + 1}小節目(全{measures[difficulty].Count}小節)";
        }

        // Level is stored per difficulty in chart.level and reloaded into the field by ReDraw.
        if(iflevel.text != "" && int.Parse(iflevel.text) != chart.level[difficulty]){ //レベル
            chart.level[difficulty] = int.Parse(iflevel.text);
        }

        // Delay belongs to the selected measure alone and is added to its own start time, so times
        // are recomputed from measure 0.
        if(ifDelay.text != "" && float.Parse(ifDelay.text) != measures[difficulty][selectedMeasure].delay){
            measures[difficulty][selectedMeasure].delay = float.Parse(ifDelay.text);

            //update time
            measures[difficulty][0].time = 0;
            for(int i = 0; i < measures[difficulty].Count()-1; i++){
                measures[difficulty][i+1].time = measures[difficulty][i].time + 60 / measures[difficulty][i].bpm * measures[difficulty][i].beat + measures[difficulty][i+1].delay;
            }
        }

        // Maps the scrollbar's 0 to 1 range onto measure indexes; with 5 measures a value of 0.6
        // gives round(0.6 * 4) = 2.
        int newValue = Mathf.RoundToInt(scrollbar.value * (measures[difficulty].Count - 1)); //楽曲スライダーが動かされたときに小節を移動する
        if(selectedMeasure != newValue){
            // ReDraw moves the scrollbar to the exact position of the measure, so the dragged
            // value is saved and put back to keep the handle where the user left it.
            float y = scrollbar.value;
            UpdateMeasure(newValue);
            scrollbar.value = y;
        }
            
        // Up and Down change LPB through IncreaseLPB, which also rebuilds the selected measure and
        // drops its notes.
        if(Input.GetKeyDown(KeyCode.UpArrow)){
            IncreaseLPB(true);
        }else if(Input.GetKeyDown(KeyCode.DownArrow)){
            IncreaseLPB(false);
        }

        // Shift with Left or Right changes measure; without Shift the arrows move the beat cursor,
        // bounded by the number of grid lines.
        if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift)){
            if(Input.GetKeyDown(KeyCode.RightArrow)){
                NextMeasure(true);
            }else if(Input.GetKeyDown(KeyCode.LeftArrow)){
                NextMeasure(false);
            }
        }else{
            if(Input.GetKeyDown(KeyCode.RightArrow) && selectedBeat < lines.Count - 1){
                UpdateBeat(selectedBeat+1);
                tBeat.text = $"{selectedBeat+1}/{lpb}";
            }else if(Input.GetKeyDown(KeyCode.LeftArrow) && selectedBeat > 0){
                UpdateBeat(selectedBeat-1);
                tBeat.text = $"{selectedBeat+1}/{lpb}";
            }
        }

        // The modifier held decides the note type for each gate key: Ctrl gives a G note (2),
        // Shift a long note (3), none a normal note (1). Ctrl is tested first, so Ctrl+Shift
        // places a G note.
        for(int i = 0; i < keys.Length; i++){
            if(Input.GetKey(KeyCode.LeftControl)){
                if(Input.GetKeyDown(keys[i])){
                    AddNote(2, i); //Gは上記条件に入る前に実行
                }
            }else if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift)){
                if(Input.GetKeyDown(keys[i])){
                    AddNote(3, i); //ロングノーツは入力後GUIが表示されるのでそれに沿った処理が必要
                }
            }else{
                if(Input.GetKeyDown(keys[i])){
                    AddNote(1, i);
                }
            }
        }
        

        // M saves the chart through MakeChart.
        if(Input.GetKeyDown(KeyCode.M)){
            MakeChart(); //上書き保存
        }

        // Plays only an existing file whose extension is exactly ".wav"; the comparison is
        // case-sensitive.
        if(Input.GetKeyDown(KeyCode.Space)){
            if(File.Exists(chart.wav) && Path.GetExtension(chart.wav) == ".wav"){
                StartCoroutine(PlayBGM(chart.wav));
            }else{
                Debug.Log("wavファイルが存在しません。");
                ShowDialog("有効なwavファイルパスを指定してください。");
            }
            
        }
        }
    }

    /// <summary>
    /// Places a note of the given type on the gate at the selected measure and subdivision. Type 0
    /// is ignored. Pressing a normal-note key on a gate that already holds a note removes that note
    /// instead.
    /// </summary>
    public void AddNote(int type, int gate){ //ノーツをリストに入力
        if (type != 0)
        {
            // A type 0 first entry marks an empty subdivision, so its placeholder object is reused
            // for the new note.
            if (measures[difficulty][selectedMeasure].simulNotes[selectedBeat][0].type == 0){
                measures[difficulty][selectedMeasure].simulNotes[selectedBeat][0].type = type;
                measures[difficulty][selectedMeasure].simulNotes[selectedBeat][0].gate = gate;
                // x = -9.1 + 19 * selectedBeat / lpb puts the marker on its grid line, and y =
                // 4.78 - 8.33 * gate / 7 runs from 4.78 for gate 0 to -3.55 for gate 7, the same
                // ends DrawLines gives each line. Example: lpb 4, beat 2, gate 7 gives (0.4,
                // -3.55).
                measures[difficulty][selectedMeasure].simulNotes[selectedBeat][0].noteMarker = Instantiate(Markers[type - 1], new Vector3(-9.1f + 19f * selectedBeat / lpb, 4.78f - 8.33f * gate / 7, 0), Quaternion.identity);
                // A long note needs a length, so the length panel opens and editing stops until
                // ConfirmLong succeeds.
                if(type == 3){
                    panelLong.SetActive(true);
                    editMode = false;
                }
            }else{
                // flag stays true only when no note in this subdivision is on the same gate.
                bool flag = true;
                foreach (var i in measures[difficulty][selectedMeasure].simulNotes[selectedBeat])
                {
                    if (i.gate == gate){
                        flag = false;
                        // Only a normal-note key removes an existing note; G or long keys on an
                        // occupied gate leave it as it is and add nothing.
                        if (type == 1){
                            Destroy(i.noteMarker);
                            // The loop stops right after Remove because the list being enumerated
                            // has changed. When the note is the only one, it turns into the
                            // placeholder instead, so the subdivision never becomes empty.
                            if(measures[difficulty][selectedMeasure].simulNotes[selectedBeat].Count > 1){
                                measures[difficulty][selectedMeasure].simulNotes[selectedBeat].Remove(i);
                                break;
                            }else{
                                i.type = 0;
                            }
                        }
                    }
                }
                // The gate is free, so the new note is appended after the notes already there.
                if(flag){
                    ChartNote note = new ChartNote { type = type, gate = gate };
                    note.noteMarker = Instantiate(Markers[type - 1], new Vector3(-9.1f + 19f * selectedBeat / lpb, 4.78f - 8.33f * gate / 7, 0), Quaternion.identity);
                    measures[difficulty][selectedMeasure].simulNotes[selectedBeat].Add(note);
                    if(type == 3){
                        panelLong.SetActive(true);
                        editMode = false;
                    }
                }
                
            }

            // Refreshes the measure code and header text after every change.
            tMeasureCode.text = measures[difficulty][selectedMeasure].ToString();
            tMeasure.text = $"{selectedMeasure + 1}小節目(全{measures[difficulty].Count}小節)";
        }
    }

    /// <summary>
    /// Finishes a long note started in AddNote; it does nothing unless the panel is open and the
    /// length is a positive number.
    /// </summary>
    public void ConfirmLong(){
        if(panelLong.activeSelf && ifLong.text != "" && float.Parse(ifLong.text) > 0){
            panelLong.SetActive(false);
            // The long note is the last entry of the selected subdivision: either the reused
            // placeholder of a subdivision with one entry or the note AddNote just appended.
            measures[difficulty][selectedMeasure].simulNotes[selectedBeat][measures[difficulty][selectedMeasure].simulNotes[selectedBeat].Count - 1].longBeat = float.Parse(ifLong.text);
            tMeasureCode.text = measures[difficulty][selectedMeasure].ToString();
            editMode = true;
        }
    }

    /// <summary>
    /// LPB can rise without a limit but never drops below 1.
    /// </summary>
    public void IncreaseLPB(bool b){ //mode:true->up、false->down
        if(b){
            lpb++;
        }else if(lpb > 1){
            lpb--;
        }
        UpdateLPB();
    }

    /// <summary>
    /// Replaces the selected measure's grid with lpb empty subdivisions after destroying the old
    /// markers; only this measure changes, since other measures keep their own counts.
    /// </summary>
    void UpdateLPB(){
        //ノーツ削除
        foreach (var i in measures[difficulty][selectedMeasure].simulNotes){
            foreach (var j in i){
                if(j.type != 0){
                    Destroy(j.noteMarker);
                }
            }
        }
        //小節削除
        measures[difficulty][selectedMeasure].simulNotes.Clear();
        //小節追加
        for(int i = 0; i < lpb; i++){
            // Each new subdivision gets a placeholder, keeping the rule that no inner list is
            // empty.
            measures[difficulty][selectedMeasure].simulNotes.Add(new List<ChartNote> { new ChartNote { type = 0 } });
        }
        
        //ui
        ifLPB.text = lpb.ToString();
        // Rebuilding the lines also resets selectedBeat to 0.
        DrawLines(lpb);
        tMeasureCode.text = measures[difficulty][selectedMeasure].ToString();
        tBeat.text = $"{selectedBeat + 1}/{lpb}";
    }

    /// <summary>
    /// count must be at least 1, since lines[0] is colored afterwards.
    /// </summary>
    void DrawLines(int count){
        // Resetting the cursor keeps it from pointing past the last line when count shrinks.
        selectedBeat = 0; //線の本数が減ったときに描画されなくなるのを防ぐ
        foreach (var i in lines)
        {
            Destroy(i);
        }
        lines.Clear();
        for (int i = 0; i < count; i++)
        {
            GameObject l = Instantiate(line);
            // Each line is drawn at x = -9.1 + 19 * i / count from y -3.55 to 4.78; with count 4
            // the lines sit at -9.1, -4.35, 0.4 and 5.15.
            l.GetComponent<LineRenderer>().SetPosition(0, new Vector3(-9.1f + 19f * i / count, -3.55f, 0));
            l.GetComponent<LineRenderer>().SetPosition(1, new Vector3(-9.1f + 19f * i / count, 4.78f, 0));
            lines.Add(l);
        }
        // The first line is colored green to mark the cursor at subdivision 0.
        lines[0].GetComponent<LineRenderer>().startColor = Color.green;
        lines[0].GetComponent<LineRenderer>().endColor = Color.green;
    }

    /// <summary>
    /// Shows a measure that is being switched to: rebuilds the grid to its size, shows the markers
    /// Clear_Markers hid, and loads its settings into the fields.
    /// </summary>
    void ReDraw(Measure measure){ //別小節のノーツを再表示する＋ビート数の再パース

        // The grid follows the measure's own subdivision count, not the previous lpb.
        lpb = measure.simulNotes.Count;
        DrawLines(lpb);
        foreach(var i in measure.simulNotes)
        {
            foreach (var j in i){
                if(j.noteMarker != null){
                    j.noteMarker.SetActive(true);
                }
            }
        }
        
        //UIの更新
        lpb = measure.simulNotes.Count;
        ifLPB.text = lpb.ToString();

        // The stored values are updated along with the fields so Update sees no difference and
        // does not write them back as edits.
        bpm = measure.bpm;
        ifBPM.text = bpm.ToString();

        speed = measure.scrollSpeed;
        ifSpeed.text = speed.ToString();

        beat = measure.beat;
        ifBeat.text = beat.ToString();
        
        // The measure code is read through selectedMeasure, not the parameter, so callers set
        // selectedMeasure before calling this.
        tMeasureCode.text = measures[difficulty][selectedMeasure].ToString();

        ifDelay.text = measure.delay.ToString();

        tBeat.text = $"{selectedBeat + 1}/{lpb}";

        // The handle size shrinks with the number of measures, one measure per handle length.
        scrollbar.size = 1f / measures[difficulty].Count();
        // With a single measure the value is left alone, which also avoids dividing by zero.
        if(measures[difficulty].Count - 1 > 0){
            scrollbar.value = (float)selectedMeasure / (measures[difficulty].Count - 1);
        }
        
        // Shows the line of the saved chart where this measure's code will appear.
        tLine.text = GetLine().ToString() + "行目";
        
        iflevel.text = chart.level[difficulty].ToString();
    }

    /// <summary>
    /// Moves the cursor by recoloring lines; beat must be a valid index into lines.
    /// </summary>
    public void UpdateBeat(int beat){ //ビート数として1ビートごとに飛ぶ
        lines[selectedBeat].GetComponent<LineRenderer>().startColor = Color.white;
        lines[selectedBeat].GetComponent<LineRenderer>().endColor = Color.white;
        selectedBeat = beat;
        lines[selectedBeat].GetComponent<LineRenderer>().startColor = Color.green;
        lines[selectedBeat].GetComponent<LineRenderer>().endColor = Color.green;
        // The denominator is the measure's subdivision count, which equals lpb after ReDraw.
        tBeat.text = $"{selectedBeat + 1}/{measures[difficulty][selectedMeasure].simulNotes.Count}";
    }

    /// <summary>
    /// Hides a measure's markers without destroying them, since they stay attached to their notes
    /// so ReDraw can show them again.
    /// </summary>
    void Clear_Markers(Measure measure){
        foreach(var i in measure.simulNotes) {
            foreach (var j in i){
                if(j.noteMarker != null){
                    j.noteMarker.SetActive(false);
                }
            }
        }
    }


    /// <summary>
    /// Writes the whole chart, all difficulties, to the path in ifChartPath, or to a path built
    /// from the wav name or song ID when it is empty, and stores the full path back into that
    /// field.
    /// </summary>
    public void MakeChart(){
        string str = "";
        // Text header entries are written only when filled in; BPM, SONGVOL, OFFSET and BEAT are
        // written in every case.
        if(chart.songID != ""){
            str = str + "ID" + ":" + chart.songID + "\n";
        }
        if(chart.songTitle != ""){
            str = str + "TITLE" + ":" + chart.songTitle + "\n";
        }
        if(chart.composer != ""){
            str = str + "COMPOSE" + ":" + chart.composer + "\n";
        }
        if(chart.illustrator != ""){
            str = str + "ILLUST" + ":" + chart.illustrator + "\n";
        }
        if(chart.chartEditor != ""){
            str = str + "CHARTEDIT" + ":" + chart.chartEditor + "\n";
        }
        if(chart.wav != ""){
            str = str + "WAVE" + ":" + chart.wav + "\n";
        }
        // Invariant writes "." as the decimal point, matching the InvariantCulture parse in the
        // loader; BEAT is an integer and needs no culture.
        str = str + Invariant($"BPM:{chart.bpm}\n");
        str = str + Invariant($"SONGVOL:{chart.songVol}\n");
        str = str + Invariant($"OFFSET:{chart.offset}\n");
        // The blank line ends the header; GetLine counts it.
        str = str + $"BEAT:{chart.beat}\n\n";

        for(int i = 0; i < 3; i++){

            // A difficulty is written only if it has more than one measure or its single measure
            // has a note.
            if(measures[i].Count > 1 || measures[i][0].ToString() != "0")
            {

                str = str + $"DIFFICULTY:{strDifficulties[i]},{chart.level[i]}\n";
                str = str + "#START\n";
                // The first measure's settings are compared with the header defaults (speed 1,
                // header BPM, header beat), and a tag is written only where they differ.
                if(measures[i][0].scrollSpeed != 1){
                    str = str + Invariant($"#SCROLLSPEED {measures[i][0].scrollSpeed}\n");
                }
                if(measures[i][0].bpm != chart.bpm){
                    str = str + Invariant($"#BPMCHANGE {measures[i][0].bpm}\n");
                }
                // The first measure's beat is compared with the header beat.
                if(measures[i][0].beat != chart.beat){ //(今のところ)#BEATは必要ならつける
                    str = str + $"#BEAT {measures[i][0].beat}\n";
                }
                // Delay is not carried to later measures, because the loader resets it after each
                // measure line, so it is written for every measure that has one.
                if(measures[i][0].delay != 0){
                    str = str + Invariant($"#DELAY {measures[i][0].delay}\n");
                }
                str = str + measures[i][0].ToString() + "\n";
                // Later measures write a tag only where a setting differs from the previous
                // measure. Example: bpm 120, 120, 150 writes "#BPMCHANGE 150" once, just before
                // the third measure's line.
                for(int j = 1; j < measures[i].Count; j++){
                    if(measures[i][j].scrollSpeed != measures[i][j-1].scrollSpeed){
                        str = str + Invariant($"#SCROLLSPEED {measures[i][j].scrollSpeed}\n");
                    }
                    if(measures[i][j].bpm != measures[i][j-1].bpm){
                        str = str + Invariant($"#BPMCHANGE {measures[i][j].bpm}\n");
                    }
                    if(measures[i][j].beat != measures[i][j-1].beat){
                        str = str + $"#BEAT {measures[i][j].beat}\n";
                    }
                    if(measures[i][j].delay != 0){
                        str = str + Invariant($"#DELAY {measures[i][j].delay}\n");
                    }

                    str = str + measures[i][j].ToString() + "\n";
                }
                str = str + "#END\n\n";
            }
            
        }

        // Both stay empty when the wav path has no folder, and Path.Combine then gives a path in
        // the working directory.
        string dirPath = "", fileName = "";
        // A new chart goes next to the wav file (in the working directory when the wav path has no
        // folder or is empty), named after the song ID, else the wav name, else "NewChart".
        if(ifChartPath.text == ""){ //新しく譜面を作るとき
            if(chart.wav != ""){
                dirPath = Path.GetDirectoryName(chart.wav); //wavファイルと同じ場所に譜面を置く。
            }
            if(chart.songID == ""){
                if(chart.wav == ""){
                    fileName = "NewChart";
                }else{
                    fileName = Path.GetFileNameWithoutExtension(chart.wav); //譜面名とwav名を同じにする
                }
            }else{
                fileName = chart.songID; //楽曲IDと同じ名前にする
            }
        }else{
            // The existing name is kept without its extension, so the file is saved with ".chart"
            // even if it was opened under another extension.
            dirPath = Path.GetDirectoryName(ifChartPath.text);
            fileName = Path.GetFileNameWithoutExtension(ifChartPath.text);
        }
        

        // StreamWriter replaces any existing file, and WriteLine adds one more line break after
        // the text.
        StreamWriter writer = new StreamWriter(Path.Combine(dirPath, fileName + ".chart"));
        writer.WriteLine(str);
        writer.Close();

        Debug.Log(Path.GetFullPath(Path.Combine(dirPath, fileName + ".chart")) + "に上書き保存しました");
        Notify(Path.GetFullPath(Path.Combine(dirPath, fileName + ".chart")) + "に上書き保存しました");

        // Storing the full path makes later saves overwrite this same file.
        ifChartPath.text = Path.GetFullPath(Path.Combine(dirPath, fileName + ".chart")); //新しく作ったらパスが格納される

        
    }

    /// <summary>
    /// true opens the song info screen and stops editing; false copies the info fields into chart
    /// and returns to editing.
    /// </summary>
    public void DisplayInfoPanel(bool b){ //trueで情報入力画面、falseで編集画面に切り替えを行う
        if(b){
            editMode = false;
            mainUI.SetActive(false);
            infoPanel.SetActive(true);
            return;
        }
        // The four numeric fields must be filled, and they are parsed with the current culture.
        if(ifBPM_InfoPanel.text != "" && ifVol.text != "" && ifOffset.text != "" && ifBeat_InfoPanel.text != ""){
            chart.songID = ifID.text;
            chart.songTitle = ifTitle.text;
            chart.composer = ifCompose.text;
            chart.illustrator = ifIllust.text;
            chart.chartEditor = ifEdit.text;
            // Header BPM and beat changes here do not alter existing measures, except through the
            // first-time fill below.
            chart.bpm = float.Parse(ifBPM_InfoPanel.text);
            chart.songVol = float.Parse(ifVol.text);
            chart.offset = float.Parse(ifOffset.text);
            chart.beat = int.Parse(ifBeat_InfoPanel.text);
            chart.wav = ifWav.text;

            //値のないmeasure[0][0].bpm = 0にアクセスしようとすると起こるエラー回避
            if(measures[0][0].bpm == 0){
                // Runs only while the first EASY measure still has bpm 0 from Start, giving the
                // first measure of all three difficulties the header BPM and beat.
                for(int i = 0; i < 3; i++){
                    measures[i][0].bpm = chart.bpm;
                    measures[i][0].beat = chart.beat;
                }
                bpm = chart.bpm;
                ifBPM.text = bpm.ToString();
                
                beat = chart.beat;
                ifBeat.text = beat.ToString();
            }
            
            tMeasure.text = $"{selectedMeasure + 1}小節目(全{measures[difficulty].Count}小節)";
            editMode = true;
            infoPanel.SetActive(false);
            mainUI.SetActive(true);
            // Loads the selected measure's values into the fields and shows its markers.
            ReDraw(measures[difficulty][selectedMeasure]);
        }

    }

    /// <summary>
    /// Moves one measure forward or back; forward from the last measure appends a new one.
    /// </summary>
    public void NextMeasure(bool b){ //mode:true->次の小節へ移動、リストの最後の小節にいるなら次小節を作成して移動。false->前の小節へ移動
        if(b){ //次の小節へ進む
            // The new measure copies the current bpm, beat and speed, starts with delay 0, and
            // begins where the current one ends. Example: time 2, bpm 120, beat 4 gives 2 + 60 /
            // 120 * 4 = 4.
            if(selectedMeasure == measures[difficulty].Count - 1){ //リストの末尾にいるなら新しく小節を作成する
                Debug.Log(measures.Count);
                Debug.Log(difficulty);
                measures[difficulty].Add(new Measure { bpm = bpm, beat = beat, scrollSpeed = speed, time = measures[difficulty][selectedMeasure].time + 60 / measures[difficulty][selectedMeasure].bpm * measures[difficulty][selectedMeasure].beat});
                // The constructor's single subdivision is replaced with lpb empty ones so the new
                // measure has the current grid size.
                measures[difficulty][selectedMeasure + 1].simulNotes.Clear();
                for(int i = 0; i < lpb; i++){
                    measures[difficulty][selectedMeasure + 1].simulNotes.Add(new List<ChartNote> { new ChartNote { type = 0 } });
                }
                ifLPB.text = lpb.ToString(); //UI更新
            }else{ //既存の次の小節に合わせてlpbを更新
                // An existing next measure keeps its own grid, so lpb follows it.
                lpb = measures[difficulty][selectedMeasure + 1].simulNotes.Count();
                ifLPB.text = lpb.ToString(); //UI更新
            }
            
            // Hidden before the index changes, since Clear_Markers is given the measure being
            // left.
            Clear_Markers(measures[difficulty][selectedMeasure]);
            selectedMeasure++;

            ReDraw(measures[difficulty][selectedMeasure]);
            tMeasure.text = $"{selectedMeasure + 1}小節目(全{measures[difficulty].Count}小節)";
        }else{
            // Going back from the first measure does nothing.
            if(selectedMeasure > 0){ //元の小節へ戻れ
                Clear_Markers(measures[difficulty][selectedMeasure]);
                selectedMeasure--;
                lpb = measures[difficulty][selectedMeasure].simulNotes.Count(); //lpb自動補正
                ifLPB.text = lpb.ToString(); //UI更新
                ReDraw(measures[difficulty][selectedMeasure]);
                tMeasure.text = $"{selectedMeasure + 1}小節目(全{measures[difficulty].Count}小節)";
            }
        }
        tMeasureCode.text = measures[difficulty][selectedMeasure].ToString();
        
    }

    /// <summary>
    /// Jumps to measure m of the current difficulty; an index outside the list is ignored.
    /// </summary>
    public void UpdateMeasure(int m){ //unityUIからの操作に関する操作

        // The same switch steps as NextMeasure: hide the old markers, take the new lpb, then
        // redraw.
        if(m >= 0 && m < measures[difficulty].Count){ //arg小節目へ移動
            Clear_Markers(measures[difficulty][selectedMeasure]);
            selectedMeasure = m;
            lpb = measures[difficulty][selectedMeasure].simulNotes.Count(); //lpb自動補正
            ifLPB.text = lpb.ToString(); //UI更新
            ReDraw(measures[difficulty][selectedMeasure]);
            tMeasure.text = $"{selectedMeasure + 1}小節目(全{measures[difficulty].Count}小節)";
            tMeasureCode.text = measures[difficulty][selectedMeasure].ToString();
            }
    }

    /// <summary>
    /// Works out the 1-based line in MakeChart's output that holds the selected measure's code,
    /// following MakeChart's rules for which lines are written, so the two must change together.
    /// Example: only the wav path set, difficulty EASY, first measure, no setting tags: 1 + 5 + 2 +
    /// 1 = 9, matching WAVE, BPM, SONGVOL, OFFSET, BEAT, blank, DIFFICULTY, #START, measure.
    /// </summary>
    int GetLine(){ //lineは1始まり
        // The six text header entries each add one line only when not empty, and five more are
        // added for the four numeric lines and the blank line.
        int line = 0;
        //譜面曲情報
        if(chart.songID != ""){line++;}
        if(chart.songTitle != ""){line++;}
        if(chart.composer != ""){line++;}
        if(chart.illustrator != ""){line++;}
        if(chart.chartEditor != ""){line++;}
        if(chart.wav != ""){line++;}
        //BPM SONGVOL OFFSET BEAT + 空行
        line = line + 5;
        
        //難易度数分
        for(int i = 0; i < difficulty; i++){
            // Earlier difficulties count only if MakeChart writes them, by the same test; each
            // adds DIFFICULTY and #START, its setting and measure lines, then #END and the blank
            // line.
            if(measures[i].Count > 1 || measures[i][0].ToString() != "0"){ //難易度情報1行 + #START + #END
            //譜面レベル情報1行
                line = line + 2;

                //小節0
                if(measures[i][0].scrollSpeed != 1){ //最初の小節の設定
                    line++;
                }
                if(measures[i][0].bpm != chart.bpm){
                    line++;
                }
                if(measures[i][0].beat != chart.beat){ 
                    line++;
                }
                if(measures[i][0].delay != 0){
                    line++;
                }
                line = line + 1; //小節0の本体

                
                // Setting tags of later measures are counted with the same comparisons against the
                // previous measure that MakeChart uses.
                for(int j = 1; j < measures[i].Count; j++){ //小節1以降
            
                    //当該小節の設定行
                    if(measures[i][j].scrollSpeed != measures[i][j-1].scrollSpeed){
                        line++;
                    }
                    if(measures[i][j].bpm != measures[i][j-1].bpm){
                        line++;
                    }
                    if(measures[i][j].beat != measures[i][j-1].beat){
                        line++;
                    }
                    if(measures[i][j].delay != 0){
                        line++;
                    }

                    line++; //譜面本体の行
                }
                line = line + 2;//#END + 空行
            }
            
        }
        

        //DIFFICULTYだの#STARTだのは必ず記述されるので

            //譜面レベル情報1行
            line = line + 2;

            //小節0
            if(measures[difficulty][0].scrollSpeed != 1){ //最初の小節の設定
                // The selected difficulty's DIFFICULTY and #START are counted even when MakeChart
                // would skip it as empty.
                line++;
            }
            if(measures[difficulty][0].bpm != chart.bpm){
                line++;
            }
            if(measures[difficulty][0].beat != chart.beat){ 
                line++;
            }
            if(measures[difficulty][0].delay != 0){
                line++;
            }
            line = line + 1; //小節0の本体

            // Counts up to and including the selected measure, so the result lands on its code
            // line.
            for(int j = 1; j < selectedMeasure + 1; j++){ //小節1以降 次に移る小節ではなく、現在編集中の小節まで。

                //当該小節の設定行
                if(measures[difficulty][j].scrollSpeed != measures[difficulty][j-1].scrollSpeed){
                    line++;
                }
                if(measures[difficulty][j].bpm != measures[difficulty][j-1].bpm){
                    line++;
                }
                if(measures[difficulty][j].beat != measures[difficulty][j-1].beat){
                    line++;
                }
                if(measures[difficulty][j].delay != 0){
                    line++;
                }

                line++; //譜面本体の行
            }

        return line;
    }

//initialpanelが閉じられたとき
    public void CloseInitialPanel(string arg){ //arg=newChart / openChartFile
        // arg comes from the UI: "newChart" clears the path so MakeChart builds a new name, and
        // "openChartFile" loads the given path only after ValidateChartFile accepts it.
        if(arg == "newChart"){
                initialPanel.SetActive(false);
                infoPanel.SetActive(true);
                ifChartPath.text = "";
        }else if(arg == "openChartFile" && ifChartPath.text != ""){
                if(ValidateChartFile(ifChartPath.text)){
                    LoadChartFile(ifChartPath.text);
                    initialPanel.SetActive(false);
                    infoPanel.SetActive(true);
                    
                }else{
                    Debug.Log("不正な譜面");
                    ShowDialog("譜面データに問題があるため読み込めませんでした。");
                    
                }
                
            }
    }

    /// <summary>
    /// Loads the path in ifChartPath again, replacing all measures of all difficulties.
    /// </summary>
    public void ReLoadChartFile(){ // 別のファイルパスを読み込む
        if(ValidateChartFile(ifChartPath.text)){
            // Every marker of every difficulty is destroyed, since LoadChartFile makes new ones
            // for the new notes.
            foreach(var i in measures)
            {
                foreach(var j in i)
                {
                    foreach (var k in j.simulNotes)
                    {
                        foreach (var l in k)
                        {
                            if (l.noteMarker != null) Destroy(l.noteMarker);
                        }
                    }
                }
            }
            selectedBeat = 0;
            LoadChartFile(ifChartPath.text);
            // The reloaded difficulty may have fewer measures, so an index past the end falls back
            // to the first measure.
            if(selectedMeasure >= measures[difficulty].Count){
                selectedMeasure = 0;
            }
            UpdateMeasure(selectedMeasure); //小節目の画面を更新して情報を更新
        }else{
            Debug.Log("不正な譜面");
            ShowDialog("譜面データに問題があるため読み込めませんでした。");
        }
    }

    /// <summary>
    /// Runs the same parse as LoadChartFile into a local Chart and local variables, leaving the
    /// editor's data untouched, and returns false if any step throws.
    /// </summary>
    public bool ValidateChartFile(string path){ //入力されたファイルパスの譜面が読み込めるか確認する
        if(path == ""){
            return false;
        }
        // A missing file returns false before a reader is opened.
        if(File.Exists(path) == false){
            return false;
        }

        // This local chart hides the field, so the check never changes the loaded song info.
        Chart chart = new Chart();

        // Any exception in the loop, such as a bad number or a missing ":" part, goes to the catch
        // and gives false.
        StreamReader sr = new StreamReader(path);
        try{
            while(!sr.EndOfStream){
                string str = sr.ReadLine();
                // Lines containing "//" anywhere are skipped whole. At end of stream ReadLine
                // returns null, which ends the file.
                while(str != null && str.Contains("//")){
                    str = sr.ReadLine();
                }
                if(str == null){
                    break;
                }
                // Splitting into at most two parts keeps colons inside the value; a line with no
                // ":" gives one part, and then a known key fails on str2[1].
                string[] str2 = str.Split(new char[]{':'}, 2);

                // Keys not listed fall to default and are ignored, which also covers lines such as
                // "#START" outside a difficulty block.
                switch(str2[0]){
                    case "ID":
                        chart.songID = str2[1];
                    break;
                    case "TITLE":
                        chart.songTitle = str2[1];
                    break;
                    case "COMPOSE":
                        chart.composer = str2[1];
                    break;
                    case "CHARTEDIT":
                        chart.chartEditor = str2[1];
                    break;
                    case "ILLUST":
                        chart.illustrator = str2[1];
                    break;
                    case "BPM":
                        chart.bpm = float.Parse(str2[1], CultureInfo.InvariantCulture);
                    break;
                    case "OFFSET":
                        chart.offset = float.Parse(str2[1], CultureInfo.InvariantCulture);
                    break;
                    case "BEAT":
                        chart.beat = int.Parse(str2[1]);
                    break;
                    case "SONGVOL":
                        chart.songVol = float.Parse(str2[1], CultureInfo.InvariantCulture);
                    break;
                    case "WAVE":
                        // Replace keeps colons in the path, such as a drive letter.
                        chart.wav = str.Replace("WAVE:", "");
                    // Reading this tag takes no str2 value, since the whole line minus the tag is
                    // used.
                    break;
                    case "DIFFICULTY":
                        // The value is "name,level"; a name that matches none of the three leaves
                        // the block's lines to the outer loop, where they fall to default.
                        string[] str3 = str2[1].Split(',');
                        for(int i = 0; i < 3; i++){
                            if(str3[0] == strDifficulties[i]){
                                // Tempo, beat and scroll speed start from the header values for
                                // each difficulty block and carry from measure to measure inside
                                // it.
                                float bpm = chart.bpm; //ノーツ記載のリセットするもの
                                int beat = chart.beat;
                                float scrollSpeed = 1;
                                chart.level[i] = int.Parse(str3[1]);
                                float delay = 0;
                                // Reads the block up to "#END" or the end of the file; "#START"
                                // contains "#" but matches no tag, so it is passed over.
                                while(!sr.EndOfStream){ //#START タグ
                                    str = sr.ReadLine();
                                    while(str != null && str.Contains("//")){
                                        str = sr.ReadLine();
                                    }
                                    if(str == null || str == "#END"){ //譜面終了
                                        break;
                                    }
                                    // A line with no "#" is a measure line; any other line is a
                                    // setting tag for the measures after it.
                                    if(!str.Contains("#")){ //#next_tag → != #
                                        Measure measure = new Measure();
                                        
                                        measure.beat = beat;
                                        measure.bpm = bpm;
                                        measure.scrollSpeed = scrollSpeed;
                                        measure.delay = delay;

                                        // Commas inside braces become ";" so the split on ","
                                        // below cuts only between subdivisions. Example:
                                        // "2{x,y}:3,0" becomes "2{x;y}:3,0", two subdivisions.
                                        if(str.Contains("{") && str.Contains("}")){
                                            string[] extractedStr = extract(str, "{}");
                                            for(int j = 0; j < extractedStr.Length; j++){
                                                str = str.Replace("{" + extractedStr[j] + "}", "{" + extractedStr[j].Replace(",", ";") + "}");
                                            }
                                        }
                                        // Each comma-separated part is one subdivision, so the
                                        // measure's lpb equals the number of parts.
                                        string[] ss = str.Split(','); //小節横並びの分解
                                        
                                        measure.simulNotes.Clear();
                                        for(int j = 0; j < ss.Length; j++){ //小節ひとつぶん(一列ずつ)
                                            // A bare "0" is an empty subdivision and gets a
                                            // placeholder.
                                            if(ss[j] == "0"){ //ノーツなし
                                                measure.simulNotes.Add(new List<ChartNote>{new ChartNote{type = 0}});
                                            }else{
                                                string[] ss2 = ss[j].Split('&');
                                                List<ChartNote> l = new List<ChartNote>();
                                                for(int k = 0; k < ss2.Length; k++){ //{}の中の,を;に置き換えたのは小節の分割を防ぐため

                                                    ChartNote note = new ChartNote();
                                                    // A long note starts with '3' and carries its length
                                                    // in braces. Example: "3{0.5}:2" gives longBeat 0.5,
                                                    // then "3:2" gives type 3 and gate 1.
                                                    if(ss2[k][0] == '3' && ss2[k].Contains("{") && ss2[k].Contains("}")){ //ロングノーツ
                                                        string longbeat = extract(ss2[k], "{}")[0];
                                                        float b = float.Parse(longbeat, CultureInfo.InvariantCulture);
                                                        ss2[k] = ss2[k].Replace("{" + longbeat + "}", "");
                                                        string[] ss3 = ss2[k].Split(':');

                                                        note.type = int.Parse(ss3[0]);
                                                        note.gate = int.Parse(ss3[1]) - 1;
                                                        note.longBeat = b;
                                                    }else if(ss2[k].Contains("{") && ss2[k].Contains("}")){ //動き指定
                                                        string extracted = extract(ss2[k], "{}")[0];
                                                        ss2[k] = ss2[k].Replace("{" + extracted + "}", "");
                                                        string[] ss3 = ss2[k].Split(':');
                                                        
                                                        note.type = int.Parse(ss3[0]);
                                                        note.gate = int.Parse(ss3[1]) - 1;
                                                    }else{ //通常ノーツ、Gノーツ
                                                        string[] ss3 = ss2[k].Split(':');
                                                        note.type = int.Parse(ss3[0]);
                                                        note.gate = int.Parse(ss3[1]) - 1;
                                                        
                                                    }
                                                    l.Add(note);
                                                }

                                                measure.simulNotes.Add(l);
                                            }
                                        }

                                        delay = 0; //以降値がないときは、前の小節と値が変わりませんという書式なので、ここでリセットしておかないと余計な変化が残ってしまう
                                        
                                    }else{ // # next_tag = #ここで次の小節以降に引き継ぐ設定値を入力
                                        // #SCROLLTIME is tested first and stored as a speed by
                                        // taking 1 over it, so "#SCROLLTIME 2" gives speed 0.5.
                                        if(str.Contains("#SCROLLTIME")){
                                            scrollSpeed = 1 / float.Parse(str.Replace("#SCROLLTIME ", ""), CultureInfo.InvariantCulture);
                                        }else if(str.Contains("#SCROLLSPEED")){
                                            scrollSpeed = float.Parse(str.Replace("#SCROLLSPEED ", ""), CultureInfo.InvariantCulture);
                                        }else if(str.Contains("#BEAT")){
                                            beat = int.Parse(str.Replace("#BEAT ", ""));
                                        }else if(str.Contains("#BPMCHANGE")){
                                            bpm = float.Parse(str.Replace("#BPMCHANGE ", ""), CultureInfo.InvariantCulture);
                                        }else if(str.Contains("#DELAY")){
                                            delay = float.Parse(str.Replace("#DELAY ", ""), CultureInfo.InvariantCulture);
                                        }
                                    }
                                    
                                }
                            }
                        }
                    break;
                    default:
                        
                    break;
                }
            }
            sr.Close();
        }catch{
            sr.Close();
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Replaces all measures and song info with those parsed from path and makes a hidden marker
    /// for every note. No exception is caught here, so callers that take user paths run
    /// ValidateChartFile first.
    /// </summary>
    public void LoadChartFile(string path) //指定したパスから譜面を読み込む
    {
        // An empty path falls back to the one typed in ifChartPath.
        if(path == "")
        {
            path = ifChartPath.text;
        }
        // All three lists are emptied first; difficulties absent from the file get a default
        // measure after parsing.
        for(int i = 0; i < 3; i++){
            measures[i].Clear();
        }

        StreamReader sr = new StreamReader(path);
        while(!sr.EndOfStream){
            string str = sr.ReadLine();
            while(str != null && str.Contains("//")){
                str = sr.ReadLine();
            }
            if(str == null){
                break;
            }
            // Same line format as in ValidateChartFile: key, ":", then the rest of the line as the
            // value.
            string[] str2 = str.Split(new char[]{':'}, 2);

            switch(str2[0]){
                case "ID":
                    chart.songID = str2[1];
                break;
                case "TITLE":
                    chart.songTitle = str2[1];
                break;
                case "COMPOSE":
                    chart.composer = str2[1];
                break;
                case "CHARTEDIT":
                    chart.chartEditor = str2[1];
                break;
                case "ILLUST":
                    chart.illustrator = str2[1];
                break;
                case "BPM":
                    chart.bpm = float.Parse(str2[1], CultureInfo.InvariantCulture);
                break;
                case "OFFSET":
                    chart.offset = float.Parse(str2[1], CultureInfo.InvariantCulture);
                break;
                case "BEAT":
                    chart.beat = int.Parse(str2[1]);
                break;
                case "SONGVOL":
                    chart.songVol = float.Parse(str2[1], CultureInfo.InvariantCulture);
                break;
                case "WAVE":
                    chart.wav = str.Replace("WAVE:", "");
                break;
                case "DIFFICULTY":
                    string[] str3 = str2[1].Split(',');
                    for(int i = 0; i < 3; i++){
                        if(str3[0] == strDifficulties[i]){
                            // The editor's own bpm, beat and speed fields serve as running values,
                            // so after loading they hold the last block's final settings until
                            // ReDraw reloads them from the selected measure.
                            this.bpm = chart.bpm; //ノーツ記載のリセットするもの
                            this.beat = chart.beat;
                            this.speed = 1;
                            chart.level[i] = int.Parse(str3[1]);
                            float delay = 0;
                            while(!sr.EndOfStream){ //#START タグ
                                str = sr.ReadLine();
                                while(str != null && str.Contains("//")){
                                    str = sr.ReadLine();
                                }
                                if(str == null || str == "#END"){ //譜面終了
                                    break;
                                }
                                // Built just as in ValidateChartFile, but here each measure is
                                // kept.
                                if(!str.Contains("#")){ //#next_tag → != #
                                    Measure measure = new Measure();
                                    
                                    measure.beat = this.beat;
                                    measure.bpm = this.bpm;
                                    measure.scrollSpeed = this.speed;
                                    measure.delay = delay;

                                    
                                    if(str.Contains("{") && str.Contains("}")){
                                        string[] extractedStr = extract(str, "{}");
                                        for(int j = 0; j < extractedStr.Length; j++){
                                            str = str.Replace("{" + extractedStr[j] + "}", "{" + extractedStr[j].Replace(",", ";") + "}");
                                        }
                                    }
                                    string[] ss = str.Split(','); //小節横並びの分解
                                    
                                    measure.simulNotes.Clear();
                                    for(int j = 0; j < ss.Length; j++){ //小節ひとつぶん(一列ずつ)
                                        if(ss[j] == "0"){ //ノーツなし
                                            measure.simulNotes.Add(new List<ChartNote>{new ChartNote{type = 0}});
                                        }else{
                                            string[] ss2 = ss[j].Split('&');
                                            List<ChartNote> l = new List<ChartNote>();
                                            for(int k = 0; k < ss2.Length; k++){ //{}の中の,を;に置き換えたのは小節の分割を防ぐため

                                                ChartNote note = new ChartNote();
                                                if(ss2[k][0] == '3' && ss2[k].Contains("{") && ss2[k].Contains("}")){ //ロングノーツ
                                                    string longbeat = extract(ss2[k], "{}")[0];
                                                    float b = float.Parse(longbeat, CultureInfo.InvariantCulture);
                                                    ss2[k] = ss2[k].Replace("{" + longbeat + "}", "");
                                                    string[] ss3 = ss2[k].Split(':');

                                                    note.type = int.Parse(ss3[0]);
                                                    note.gate = int.Parse(ss3[1]) - 1;
                                                    note.longBeat = b;
                                                }else if(ss2[k].Contains("{") && ss2[k].Contains("}")){ //動き指定
                                                    string extracted = extract(ss2[k], "{}")[0];
                                                    ss2[k] = ss2[k].Replace("{" + extracted + "}", "");
                                                    string[] ss3 = ss2[k].Split(':');
                                                    
                                                    note.type = int.Parse(ss3[0]);
                                                    note.gate = int.Parse(ss3[1]) - 1;

                                                    // Braced data on notes other than long notes is
                                                    // dropped on load, and the dialog says it will be
                                                    // lost on save.
                                                    Debug.Log("動き指定は利用できません");
                                                    ShowDialog("動き指定は利用できません。保存した場合、動き指定の情報は失われます。");
                                                }else{ //通常ノーツ、Gノーツ
                                                    string[] ss3 = ss2[k].Split(':');
                                                    note.type = int.Parse(ss3[0]);
                                                    note.gate = int.Parse(ss3[1]) - 1;
                                                    
                                                }
                                                l.Add(note);
                                            }

                                            measure.simulNotes.Add(l);
                                        }
                                    }

                                    // delay is reset after each measure, so it applies only to the
                                    // measure right after its tag.
                                    measures[i].Add(measure);
                                    delay = 0;
                                    
                                }else{ // # next_tag = #ここで次の小節以降に引き継ぐ設定値を入力
                                    if(str.Contains("#SCROLLTIME")){
                                        speed = 1 / float.Parse(str.Replace("#SCROLLTIME ", ""), CultureInfo.InvariantCulture);
                                    }else if(str.Contains("#SCROLLSPEED")){
                                        speed = float.Parse(str.Replace("#SCROLLSPEED ", ""), CultureInfo.InvariantCulture);
                                    }else if(str.Contains("#BEAT")){
                                        beat = int.Parse(str.Replace("#BEAT ", ""));
                                    }else if(str.Contains("#BPMCHANGE")){
                                        bpm = float.Parse(str.Replace("#BPMCHANGE ", ""), CultureInfo.InvariantCulture);
                                    }else if(str.Contains("#DELAY")){
                                        delay = float.Parse(str.Replace("#DELAY ", ""), CultureInfo.InvariantCulture);
                                    }
                                }
                                
                            }
                        }
                    }
                break;
                default:
                    
                break;
            }
        }
        sr.Close();

        //譜面が作られていなかった難易度には初期小節を1つ作る
        for(int i = 0; i < 3; i++){
            // A difficulty with no block gets one empty measure with the header BPM and beat,
            // keeping every list non-empty.
            if(measures[i].Count == 0){
                measures[i].Add(new Measure{bpm = chart.bpm, beat = chart.beat, scrollSpeed = 1});
            }
        }

        //全難易度measureで時刻を振る
        foreach(var i in measures)
        {
            // Start times are computed per difficulty as running sums. Example: bpm 120 and 60,
            // beat 4, delay 0.5 on the second measure give times 0 and 2.5.
            i[0].time = 0;
            for (int j = 0; j < i.Count() - 1; j++)
            {
                i[j + 1].time = i[j].time + 60 / i[j].bpm * i[j].beat + i[j + 1].delay;
            }
        }

        // Filling the info fields lets a later DisplayInfoPanel(false) copy these values back into
        // chart.
        ifID.text = chart.songID;
        ifTitle.text = chart.songTitle;
        ifCompose.text = chart.composer;
        ifIllust.text = chart.illustrator;
        ifEdit.text = chart.chartEditor;
        ifBPM_InfoPanel.text = chart.bpm.ToString();
        ifVol.text = chart.songVol.ToString();
        ifOffset.text = chart.offset.ToString();
        ifBeat_InfoPanel.text = chart.beat.ToString();
        ifWav.text = chart.wav;


        //全小節のマーカーを生成して非表示にしておく
        foreach(List<Measure> ms in measures){
            // Markers are placed with the same formulas as AddNote, using each measure's own
            // subdivision count, and hidden until ReDraw shows the selected measure's.
            foreach(Measure m in ms){
                for(int j = 0; j < m.simulNotes.Count; j++){
                for(int k = 0; k < m.simulNotes[j].Count; k++){
                    if(m.simulNotes[j][k].type != 0){
                        m.simulNotes[j][k].noteMarker = Instantiate(Markers[m.simulNotes[j][k].type - 1], new Vector3(-9.1f + 19f * j / m.simulNotes.Count, 4.78f - 8.33f * m.simulNotes[j][k].gate / 7, 0), Quaternion.identity);
                        m.simulNotes[j][k].noteMarker.SetActive(false);
                    }
                }
            }
            }
        }
            // Reports the path as given, which may be relative.
            Notify(path + "を読み込みました。");
    }

    //指定した文字列の中の指定した記号で囲われた部分を切り出す。
    string[] extract(string str, string symbol){
        // Returns the text between each opening symbol and the next closing symbol. Example:
        // "3{0.5}:2&1{a}:3" with "{}" gives ["0.5", "a"]. A symbol string that is not two
        // characters gives one empty string, and an opening symbol with no closing one adds
        // nothing.
        if (symbol.Length != 2){
            return new string[]{""};
        }
        List<string> extracted = new List<string>();
        for(int i = 0; i < str.Length; i++){
            if(str[i] == symbol[0]){
                // i moves along with j, so the outer loop resumes at the closing symbol and then
                // steps past it.
                i++;
                string tmp = "";
                for(int j = i; j < str.Length; j++){
                    if(str[j] == symbol[1]){
                        extracted.Add(tmp);
                        break;
                    }
                    tmp = tmp + str[j];
                    i++;
                }
            }
        }

        return extracted.ToArray();
    }

    public void OpenChartFile(){
        // Saves first so the file exists and holds the current edits, then opens it with the
        // system's default handler.
        MakeChart();
        System.Diagnostics.Process.Start(ifChartPath.text);
    }
    /// <summary>
    /// Leaves the editor for the home scene; unsaved edits are not written.
    /// </summary>
    public void BackToHome(){
        SceneManager.LoadScene("ChartMaker_Home");
    }

    /// <summary>
    /// Every dialog stops editing until CloseDialog.
    /// </summary>
    public void ShowDialog(string text){ //ダイアログ表示中は編集を止める
        editMode = false;
        dialogPanel.SetActive(true);
        this.tDialog.text = text;
    }

    public void CloseDialog(){
        dialogPanel.SetActive(false);
        // Editing comes back only if no panel that stops it is still open behind the dialog.
        editMode = !infoPanel.activeSelf && !initialPanel.activeSelf;
    }

    /// <summary>
    /// Writes the message in the info bar at the bottom of the screen.
    /// </summary>
    void Notify(string text){ //下部のInfo欄に変更を通知する
        tInfo.text = text;
    }

    /// <summary>
    /// Opens the readme under the application's data folder with the system's default handler.
    /// </summary>
    public void Help(){
        System.Diagnostics.Process.Start(Application.dataPath + "/Data/ChartEditor_Readme.txt");
    }

    public void TestPlay()
    {
        // Saves first, then hands the chart, difficulty and starting measure to the game scene
        // through GameData. editMode = true there makes Start reload this file and return to this
        // measure when the editor scene opens again.
        MakeChart();
        this.chart.chartFile = ifChartPath.text;
        GameData.debugMode = true;
        GameData.editMode = true;
        GameData.testPlay = false;
        GameData.startMeasure = selectedMeasure;
        // The game scene gets the selected measure's start time as the point to begin the music
        // from.
        GameData.bgmStartTime = this.measures[this.difficulty][selectedMeasure].time;

        GameData.chart = this.chart;
        GameData.difficulty = strDifficulties[difficulty];
        SceneManager.LoadScene("GameScene3D");
    }

    /// <summary>
    /// Loads the wav, plays it from the selected measure, and moves the beat cursor and measures
    /// along with the music, playing se on subdivisions that hold a note. Editing is off and
    /// frontPanel covers the screen until playback ends.
    /// </summary>
    IEnumerator PlayBGM(string path) // UnityWebRequestを用いてローカルファイルの再生を行う
    {
        editMode = false;
        frontPanel.SetActive(true);
        int startMeasure = selectedMeasure;
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file:///" + Path.GetFullPath(path), AudioType.WAV))
        {
            yield return www.SendWebRequest();
            // On a connection error the dialog shows the error and bgm keeps whatever clip it had.
            if (www.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.Log(www.error);
                ShowDialog(www.error);
            }
            else
            {
                bgm.clip = DownloadHandlerAudioClip.GetContent(www);
            }
        }

        UpdateBeat(0);

        // The audio position is the measure's start time minus the offset. Example: time 4 and
        // offset 0.5 start the clip at 3.5 seconds.
        float playStartTime = measures[difficulty][selectedMeasure].time - chart.offset;
        bgm.time = playStartTime;
        // Volume is stored from 0 to 100 and AudioSource takes 0 to 1, so 80 becomes 0.8.
        bgm.volume = chart.songVol / 100;
        bgm.Play();

        // The loop below never fires for subdivision 0, since the cursor starts there, so its
        // sound is played here.
        if (measures[difficulty][selectedMeasure].simulNotes[0][0].type != 0)
        {
            se.Play();
        }

        while (bgm.isPlaying)
        {
            // t is the time since the displayed measure began, measured on the same offset basis
            // as the start.
            float t = bgm.time - (measures[difficulty][selectedMeasure].time - chart.offset);

            // Subdivision i starts at i * (60 / bpm * beat) / count seconds, so bpm 120, beat 4
            // and 4 subdivisions give steps every 0.5 s. The cursor moves one step for each start
            // already passed, catching up within one frame if several passed.
            for (int i = 0; i < measures[difficulty][selectedMeasure].simulNotes.Count; i++)
            {
                if ((t >= i * (60 / measures[difficulty][selectedMeasure].bpm * measures[difficulty][selectedMeasure].beat) / measures[difficulty][selectedMeasure].simulNotes.Count)
                     && selectedBeat < i)
                {
                    UpdateBeat(selectedBeat + 1);
                    tBeat.text = $"{selectedBeat + 1}/{lpb}";
                    

                    if (measures[difficulty][selectedMeasure].simulNotes[i][0].type != 0)
                    {
                    se.Play();
                    }
                }
            }

            

            // Once t reaches the measure's length the next measure is shown, but only when the
            // cursor has reached the last subdivision, so a late frame first lets the cursor catch
            // up.
            if (t >= 60 / measures[difficulty][selectedMeasure].bpm * measures[difficulty][selectedMeasure].beat) //ひとつの小節の終わり
            {
                if (selectedBeat == measures[difficulty][selectedMeasure].simulNotes.Count - 1){
                    if(selectedMeasure < measures[difficulty].Count - 1){ 
                        // Switching measures follows the NextMeasure steps; ReDraw rebuilds the
                        // grid, which puts the cursor back on subdivision 0.
                        lpb = measures[difficulty][selectedMeasure + 1].simulNotes.Count();
                        ifLPB.text = lpb.ToString(); //UI更新
                        
                        Clear_Markers(measures[difficulty][selectedMeasure]);
                        selectedMeasure++;
                        ReDraw(measures[difficulty][selectedMeasure]);
                        tMeasure.text = $"{selectedMeasure + 1}小節目(全{measures[difficulty].Count}小節)";
                    }else{
                        // At the end of the last measure playback stops, which ends the loop.
                        bgm.Stop(); //最後の小節なので再生終了
                    }
                }
                // The new measure's subdivision 0 is handled here, again because the loop above
                // starts moving only from subdivision 1.
                if (measures[difficulty][selectedMeasure].simulNotes[0][0].type != 0)
                {
                    se.Play();
                }
            }

            
            // Space is read here because Update ignores keys while editMode is off.
            if(Input.GetKeyDown(KeyCode.Space)){ //BGM途中停止
                bgm.Stop();
            }
                // Waits one frame, so the music and cursor are checked once per frame.
                yield return null;
        }

        //再生開始時の小節に戻す
        UpdateMeasure(startMeasure);
        // After playback the view returns to the starting measure with the cursor at its first
        // subdivision, and editing is turned back on.
        UpdateBeat(0);

        editMode = true;
        frontPanel.SetActive(false);
    }
}
