using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.IO;
using System.Text;
using System;
using System.Threading.Tasks;

/// <summary>
/// Shows one line of Story.txt per Space press and types it out at 50 ms per character.
/// </summary>
public class StoryController : MonoBehaviour
{
    private Text targetText;
    private List<string> storyAl = new List<string>();

    /// <summary>
    /// Static, so the line position is shared by every instance and is kept when the scene loads
    /// again.
    /// </summary>
    private static int storyLineNum;

    public TextMeshProUGUI text;

    private Task typing = Task.CompletedTask; // the line being typed

    // Start is called before the first frame update
    void Start(){

        string line = "";
        try{
            // The path is relative to the working directory. If reading fails, the lines read so
            // far are kept.
            using(StreamReader sr = new StreamReader("Story.txt",System.Text.Encoding.GetEncoding("UTF-8"))){
                while((line = sr.ReadLine()) != null)
                {
                    storyAl.Add(line); 
                }
            }
        }catch(Exception e){
            Debug.Log(e.Message);
        }
    }
    // Update is called once per frame
    void Update(){
        if(!typing.IsCompleted) return;
        if(storyLineNum == storyAl.Count && Input.GetKeyDown(KeyCode.Space)){
            text.text = "完";
            return;
        }
            

        if(Input.GetKeyDown(KeyCode.Space)){
            
            // Not awaited: Update skips the presses that come while this line is still typed.
            typing = CreateScript(storyAl[storyLineNum]);
            
            storyLineNum++;
        }
    }

    private async Task CreateScript(string x){
        string output = "";
        int waitTimeChar = 50;

        foreach(char c in x){
            output += c.ToString();
            text.text = output;
            // Newlines appear without a delay.
            if(c.ToString() != "\n"){
                await Task.Delay(waitTimeChar);
            }
        }
    }
}
