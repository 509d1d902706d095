/*
 * Moves a note toward the keys and removes it after its arrival time; a caller must start the Go
 * coroutine. Without motionProperty the note slides along local -z at 100/sec units per second.
 * With it, the note visits each listed point in turn, spending sec divided by the point count on
 * each leg. Pause freezes both the movement and the timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NoteController : MonoBehaviour
{
    public float sec = 1f;              // 鍵盤に到達するまでの秒数
    private Vector3 vec;                // 移動速度
    public float timepassed;        // 経過時間
    public GameDirector gameDirector;  // GameDirector から譜面情報を得る
    public Vector3[] motionProperty;   //スクロールの仕方指定(注：速さではない){X, Y, Z}=>{前後, 上下, 左右}
    public int type; //0:normal, 1:exFigure, 2:longNote
    private bool optionMove; //レーンスクロール指定
    private float[] timePoint; //特殊スクロールの切り替え基準

    void Start()
    {
        vec = new Vector3(0, 0, -1).normalized;
        if(motionProperty!=null)
        {
            optionMove = true;
            timePoint = new float[motionProperty.Length];
            // With sec 1 and four points, the switches fall at 0.25, 0.5, 0.75 and 1 seconds.
            for(int i=0; i<motionProperty.Length; i++) timePoint[i]=sec*(i+1)/(motionProperty.Length);
            vec = motionProperty[0]-transform.position;
        }
    }
    
    public IEnumerator Go()
    {
        bool autoPlay = gameDirector.autoPlay;
        int tp = 0;
        while (true)
        {
            if (!gameDirector.pause)
            {
                if(optionMove)
                {
                    // Each switch snaps to the point just reached and aims at the next one. The
                    // last point never starts a leg, so the note keeps its final direction
                    // afterwards.
                    if(timepassed>=timePoint[tp] && tp<motionProperty.Length-1)
                    {
                        transform.position = motionProperty[tp];
                        vec = motionProperty[tp+1] -  motionProperty[tp];
                        tp++;
                    }
                    transform.Translate(vec*Time.deltaTime/(sec/motionProperty.Length));
                    
                }
                else
                {
                    transform.Translate(vec * Time.deltaTime*100/sec);
                }
                
                timepassed += Time.deltaTime;

                // 鍵盤よりも奥で破棄するコードと、オートプレイ処理
                if (timepassed >= sec && autoPlay && type!=2)
                {
                    GameObject.Destroy(this.gameObject);
                }
                else if (timepassed >= sec + 0.2f && type != 2)
                {
                    GameObject.Destroy(this.gameObject);
                }
            }
            yield return null;
        }
    }
}
