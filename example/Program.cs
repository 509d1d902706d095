// The start: `mono Example.exe SCENE` loads SCENE, then runs one frame after each command typed
// on standard input (see README.md). It does the host's part that the engine's player does.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// With no argument the host starts in HomeScene, then reads commands from standard input until
    /// it ends.
    /// </summary>
    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "HomeScene");
        Run(Console.In);
    }

    /// <summary>
    /// ALSA_CONFIG_PATH is set only when it is unset, pointing at asound.conf beside the
    /// executable. LoadScene only marks the scene as pending, so the first frame builds it at its
    /// end and the second runs the new scripts' Start and Update.
    /// </summary>
    public static void Start(string scene)
    {
        if (Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH") == null)
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "asound.conf"));
        Scenes.Register();
        SceneManager.LoadScene(scene);
        PlayerLoop.Frame();
        PlayerLoop.Frame();
    }

    public static void Run(TextReader input)
    {
        string line;
        // Reading stops at the end of input or at a line that is "quit" once trimmed; blank lines
        // and lines starting with # are skipped.
        while ((line = input.ReadLine()) != null && line.Trim() != "quit")
        {
            if (line.Trim() == "" || line.TrimStart().StartsWith("#")) continue;
            try
            {
                Exec(line.Trim());
            }
            catch (TargetInvocationException e)
            {
                // Errors thrown inside a method run by the call command arrive wrapped by
                // reflection, so the inner exception is printed with its stack trace; any other
                // failure prints "? command: message". Either way the loop goes on.
                Console.WriteLine(e.InnerException);
            }
            catch (Exception e)
            {
                Console.WriteLine("? " + line.Trim() + ": " + e.Message);
            }
        }
    }

    /// <summary>
    /// Does one command, then runs a frame (or, for wait, that many seconds of frames); a frame that
    /// loads a scene is followed by one that starts it.
    /// </summary>
    public static void Exec(string line)
    {
        // The line is split on single spaces, and rest keeps everything after the second word with
        // its spaces. For "set Name hello world", 3 + 4 + 2 = 9 characters are skipped, which
        // leaves "hello world".
        var words = line.Split(' ');
        var rest = words.Length > 2 ? line.Substring(words[0].Length + words[1].Length + 2) : "";
        // Key names are joined with + and parsed without regard to case, so "leftshift+d" gives
        // LeftShift and D.
        KeyCode[] keys() => words[1].Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();
        switch (words[0])
        {
            case "load":
                SceneManager.LoadScene(words[1]);
                break;
            case "set":
                // The components are tried in this order. When none of the first three is present,
                // the value becomes a dropdown index, cut to an integer.
                var o = Named(words[1]);
                if (o.GetComponent<TMP_InputField>() is TMP_InputField field && field != null) field.text = rest;
                else if (o.GetComponent<Slider>() is Slider slider && slider != null) slider.value = Number(rest);
                else if (o.GetComponent<Scrollbar>() is Scrollbar bar && bar != null) bar.value = Number(rest);
                else o.GetComponent<TMP_Dropdown>().value = (int)Number(rest);
                break;
            // A name alone invokes that Button's onClick directly; two numbers go through Click
            // instead, with an optional button name that defaults to Left.
            case "click" when words.Length == 2:
                Named(words[1]).GetComponent<Button>().onClick.Invoke();
                break;
            case "click":
                Click(Number(words[1]), Number(words[2]), words.Length > 3 ? words[3] : "Left");
                break;
            case "call":
                Call(words[1].Split('.')[0], words[1].Split('.')[1], words.Length > 2 ? rest : null);
                break;
            // The keys are held for exactly one frame: that frame sees GetKeyDown, and the frame
            // run after the switch sees GetKeyUp.
            case "press":
                foreach (var k in keys()) Input.SetKey(k, true);
                PlayerLoop.Frame();
                foreach (var k in keys()) Input.SetKey(k, false);
                break;
            case "hold":
            case "release":
                foreach (var k in keys()) Input.SetKey(k, words[0] == "hold");
                break;
            case "wait":
                // Seconds become frames at 60 per second, rounded, so "wait 0.5" runs 30 frames.
                // The return skips the trailing frame, so a scene loaded by the last of them
                // starts only on a later frame.
                for (int i = 0; i < Math.Round(Number(words[1]) * 60); i++) PlayerLoop.Frame();
                return;
            case "show":
                foreach (var s in PlayerLoop.Objects.Where(s => s.activeInHierarchy))
                    Console.WriteLine(s.name + " " + s.transform.position + Shown(s));
                break;
            default:
                throw new ArgumentException("unknown command");
        }
        // Frame answers true when it has just built a new scene, and one more frame lets that
        // scene's scripts run Start.
        if (PlayerLoop.Frame()) PlayerLoop.Frame();
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Inactive objects are searched too, parents before children; First throws when no object
    /// matches.
    /// </summary>
    public static GameObject Named(string name) => PlayerLoop.Objects.First(o => o.name == name);

    static void Call(string type, string method, string arg)
    {
        // The component is the first one, over all objects, whose type name matches without its
        // namespace. The method is the first public one with that name that takes one parameter,
        // or none when arg is null. The text is converted to the parameter's type, so "3" becomes
        // 3 for an int.
        var target = PlayerLoop.Objects.SelectMany(o => o.GetComponents<Component>()).First(c => c.GetType().Name == type);
        var m = target.GetType().GetMethods().First(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
        m.Invoke(target, arg == null ? null : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) });
    }

    /// <summary>The active click handler nearest to the point gets the click.</summary>
    static void Click(float x, float y, string button)
    {
        Input.mousePosition = new Vector3(x, y, 0);
        // Distance is measured from each handler's transform position to the point. Equal
        // distances keep scene order, and First throws when no active object handles clicks.
        var handler = PlayerLoop.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Component>()).OfType<IPointerClickHandler>()
            .OrderBy(h => (((Component)h).transform.position - Input.mousePosition).magnitude).First();
        handler.OnPointerClick(new PointerEventData { button = (PointerEventData.InputButton)Enum.Parse(typeof(PointerEventData.InputButton), button, true) });
    }

    static string Shown(GameObject o)
    {
        // The first component present decides, in this order; slider, scrollbar and dropdown
        // values print as numbers.
        var text = o.GetComponent<TMP_Text>()?.text ?? o.GetComponent<TMP_InputField>()?.text ?? o.GetComponent<Text>()?.text
            ?? o.GetComponent<Slider>()?.value.ToString() ?? o.GetComponent<Scrollbar>()?.value.ToString() ?? o.GetComponent<TMP_Dropdown>()?.value.ToString();
        // Newlines are escaped so each object stays on one output line; objects with none of these
        // components print no text.
        return text == null ? "" : " \"" + text.Replace("\n", "\\n") + "\"";
    }
}
