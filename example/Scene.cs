// The host's part, played by Unity in the real program: builds the objects the scene would hold,
// wires the scripts' public fields, runs the frames and turns commands into clicks and mouse input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class Scene
{
    public readonly VideoPlayer player;
    public readonly MeasureControl measure;
    readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

    /// <summary>The scene on the video (an image file that stands for it); src/ is Assets/.</summary>
    public Scene(string video)
    {
        GameObject.scene.Clear();
        MainControl.load_done = false;
        // Unity gives scripts no console input.
        Console.SetIn(TextReader.Null);
        Application.dataPath = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../../../src");
        Directory.CreateDirectory(Application.streamingAssetsPath);
        Screen.width = 1600;
        Screen.height = 900;

        player = Make("Video_Player").AddComponent<VideoPlayer>();
        player.url = video;
        player.targetTexture = new RenderTexture(1280, 720, 24);
        Camera firstPersonCamera = Make("FirstPerson_Camera").AddComponent<Camera>();
        Camera overheadCamera = Make("Overhead_Camera").AddComponent<Camera>();
        overheadCamera.enabled = false;
        GameObject firstPersonCanvas = Make("FirstPerson_Canvas");
        GameObject overheadCanvas = Make("Measure_Canvas", active: false);

        firstPersonCanvas.AddComponent<MainControl>().vp = player;
        InterceptPic intercept = firstPersonCanvas.AddComponent<InterceptPic>();
        intercept.vp = player;
        intercept.Intercept_button = MakeButton("Capture", firstPersonCanvas);
        intercept.firstPersonCamera = firstPersonCamera;
        intercept.overheadCamera = overheadCamera;
        intercept.firstPersonCanvas = firstPersonCanvas;
        intercept.overheadCanvas = overheadCanvas;

        measure = overheadCanvas.AddComponent<MeasureControl>();
        measure.annotation_Button = MakeButton("Annotation", overheadCanvas);
        measure.measure_Button = MakeButton("Measure", overheadCanvas);
        measure.undo_Button = MakeButton("Undo", overheadCanvas);
        measure.clear_Button = MakeButton("Clear", overheadCanvas);
        measure.save_Button = MakeButton("Save", overheadCanvas);
        measure.exit_Button = MakeButton("Exit", overheadCanvas);
        measure.confirm_Button = MakeButton("Confirm", overheadCanvas);
        // The frame is shown at 1.5 times its 640x480 size, centred on the screen.
        measure.ScrollView = Make("ScrollView", overheadCanvas, 960, 720);
        measure.img = Make("Image", measure.ScrollView, 960, 720).AddComponent<Image>();
        measure.LineParent = (RectTransform)Make("Lines", measure.ScrollView).transform;
        measure.sight = Make("Sight", overheadCanvas, 10, 10).AddComponent<Image>();
        measure.Label_sight = Make("Label_sight", overheadCanvas).AddComponent<Text>();
        measure.Label_bound = Make("Label_bound", overheadCanvas).AddComponent<Image>();
        Make("Text", measure.Label_bound.gameObject).AddComponent<Text>();
        measure.image_L = Make("Line", overheadCanvas, 2, 2, false).AddComponent<Image>();
        measure.bound_Scroll = Make("Box_List", overheadCanvas).transform;
        measure.bound_Button = MakeButton("Box", measure.bound_Scroll.gameObject, false);
        measure.distance_Scroll = Make("Distance_List", overheadCanvas).transform;
        measure.distance_Button = MakeButton("Distance", measure.distance_Scroll.gameObject, false);
        measure.metric = Make("Metric", overheadCanvas).AddComponent<Dropdown>();
        Make("Label", measure.metric.gameObject).AddComponent<Text>().text = "Meter";
        measure.Input_Block = Make("Input", overheadCanvas).AddComponent<InputField>();
        measure.firstPersonCamera = firstPersonCamera;
        measure.overheadCamera = overheadCamera;
        measure.firstPersonCanvas = firstPersonCanvas;
        measure.overheadCanvas = overheadCanvas;

        Make("Python").AddComponent<LoadPython>();
    }

    static GameObject Make(string name, GameObject parent = null, float width = 0, float height = 0, bool active = true)
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent?.transform);
        g.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        g.SetActive(active);
        return g;
    }

    static Button MakeButton(string name, GameObject parent, bool active = true)
    {
        GameObject g = Make(name, parent, active: active);
        Make("Text", g).AddComponent<Text>().text = name;
        return g.AddComponent<Button>();
    }

    /// <summary>
    /// One frame, at 60 a second: Start for each active script not yet started, then Update for each.
    /// What a script throws is logged, and the frames go on.
    /// </summary>
    public void Frame()
    {
        List<MonoBehaviour> scripts = GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList();
        foreach (MonoBehaviour script in scripts.Where(s => started.Add(s)).ToList())
            Call(script, "Start");
        foreach (MonoBehaviour script in scripts)
            Call(script, "Update");
        Input.down[1] = Input.up[1] = false;
        Thread.Sleep(1000 / 60);
    }

    static void Call(MonoBehaviour script, string method)
    {
        try
        {
            script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, null);
        }
        catch (TargetInvocationException e)
        {
            Debug.Log(e.InnerException);
        }
    }

    /// <summary>
    /// Carries out one command, then runs a frame; returns what "show" shows, else null. The
    /// commands: seek FRAME, click BUTTON, type TEXT, unit Meter|Inch, press X Y, drag X Y,
    /// release X Y (the right mouse button at a screen point), wait FRAMES, show.
    /// </summary>
    public string Run(string command)
    {
        string[] words = command.Trim().Split(new[] { ' ' }, 2);
        string arg = words.Length > 1 ? words[1] : "";
        string shown = null;
        switch (words[0])
        {
            case "seek": player.frame = long.Parse(arg); break;
            case "click": Click(arg); break;
            case "type": measure.Input_Block.text = arg; break;
            case "unit": measure.metric.transform.Find("Label").GetComponent<Text>().text = arg; break;
            case "press": Mouse(arg, true, true, false); break;
            case "drag": Mouse(arg, false, true, false); break;
            case "release": Mouse(arg, false, false, true); break;
            case "wait": for (int i = 1; i < int.Parse(arg); i++) Frame(); break;
            case "show": shown = Show(); break;
            default: Debug.Log("unknown command: " + command); break;
        }
        Frame();
        return shown;
    }

    static void Click(string name)
    {
        Button button = GameObject.Find(name)?.GetComponent<Button>();
        if (button == null)
        {
            Debug.Log("no button on the screen: " + name);
            return;
        }
        try
        {
            button.onClick.Invoke();
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
    }

    static void Mouse(string point, bool down, bool held, bool up)
    {
        float[] xy = point.Split(' ').Select(float.Parse).ToArray();
        Input.mousePosition = new Vector3(xy[0], xy[1], 0);
        Input.down[1] = down;
        Input.held[1] = held;
        Input.up[1] = up;
    }

    /// <summary>The active view, the frame shown in the measure view, and every text on the screen.</summary>
    public string Show()
    {
        bool measuring = measure.gameObject.activeInHierarchy;
        List<string> lines = new List<string> { "view: " + (measuring ? "measure" : "first-person") };
        if (measuring && measure.img.sprite != null)
            lines.Add("image: " + measure.img.sprite.texture.width + "x" + measure.img.sprite.texture.height);
        foreach (GameObject g in GameObject.scene.Where(g => g.activeInHierarchy))
            if (g.GetComponent<Text>() is Text text && text.text != "")
                lines.Add((g.transform.parent == null ? "" : g.transform.parent.gameObject.name + "/") + g.name + ": " + text.text);
        return string.Join("\n", lines);
    }
}
