/*
 * Runs the song-select screen. Start takes the chart list from songSelectionManager and builds
 * seven clickable bars. Clicking a bar shows that chart's jacket and three level numbers. The
 * level buttons store a difficulty and tint themselves. play hands the chosen chart and difficulty
 * name to GameData and then loads the game scene. songSelect and difficultySelect both start at 0,
 * so calling play with no clicks uses the first chart at EASY and needs at least one chart in the
 * list.
 */
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.IO;
using UnityEngine.Networking;
using System.Text.Json;


public class SS_UImanager : MonoBehaviour
{
    public SongSelectionManager songSelectionManager;
    public List<Chart> charts = new List<Chart>();
    public Image Jacket_image;
    public GameObject easy_Btn;
    public GameObject normal_Btn;
    public GameObject hard_Btn;
    TextMeshProUGUI easy_txt;
    TextMeshProUGUI normal_txt;
    TextMeshProUGUI hard_txt;
    public GameObject bar_prefab;
    public Canvas scrollbar;
    int songSelect;
    int difficultySelect;
    /// <summary>
    /// Indexed by difficultySelect, so the order must match a chart's level[0], level[1] and
    /// level[2].
    /// </summary>
    string[] difficulties={
        "EASY",
        "NORMAL",
        "HARD",
    };
    // Start is called before the first frame update
    void Start()
    {
        charts=songSelectionManager.charts;
        easy_txt = easy_Btn.GetComponentInChildren<TextMeshProUGUI>();
        normal_txt = normal_Btn.GetComponentInChildren<TextMeshProUGUI>();
        hard_txt = hard_Btn.GetComponentInChildren<TextMeshProUGUI>();
        // Always seven bars, whatever the chart count, placed at y = 4.5 - i*1.5, from 4.5 down to
        // -4.5; bars past the last chart keep the prefab's text.
        for(int i=0;i<7;i++){
            Transform barcanvas=scrollbar.transform;
            Vector3 pos=new Vector3(barcanvas.transform.position.x,4.5f-i*1.5f,0);
            GameObject bar=Instantiate(bar_prefab,pos,Quaternion.identity,barcanvas);
            bar.AddComponent<EventTrigger>();
            EventTrigger et=bar.GetComponent<EventTrigger>();
            EventTrigger.Entry ett = new EventTrigger.Entry();
            ett.eventID = EventTriggerType.PointerClick;
            // A for loop has one shared variable, so each lambda captures its own copy; without it
            // every bar would pass 7.
            int j=i;
            ett.callback.AddListener((eventDate) => { songSelected(j); });
            et.triggers.Add(ett);
            if(i<charts.Count){
                bar.GetComponentInChildren<TextMeshProUGUI>().text=charts[i].songTitle;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
    public void songSelected(int ID){
        // Bars with no chart behind them send IDs that fail this check and change nothing.
        if(ID < charts.Count){
            Jacket_image.sprite=ReadTexture(charts[ID].jacketPath);
            easy_txt.text=charts[ID].level[0].ToString();
            normal_txt.text=charts[ID].level[1].ToString();
            hard_txt.text=charts[ID].level[2].ToString();
            songSelect = ID;
        }
    }
    /// <summary>
    /// The selected button is tinted (cyan, yellow or red) and the other two are reset to white.
    /// </summary>
    public void level_easy(){
        difficultySelect=0;
        easy_Btn.GetComponent<Image>().color=Color.cyan;
        normal_Btn.GetComponent<Image>().color=Color.white;
        hard_Btn.GetComponent<Image>().color=Color.white;
    }
    public void level_normal(){
        difficultySelect=1;
        easy_Btn.GetComponent<Image>().color=Color.white;
        normal_Btn.GetComponent<Image>().color=Color.yellow;
        hard_Btn.GetComponent<Image>().color=Color.white;
    }
    public void level_hard(){
        difficultySelect=2;
        easy_Btn.GetComponent<Image>().color=Color.white;
        normal_Btn.GetComponent<Image>().color=Color.white;
        hard_Btn.GetComponent<Image>().color=Color.red;
    }
    /// <summary>
    /// Reads the whole file, takes two big-endian 4-byte integers at bytes 16–23 as width and
    /// height (bytes 00 00 01 00 give 256), then LoadImage decodes the bytes and resizes the
    /// texture to the image.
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
    public void play(){
        // A level of 0 marks a difficulty with no chart, so play returns and the scene stays.
        if(charts[songSelect].level[difficultySelect]==0){
            Debug.Log("There is no easy chart of this song.");
            return;
        }
        // GameData is static, so these values carry over into the loaded scene.
        GameData.difficulty=difficulties[difficultySelect];
        GameData.chart=charts[songSelect];
        SceneManager.LoadScene("GameScene3D");
    }
}
