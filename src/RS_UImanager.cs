/*
 * Holds references to result-screen text fields and a jacket image. Start and Update do nothing,
 * and ReadTexture turns an image file into a sprite.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RS_UImanager : MonoBehaviour
{
    public TextMeshProUGUI Score;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Composer;
    public TextMeshProUGUI Illustrator;
    public TextMeshProUGUI ChartEditor;
    public Image Jacket;

    public ResultManager resultManager; 
    // Start is called before the first frame update
    void Start()
    {
 
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Reads the whole file, then takes width and height as big-endian 4-byte integers at offsets
    /// 16 and 20, where a PNG stores them; bytes 00 00 01 00 give 256. LoadImage then resizes the
    /// texture to the decoded image, and the sprite's pivot is its bottom-left corner.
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
}
