/*
 * Keeps two JSON files under Application.dataPath/Data/SaveData in static state: a roster of
 * player names in players.json and each player's save in Players/<name>_data.json. Load must run
 * before the score methods, since they read saveData. It reads or creates the player's save, then
 * loads the roster and adds the name if it is missing. Both save methods write only when
 * GameData.onlineMode is true and otherwise just log. Scores and results are keyed first by song
 * ID, then by difficulty name.
 */
using UnityEngine;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO;
using System.Collections.Generic;

public static class SaveDataManager
{
    /// <summary>
    /// LoadPlayers replaces this whole object, and its players list can be null until Load fills
    /// it.
    /// </summary>
    public static PlayerData playerData = new PlayerData();

    public static SaveData saveData = new SaveData();

    public class PlayerData
    {
        public string last_login {get; set;}
        public List<string> players {get; set;}
    }

    public class SaveData
    {
        public string player_name {get; set;}
        public string password {get; set;}
        public string last_check_date {get; set;}
        /// <summary>
        /// Maps each song ID to that song's lock flag and per-difficulty bests.
        /// </summary>
        public Dictionary<string, ScoreData> score_data {get; set;} = new Dictionary<string, ScoreData>();
        public List<string> storyRead {get; set;} = new List<string>();
        public Settings settings {get; set;} = new Settings();
    }

    public class ScoreData{
        public bool isLocked {get; set;}
        /// <summary>
        /// Keyed by difficulty name.
        /// </summary>
        public Dictionary<string, int> score {get; set;} = new Dictionary<string, int>(); //EASY, NORMAL, HARD の順
        public Dictionary<string, string> result {get; set;} = new Dictionary<string, string>();
    }

    public class Settings{
        public float scrollSpeed {get;set;} = 1.0f;
        public float bgmVol {get;set;} = 1.0f;
        public float seVol {get;set;} = 1.0f;

        public float judgeCalibration {get;set;}
    }
    /// <summary>
    /// A missing file gets an empty roster, and so does a file that fails to parse. Either way the
    /// empty roster is written back, which replaces the old file when online mode is on.
    /// </summary>
    public static void LoadPlayers(){
        string path = Application.dataPath + "/Data/SaveData/players.json";

        if(File.Exists(path)){
            StreamReader reader = new StreamReader(path);

            string jsonString = reader.ReadToEnd();
            reader.Close();
            PlayerData playerData = new PlayerData();
            try{
                playerData = JsonSerializer.Deserialize<PlayerData>(jsonString);
            } catch (System.Exception e)
            {
                SaveDataManager.playerData = playerData;
                SavePlayers();
            }
                SaveDataManager.playerData = playerData;
        }else{
            SaveDataManager.playerData = new PlayerData();
            SavePlayers();
        }
    }

    public static void SavePlayers(){
        if(playerData != null && GameData.onlineMode){
            string path = Application.dataPath + "/Data/SaveData/players.json";
            string jsonString = JsonSerializer.Serialize(playerData);
            StreamWriter writer = new StreamWriter(path);
            writer.Write(jsonString);
            writer.Close();
        }else{
            Debug.Log("プレイヤーデータは保存されませんでした。");
        }
    }


    /// <summary>
    /// A missing or unreadable save is replaced by a fresh SaveData and written at once. One made
    /// for a missing file carries the player name; one made after a parse error does not.
    /// </summary>
    public static void Load(string player_name){
        string path = Application.dataPath + "/Data/SaveData/Players/"+ player_name + "_data.json";
        if(File.Exists(path)){
            StreamReader reader = new StreamReader(path);

            string jsonString = reader.ReadToEnd();
            reader.Close();
            
            SaveData saveData = new SaveData();
            try{
                saveData = JsonSerializer.Deserialize<SaveData>(jsonString);
            }catch(System.Exception e){
                SaveDataManager.saveData = saveData;
                Save(player_name);
            }

            // Deserialization sets score_data to null when the JSON holds null for it, and the
            // lookups below need a dictionary.
            if(saveData.score_data == null){
                saveData.score_data = new Dictionary<string, ScoreData>();
            }
            SaveDataManager.saveData = saveData;
        }else{
            SaveDataManager.saveData = new SaveData{
                player_name = player_name
            };
            Save(player_name);
        }

        //プレイヤーデータに保存
        LoadPlayers();

        // A new or parsed roster may have no list yet.
        if(playerData.players == null){
            playerData.players = new List<string>();
        }

        // The name is added only once, so the roster holds no duplicates.
        if(!playerData.players.Contains(player_name)){
            playerData.players.Add(player_name);
            SavePlayers();
        }
    }

    public static void Save(string player_name){
        // Overwrites the whole file with the current saveData; player_name only chooses the path.
        if(saveData != null && GameData.onlineMode){
            string path = Application.dataPath + "/Data/SaveData/Players/"+ player_name + "_data.json";
            string jsonString = JsonSerializer.Serialize(saveData);
            StreamWriter writer = new StreamWriter(path);
            writer.Write(jsonString);
            writer.Close();
        }else{
            Debug.Log("セーブデータは保存されませんでした");
        }
    }

    public static int GetScore(string song_id, string difficulty){
        if(saveData.score_data.ContainsKey(song_id) && saveData.score_data[song_id].score.ContainsKey(difficulty)){
            return saveData.score_data[song_id].score[difficulty];
        }else{
            // -1 means no record of the song or of that difficulty. Any real score compares higher.
            return -1;
        }
    }

    public static string GetResult(string song_id, string difficulty){
        if(saveData.score_data.ContainsKey(song_id) && saveData.score_data[song_id].result.ContainsKey(difficulty)){
            return saveData.score_data[song_id].result[difficulty];
        }else{
            return "";
        }
    }

    /// <summary>
    /// Overwrites without comparing, so callers decide whether a score is better. A new song entry
    /// starts unlocked, with only this difficulty set.
    /// </summary>
    public static void UpdateScore(string song_id, string difficulty, int score, string result){
        if(saveData.score_data.ContainsKey(song_id)){
            saveData.score_data[song_id].score[difficulty] = score;
            saveData.score_data[song_id].result[difficulty] = result;
        }else{
            ScoreData scoreData = new ScoreData();
            scoreData.score[difficulty] = score;
            scoreData.result[difficulty] = result;
            saveData.score_data.Add(song_id, scoreData);
        }
    }
}
