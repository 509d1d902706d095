/*
 * Drives the play-screen display for an eight-lane layout. Start caches the lane renderers and
 * sets each lane's colour, key and judgement-popup position. It also copies the song details and
 * jacket from gameDirector. Update turns each key press or release into a coroutine that brightens
 * or dims that lane's emission one step per frame. Judgement is called with a lane index and a
 * judgement word, spawns the matching popup and refreshes the score and combo text from whatever
 * gameDirector holds at that moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.IO;

public class UImanager : MonoBehaviour
{
    public GameDirector gameDirector;
    public TextMeshProUGUI Score;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Composer;
    public TextMeshProUGUI Illustrator;
    public TextMeshProUGUI ChartEditor;
    public Image Jacket;
    public TextMeshProUGUI Combo;
    Sprite Jacket_sprite;
    SpriteRenderer sr;
    public GameObject perfect;
    public GameObject great;
    public GameObject good;
    public GameObject bad;
    public GameObject miss;
    public GameObject[] lanes;
    /// <summary>
    /// All per-lane arrays are indexed by lane 0–7, so lanes needs at least eight objects, each
    /// with a MeshRenderer.
    /// </summary>
    MeshRenderer[] mr = new MeshRenderer[8];
    /// <summary>
    /// HDR colours without alpha: color1 lights lanes 0–3 and color2 lanes 4–7.
    /// </summary>
    [ColorUsage(false, true)] public Color color1;
    [ColorUsage(false, true)] public Color color2;
    Vector3[] JudgePos = new Vector3[8];
    float[] lightval = new float[8];
    KeyCode[] keys= new KeyCode[8];
    Color[] colors = new Color[8];
    void Start()
    {
        for(int i=0;i<8;i++){
            mr[i]=lanes[i].GetComponent<MeshRenderer>();
            // Turning on the emission keyword lets the _EmissionColor values set below show on the
            // lane materials.
            mr[i].material.EnableKeyword("_EMISSION");
        }
        // Lanes 0–3 rest at a dim 0.1 glow, while lanes 4–7 start fully dark at 0.
        for(int i=0;i<4;i++){
            lightval[i]=0.1f;
            colors[i]=color1;
            mr[i].material.SetColor("_EmissionColor",colors[i] * lightval[i]);
        }
        for(int i=4;i<8;i++){
            lightval[i]=0f;
            colors[i]=color2;
            mr[i].material.SetColor("_EmissionColor",colors[i] * lightval[i]);
        }
        // The key order follows the lane index, and the coroutines read keys[i] for lane i.
        keys[0]=KeyCode.D;
        keys[1]=KeyCode.F;
        keys[2]=KeyCode.J;
        keys[3]=KeyCode.K;
        keys[4]=KeyCode.E;
        keys[5]=KeyCode.R;
        keys[6]=KeyCode.U;
        keys[7]=KeyCode.I;
        Title.text=gameDirector.title;
        Composer.text=gameDirector.composer;
        Illustrator.text=gameDirector.illustrator;
        ChartEditor.text=gameDirector.chartEditor;
        Jacket.sprite=ReadTexture(gameDirector.pngPath);
        // Popup spots: lanes 0–3 sit at y 0.2, one unit apart; lanes 4–7 sit higher at y 1.2, 0.75
        // apart.
        JudgePos[0]=new Vector3(-1.5f,0.2f,0);
        JudgePos[1]=new Vector3(-0.5f,0.2f,0);
        JudgePos[2]=new Vector3(0.5f,0.2f,0);
        JudgePos[3]=new Vector3(1.5f,0.2f,0);
        JudgePos[4]=new Vector3(-1.125f,1.2f,0);
        JudgePos[5]=new Vector3(-0.375f,1.2f,0);
        JudgePos[6]=new Vector3(0.375f,1.2f,0);
        JudgePos[7]=new Vector3(1.125f,1.2f,0);
    }

    void Update()
    {
        // For each lane, a press starts the brightening coroutine and a release starts the dimming
        // one. Each coroutine's loop also checks the key, so a running one ends by itself once the
        // key state flips.
        if(Input.GetKeyDown(KeyCode.D)){
            StartCoroutine(FloorLightOn(0));
            StopCoroutine(FloorLightOff(0));
        }
        if(Input.GetKeyUp(KeyCode.D)){
            StartCoroutine(FloorLightOff(0));
            StopCoroutine(FloorLightOn(0));
        }
        if(Input.GetKeyDown(KeyCode.F)){
            StartCoroutine(FloorLightOn(1));
            StopCoroutine(FloorLightOff(1));
        }
        if(Input.GetKeyUp(KeyCode.F)){
            StartCoroutine(FloorLightOff(1));
            StopCoroutine(FloorLightOn(1));
        }
        if(Input.GetKeyDown(KeyCode.J)){
            StartCoroutine(FloorLightOn(2));
            StopCoroutine(FloorLightOff(2));
        }
        if(Input.GetKeyUp(KeyCode.J)){
            StartCoroutine(FloorLightOff(2));
            StopCoroutine(FloorLightOn(2));
        }
        if(Input.GetKeyDown(KeyCode.K)){
            StartCoroutine(FloorLightOn(3));
            StopCoroutine(FloorLightOff(3));
        }
        if(Input.GetKeyUp(KeyCode.K)){
            StartCoroutine(FloorLightOff(3));
            StopCoroutine(FloorLightOn(3));
        }
        if(Input.GetKeyDown(KeyCode.E)){
            StartCoroutine(FloorLightOn(4));
            StopCoroutine(FloorLightOff(4));
        }
        if(Input.GetKeyUp(KeyCode.E)){
            StartCoroutine(FloorLightOff(4));
            StopCoroutine(FloorLightOn(4));
        }
        if(Input.GetKeyDown(KeyCode.R)){
            StartCoroutine(FloorLightOn(5));
            StopCoroutine(FloorLightOff(5));
        }
        if(Input.GetKeyUp(KeyCode.R)){
            StartCoroutine(FloorLightOff(5));
            StopCoroutine(FloorLightOn(5));
        }
        if(Input.GetKeyDown(KeyCode.U)){
            StartCoroutine(FloorLightOn(6));
            StopCoroutine(FloorLightOff(6));
        }
        if(Input.GetKeyUp(KeyCode.U)){
            StartCoroutine(FloorLightOff(6));
            StopCoroutine(FloorLightOn(6));
        }
        if(Input.GetKeyDown(KeyCode.I)){
            StartCoroutine(FloorLightOn(7));
            StopCoroutine(FloorLightOff(7));
        }
        if(Input.GetKeyUp(KeyCode.I)){
            StartCoroutine(FloorLightOff(7));
            StopCoroutine(FloorLightOn(7));
        }
    }

    /// <summary>
    /// x must be a lane 0–7. Only these five words act; any other string changes nothing.
    /// </summary>
    public void Judgement(int x,string judge){
        if(judge=="perfect"){
            Instantiate (perfect, JudgePos[x], Quaternion.identity);
            Score.text=gameDirector.score.ToString();
            // The combo count appears only from 2 upward, and bad or miss clears it.
            if(gameDirector.combo>=2){
                Combo.text=gameDirector.combo.ToString();
            }
        }else if(judge=="great"){
            Instantiate (great, JudgePos[x], Quaternion.identity);
            Score.text=gameDirector.score.ToString();
            if(gameDirector.combo>=2){
                Combo.text=gameDirector.combo.ToString();
            }
        }else if(judge=="good"){
            Instantiate (good, JudgePos[x], Quaternion.identity);
            Score.text=gameDirector.score.ToString();
            if(gameDirector.combo>=2){
                Combo.text=gameDirector.combo.ToString();
            }
        }else if(judge=="bad"){
            Instantiate (bad, JudgePos[x], Quaternion.identity);
            Score.text=gameDirector.score.ToString();
            Combo.text="";
        }else if(judge=="miss"){
            Instantiate (miss, JudgePos[x], Quaternion.identity);
            Score.text=gameDirector.score.ToString();
            Combo.text="";
        }
    }
    /// <summary>
    /// Reads the whole file, takes two big-endian 4-byte integers at bytes 16–23 as width and
    /// height, then LoadImage decodes the bytes and resizes the texture to the real image.
    /// </summary>
    private Sprite ReadTexture(string path)
    {
        BinaryReader bin = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
        byte[] rb = bin.ReadBytes((int)bin.BaseStream.Length);
        bin.Close();
        int pos = 16;
        int width = 0;
        for (int i = 0; i < 4; i++) width = width * 256 + rb[pos++];
        int height = 0;
        for (int i = 0; i < 4; i++) height = height * 256 + rb[pos++];
        Texture2D texture = new Texture2D(width, height);
        texture.LoadImage(rb);
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),Vector2.zero);
    }
    /// <summary>
    /// Adds 0.1 per frame while the key is held. Starting from 0.1, nine steps bring it to about 1,
    /// and then it stops. The float sum can land slightly off 1.
    /// </summary>
    IEnumerator FloorLightOn(int i){
        while(lightval[i]<1f && Input.GetKey(keys[i])){
            lightval[i]+=0.1f;
            mr[i].material.SetColor("_EmissionColor",colors[i] * lightval[i]);
            yield return null;
        }
    }
    /// <summary>
    /// Subtracts 0.1 per frame while the key is up, stopping at or below 0.1. So lanes 4–7 settle
    /// near 0.1 after their first press instead of returning to 0.
    /// </summary>
    IEnumerator FloorLightOff(int i){
        while(lightval[i]>0.1f && !Input.GetKey(keys[i])){
            lightval[i]-=0.1f;
            mr[i].material.SetColor("_EmissionColor",colors[i] * lightval[i]);
            yield return null;
        }
    }
}
