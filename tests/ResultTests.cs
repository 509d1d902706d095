/*
 * Loads the result scene over preset GameData counts against a local ranking Server. It checks the
 * result label, the ranking and best-score text in the log, and the saved best. Result sets the
 * counts, clears misses and waits 0.1 s for the scene.
 */
using System.IO;
using Xunit;

public class ResultTests
{
    static void Result(Game game, int score, int great, int bad)
    {
        GameData.score = score;
        GameData.greatCount = great;
        GameData.badCount = bad;
        GameData.missCount = 0;
        game.Do("load ResultScene", "wait 0.1");
    }

    [Fact]
    public void OnlineResultIsSentAndRankedAndTheSaveKeepsTheBest()
    {
        using (var server = new Server())
        using (var game = new Game("BPM_Counter"))
        {
            var rival = server.Account("rival", "pw");
            // Another account posts 900000 first, so the player's 800000 ranks second of two.
            server.Post("/record/record.php", "token", rival, "song_id", "0", "difficulty", "NORMAL", "score", "900000");
            GameData.token = server.Account("jun", "pw");
            GameData.player_name = "jun";
            GameData.onlineMode = true;
            GameData.difficulty = "NORMAL";
            GameData.chart = new Chart { songID = "0", songTitle = "Song", jacketPath = Path.Combine(game.Data, "Data/Songs/NoImage.png") };

            Result(game, 800000, 0, 1);
            Assert.Equal("CLEAR", Game.Text("ResultUI"));
            Assert.Contains("1位: rival, 900000pt\n2位: jun, 800000pt", game.Log);
            Assert.Contains("junさんのベストスコアは800000ptで、2人中2位でした。", game.Log);
            Result(game, 700000, 1, 0);
            Assert.Equal("FULL_COMBO", Game.Text("ResultUI"));
            // After a lower 700000 run, the save still holds the best score of 800000, but the
            // stored result becomes FULL_COMBO.
            Assert.Equal((800000, "FULL_COMBO"), (SaveDataManager.GetScore("0", "NORMAL"), SaveDataManager.GetResult("0", "NORMAL")));
            Result(game, 600000, 0, 0);
            Assert.Equal("FAILED", Game.Text("ResultUI"));
            Result(game, 1000000, 0, 0);
            Assert.Equal("ALL_PERFECT", Game.Text("ResultUI"));
            Assert.Contains("\"0\":{\"isLocked\":false,\"score\":{\"NORMAL\":1000000},\"result\":{\"NORMAL\":\"ALL_PERFECT\"}}", game.Read("Data/SaveData/Players/jun_data.json"));
            Assert.Contains("1位: jun, 1000000pt", game.Log);

            // An unknown token makes the ranking fetch fail, with invalid request in the log.
            GameData.token = "unknown";
            Result(game, 1, 0, 0);
            Assert.Contains("ランキングデータの取得に失敗しました:invalid request", game.Log);
        }
    }
}
