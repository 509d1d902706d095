/*
 * Serves the chart-maker home screen. OnClick switches scenes or shows and hides the test-play
 * panel, and TestPlay reads the header of the chart file named in the input field into a new
 * Chart. Before loading the game scene, TestPlay puts that chart, the chosen difficulty and the
 * test-play flags into GameData, where the game scene reads them.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
public class ChartMaker_HomeManager : MonoBehaviour
{
    public TMP_InputField ifChartPath;
    public GameObject testPlayPanel;
    /// <summary>
    /// Names in level index order; TestPlay matches a DIFFICULTY entry against them to pick the
    /// slot.
    /// </summary>
    private string[] difficulties = {"EASY", "NORMAL", "HARD"};
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    /// <summary>
    /// arg comes from the UI event; unknown values do nothing.
    /// </summary>
    public void OnClick(string arg){
        switch(arg){
            case "BPM":
                SceneManager.LoadScene("BPM_Counter");
            break;
            case "MakeChart":
                SceneManager.LoadScene("ChartMakerScene");
            break;
            case "TestPlay":
                testPlayPanel.SetActive(true);
            break;
            case "TestPlay_Cancel":
                testPlayPanel.SetActive(false);
            break;
            default:
            break;
        }
    }
    /// <summary>
    /// An empty path does nothing. The header is read line by line as KEY:value, split at the first
    /// ':' only, so values may hold colons.
    /// </summary>
    public void TestPlay(string difficulty){
        if(ifChartPath.text != ""){
            Chart testChart = new Chart();
            testChart.chartFile = ifChartPath.text;
            StreamReader sr = new StreamReader(ifChartPath.text);
            while(!sr.EndOfStream){
                string line = sr.ReadLine();
                // Comment lines are skipped whole. A line that holds "//" anywhere is dropped,
                // even after data. Reaching the end of the file here yields null and ends the header.
                while(line != null && line.Contains("//")){
                    line = sr.ReadLine();
                }
                if(line == null){
                    break;
                }
                // A #START..#END block of measure data is read past without parsing; line then
                // holds #END, which matches no key below.
                if(line == "#START"){
                    while(!sr.EndOfStream){
                        line = sr.ReadLine();
                        if(line == "#END"){
                            break;
                        }
                    }
                }
                string[] data = line.Split(new char[]{':'}, 2);
                switch (data[0]){
                case "ID":
                    testChart.songID = data[1];
                    break;
                case "TITLE":
                    testChart.songTitle = data[1];
                    break;
                case "COMPOSE":
                    testChart.composer = data[1];
                    break;
                case "CHARTEDIT":
                    testChart.chartEditor = data[1];
                    break;
                case "ILLUST":
                    testChart.illustrator = data[1];
                    break;
                case "DIFFICULTY":
                    // For example HARD,12 sets level[2] to 12; a name not in the list changes
                    // nothing.
                    string[] tempData = data[1].Split(',');
                    for(int i = 0;i < 3;i++){
                        if(tempData[0] == difficulties[i]){
                            testChart.level[i] = int.Parse(tempData[1]);
                        }
                    }
                    break;
                case "BPM":
                    // Numbers use the invariant culture, so '.' is the decimal mark whatever the
                    // system locale.
                    testChart.bpm = float.Parse(data[1], CultureInfo.InvariantCulture);
                    break;
                case "OFFSET":
                    testChart.offset = float.Parse(data[1], CultureInfo.InvariantCulture);
                    break;
                case "BEAT":
                    testChart.beat = int.Parse(data[1]);
                    break;
                case "WAVE":
                    // Takes the whole remainder, with any ':' in the path (for example a drive
                    // letter).
                    testChart.wav = line.Replace("WAVE:", "");
                    break;
                case "SONGVOL":
                    // The file gives volume as a percentage: 80 becomes 0.8.
                    testChart.songVol = float.Parse(data[1], CultureInfo.InvariantCulture) / 100;
                    break;
                case "UNLOCK":
                    testChart.unlock = data[1];
                    break;
                }
            }
            sr.Close();
            // Debug mode with start measure 0 and music start 0 plays the whole chart; testPlay
            // makes the game read the chart and audio from the full paths stored here.
            GameData.debugMode = true;
            GameData.editMode = false;
            GameData.testPlay = true;
            GameData.startMeasure = 0;
            GameData.bgmStartTime = 0;
            GameData.chart = testChart;
            GameData.difficulty = difficulty;
            SceneManager.LoadScene("GameScene3D");
        }
    }
}
