/*
 * Builds the result screen once, in Start, from the play stored in GameData. When
 * GameData.chart.songID is empty, it first fills GameData with a sample chart and score and turns
 * on online mode. It then loads the player's save and grades the run. In online mode it posts the
 * score in a coroutine and updates the saved best. Last, it fills the labels and jacket and wires
 * the two buttons to scene loads. The POST coroutine continues on later frames, so the screen is
 * filled before the server answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ResultManager : MonoBehaviour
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
    public string result;

    private int perfectCount;
    private int greatCount;
    private int goodCount;
    private int missCount;
    private int badCount;
    private int fastCount;
    private int lateCount;

    public TextMeshProUGUI ScoreUI;
    public TextMeshProUGUI ResultUI;
    public TextMeshProUGUI TitleUI;
    public TextMeshProUGUI ComposerUI;
    public TextMeshProUGUI IllustratorUI;
    public TextMeshProUGUI ChartEditorUI;
    public Image JacketUI;

    public TextMeshProUGUI PerfectUI;
    public TextMeshProUGUI GreatUI;
    public TextMeshProUGUI GoodUI;
    public TextMeshProUGUI BadUI;
    public TextMeshProUGUI MissUI;

    public Button Retry;
    public Button SongSelect;

    // Start is called before the first frame update
    void Start()
    {
        //Test用
        if (GameData.chart.songID == "")
        {
            Chart chart = new Chart
            {
                songID = "0",
                songTitle = "トロピカル無職",
                composer = "サンプル作曲者",
                chartEditor = "サンプル譜面作者",
                illustrator = "sample_artist",
                chartFile = "0.chart",
                jacketPath = Application.dataPath + "/Data/Songs/NoImage.png"
            };
            chart.level[1] = 8;

            GameData.chart = chart;
            GameData.difficulty = "NORMAL";
            GameData.score = 11;
            GameData.onlineMode = true;
        }
        // An empty token or player name is replaced by a default before anything is loaded or
        // sent.
        if(GameData.token == ""){
            GameData.token = "YOUR_API_TOKEN";
        }
        if (GameData.player_name == ""){
            GameData.player_name = "developer";
        }

        // Must run before the GetScore, GetResult and UpdateScore calls below, which read
        // SaveDataManager.saveData.
        SaveDataManager.Load(GameData.player_name);

        Debug.Log("曲: " + GameData.chart.songTitle);
        Debug.Log("難易度: " + GameData.difficulty);
        Debug.Log(string.Format("スコア: {0}", GameData.score));
        Debug.Log(string.Format("最大コンボ数: {0}", GameData.combo));
        Debug.Log(string.Format("perfect:{0}, great:{1}, good:{2}, bad:{3}, miss:{4}", GameData.perfectCount, GameData.greatCount, GameData.goodCount, GameData.badCount, GameData.missCount));

        // Only a score above 600000 clears, so exactly 600000 is FAILED. Among clears, no great,
        // good, bad or miss gives ALL_PERFECT; no bad or miss gives FULL_COMBO; anything else
        // gives CLEAR.
        if (GameData.score > 600000)
        {
            if (GameData.greatCount == 0 && GameData.goodCount == 0 && GameData.badCount == 0 && GameData.missCount == 0)
            {
                result = "ALL_PERFECT";
            }
            else if (GameData.badCount == 0 && GameData.missCount == 0)
            {
                result = "FULL_COMBO";
            }
            else
            {
                result = "CLEAR";
            }
        }
        else
        {
            result = "FAILED";
        }

        // Offline runs neither send the score nor change the save, and SaveDataManager.Save also
        // skips writing while online mode is off.
        if (GameData.onlineMode)
        {
            //スコアを送信する
            Dictionary<string, string> formData = new Dictionary<string, string>();

            formData.Add("token", GameData.token);
            formData.Add("song_id", GameData.chart.songID);
            formData.Add("difficulty", GameData.difficulty);
            formData.Add("score", GameData.score.ToString());

            StartCoroutine(POST(formData));

            //プレイヤーデータの更新
            int beforeScore = SaveDataManager.GetScore(GameData.chart.songID, GameData.difficulty);
            // GetScore gives -1 when nothing is stored, so a first play is recorded even at score
            // 0. A lower or equal score changes the save only when it lifts a stored CLEAR to
            // FULL_COMBO, and then the old score is kept. No other result is upgraded this way.
            if (GameData.score > beforeScore)
            {//記録更新の場合
                SaveDataManager.UpdateScore(GameData.chart.songID, GameData.difficulty, GameData.score, result);
                SaveDataManager.Save(GameData.player_name);
            }
            else
            {//記録更新しなかった場合
                string beforeresult = SaveDataManager.GetResult(GameData.chart.songID, GameData.difficulty);
                if (beforeresult == "CLEAR" && result == "FULL_COMBO")
                {//前回がクリアで今回がフルコンボの場合
                    SaveDataManager.UpdateScore(GameData.chart.songID, GameData.difficulty, beforeScore, result);
                    SaveDataManager.Save(GameData.player_name);
                }
            }
        }

        TitleUI.text = "< " + GameData.difficulty + ":>" + GameData.chart.songTitle;
        ComposerUI.text = GameData.chart.composer;
        IllustratorUI.text = GameData.chart.illustrator;
        ChartEditorUI.text = GameData.chart.chartEditor;
        ScoreUI.text = GameData.score.ToString();
        ResultUI.text = result;
        // Reads the jacket file from disk during Start. SongSelectionManager sets this path to
        // NoImage.png when a song has no image of its own.
        JacketUI.sprite = ReadTexture(GameData.chart.jacketPath);

        PerfectUI.text = "Perfect:" + GameData.perfectCount.ToString();
        GreatUI.text = "Great:" + GameData.greatCount.ToString();
        GoodUI.text = "Good:" + GameData.goodCount.ToString();
        BadUI.text = "Bad:" + GameData.badCount.ToString();
        MissUI.text = "MIss:" + GameData.missCount.ToString();

        //ボタンの機能登録
        Retry.onClick.AddListener(RetryThisSong);
        SongSelect.onClick.AddListener(ToSongSelect);
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Turns the pairs into form fields and posts them. Transport and HTTP errors are only logged,
    /// and two plain-text replies mark a server-side failure. Any other reply is parsed as ranking
    /// JSON and logged line by line.
    /// </summary>
    private IEnumerator POST(Dictionary<string, string> dic){
        WWWForm form = new WWWForm();
        foreach(var d in dic){
            form.AddField(d.Key, d.Value);
        }
        Debug.Log("スコアデータを送信中");
        
        using var www = UnityWebRequest.Post("scores.example/record/record.php", form);
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string text = www.downloadHandler.text;
            if(text == "invalid request" || text == "something went wrong"){
                Debug.Log("ランキングデータの取得に失敗しました:" + text);
            }else{
                // System.Text.Json matches names case-sensitively by default, so the RankingData
                // and PlayerRecord property names must equal the JSON keys total, my_record,
                // ranking_data, rank, player_name and score.
                RankingData rankingData = JsonSerializer.Deserialize<RankingData>(text);
                Debug.Log("ランキングデータを取得しました。\n"  + text);
                
                foreach(var record in rankingData.ranking_data){
                    Debug.Log(String.Format("{0}位: {1}, {2}pt", record.rank, record.player_name, record.score));
                }
                Debug.Log(String.Format("{0}さんのベストスコアは{1}ptで、{2}人中{3}位でした。", rankingData.my_record.player_name, rankingData.my_record.score, rankingData.total, rankingData.my_record.rank));
            }
        }
    }

    /// <summary>
    /// Shape of the ranking reply: the player count, the player's own record and the listed ranking
    /// entries.
    /// </summary>
    private class RankingData{
        public int total {get; set;}
        public PlayerRecord my_record {get; set;}
        public PlayerRecord[] ranking_data {get; set;}
    }


    /// <summary>
    /// Loads the same way as RS_UImanager.ReadTexture: width and height come from big-endian bytes
    /// 16 to 23, then LoadImage decodes the file into the texture.
    /// </summary>
    Sprite ReadTexture(string path)
    {
        var binaryReader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
        // ファイル読み込み
        var bytes = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
        binaryReader.Close();
        // サイズ取得の為にメタデータ先頭32バイト取得
        int pos = 16; // 16バイトから開始

        // 幅(4バイト取得)
        int width = 0;
        for (int i = 0; i < 4; i++)
        {
            width = width * 256 + bytes[pos++];
        }

        // 高さ(4バイト取得)
        int height = 0;
        for (int i = 0; i < 4; i++)
        {
            height = height * 256 + bytes[pos++];
        }
        // テクスチャ生成
        Texture2D texture = new Texture2D(width, height);
        texture.LoadImage(bytes); // 読み込み

        Rect rect = new Rect(0, 0, texture.width, texture.height);

        return Sprite.Create(texture, rect, Vector2.zero);
    }

    /// <summary>
    /// Loads the play scene by name, so that scene must be in the build's scene list.
    /// </summary>
    public void RetryThisSong()
    {
        Debug.Log("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa");
        SceneManager.LoadScene("GameScene3D");
    }

    public void ToSongSelect()
    {
        Debug.Log("bbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbb");
        SceneManager.LoadScene("SongSelectionScene");
    }
}

public class PlayerRecord{
    public int rank {get; set;}
    public string player_name {get; set;}
    public int score {get; set;}
}
