/*
 * Builds the chart list when the scene starts by reading the header of each .chart file in
 * Data/Songs, then syncs it with the player's save. Each file gives one Chart. Its jacket is
 * <songID>.png when that file exists and NoImage.png otherwise. After all files are read, the save
 * is loaded, every song gets a save entry, locks are lifted where allowed and the save is written
 * back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class SongSelectionManager : MonoBehaviour
{
    public List<Chart> charts = new List<Chart>();
    /// <summary>
    /// Index order matches Chart.level: 0 is EASY, 1 is NORMAL, 2 is HARD.
    /// </summary>
    string[] difficulties = {"EASY", "NORMAL", "HARD"};

    // Start is called before the first frame update
    void Start()
    {
        //譜面情報の読み込み
        string[] files = Directory.GetFiles(Application.dataPath + "/Data/Songs/", "*.chart");
        for(int i = 0; i < files.Length; i++){
            Chart chart = new Chart();

            chart.chartFile = Path.GetFileName(files[i]);
            StreamReader reader = new StreamReader(files[i]);

            while(!reader.EndOfStream){
                string line = reader.ReadLine();
                // Any line containing // is skipped whole, wherever the slashes appear, so a
                // header value with // in it is lost.
                while(line != null && line.Contains("//")){
                    line = reader.ReadLine();
                }
                if(line == null){
                    break;
                }
                // Note data between #START and #END is skipped. Afterwards line holds #END, or the
                // last line read, and falls to the default case.
                if(line == "#START"){
                    while(!reader.EndOfStream){
                        line = reader.ReadLine();
                        if(line == "#END"){
                            break;
                        }
                    }
                }

                // Splits on the first ':' only, so a value such as a title keeps any ':' of its own.
                string[] s = line.Split(new char[]{':'}, 2);

                switch(s[0]){
                    case "ID":
                    chart.songID = s[1];
                    break;

                    case "TITLE":
                    chart.songTitle = s[1];
                    break;

                    case "COMPOSE":
                    chart.composer = s[1];
                    break;

                    case "CHARTEDIT":
                    chart.chartEditor = s[1];
                    break;

                    case "ILLUST":
                    chart.illustrator = s[1];
                    break;

                    case "UNLOCK":
                    chart.unlock = s[1];
                    break;

                    // Example: DIFFICULTY:HARD,12 sets level[2] to 12, while a name outside the
                    // three listed sets nothing.
                    case "DIFFICULTY":
                    string[] tmp = s[1].Split(',');
                    for(int j = 0; j < 3; j++){
                        if(tmp[0] == difficulties[j]){
                            chart.level[j] = int.Parse(tmp[1]);
                        }
                    }
                    break;

                    case "BPM":
                    // Invariant culture makes 150.5 parse the same under any system locale.
                    chart.bpm = float.Parse(s[1], CultureInfo.InvariantCulture);
                    break;

                    case "OFFSET":
                    chart.offset = float.Parse(s[1], CultureInfo.InvariantCulture);
                    break;

                    case "BEAT":
                    chart.beat = int.Parse(s[1]);
                    break;

                    case "SONGVOL":
                    // The file gives a percentage, so SONGVOL:80 stores 0.8.
                    chart.songVol = float.Parse(s[1], CultureInfo.InvariantCulture) / 100.0f;
                    break;

                    default:break;
                }
            }

            string jacket_path = Application.dataPath + "/Data/Songs/" + chart.songID + ".png";
            if(File.Exists(jacket_path)){
                chart.jacketPath = jacket_path;
            }else{
                chart.jacketPath = Application.dataPath + "/Data/Songs/NoImage.png";
            }
        
            reader.Close();

            charts.Add(chart);
        }

        //セーブデータの読み込み
        SaveDataManager.Load(GameData.player_name);
        foreach(var chart in charts){
            // A song with no entry gets an EASY record of -1 with an empty result. This makes
            // score_data[chart.songID] below always exist, and the new entry starts unlocked.
            if(!SaveDataManager.saveData.score_data.ContainsKey(chart.songID)){
                //新規
                SaveDataManager.UpdateScore(chart.songID, "EASY", -1, "");
            }

            // A locked song opens when it has no unlock key or when storyRead holds that key;
            // otherwise it stays locked.
            if(SaveDataManager.saveData.score_data[chart.songID].isLocked){
                if(chart.unlock == ""){
                    SaveDataManager.saveData.score_data[chart.songID].isLocked = false;
                    continue;
                }
                if(SaveDataManager.saveData.storyRead.Contains(chart.unlock)){
                    Debug.Log(chart.songTitle + "がアンロックされました");
                    SaveDataManager.saveData.score_data[chart.songID].isLocked = false;
                    continue;
                }
            }
        }
        // Written even when nothing changed; Save itself skips the write when online mode is off.
        SaveDataManager.Save(GameData.player_name);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
