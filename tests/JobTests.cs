/*
 * Runs the program end to end through Scene, driving it with the same text commands Program reads
 * from standard input. Each test builds a fresh scene, because the Scene constructor empties
 * GameObject.scene and resets load_done. Each then checks Show's text, counts active objects by
 * name, or reads the files written under src/. The object list, Input, Global_obj and Console.Out
 * are static and shared, so the assembly attribute turns off parallel tests. Distances come from
 * Measurement.py in a child process, so tests that need one run frames or poll the log until its
 * answer arrives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using StbImageSharp;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the program does, through the scene as example/ builds it.</summary>
public class JobTests
{
    /// <summary>
    /// Four folders up from the test binary is the project folder, the same climb Scene makes to
    /// find src/.
    /// </summary>
    static readonly string Root = AppDomain.CurrentDomain.BaseDirectory + "/../../../../";

    /// <summary>
    /// The first frame runs MainControl.Start; the stub's Prepare loads the image at once, so
    /// load_done is already set on return.
    /// </summary>
    static Scene Start(string video = "example/video.png")
    {
        Scene scene = new Scene(Root + video);
        scene.Frame();
        return scene;
    }

    static Scene Captured()
    {
        Scene scene = Start();
        scene.Run("click Capture");
        return scene;
    }

    /// <summary>
    /// Canvas points are screen points less the centre of the 1600x900 screen. The press at
    /// (400,700) is canvas (-400,250), which against the 960x720 image's top-left corner (-480,360)
    /// at 1.5 times gives row (360-250)/1.5 = 73 and column (480-400)/1.5 = 53, fractions dropped.
    /// </summary>
    static void Box(Scene scene, string text)
    {
        foreach (string command in new[] { "click Annotation", "press 400 700", "drag 600 500", "release 600 500", "type " + text, "click Confirm" })
            scene.Run(command);
    }

    /// <summary>Two right-clicks, then frames until the result shows.</summary>
    static void Distance(Scene scene)
    {
        // The second point (700,400) is canvas (300,-50): row 410/1.5 = 273 and column 780/1.5 =
        // 520.
        foreach (string command in new[] { "click Measure", "press 400 700", "release 400 700", "press 700 400", "release 700 400" })
            scene.Run(command);
        // The answer arrives from another thread, so this waits up to 600 frames of about 16 ms
        // each, roughly 10 seconds.
        for (int i = 0; i < 600 && !scene.Show().Contains("Label_sight"); i++)
            scene.Run("wait 1");
    }

    /// <summary>
    /// Instantiate's copies keep their template's name, so this counts clones and excludes inactive
    /// templates.
    /// </summary>
    static int Active(string name) => GameObject.scene.Count(g => g.activeInHierarchy && g.name == name);

    [Fact]
    public void LoadsTheVideoAndFollowsItsFrame()
    {
        Scene scene = Start();
        Assert.True(MainControl.load_done);
        // Seek sets the player's frame, and the frame Run then runs lets MainControl.Update copy
        // it into Current_Frame.
        scene.Run("seek 42");
        Assert.Equal(42, Global_obj.Current_Frame);
    }

    [Fact]
    public void CaptureWritesTheFrameAndOpensTheMeasureView()
    {
        string file = Root + "src/StreamingAssets/temp_7.jpg";
        // The capture is named by the frame number, and deleting it first keeps a file from an
        // earlier run from passing the test.
        File.Delete(file);
        Scene scene = Start();
        scene.Run("seek 7");
        scene.Run("click Capture");

        ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(file), ColorComponents.RedGreenBlue);
        Assert.Equal(new[] { 640, 480 }, new[] { image.Width, image.Height });
        // The video's top-left quarter is red, its bottom-right one white: the file is upright.
        Assert.True(image.Data[0] > 150 && image.Data[1] < 80);
        // With three channels a pixel, Length-2 is the green of the bottom-right pixel.
        Assert.True(image.Data[image.Data.Length - 2] > 200);
        Assert.StartsWith("view: measure\nimage: 640x480", scene.Show());
        Assert.True(scene.measure.overheadCamera.enabled && !scene.measure.firstPersonCamera.enabled);

        // A capture that fails (here the measure canvas is missing) is logged and leaves the first-person view.
        scene.Run("click Exit");
        scene.measure.gameObject.name = "Other_Canvas";
        Assert.Contains("NullReferenceException", Logged(() => scene.Run("click Capture"), out _));
        Assert.Equal("view: first-person\nCapture/Text: Capture", scene.Show());
    }

    [Fact]
    public void AnnotatesABox()
    {
        Scene scene = Captured();
        Box(scene, "car");

        Assert.Contains("Box/Text: 1. car (73,53)-(206,186)", scene.Show());
        Assert.Contains("Label_bound/Text: 1", scene.Show());
        // From (-400, 250) to (-200, 50) on the canvas: top and bottom 200 wide, sides 200 high.
        RectTransform[] lines = GameObject.scene.Where(g => g.activeInHierarchy && g.name == "Line").Select(g => g.GetComponent<RectTransform>()).ToArray();
        // Multiplying by 27 undoes the division by pixels_Per_Unit in user_action.Place, so the
        // test expects that value to be 27.
        Assert.Equal(new[] { "200x2@-300,250", "200x2@-300,50", "2x200@-400,150", "2x200@-200,150" },
            lines.Select(l => l.sizeDelta.x + "x" + l.sizeDelta.y + "@" + Math.Round(l.position.x * 27) + "," + Math.Round(l.position.y * 27)));
    }

    [Fact]
    public void MeasuresADistanceInTheChosenUnit()
    {
        Scene scene = Captured();
        scene.Run("unit Inch");
        Distance(scene);

        // (73,53) to (273,253) is 282.8 pixels of 0.01 m: 2.828 m, 111.4 in.
        Assert.Contains("Distance/Text: Frame 0: (73,53)-(273,253) 111.4 (in)", scene.Show());
        Assert.Contains("Lines/Label_sight: 111.4 (in)", scene.Show());
        Assert.Equal(2, Active("Sight"));
    }

    [Fact]
    public void UndoTakesTheNewestAndClearTakesAll()
    {
        Scene scene = Captured();
        Box(scene, "car");
        Distance(scene);

        scene.Run("click Undo");
        Assert.Equal(new[] { 0, 0, 1, 4 }, new[] { Active("Distance"), Active("Sight"), Active("Box"), Active("Line") });
        scene.Run("click Clear");
        Assert.Equal(new[] { 0, 0, 0 }, new[] { Active("Box"), Active("Line"), Active("Label_bound") });

        // Undoing a distance with one point, or a box before its confirmation, lets both start anew.
        foreach (string command in new[] { "click Measure", "press 400 700", "release 400 700", "click Undo" })
            scene.Run(command);
        Distance(scene);
        foreach (string command in new[] { "click Annotation", "press 400 700", "release 600 500", "click Undo" })
            scene.Run(command);
        Box(scene, "car");
        Assert.Equal(new[] { 1, 1, 2 }, new[] { Active("Box"), Active("Distance"), Active("Sight") });
    }

    [Fact]
    public void SavesOneListEntryALine()
    {
        Directory.CreateDirectory(Root + "src/Output");
        File.Delete(Root + "src/Output/Measure.txt");
        Scene scene = Captured();
        Box(scene, "car");
        Box(scene, "tree");
        Distance(scene);
        scene.Run("click Save");

        Assert.Equal(new[] { "1. car (73,53)-(206,186)", "2. tree (73,53)-(206,186)" }, File.ReadAllLines(Root + "src/Output/Annotation.txt"));
        // No unit was chosen, so the Dropdown label keeps "Meter".
        Assert.Equal(new[] { "Frame 0: (73,53)-(273,253) 2.828 (m)" }, File.ReadAllLines(Root + "src/Output/Measure.txt"));
    }

    [Fact]
    public void ExitClearsAndShowsTheFirstPersonView()
    {
        Scene scene = Captured();
        Box(scene, "car");
        scene.Run("click Exit");

        Assert.Equal("view: first-person\nCapture/Text: Capture", scene.Show());
        Assert.Equal(0, GameObject.scene.Count(g => g.name == "Line" && g.transform.parent?.gameObject.name == "Lines"));
    }

    [Fact]
    public void LoadPythonLogsTheScriptsAnswer()
    {
        // Output from an earlier test's Python process could otherwise land in this test's log.
        Thread.Sleep(500); // lets an earlier scene's script log its answer first
        Scene scene = new Scene(Root + "example/video.png");
        // Start is called by reflection rather than through Frame, so no other script runs while
        // the log is captured.
        string early, log = Logged(() => typeof(LoadPython).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameObject.Find("Python").GetComponent<LoadPython>(), null), out early);
        // Start does not wait for the script.
        Assert.Equal("", early);
        Assert.Equal("3.758", log.Trim());
    }

    /// <summary>What is logged while the action runs, and until something is or a few seconds pass.</summary>
    static string Logged(Action action, out string atReturn)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
            atReturn = log.ToString();
            // Debug.Log writes to Console, so the swapped writer catches it. This polls at most
            // 500 times 10 ms, 5 seconds.
            for (int i = 0; i < 500 && log.ToString() == ""; i++)
                Thread.Sleep(10);
            return log.ToString();
        }
        finally
        {
            // Restored in finally so a throwing action does not leave later tests writing into
            // this StringWriter.
            Console.SetOut(console);
        }
    }

    /// <summary>
    /// For example, 3.758 m divided by 0.0254 m an inch is 147.95, printed as 148.0.
    /// </summary>
    [Theory]
    [InlineData("240 203 193 408 508", "3.758")]
    [InlineData("240 203 193 408 508 Inch", "148.0")]
    [InlineData("1 0 0 480 0 Meter", "Error: point outside the 640x480 frame")]
    [InlineData("1 0 0", "Error: usage Measurement.py FrameID row1 col1 row2 col2 [option]")]
    public void MeasurementScriptPrintsFiveCharactersOrAnError(string arguments, string printed)
    {
        // This runs python3 directly, while settle_distance starts python.exe, so python3 must be
        // on the path.
        Process p = Process.Start(new ProcessStartInfo("python3", Root + "src/Resources/Measurement.py " + arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        Assert.Equal(printed, p.StandardOutput.ReadToEnd().TrimEnd('\n'));
    }

    [Fact]
    public void CaptureBeforeLoadingIsIgnored()
    {
        // Prepare returns without raising prepareCompleted when the file is missing, so load_done
        // stays false.
        Scene scene = Start("example/no-such-video.png");
        scene.Run("seek 9");
        File.Delete(Root + "src/StreamingAssets/temp_9.jpg");
        scene.Run("click Capture");

        Assert.False(File.Exists(Root + "src/StreamingAssets/temp_9.jpg"));
        Assert.Equal("view: first-person\nCapture/Text: Capture", scene.Show());
    }

    [Fact]
    public void HarmlessMistakesChangeNothing()
    {
        Scene scene = Captured();
        scene.Run("click Undo");
        scene.Run("click Confirm");
        scene.Run("click Annotation");
        // Screen (100,100) is canvas (-700,-350), left of the image's edge at -480, so no box
        // starts.
        scene.Run("press 100 100");
        scene.Run("release 200 200");
        Assert.Equal(new[] { 0, 0 }, new[] { Active("Line"), Active("Box") });

        // A box waits for confirmation: measuring is refused.
        scene.Run("press 400 700");
        scene.Run("release 600 500");
        scene.Run("click Measure");
        scene.Run("press 500 600");
        scene.Run("release 500 600");
        // The four lines belong to the box that waits for confirmation; no sight appeared.
        Assert.Equal(new[] { 4, 0 }, new[] { Active("Line"), Active("Sight") });
    }
}
