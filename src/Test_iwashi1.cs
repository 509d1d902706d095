/*
 * Calls SaveDataManager at start: loads players and data with an empty argument, logs NORMAL score
 * and result for keys "0" and "1", then saves.
 */
using UnityEngine;

public class Test_iwashi1 : MonoBehaviour
{
    void Start()
    {
        SaveDataManager.LoadPlayers();
        SaveDataManager.Load("");
        Debug.Log(SaveDataManager.GetScore("0", "NORMAL"));
        Debug.Log(SaveDataManager.GetResult("0", "NORMAL"));
        Debug.Log(SaveDataManager.GetScore("1", "NORMAL"));
        Debug.Log(SaveDataManager.GetResult("1", "NORMAL"));
        SaveDataManager.Save("");
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
