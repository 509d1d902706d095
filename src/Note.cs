/*
 * Holds one parsed note: its timing, gate and type, travel and motion data, long-note ticks and
 * spawned object.
 */
using UnityEngine;
public class Note
{
    public double time;
    public double[] longNoteTimes;
    public int type;
    public int gate;
    public float scrollTime = 1;
    public int launchNum;
    public string fast_or_late = "";
    public bool judge;
    public GameObject instance;
    public double launchTime;
    public Vector3[] motionProperty;
    public float longBeatNum; //長押しのときは回収する長さ
}
