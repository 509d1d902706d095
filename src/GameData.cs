/*
 * Static state shared across scenes: the mode flags and start point read by the game scene, the
 * session's player data and chart choice, and the result counts written after play.
 */
using UnityEngine;

public static class GameData
{
    public static bool debugMode = false;
    public static bool editMode = false;
    public static bool testPlay = false;
    public static int startMeasure = 0;
    public static float bgmStartTime = 0;

    public static bool onlineMode = false;
    public static string player_name = "";
    public static string token = "";
    public const string SERVER_ADDRESS = "rhythm-server.example";
    public static Chart chart = new Chart();
    public static string difficulty = "";
    public static int score = 0;
    public static int combo = 0;
    public static int perfectCount = 0;
    public static int greatCount = 0;
    public static int goodCount = 0;
    public static int missCount = 0;
    public static int badCount = 0;
    public static int fastCount = 0;
    public static int lateCount = 0;
    
    /// <summary>
    /// Resets the session, chart and results; the debug, edit and test-play flags, startMeasure and
    /// bgmStartTime keep their values.
    /// </summary>
    public static void Clear(){
        onlineMode = false;
        player_name = "";
        token = "";
        chart = new Chart();
        difficulty = "";
        score = 0;
        combo = 0;
        perfectCount = 0;
        greatCount = 0;
        goodCount = 0;
        missCount = 0;
        badCount = 0;
        fastCount = 0;
        lateCount = 0;
    }
}
