/*
 * Judges key presses against eight lanes, each read as a queue: gamedirector.notes[lane,
 * gate_notenum[lane]] is the lane's next note, and advancing gate_notenum moves on to the
 * following one. Every unpaused frame, Update first turns a note 0.125 s or more past its time
 * into a miss, and otherwise passes a lane key press to Judge, which grades the timing error and
 * hands off by note type. Plain notes finish at once, sync notes also need Space, and long notes
 * hold the lane cursor in a coroutine until every hold tick is judged.
 */
using System.Collections.Generic;
using UnityEngine;

public class NoteJudgement : MonoBehaviour
{
    public GameDirector gamedirector;
    public UImanager uimanager;
    /// <summary>
    /// Per-lane cursor into gamedirector.notes. It is static, so every instance shares it and it
    /// keeps its values across scene loads until Start zeroes it.
    /// </summary>
    public static int[] gate_notenum = new int[8];
    /// <summary>
    /// Never passes notesList.Count - 1, because every increment is guarded by that cap; with 5
    /// notes it stops at 4.
    /// </summary>
    public static int notenum = 0; //判定済みのノーツ数、リザルト用

    /// <summary>
    /// Audio DSP time of the latest Space press, read by Judge_simul; it starts at zero.
    /// </summary>
    private static double lastSpaceTime;
    private double permission_time = 0.025;//スペースを先に押してもいいようにするボタン押しのゆるさ

