// The scenes, built in code: the engine's scene files are not written here. Each builder makes the
// objects, adds that scene's scripts and fills their serialized fields, as the Inspector would.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Each name maps to a builder, which PlayerLoop.Frame runs after destroying the old scene's
    /// root objects. BPM_Counter builds an empty scene.
    /// </summary>
    public static void Register()
    {
        PlayerLoop.scenes["HomeScene"] = HomeScene;
        PlayerLoop.scenes["SongSelectionScene"] = SongSelectionScene;
        PlayerLoop.scenes["GameScene3D"] = GameScene3D;
        PlayerLoop.scenes["ResultScene"] = () => Fill(Add<ResultManager>(), Add<RS_UImanager>());
        // Fill returns its first argument, which lets a one-line builder go on to hide a panel
        // that Fill created.
        PlayerLoop.scenes["ChartMaker_Home"] = () => Fill(Add<ChartMaker_HomeManager>()).testPlayPanel.SetActive(false);
        PlayerLoop.scenes["ChartMakerScene"] = ChartMakerScene;
        PlayerLoop.scenes["BPM_Counter"] = () => { };
        PlayerLoop.scenes["Story"] = () => Fill(Add<StoryController>());
        PlayerLoop.scenes["DropdownSample"] = DropdownSample;
        PlayerLoop.scenes["Test_iwashi1"] = () => Add<Test_iwashi1>();
    }

    static void HomeScene()
    {
        var home = Add<HomeManager>();
        // The seven buttons are set before Fill, which leaves non-null fields alone. They sit at x
        // = -12, starting at y = 4.36 and stepping down by 1.15, so the last is at 4.36 - 6.9 =
        // -2.54 for coordinate clicks.
        home.infoButton = Enumerable.Range(0, 7).Select(i => Place(new GameObject("information" + i), -12, 4.36f - 1.15f * i).AddComponent<Button>()).ToArray();
        Fill(home);
        // These panels exist only once Fill has created them, so they can be hidden only after it.
        foreach (var panel in new[] { home.sign_upPanel, home.verificationPanel, home.forgot_passwordPanel, home.forgot_password_verifyPanel, home.reset_passwordPanel, home.mainUI, home.settingPanel })
            panel.SetActive(false);
    }

    static void DropdownSample()
    {
        Fill(Add<DropdownSample>());
        // GameObject.Find sees only active objects, so this reaches the object Fill made for the
        // field of that name.
        GameObject.Find("dropdownWithPlaceholder").GetComponent<TMP_Dropdown>().value = -1;
    }

    static void SongSelectionScene()
    {
        var manager = Add<SongSelectionManager>();
        var ui = Add<SS_UImanager>();
        // The bar template is taken out of the scene so the loop does not run it; its text child
        // stays under it.
        ui.bar_prefab = PlayerLoop.Prefab(WithText(new GameObject("bar")));
        // The three difficulty buttons sit at x = 4, 6 and 8 on y = -1, so a coordinate click
        // picks each one by nearness.
        ui.easy_Btn = Place(WithText(new GameObject("easy_Btn")), 4, -1);
        ui.normal_Btn = Place(WithText(new GameObject("normal_Btn")), 6, -1);
        ui.hard_Btn = Place(WithText(new GameObject("hard_Btn")), 8, -1);
        foreach (var b in new[] { ui.easy_Btn, ui.normal_Btn, ui.hard_Btn }) b.AddComponent<Image>();
        Fill(manager, ui);
    }

    static void GameScene3D()
    {
        // This AudioSource sits on its own object. Fill only hands out the scripts passed to it,
        // so no field receives this one.
        new GameObject("Audio").AddComponent<AudioSource>();
        var director = Add<GameDirector>();
        director.floorNote1 = Prefab("floorNote1", typeof(NoteController));
        director.floorNote2 = Prefab("floorNote2", typeof(NoteController));
        director.skyNote1 = Prefab("skyNote1", typeof(NoteController));
        director.skyNote2 = Prefab("skyNote2", typeof(NoteController));
        // Fill only walks the scripts passed to it, so components on templates like this one get
        // their materials here.
        director.longNote = Prefab("longNote", typeof(NoteController), typeof(LongNoteController), typeof(MeshFilter), typeof(MeshRenderer));
        var longNote = director.longNote.GetComponent<LongNoteController>();
        longNote.originalMatl = new Material { name = "originalMatl" };
        longNote.touchedMatl = new Material { name = "touchedMatl" };
        var ui = Add<UImanager>();
        ui.perfect = Prefab("perfect", typeof(JudgeUIcontroller));
        ui.great = Prefab("great", typeof(JudgeUIcontroller));
        ui.good = Prefab("good", typeof(JudgeUIcontroller));
        ui.bad = Prefab("bad", typeof(JudgeUIcontroller));
        ui.miss = Prefab("miss", typeof(JudgeUIcontroller));
        // The eight lanes stay in the scene, each with a renderer whose material is made on first
        // use.
        ui.lanes = Enumerable.Range(0, 8).Select(i => new GameObject("lane" + i)).ToArray();
        foreach (var lane in ui.lanes) lane.AddComponent<MeshRenderer>();
        ui.color1 = Color.cyan;
        ui.color2 = Color.yellow;
        // All five scripts are filled together, so a field whose type is one of them gets that
        // instance rather than a new object.
        Fill(director, ui, Add<NoteJudgement>(), Add<SeHandler>(), Add<SoundManager>());
        director.pausePanel.SetActive(false);
    }

    static void ChartMakerScene()
    {
        var maker = Add<ChartMaker>();
        maker.line = Prefab("line", typeof(LineRenderer));
        maker.note1 = Prefab("note1");
        maker.note2 = Prefab("note2");
        maker.note3 = Prefab("note3");
        Fill(maker, Add<ChartMakerButtonManager>());
        // se exists only after Fill has made it, so its clip is set afterwards.
        maker.se.clip = Clip("ChartMaker/Woodblock.wav");
        foreach (var panel in new[] { maker.mainUI, maker.infoPanel, maker.dialogPanel }) panel.SetActive(false);
    }

    /// <summary>A clip of the data folder, loaded the way the scripts load theirs.</summary>
    public static AudioClip Clip(string path)
    {
        // "ChartMaker/Woodblock.wav" becomes a file: URL under Application.dataPath and is
        // requested as WAV.
        var www = UnityWebRequestMultimedia.GetAudioClip("file://" + Application.dataPath + "/" + path, AudioType.WAV);
        www.SendWebRequest();
        return DownloadHandlerAudioClip.GetContent(www);
    }

    /// <summary>
    /// The object is named after the type, and AddComponent runs Awake before any field is filled.
    /// </summary>
    static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    /// <summary>
    /// Inactive objects are searched too, in parent-first order; the result is the default of T
    /// when no object has one.
    /// </summary>
    public static T Find<T>() => PlayerLoop.Objects.Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);

    static GameObject Place(GameObject o, float x, float y)
    {
        o.transform.position = new Vector3(x, y, 0);
        return o;
    }

    static GameObject WithText(GameObject o)
    {
        new GameObject(o.name + "_text").AddComponent<TextMeshProUGUI>().transform.SetParent(o.transform);
        return o;
    }

    /// <summary>
    /// The components are added, running their Awake, while the object is still in the scene, and
    /// only then is it taken out.
    /// </summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        var o = new GameObject(name);
        foreach (var c in components) o.AddComponent(c);
        return PlayerLoop.Prefab(o);
    }

    /// <summary>
    /// The Inspector's part: an empty public or [SerializeField] field gets the scene's script of
    /// its type, else a new object named after the field (a GameObject, a component on one, or a
    /// material).
    /// </summary>
    static T Fill<T>(T first, params MonoBehaviour[] others) where T : MonoBehaviour
    {
        var scripts = new MonoBehaviour[] { first }.Concat(others).ToArray();
        foreach (var s in scripts)
            foreach (var f in s.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Private fields without [SerializeField] are skipped, as are fields already set.
                // Value-type fields box to non-null, so numbers, booleans and colours are never
                // touched.
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(s) != null) continue;
                var t = f.FieldType;
                // The scripts are searched in argument order, so when several match a field's
                // type, the earliest wins. A field of a script's own type can get the script
                // itself.
                object value = scripts.FirstOrDefault(t.IsInstanceOfType);
                if (value == null && t == typeof(GameObject)) value = new GameObject(f.Name);
                else if (value == null && typeof(Component).IsAssignableFrom(t)) value = new GameObject(f.Name).AddComponent(t);
                else if (value == null && t == typeof(Material)) value = new Material { name = f.Name };
                // Fields of other types, such as strings or arrays, stay null.
                if (value != null) f.SetValue(s, value);
            }
        return first;
    }
}
