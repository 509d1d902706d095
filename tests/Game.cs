// Test helpers: the game started through the host's scene builders on a fresh copy of the data
// folder, its console output, and the game server's stand-in on a free port.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Sets up one game run and undoes its global side effects in Dispose: the console writer and the
/// GAME_DATA_PATH variable are restored or cleared, and the copied data folder is deleted.
/// </summary>
public sealed class Game : IDisposable
{
    /// <summary>
    /// Walks up from the test binaries' folder to the first directory that holds an Assets folder;
    /// all relative paths are resolved from there.
    /// </summary>
    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    /// <summary>
    /// A fresh GUID-named folder per instance, so one test's saved files never reach the next.
    /// </summary>
    public readonly string Data = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Captured before the constructor redirects the console, so Dispose can put the real writer
    /// back.
    /// </summary>
    readonly TextWriter console = Console.Out;

    public Game(string scene)
    {
        Copy(Path.Combine(Root, "Assets"), Data);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Data);
        Environment.CurrentDirectory = Root;
        // Static game state lives for the whole test process, so it is reset here before each
        // start; otherwise one test's player and save data would leak into the next.
        GameData.Clear();
        GameData.debugMode = GameData.editMode = GameData.testPlay = false;
        SaveDataManager.playerData = new SaveDataManager.PlayerData();
        SaveDataManager.saveData = new SaveDataManager.SaveData();
        // Redirected before Program.Start so that startup output also lands in Log; the
        // synchronized wrapper serializes writes to the one StringWriter.
        Console.SetOut(TextWriter.Synchronized(log));
        Program.Start(scene);
    }

    public string Log => log.ToString();

    /// <summary>Types commands into the host, one frame after each.</summary>
    public Game Do(params string[] commands)
    {
        foreach (var c in commands) Program.Exec(c);
        // Returning the instance lets several Do calls be chained.
        return this;
    }

    /// <summary>Runs frames for that much game time, as the host's wait does.</summary>
    public static void Frames(double seconds) => Program.Exec(FormattableString.Invariant($"wait {seconds}"));

    public static T Find<T>() => Scenes.Find<T>();

    /// <summary>Runs frames until a script of the scene that T belongs to has started (at most that long).</summary>
    public static void FramesUntil<T>(int seconds)
    {
        // Caps the wait at 60 frames per second asked for, so 5 gives at most 300 frames; a
        // timeout is not reported, and the caller simply finds nothing.
        for (int i = 0; i < 60 * seconds && Find<T>() == null; i++) PlayerLoop.Frame();
        // Always runs one more frame, even when the script was already found.
        PlayerLoop.Frame();
    }
    public static GameObject Object(string name) => Program.Named(name);
    public static bool Shows(string name) => Object(name).activeInHierarchy;
    /// <summary>
    /// Uses the TMP_Text label when the object has one, and otherwise the input field's text.
    /// </summary>
    public static string Text(string name) => Object(name).GetComponent<TMP_Text>()?.text ?? Object(name).GetComponent<TMP_InputField>().text;
    public string Read(string path) => File.ReadAllText(Path.Combine(Data, path));

    public void Dispose()
    {
        Console.SetOut(console);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        Directory.Delete(Data, true);
    }

    /// <summary>
    /// Trimming a trailing slash first makes GetDirectoryName step up one level instead of
    /// returning the same folder.
    /// </summary>
    static string FindRoot(string dir) => Directory.Exists(Path.Combine(dir, "Assets")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

    /// <summary>
    /// Copies files, then recurses into each subfolder, so the whole tree is copied.
    /// </summary>
    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
    }
}

/// <summary>stubs/game_server.py on a free port, with GAME_SERVER pointing at it.</summary>
public sealed class Server : IDisposable
{
    public readonly string Songs = Path.Combine(Path.GetTempPath(), "songs-" + Guid.NewGuid().ToString("N"));
    readonly string address;
    readonly Process process;
    readonly List<string> lines = new List<string>();
    int used;

    public Server()
    {
        Directory.CreateDirectory(Songs);
        // Port 0 lets the OS choose a free port; the listener is stopped at once so the Python
        // process can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        process = Process.Start(new ProcessStartInfo("python3", $"stubs/game_server.py {port} {Songs}")
        { WorkingDirectory = Game.Root, UseShellExecute = false, RedirectStandardOutput = true });
        // Output arrives on another thread, hence the lock; a null line marks the end of the
        // stream.
        process.OutputDataReceived += (s, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        // The first printed line counts as "ready"; Until gives up silently after 100 tries of 50
        // ms, about 5 seconds.
        Until(() => lines.Count > 0);
        address = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("GAME_SERVER", address);
    }

    /// <summary>The last verification code that the stand-in printed in place of the mail.</summary>
    public string Code()
    {
        string[] codes() { lock (lines) return lines.Where(l => l.StartsWith("verification code")).ToArray(); }
        // used counts the codes already handed out, so this waits for a new one rather than
        // returning an old code again.
        Until(() => codes().Length > used);
        used = codes().Length;
        // The code is the last space-separated word of that line.
        return codes().Last().Split(' ').Last();
    }

    /// <summary>Makes an account through sign-up and verify, and answers its token.</summary>
    public string Account(string name, string password)
    {
        Post("/sign-up/sign-up.php", "player_name", name, "password", password, "email", name + "@mail.example");
        return Post("/sign-up/verify.php", "player_name", name, "password", password, "email", name + "@mail.example", "verification_code", Code());
    }

    public string Post(string path, params string[] fields)
    {
        var form = new NameValueCollection();
        // Fields come as name, value pairs: ("a","1","b","2") gives a=1 and b=2.
        for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
        using (var web = new WebClient { Proxy = null }) return Encoding.UTF8.GetString(web.UploadValues(address + path, form));
    }

    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_SERVER", null);
        process.Kill();
        Directory.Delete(Songs, true);
    }
}
