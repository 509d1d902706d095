/*
 * Checks the home scene's account, settings, song download and save-data flows by driving it
 * through game.Do, then reading game.Log, panel visibility, GameData, SaveDataManager.saveData and
 * the JSON files under Data/SaveData. Tests that need the network open a Server for their scope,
 * register players on it with Account and read verification codes with Code. GameData and
 * SaveDataManager.saveData are static, so they outlive a scene load, and tests clear them before
 * loading HomeScene again within the same test. game.Log keeps growing across those loads.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HomeTests
{
    /// <summary>
    /// Fills in the sign-in form, clicks sign-in, and lets 0.1 pass so the reply has been handled
    /// before the caller asserts.
    /// </summary>
    static void SignIn(Game game, string name, string password) =>
        game.Do($"set ifPlayer {name}", $"set ifPassword {password}", "call HomeManager.OnClick sign-in", "wait 0.1");

    [Fact]
    public void OfflineStartShowsMainUIWithTheLastPlayersSave()
    {
        using (var game = new Game("BPM_Counter"))
        {
            File.WriteAllText(Path.Combine(game.Data, "Data/SaveData/players.json"), "{\"last_login\":\"bob\",\"players\":[\"bob\"]}");
            File.WriteAllText(Path.Combine(game.Data, "Data/SaveData/Players/bob_data.json"), "{\"player_name\":\"bob\",\"settings\":{\"scrollSpeed\":3}}");
            // With no Server running, loading the home scene goes straight to mainUI in offline
            // mode with the last login's save.
            game.Do("load HomeScene", "wait 0.1");
            Assert.True(Game.Shows("mainUI") && !Game.Shows("sign_inPanel"));
            Assert.Equal(("bob", 3f, false), (GameData.player_name, SaveDataManager.saveData.settings.scrollSpeed, GameData.onlineMode));

            using (new Server())
            {
                // The static state from the first load is cleared so the second load starts
                // without bob's save. With the Server up, the scene now asks for sign-in, and
                // offlineMode falls back to the same last-login save.
                GameData.Clear();
                SaveDataManager.saveData = new SaveDataManager.SaveData();
                game.Do("load HomeScene", "wait 0.1");
                Assert.True(Game.Shows("sign_inPanel") && !Game.Shows("mainUI"));
                game.Do("call HomeManager.OnClick offlineMode");
                Assert.True(Game.Shows("mainUI") && !Game.Shows("sign_inPanel"));
                Assert.Equal(("bob", 3f, false), (GameData.player_name, SaveDataManager.saveData.settings.scrollSpeed, GameData.onlineMode));
            }
        }
    }

    [Fact]
    public void SignInKeepsNameAndPasswordAndSignsInByItselfNextTime()
    {
        using (var server = new Server())
        using (var game = new Game("HomeScene"))
        {
            // The first sign-in uses a wrong password to exercise the failure path.
            server.Account("carol", "pw_1");
            SignIn(game, "carol", "wrong");
            Assert.Contains("ログイン失敗", game.Log);
            Assert.True(Game.Shows("sign_inPanel") && !Game.Shows("mainUI"));

            SignIn(game, "carol", "pw_1");
            // A successful sign-in sets a 32-character token and online mode, starts the new-song
            // and news checks, records carol as last_login and stores her password in her save
            // file.
            Assert.True(GameData.onlineMode && GameData.token.Length == 32 && GameData.player_name == "carol");
            Assert.True(Game.Shows("mainUI") && !Game.Shows("sign_inPanel"));
            Assert.Contains("新曲を確認中", game.Log);
            Assert.Contains("新しいお知らせを確認中", game.Log);
            Assert.Contains("\"last_login\":\"carol\"", game.Read("Data/SaveData/players.json"));
            Assert.Contains("\"password\":\"pw_1\"", game.Read("Data/SaveData/Players/carol_data.json"));

            // After GameData is cleared, the reload signs carol in by itself. The log still holds
            // the first success, so splitting on the success message gives 3 pieces, which means
            // two occurrences.
            GameData.Clear();
            game.Do("load HomeScene", "wait 0.1");
            Assert.Equal(2, game.Log.Split(new[] { "carolでログイン成功" }, StringSplitOptions.None).Length - 1);
            Assert.True(Game.Shows("mainUI") && GameData.onlineMode);
        }
    }

    [Fact]
    public void SignUpChecksTheFieldsThenVerifiesTheCode()
    {
        using (var server = new Server())
        using (var game = new Game("HomeScene"))
        {
            // Each of the three createAccount attempts breaks one rule. First the passwords pw1
            // and pw2 differ, then the email is emptied by a set with no value, then the name
            // holds a '!'. All three are caught before anything is sent, as no sending message
            // appears.
            game.Do("call HomeManager.OnClick sign-up", "set ifPlayer_signup dave", "set ifEmail d@mail.example", "set ifPassword1 pw1", "set ifPassword2 pw2",
                "call HomeManager.OnClick createAccount", "set ifPassword2 pw1", "set ifEmail",
                "call HomeManager.OnClick createAccount", "set ifEmail d@mail.example", "set ifPlayer_signup dave!",
                "call HomeManager.OnClick createAccount");
            Assert.Contains("パスワードが一致しません", game.Log);
            Assert.Contains("すべて入力してください", game.Log);
            Assert.Contains("使用できない文字が含まれています。", game.Log);
            Assert.DoesNotContain("送信中", game.Log);

            // With every field valid, the request goes out and the verification panel replaces the
            // sign-up panel.
            game.Do("set ifPlayer_signup dave", "call HomeManager.OnClick createAccount", "wait 0.1");
            Assert.True(Game.Shows("verificationPanel") && !Game.Shows("sign_upPanel"));
            var code = server.Code();
            // A code with an extra 0 in front is wrong, so verification fails and the token stays
            // empty. The plain code then succeeds and opens mainUI.
            game.Do("set ifVerify 0" + code, "call HomeManager.OnClick verify", "wait 0.1");
            Assert.Contains("認証に失敗", game.Log);
            Assert.True(Game.Shows("verificationPanel") && !Game.Shows("mainUI") && GameData.token == "");
            game.Do("set ifVerify " + code, "call HomeManager.OnClick verify", "wait 0.1");
            Assert.Contains("認証成功", game.Log);
            Assert.True(Game.Shows("mainUI") && !Game.Shows("verificationPanel") && GameData.token != "");

            // Sending the same sign-up again is refused by the server, which reports the name as
            // taken.
            game.Do("call HomeManager.OnClick createAccount", "wait 0.1");
            Assert.Contains("the player name dave is already taken", game.Log);
        }
    }

    [Fact]
    public void ForgottenPasswordIsResetWithTheCodeAndTheNewOneSignsIn()
    {
        using (var server = new Server())
        using (var game = new Game("HomeScene"))
        {
            server.Account("erin", "old_pw");
            // The reset runs in order: send the mail for erin, enter the code read from the
            // server, then type the new password twice. Each step opens the next panel.
            game.Do("call HomeManager.OnClick forgot_password", "set ifForgot_Player erin", "call HomeManager.OnClick forgot_password_send_mail", "wait 0.1");
            Assert.True(Game.Shows("forgot_password_verifyPanel"));
            game.Do($"set ifForgot_Verification_code {server.Code()}", "call HomeManager.OnClick forgot_password_verify", "wait 0.1");
            Assert.True(Game.Shows("reset_passwordPanel") && GameData.token != "");
            game.Do("set ifNewPassword1 new_pw", "set ifNewPassword2 new_pw", "call HomeManager.OnClick reset_password", "wait 0.1");
            Assert.Contains("パスワードを変更しました", game.Log);
            // After the reset, the new password is also put into the sign-in field.
            Assert.Equal("new_pw", Game.Text("ifPassword"));
            // Posting straight to the server's login script shows the old password is no longer
            // accepted.
            Assert.Equal("failed", server.Post("/login/login.php", "player_name", "erin", "password", "old_pw"));
            SignIn(game, "erin", "new_pw");
            Assert.True(Game.Shows("mainUI") && GameData.onlineMode);
        }
    }

    [Fact]
    public void SignOutClearsThePasswordAndGameDataAndReloadsHome()
    {
        using (var server = new Server())
        using (var game = new Game("HomeScene"))
        {
            server.Account("fred", "pw");
            SignIn(game, "fred", "pw");
            game.Do("call HomeManager.OnClick sign-out", "wait 0.1");
            // Sign-out keeps fred's save file but blanks its password, clears token, name and
            // online mode, and leaves fred in the name field of the sign-in panel.
            Assert.Contains("\"password\":\"\"", game.Read("Data/SaveData/Players/fred_data.json"));
            Assert.Equal(("", "", false), (GameData.token, GameData.player_name, GameData.onlineMode));
            Assert.True(Game.Shows("sign_inPanel") && !Game.Shows("mainUI"));
            Assert.Equal("fred", Game.Text("ifPlayer"));
        }
    }

    [Fact]
    public void SettingsShowTheSavedValuesAndApplyKeepsThem()
    {
        using (var server = new Server())
        using (var game = new Game("HomeScene"))
        {
            server.Account("gina", "pw");
            SignIn(game, "gina", "pw");
            game.Do("call HomeManager.OnClick settings");
            Assert.True(Game.Shows("settingPanel") && !Game.Shows("mainUI"));
            // A new account shows scroll speed 1 and judge timing 0 as its saved settings.
            Assert.Equal(("1", "0"), (Game.Text("ifSpeed"), Game.Text("ifJudgeTiming")));
            game.Do("set ifSpeed 2.5", "set ifJudgeTiming 0.05", "set slBgmVol 0.5", "set slSeVol 0.25", "call HomeManager.OnClick applySettings");
            Assert.True(Game.Shows("mainUI") && !Game.Shows("settingPanel"));
            // This substring check depends on the keys being written in the order scrollSpeed,
            // bgmVol, seVol, judgeCalibration.
            Assert.Contains("\"settings\":{\"scrollSpeed\":2.5,\"bgmVol\":0.5,\"seVol\":0.25,\"judgeCalibration\":0.05", game.Read("Data/SaveData/Players/gina_data.json"));
        }
    }

    [Fact]
    public void NewSongsAreDownloadedOnceAndNewsLogged()
    {
        using (var server = new Server())
        using (var game = new Game("HomeScene"))
        {
            var songs = Path.Combine(Game.Root, "Assets/Data/Songs");
            // The server's songs folder gets song 0 (already in the game's data), song 5 with
            // chart, wav and png, song 6 without a png, and one news item.
            File.Copy(Path.Combine(songs, "0.chart"), Path.Combine(server.Songs, "0.chart"));
            File.WriteAllText(Path.Combine(server.Songs, "5.chart"), "ID:5\nTITLE:Island Night\n");
            File.Copy(Path.Combine(songs, "0.wav"), Path.Combine(server.Songs, "5.wav"));
            File.Copy(Path.Combine(songs, "NoImage.png"), Path.Combine(server.Songs, "5.png"));
            File.WriteAllText(Path.Combine(server.Songs, "6.chart"), "ID:6\nTITLE:No Jacket Yet\n");
            File.Copy(Path.Combine(songs, "0.wav"), Path.Combine(server.Songs, "6.wav"));
            File.WriteAllText(Path.Combine(server.Songs, "news.json"), "[{\"date\":\"2026/01/02 03:04:05\",\"title\":\"Hello\",\"text\":\"A new song\"}]");
            server.Account("hana", "pw");
            SignIn(game, "hana", "pw");
            // Song 0 is skipped as already downloaded, song 5 completes, and song 6's missing png
            // gives a 404. After that, 6.chart is not kept and no news-check message is logged.
            Assert.Contains("既にダウンロード済み", game.Log);
            Assert.Contains("新曲のダウンロードが完了", game.Log);
            Assert.Contains("HTTP/1.1 404", game.Log);
            Assert.False(File.Exists(Path.Combine(game.Data, "Data/Songs/6.chart")));
            Assert.DoesNotContain("新しいお知らせを確認中", game.Log);

            // Once 6.png exists, the next load downloads song 6 too. Every file then equals the
            // server's bytes, the news is logged as title(date), a newline and the text, and
            // last_check_date is set within a minute of now and saved.
            File.Copy(Path.Combine(songs, "NoImage.png"), Path.Combine(server.Songs, "6.png"));
            GameData.Clear();
            game.Do("load HomeScene", "wait 0.1");
            foreach (var file in new[] { "5.chart", "5.wav", "5.png", "6.chart", "6.png" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(server.Songs, file)), File.ReadAllBytes(Path.Combine(game.Data, "Data/Songs", file)));
            Assert.Contains("Hello(2026/01/02 03:04:05)\nA new song", game.Log);
            Assert.True(DateTime.Now - DateTime.Parse(SaveDataManager.saveData.last_check_date) < TimeSpan.FromMinutes(1));
            Assert.Contains("\"last_check_date\":\"" + SaveDataManager.saveData.last_check_date, game.Read("Data/SaveData/Players/hana_data.json"));

            // A third load, with every file local and last_check_date saved, finds no new songs
            // and no news.
            GameData.Clear();
            game.Do("load HomeScene", "wait 0.1");
            Assert.Contains("新曲はなかった", game.Log);
            Assert.Contains("お知らせはなかった", game.Log);
        }
    }

    [Fact]
    public void InformationButtonsSlideInAndOut()
    {
        using (var game = new Game("HomeScene"))
        {
            var home = Game.Find<HomeManager>();
            // The starting positions are kept so the buttons can be compared after they slide
            // back.
            var hidden = home.infoButton.Select(b => b.transform.position).ToArray();
            game.Do("call HomeManager.OnClick information", "wait 1.7");
            // After 1.7, the seven buttons stand in a column at x -6.68, going down from y 4.36 in
            // steps of 1.15. Button 6, for example, sits at 4.36 - 6.9 = -2.54. Positions are
            // compared through ToString.
            for (int i = 0; i < 7; i++)
                Assert.Equal(new Vector3(-6.68f, 4.36f - 1.15f * i).ToString(), home.infoButton[i].transform.position.ToString());
            // A second click slides the buttons back to their starting positions within 0.4.
            game.Do("call HomeManager.OnClick information", "wait 0.4");
            Assert.Equal(hidden, home.infoButton.Select(b => b.transform.position));
        }
    }

    [Fact]
    public void SaveDataAnswersNoRecordForUnplayedSongsAndDifficulties()
    {
        using (var game = new Game("Test_iwashi1"))
        {
            // Loading this scene logs -1 followed by an empty line, twice, for songs not yet
            // played, and no exception.
            Assert.Contains("-1\n\n-1\n\n", game.Log);
            Assert.DoesNotContain("Exception", game.Log);
            GameData.onlineMode = true;
            // After one EASY result for song 0, EASY answers 5 and FAILED, while HARD still
            // answers -1 and an empty result.
            SaveDataManager.UpdateScore("0", "EASY", 5, "FAILED");
            Assert.Equal((5, "FAILED", -1, ""), (SaveDataManager.GetScore("0", "EASY"), SaveDataManager.GetResult("0", "EASY"),
                SaveDataManager.GetScore("0", "HARD"), SaveDataManager.GetResult("0", "HARD")));
        }
    }
}
