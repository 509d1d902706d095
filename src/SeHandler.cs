using UnityEngine;
using System.Media;

public class SeHandler : MonoBehaviour
{
    //SoundPlayerクラス
    SoundPlayer dong;
    SoundPlayer ka;

    // Start is called before the first frame update
    void Start()
    {
        //音をセット
        dong = new SoundPlayer(@Application.dataPath + "/dong.wav");
        ka = new SoundPlayer(@Application.dataPath + "/ka.wav");
    }

    // Update is called once per frame
    void Update()
    {
        // This is separate from lane judging. It only plays hit sounds for F/J and D/K.
        if (Input.GetKeyDown(KeyCode.F) || Input.GetKeyDown(KeyCode.J))
        {//Fキー・Jキーが押されていたら
            //音を鳴らす
            dong.Play();
        }

        if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.K))
        {//Dキー・Kキーが押されていたら
            //音を鳴らす
            ka.Play();
        }
    }
}
