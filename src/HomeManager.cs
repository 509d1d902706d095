/*
 * Runs the home scene: sign-in, sign-up with email verification, password recovery, offline play,
 * settings editing and a slide-out button menu. UI buttons call OnClick with a string key, which
 * checks the inputs and starts one coroutine per server request. Each request posts a WWWForm to a
 * path under GameData.SERVER_ADDRESS and reads a plain-text reply. A successful sign-in or
 * verification puts the token and player name into the static GameData and records the player as
 * last login through SaveDataManager. It then waits on Check_Songs_and_News before the main UI
 * appears. Start prepares the save directories and menu positions, then Main chooses between
 * auto-login, offline start and a new-content check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Text.Json;
using UnityEngine.Networking;
using System.IO;

public class HomeManager : MonoBehaviour
{
    /// <summary>
    /// Set only by Main, from the device's reachability report; true means a network is reported,
    /// not that the server answered.
    /// </summary>
    private bool online;

    public GameObject sign_inPanel;
    public GameObject sign_upPanel;
    public GameObject verificationPanel;
    public GameObject forgot_passwordPanel;
    public GameObject forgot_password_verifyPanel;
    public GameObject reset_passwordPanel;
    public GameObject mainUI;
    public GameObject settingPanel;
    public TMP_InputField ifPlayer;
    public TMP_InputField ifPassword;
    public TMP_InputField ifPlayer_signup;
    public TMP_InputField ifEmail;
    public TMP_InputField ifPassword1;
    public TMP_InputField ifPassword2;
    public TMP_InputField ifNewPassword1;
    public TMP_InputField ifNewPassword2;
    public TMP_InputField ifForgot_Player;
    public TMP_InputField ifForgot_Verification_code;
    public TMP_InputField ifVerify;
    public TMP_InputField ifSpeed;
    public TMP_InputField ifJudgeTiming;
    public Slider slBgmVol;
    public Slider slSeVol;

    private Mesh infoMesh;
    private MeshFilter infoMF;
    private Vector3[] vertices = new Vector3[4];
    private int[] triangles = new int[6];
    private MeshRenderer mr;
    public Material blur;
    /// <summary>
    /// 0 while the menu is hidden and 1 once it is shown; InformationUI changes it only after its
    /// animation finishes.
    /// </summary>
    private int OnOff = 0;
    /// <summary>
    /// Needs at least seven entries, because Start and InformationUI index 0 to 6 and would throw
    /// IndexOutOfRangeException on a shorter array.
    /// </summary>
    public Button[] infoButton;
    Vector3[] infoHiddenPos = new Vector3[7];
    Vector3[] infoShownPos = new Vector3[7];
    void Start()
    {
        for (int i = 0; i < 7; i++)
        {
            // The positions the buttons have in the scene at Start become the closed positions, so
            // the scene layout decides where the menu rests when hidden.
            infoHiddenPos[i] = infoButton[i].transform.position;
            // Open positions form a column at x -6.68 that starts at y 4.36 and steps down 1.15
            // per button, so button 6 lands at y -2.54.
            infoShownPos[i] = new Vector3(-6.68f, 4.36f-1.15f*i, 0f);
            Debug.Log(infoButton[i].transform.position);
        }
        
        // Directory.CreateDirectory also creates missing parents; the existence checks only decide
        // whether the log line is written.
        if (!Directory.Exists(Application.dataPath + "/Data/SaveData"))
        {
            Directory.CreateDirectory(Application.dataPath + "/Data/SaveData");
            Debug.Log("created directory: " + Application.dataPath + "/Data/SaveData");
        }
        if (!Directory.Exists(Application.dataPath + "/Data/SaveData/Players"))
        {
            Directory.CreateDirectory(Application.dataPath + "/Data/SaveData/Players");
            Debug.Log("created directory: " + Application.dataPath + "/Data/SaveData/Players");
        }
        // Main starts last, once the directories and menu positions are in place.
        StartCoroutine(Main());
    }
    void Update()
    {
        
    }

    /// <summary>
    /// Entry point for UI buttons, keyed by the string each button passes; an unmatched key does
    /// nothing. Server work is only started here as coroutines, so OnClick returns before any
    /// reply, and panel changes happen later inside those coroutines.
    /// </summary>
    public void OnClick(string button)
    {
        switch (button)
        {
            case "sign-in":
                string player_name = ifPlayer.text;
                string password = ifPassword.text;
                // Both fields must be non-empty; otherwise only a log line is written and no
                // request is sent.
                if (player_name != "" && password != "") StartCoroutine(Login(player_name, password));
                else Debug.Log("type playername or password");
                break;
            case "sign-up":
                sign_inPanel.SetActive(false);
                sign_upPanel.SetActive(true);
                break;
            case "offlineMode":
                // Reloads the player list so that last_login is current. With no last login the
                // game still starts offline, but no player data is loaded and GameData.player_name
                // keeps its previous value.
                SaveDataManager.LoadPlayers();
                string name = SaveDataManager.playerData.last_login;
                if (name != null && name != "")
                {
                    SaveDataManager.Load(name);
                    GameData.player_name = name;
                }
                GameData.onlineMode = false;
                sign_inPanel.SetActive(false);
                mainUI.SetActive(true);
                Debug.Log("OfflineModeでプレイします");
                break;
            case "createAccount":
                // Every check runs even after one has failed, so each problem gets its own log
                // line before the single return.
                bool invalid = false;
                if (ifPassword1.text != ifPassword2.text)
                {
                    Debug.Log("パスワードが一致しません");
                    invalid = true;
                }
                if (ifPlayer_signup.text == "" || ifEmail.text == "" || ifPassword1.text == "" || ifPassword2.text == "")
                {
                    invalid = true;
                    Debug.Log("すべて入力してください");
                }
                // The pattern allows only ASCII letters, digits and underscore, one or more of
                // them, so an empty name or password also fails here; the email is only checked
                // for being non-empty.
                if(!System.Text.RegularExpressions.Regex.IsMatch(ifPlayer_signup.text, @"^[A-Za-z_0-9]+$") || !System.Text.RegularExpressions.Regex.IsMatch(ifPassword1.text, @"^[A-Za-z_0-9]+$"))
                {
                    invalid = true;
                    Debug.Log("使用できない文字が含まれています。");
                }
                if (invalid) return;
                // The verify case reads these same fields again, so they must keep their text
                // until the code is entered.
                StartCoroutine(SignUp(ifPlayer_signup.text, ifEmail.text, ifPassword1.text));
                break;
            case "verify":
                // Sends the code together with the name, password and email taken from the sign-up
                // fields, not from stored copies.
                if (ifVerify.text != "") StartCoroutine(Verify(ifPlayer_signup.text, ifPassword1.text, ifEmail.text, ifVerify.text));
                break;
            case "sign-out":
                // An empty token means offline play or no sign-in, and then sign-out does nothing.
                if (GameData.token != "")
                {
                    // Blanking the stored password stops Main from signing in automatically on the
                    // reloaded scene. Save reads GameData.player_name, so it runs before
                    // GameData.Clear.
                    SaveDataManager.saveData.password = "";
                    SaveDataManager.Save(GameData.player_name);
                    GameData.Clear();
                    SceneManager.LoadScene("HomeScene");
                }
                break;
            case "song_select":
                SceneManager.LoadScene("SongSelectionScene");
                break;
            case "settings":
                // Fills the settings controls from the loaded save so they start at the current
                // values.
                ifSpeed.text = SaveDataManager.saveData.settings.scrollSpeed.ToString();
                ifJudgeTiming.text = SaveDataManager.saveData.settings.judgeCalibration.ToString();
                slBgmVol.value = SaveDataManager.saveData.settings.bgmVol;
                slSeVol.value = SaveDataManager.saveData.settings.seVol;
                mainUI.SetActive(false);
                settingPanel.SetActive(true);
                break;
            case "applySettings":
                // float.Parse throws FormatException on empty or non-numeric text; OnClick then
                // ends before anything is saved and the settings panel stays open. A new Settings
                // object replaces the old one, so any member not set in this initializer takes its
                // default value.
                SaveDataManager.saveData.settings = new SaveDataManager.Settings {
                    scrollSpeed = float.Parse(ifSpeed.text),
                    judgeCalibration = float.Parse(ifJudgeTiming.text),
                    bgmVol = slBgmVol.value,
                    seVol = slSeVol.value,
                };
                SaveDataManager.Save(GameData.player_name);
                settingPanel.SetActive(false);
                mainUI.SetActive(true);
                break;
            case "forgot_password":
                forgot_passwordPanel.SetActive(true);
                break;
            case "forgot_password_send_mail":
                if(ifForgot_Player.text != "") StartCoroutine(Forgot_Password(ifForgot_Player.text));
                break;
            case "forgot_password_verify":
                // Reuses the player name typed in the first recovery step, so that field must
                // still hold it.
                if(ifForgot_Verification_code.text != "") StartCoroutine(Forgot_Password_Verify(ifForgot_Player.text, ifForgot_Verification_code.text));
                break;
            case "reset_password":
                // invalid was declared in the createAccount section. Switch sections share one
                // scope, so it is reachable here, but it must be assigned before use.
                invalid = false;
                // If either field is empty, nothing happens and nothing is logged.
                if (ifNewPassword1.text != "" && ifNewPassword2.text != "")
                {
                    if (ifNewPassword1.text != ifNewPassword2.text)
                    {
                        Debug.Log("パスワードが一致しません");
                        invalid = true;
                    }
                    if(!System.Text.RegularExpressions.Regex.IsMatch(ifNewPassword1.text, @"^[A-Za-z_0-9]+$"))
                    {
                        invalid = true;
                        Debug.Log("使用できない文字が含まれています。");
                    }
                    if (invalid) return;
                    // The token is either the one Forgot_Password_Verify stored or the sign-in
                    // token, when the panel was opened from the main UI.
                    StartCoroutine(ResetPassword(GameData.token, ifNewPassword1.text));
                }
                break;
            case "open_reset_passwordPanel":
                // Only an online session has a sign-in token for ResetPassword to send.
                if(GameData.onlineMode) reset_passwordPanel.SetActive(true);
                break;
            case "reset_password_cancel":
                reset_passwordPanel.SetActive(false);
                break;
            case "information":
                StartCoroutine(InformationUI());
                break;
        }
    }
    /// <summary>
    /// Picks the start path. An empty GameData.player_name means nobody has signed in during this
    /// run. A set name with a token means a signed-in player came back to this scene, and only the
    /// content check runs. A set name with an empty token, as in offline play, does nothing.
    /// </summary>
    IEnumerator Main()
    {
        if (GameData.player_name == "")
        {
            online = Application.internetReachability != NetworkReachability.NotReachable;
            SaveDataManager.LoadPlayers();
            string name = SaveDataManager.playerData.last_login;
            if (online)
            {
                // Online with no remembered player leaves the sign-in panel open for the user.
                if (name == null || name == "")
                {
                    Debug.Log("最終ログインプレイヤーは存在しない");
                    yield break;
                }
                SaveDataManager.Load(name);
                ifPlayer.text = name;
                // A stored password triggers automatic sign-in; without one, only the name is
                // prefilled and the user types the password.
                if (SaveDataManager.saveData.password != null && SaveDataManager.saveData.password != "")
                {
                    ifPassword.text = SaveDataManager.saveData.password;
                    yield return StartCoroutine(Login(name, SaveDataManager.saveData.password));
                }
            }
            else
            {
                // Without a network, sign-in is skipped and the main UI opens, loading the last
                // player's data when one is recorded.
                sign_inPanel.SetActive(false);
                mainUI.SetActive(true);
                if (name != null && name != "")
                {
                    SaveDataManager.Load(name);
                    GameData.player_name = name;
                }
                GameData.onlineMode = false;
                Debug.Log("offline Modeでプレイします");
            }
        }
        else if (GameData.token != "")
        {
            yield return StartCoroutine(Check_Songs_and_News());
        }
        yield break;
    }
    /// <summary>
    /// Posts the name and password. The reply body is the literal failed on rejection; any other
    /// body is taken as the session token. Network and HTTP errors are only logged, and the sign-in
    /// panel stays open.
    /// </summary>
    IEnumerator Login(string player_name, string password)
    {
        WWWForm form = new WWWForm();
        form.AddField("player_name", player_name);
        form.AddField("password", password);
        Debug.Log("ログイン中");

        using (UnityWebRequest www = UnityWebRequest.Post(GameData.SERVER_ADDRESS + "/login/login.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
            }
            else
            {
                string text = www.downloadHandler.text;
                if (text == "failed")
                {
                    Debug.Log("ログイン失敗");
                }
                else
                {
                    Debug.Log(player_name + "でログイン成功");
                    Debug.Log("token取得");
                    GameData.onlineMode = true;
                    // The player list is saved first. Then this player's save is loaded before the
                    // password is set, so the other saved fields are kept and only the password
                    // changes.
                    SaveDataManager.playerData.last_login = player_name;
                    SaveDataManager.SavePlayers();
                    SaveDataManager.Load(player_name);
                    SaveDataManager.saveData.password = password;
                    SaveDataManager.Save(player_name);

                    // Token and name are set before Check_Songs_and_News, which sends the token
                    // and saves under the player name.
                    GameData.token = text;
                    GameData.player_name = player_name;

                    sign_inPanel.SetActive(false);
                    yield return StartCoroutine(Check_Songs_and_News());
                    // The main UI appears only after the check has finished or stopped on an
                    // error.
                    mainUI.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Asks the server for songs added since last_check_date and downloads the chart, audio and
    /// image of each song not yet present, then fetches news since the same date. last_check_date
    /// moves to the local current time only after both steps succeed. Any error ends the coroutine
    /// before that point, so the next check asks again for the same range.
    /// </summary>
    IEnumerator Check_Songs_and_News()
    {
        // A first check sends the DateTime default, year 1, formatted the same way as every later
        // stored date.
        if(SaveDataManager.saveData.last_check_date == null) SaveDataManager.saveData.last_check_date = default(System.DateTime).ToString("yyyy/MM/dd HH:mm:ss");
        WWWForm form = new WWWForm();
        form.AddField("token", GameData.token);
        form.AddField("last_check_date", SaveDataManager.saveData.last_check_date);
        Debug.Log("新曲を確認中");
        using (UnityWebRequest www = UnityWebRequest.Post(GameData.SERVER_ADDRESS + "/search-new-songs/search-new-songs.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
                yield break;
            }
            else
            {
                var json = www.downloadHandler.text;
                // System.Text.Json matches property names case-sensitively by default, so the
                // reply needs lowercase title, id, chart, wav and image keys; a missing key leaves
                // that property null.
                SongData[] data = System.Text.Json.JsonSerializer.Deserialize<SongData[]>(json);
                if (data.Length != 0)
                {
                    Debug.Log("新曲を検出");
                    // A song counts as present only when a .chart file is named after its id; an
                    // audio or image file alone does not count.
                    string[] chartFiles = Directory.GetFiles(Application.dataPath + "/Data/Songs/", "*.chart");
                    for (int i = 0; i < chartFiles.Length; i++) { chartFiles[i] = Path.GetFileNameWithoutExtension(chartFiles[i]); }
                    // Each song is weighted 111 units: 1 for the chart, 100 for the audio and 10
                    // for the image. With two new songs, complete is 222. After the first song,
                    // plus the second chart, comp is 112, and audio at half progress logs
                    // (112+50)/222*100 = 72.97%.
                    float complete = 111f * data.Length;
                    float comp = 0;
                    foreach (SongData songData in data)
                    {
                        Debug.Log(songData.title + "\nchart: " + songData.chart + "\nwav: " + songData.wav);
                        if (!chartFiles.Contains(songData.id))
                        {
                            using (UnityWebRequest www2 = UnityWebRequest.Get(songData.chart))
                            {
                                // DownloadHandlerFile writes the body straight to this path. The
                                // request is not yielded on, so the loop below can log progress
                                // once per frame until isDone.
                                www2.downloadHandler = new DownloadHandlerFile(Application.dataPath + "/Data/Songs/" + songData.id + ".chart");
                                www2.SendWebRequest();
                                while (!www2.isDone)
                                {
                                    Debug.Log(((comp + www2.downloadProgress)/complete*100).ToString("F2") + "%完了");
                                    yield return null;
                                }
                                // On a failed file the chart goes and the check ends before last_check_date
                                // moves on, so the song is fetched again the next time.
                                if (www2.result != UnityWebRequest.Result.Success) { Debug.Log(www2.error); File.Delete(Application.dataPath + "/Data/Songs/" + songData.id + ".chart"); yield break; }
                                comp+=1;
                            }
                            using (UnityWebRequest www2 = UnityWebRequest.Get(songData.wav))
                            {
                                // The audio is saved as <id>.wav beside the chart, so all of a
                                // song's files share its id.
                                www2.downloadHandler = new DownloadHandlerFile(Application.dataPath + "/Data/Songs/" + songData.id + ".wav");
                                www2.SendWebRequest();
                                while (!www2.isDone)
                                {
                                    Debug.Log(((comp + www2.downloadProgress * 100)/complete*100).ToString("F2") + "%完了");
                                    yield return null;
                                }
                                if (www2.result != UnityWebRequest.Result.Success) { Debug.Log(www2.error); File.Delete(Application.dataPath + "/Data/Songs/" + songData.id + ".chart"); yield break; }
                                comp+=100;
                            }
                            using (UnityWebRequest www2 = UnityWebRequest.Get(songData.image))
                            {
                                // The image is saved as <id>.png under the same name scheme.
                                www2.downloadHandler = new DownloadHandlerFile(Application.dataPath + "/Data/Songs/" + songData.id + ".png");
                                www2.SendWebRequest();
                                while (!www2.isDone)
                                {
                                    Debug.Log(((comp + www2.downloadProgress * 10)/complete*100).ToString("F2") + "%完了");
                                    yield return null;
                                }
                                if (www2.result != UnityWebRequest.Result.Success) { Debug.Log(www2.error); File.Delete(Application.dataPath + "/Data/Songs/" + songData.id + ".chart"); yield break; }
                                comp+=10;
                                Debug.Log("新曲のダウンロードが完了");
                            }
                        }
                        else
                        {
                            Debug.Log("既にダウンロード済み");
                        }
                    }
                }
                else
                {
                    Debug.Log("新曲はなかった");
                }

                // News is queried with the same last_check_date as the songs, because the date
                // changes only after this request succeeds.
                form = new WWWForm();
                form.AddField("token", GameData.token);
                form.AddField("last_check_date", SaveDataManager.saveData.last_check_date);
                Debug.Log("新しいお知らせを確認中");
                using (var www2 = UnityWebRequest.Post(GameData.SERVER_ADDRESS + "/news/news.php", form))
                {
                    yield return www2.SendWebRequest();

                    if (www2.result == UnityWebRequest.Result.ConnectionError || www2.result == UnityWebRequest.Result.ProtocolError)
                    {
                        Debug.Log(www2.error);
                        yield break;
                    }
                    else
                    {
                        var json2 = www2.downloadHandler.text;
                        // News entries are only logged here; nothing else in this code stores or
                        // shows them.
                        News[] news = System.Text.Json.JsonSerializer.Deserialize<News[]>(json2);
                        if (news.Length != 0)
                        {
                            Debug.Log("新しいお知らせを検出");
                            foreach (News data2 in news)
                            {
                                Debug.Log(data2.title + "(" + data2.date + ")\n" + data2.text);
                            }
                        }
                        else
                        {
                            Debug.Log("お知らせはなかった");
                        }
                        // Uses local time in the same format as the stored date. Saving under
                        // GameData.player_name depends on Login or Verify having set it first.
                        SaveDataManager.saveData.last_check_date = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                        SaveDataManager.Save(GameData.player_name);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Asks for a verification code for a new account. The literal reply ok means the code was
    /// sent, and the verification panel opens; any other body is logged as the reason.
    /// </summary>
    IEnumerator SignUp(string player_name, string email, string password)
    {
        WWWForm form = new WWWForm();
        form.AddField("player_name", player_name);
        form.AddField("password", password);
        form.AddField("email", email);
        Debug.Log("送信中");

        using (UnityWebRequest www = UnityWebRequest.Post(GameData.SERVER_ADDRESS + "/sign-up/sign-up.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
            }
            else
            {
                string text = www.downloadHandler.text;
                if (text == "ok")
                {
                    Debug.Log(email + "に認証コードを送信しました。");
                    sign_upPanel.SetActive(false);
                    verificationPanel.SetActive(true);
                }
                else
                {
                    Debug.Log(text);
                }
            }
        }
    }
    /// <summary>
    /// On success the reply is the session token, and the player is signed in the same way Login
    /// does it. Only the three listed error strings count as failure, so any other body is stored
    /// as the token.
    /// </summary>
    IEnumerator Verify(string player_name, string password, string email, string verification_code)
    {
        WWWForm form = new WWWForm();
        form.AddField("player_name", player_name);
        form.AddField("password", password);
        form.AddField("email", email);
        form.AddField("verification_code", verification_code);
        Debug.Log("送信中");

        using (UnityWebRequest www = UnityWebRequest.Post(GameData.SERVER_ADDRESS + "/sign-up/verify.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
            }
            else
            {
                string text = www.downloadHandler.text;
                if (text == "invalid request" || text == "verification failed" || text == "something went wrong")
                {
                    Debug.Log("認証に失敗");
                    Debug.Log(text);
                }
                else
                {
                    verificationPanel.SetActive(false);
                    Debug.Log("認証成功");
                    Debug.Log(player_name + "でログイン成功");
                    Debug.Log("token取得");
                    GameData.onlineMode = true;
                    SaveDataManager.playerData.last_login = player_name;
                    SaveDataManager.SavePlayers();
                    SaveDataManager.Load(player_name);
                    SaveDataManager.saveData.password = password;
                    SaveDataManager.Save(player_name);

                    GameData.token = text;
                    GameData.player_name = player_name;
                    yield return StartCoroutine(Check_Songs_and_News());
                    verificationPanel.SetActive(false);
                    mainUI.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// All three recovery requests go to one endpoint and are told apart by the action field:
    /// forget_password, verify and reset_password.
    /// </summary>
    IEnumerator Forgot_Password(string player_name)
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "forget_password");
        form.AddField("player_name", player_name);
        Debug.Log("送信中");

        using (UnityWebRequest www = UnityWebRequest.Post(GameData.SERVER_ADDRESS + "/sign-up/reset.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
            }
            else
            {
                string text = www.downloadHandler.text;
                if (text == "ok")
                {
                    Debug.Log(player_name + "に登録されたメールアドレスに認証コードを送信しました。");
                    forgot_passwordPanel.SetActive(false);
                    forgot_password_verifyPanel.SetActive(true);
                }
                else
                {
                    Debug.Log(text);
                }
            }
        }
    }
    /// <summary>
    /// A successful reply is stored as the token that ResetPassword later sends. onlineMode and the
    /// main UI are left unchanged, so the player still has to sign in after the reset.
    /// </summary>
    IEnumerator Forgot_Password_Verify(string player_name, string verification_code)
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "verify");
        form.AddField("player_name", player_name);
        form.AddField("verification_code", verification_code);
        Debug.Log("送信中");

        using (UnityWebRequest www = UnityWebRequest.Post(GameData.SERVER_ADDRESS + "/sign-up/reset.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
            }
            else
            {
                string text = www.downloadHandler.text;
                if (text == "invalid request" || text == "verification failed" || text == "something went wrong")
                {
                    Debug.Log(text);
                }
                else
                {
                    forgot_password_verifyPanel.SetActive(false);
                    reset_passwordPanel.SetActive(true);
                    Debug.Log("認証成功");
                    Debug.Log("token取得");

                    GameData.token = text;
                    GameData.player_name = player_name;
                }
            }
        }
    }
    /// <summary>
    /// On ok, the sign-in fields are filled with the name and the new password so the player can
    /// sign in with one press, and the new password is written into that player's save.
    /// </summary>
    IEnumerator ResetPassword(string token, string newPassword)
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "reset_password");
        form.AddField("token", token);
        form.AddField("password", newPassword);
        Debug.Log("送信中");

        using (UnityWebRequest www = UnityWebRequest.Post(GameData.SERVER_ADDRESS + "/sign-up/reset.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
            }
            else
            {
                string text = www.downloadHandler.text;
                if (text == "ok")
                {
                    reset_passwordPanel.SetActive(false);
                    ifPlayer.text = GameData.player_name;
                    ifPassword.text = newPassword;
                    // Loading before the assignment keeps the rest of this player's save and
                    // changes only the password.
                    SaveDataManager.Load(GameData.player_name);
                    SaveDataManager.saveData.password = newPassword;
                    SaveDataManager.Save(GameData.player_name);
                    Debug.Log("パスワードを変更しました");
                }
                else
                {
                    Debug.Log(text);
                }
            }
        }
    }
    /// <summary>
    /// Clears session state, blanks the stored password and reloads HomeScene after a one-second
    /// wait.
    /// </summary>
    IEnumerator SignOut()
    {
        GameData.Clear();
        SaveDataManager.saveData.password = "";
        SaveDataManager.Save(GameData.player_name);
        yield return new WaitForSeconds(1.0f);
        SceneManager.LoadScene("HomeScene");
    }
    /// <summary>
    /// Toggles the seven menu buttons between their closed and open positions, one step per frame.
    /// Opening takes about 101 frames with a fast-start logarithmic curve; closing takes about 20
    /// frames with a cubic curve.
    /// </summary>
    IEnumerator InformationUI()
    {
        if(OnOff==0)
        {
            float t = 0f;
            while(t<=100)
            {
                t+=1f;
                // t runs from 1 to 101, and the factor is log t / log 100: t 1 gives 0, t 10 gives
                // 0.5, t 100 gives 1. At t 101 the factor goes past 1, which Vector3.Lerp clamps.
                for(int i=0; i<7; i++) infoButton[i].transform.position = Vector3.Lerp(infoHiddenPos[i], infoShownPos[i], (float)System.Math.Log(t)/(float)System.Math.Log(100));
                yield return null;
            }
            OnOff = 1;
        }
        else if(OnOff == 1)
        {
            float t =1f;
            while(t>=0)
            {
                t -=0.05f;
                // t falls by 0.05 from 0.95, and the factor is t cubed, so t 0.5 puts a button
                // 12.5% of the way open. A last step just below zero is clamped to the closed
                // position by Lerp.
                for(int i=0; i<7; i++) infoButton[i].transform.position = Vector3.Lerp(infoHiddenPos[i], infoShownPos[i], Mathf.Pow(t, 3f));
                yield return null;
            }
            OnOff = 0;
        }
    }
    /// <summary>
    /// One entry of the new-songs reply: chart, wav and image are the URLs the files are downloaded
    /// from, and id names the local files.
    /// </summary>
    private class SongData
    {
        public string title { get; set; }
        public string id { get; set; }
        public string chart { get; set; }
        public string wav { get; set; }
        public string image { get; set; }
    }
    /// <summary>
    /// One entry of the news reply; date is kept as text and only logged.
    /// </summary>
    private class News
    {
        public string date { get; set; }
        public string title { get; set; }
        public string text { get; set; }
    }
}