    /// <summary>
    /// Lane i answers to keys[i]: lanes 0 to 3 are d f j k, and lanes 4 to 7 are e r u i.
    /// </summary>
    private string[] keys = { "d", "f", "j", "k", "e", "r", "u", "i" };
    // Start is called before the first frame update
    void Start()
    {
        //gate_notenum初期化
        for (int i = 0; i < 8; i++)
        {
            gate_notenum[i] = 0;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(!gamedirector.pause){
            if (Input.GetKeyDown(KeyCode.Space))
            {
                lastSpaceTime = AudioSettings.dspTime;
            }
            for (int i = 0; i < 8; i++){
                // A null slot at the cursor leaves the lane idle. The miss test runs before the
                // key test, so a press 0.125 s or more late is never graded. The judge flag keeps
                // notes that are waiting in Judge_simul or Judge_long out of the miss test.
                if (gamedirector.notes[i, gate_notenum[i]] != null)
                {
                    //miss
                    if ((AudioSettings.dspTime - gamedirector.initialNoteTime) - gamedirector.notes[i, gate_notenum[i]].time >= 0.125 && !gamedirector.notes[i, gate_notenum[i]].judge)
                    {
                            uimanager.Judgement(i, "miss");
                            gamedirector.UpdateScore("miss", "");
                            if(notenum < gamedirector.notesList.Count - 1)
                                notenum++;
                            gate_notenum[i]++;
                    }
                    //入力時
                    else if(Input.GetKeyDown(keys[i]))
                    {
                        Judge(i);
                    }
                }
            }
        }
    }
    void Judge(int x)
    {
        // A positive error means the press came before the note time. Example: a note at 2.000 s
        // into the chart pressed at 1.950 s gives 0.050, which is fast and great. Pressed at 2.080
        // s, it gives -0.080, which is late and good.
        double error = gamedirector.initialNoteTime - AudioSettings.dspTime + gamedirector.notes[x, gate_notenum[x]].time;
        //fastかlateかを判定
        if(error > 0.033){
            gamedirector.notes[x, gate_notenum[x]].fast_or_late = "fast";
        }else if(error < -0.033){
            gamedirector.notes[x, gate_notenum[x]].fast_or_late = "late";
        }
        // From here the absolute error is graded. An early press 0.125 s or more out matches no
        // window, so nothing happens and the note stays at the cursor.
        error = System.Math.Abs(error);
        //perfecr,great,good,bad
        if(error <= 0.033)
        {
            JudgeNoteType(x, "perfect");
        }    
        else if(error <= 0.066)
        {
            JudgeNoteType(x, "great");
        }
        else if(error < 0.1)
        {
            JudgeNoteType(x, "good");
        }
        else if(error < 0.125)
        {
            JudgeNoteType(x, "bad");
        }
    }
    /// <summary>
    /// Dispatches on note type. Type 1 waits for Space in Judge_simul, and type 2 scores the head
    /// and starts Judge_long. Type 0 scores, destroys the note object and advances the lane at
    /// once.
    /// </summary>
    void JudgeNoteType(int x, string judge){
        //シンクロレーン
        if(gamedirector.notes[x, gate_notenum[x]].type == 1){
            StartCoroutine(Judge_simul(x, judge));
        }
        else if(gamedirector.notes[x, gate_notenum[x]].type == 2){
            gamedirector.UpdateScore(judge, gamedirector.notes[x, gate_notenum[x]].fast_or_late);
            uimanager.Judgement(x, judge);
            gamedirector.notes[x, gate_notenum[x]].judge = true;
            StartCoroutine(Judge_long(x));
        }else if(gamedirector.notes[x, gate_notenum[x]].type == 0){
            gamedirector.UpdateScore(judge, gamedirector.notes[x, gate_notenum[x]].fast_or_late);
            uimanager.Judgement(x, judge);
            Destroy(gamedirector.notes[x, gate_notenum[x]].instance);
            gamedirector.notes[x, gate_notenum[x]].judge = true;
            if(notenum < gamedirector.notesList.Count - 1)
                notenum++;
            gate_notenum[x]++;
        }
    }
    //ロングノーツの判定
    System.Collections.IEnumerator Judge_long(int x)
    {
        // Each hold tick in longNoteTimes is an offset from initialNoteTime. At most one tick is
        // judged per frame: perfect if the lane key is held at that moment, miss if not. The
        // cursor moves only after the last tick, so ticks at 1.0 and 1.5 are judged on the first
        // frames past initialNoteTime + 1.0 and + 1.5.
        int longBeatNum = 0; //判定済みのlongBeat
        //各レーン内の最後のlongBeatまでループ
        while(longBeatNum < gamedirector.notes[x, gate_notenum[x]].longNoteTimes.Length){
            double ms = gamedirector.initialNoteTime + gamedirector.notes[x, gate_notenum[x]].longNoteTimes[longBeatNum];
            
            if(AudioSettings.dspTime > ms){//指定の時間を超えた場合判定を行う。入力タイミングではないのは判定が遅くなるから。
                if(Input.GetKey(keys[x])) {
                    gamedirector.UpdateScore("perfect", "");
                    //longbeatの判定
                    uimanager.Judgement(x, "perfect");
                }else{
                    gamedirector.UpdateScore("miss", "");
                    //longbeatの判定
                    uimanager.Judgement(x, "miss");
                }
                longBeatNum++;
            }
            yield return null;
        }
        if(notenum < gamedirector.notesList.Count - 1)
            notenum++;
        gate_notenum[x]++;
        yield return null;
    }

    //同時押しの判定
    System.Collections.IEnumerator Judge_simul(int x, string judge)
    {
        double time = 0;

        //spaceを押してからButtonを押した場合
        if(AudioSettings.dspTime - lastSpaceTime <= permission_time){
            gamedirector.UpdateScore(judge, gamedirector.notes[x, gate_notenum[x]].fast_or_late);
            uimanager.Judgement(x, judge);
            Destroy(gamedirector.notes[x, gate_notenum[x]].instance);
            gamedirector.notes[x, gate_notenum[x]].judge = true;
            if(notenum < gamedirector.notesList.Count - 1)
                notenum++;
            gate_notenum[x]++;
        //Buttonを押してからspaceを押した場合とそもそもspaceを押さなかった場合
        }else{
            // Marked as judged while it waits, so the miss check in Update leaves it to this wait.
            gamedirector.notes[x, gate_notenum[x]].judge = true;
            // Polls once per frame until Space arrives or the window runs out. Both exits score,
            // destroy the note object and advance the cursor.
            while(true){
                //spaceを押さずに時間が過ぎた場合
                if(time > permission_time){
                    // If Space does not come within the window, the note is capped at good, so a bad
                    // stays bad.
                    if(judge != "bad") judge = "good";
                    gamedirector.UpdateScore(judge, gamedirector.notes[x, gate_notenum[x]].fast_or_late);
                    uimanager.Judgement(x, judge);
                    Destroy(gamedirector.notes[x, gate_notenum[x]].instance);
                    gamedirector.notes[x, gate_notenum[x]].judge = true;
                    if(notenum < gamedirector.notesList.Count - 1)
                        notenum++;
                    gate_notenum[x]++;
                    break;
                //spaceを押した時
                }else if(Input.GetKeyDown(KeyCode.Space)){
                    gamedirector.UpdateScore(judge, gamedirector.notes[x, gate_notenum[x]].fast_or_late);
                    uimanager.Judgement(x, judge);
                    Destroy(gamedirector.notes[x, gate_notenum[x]].instance);
                    gamedirector.notes[x, gate_notenum[x]].judge = true;
                    if(notenum < gamedirector.notesList.Count - 1)
                        notenum++;
                    gate_notenum[x]++;
                    break;
                }
                yield return null;
                // Counts the window in frame time from the frame after the press. The wait can
                // therefore run one frame past permission_time.
                time += Time.deltaTime;
            }
        }
    }
}
