using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The boxes and distances of the measure view. actions gets a 'B' or a 'D' as a box or a distance
/// enters its list, so the newest of each is found by counting its letter. Objects are placed at
/// world position = canvas point / pixels_Per_Unit.
/// </summary>
public class user_action
{
    public string actions = "";
    public List<bounding_Box> annotation_List = new List<bounding_Box>();
    public List<distance> measure_List = new List<distance>();

    private const float Line_Width = 2f;

    /// <summary>
    /// Starts a box at the pressed point with its four lines and its label, which shows the box's number.
    /// </summary>
    public void insert_bounding_Box(Vector3 point, Vector2 coor, GameObject label, List<GameObject> Frame, float pixels_Per_Unit)
    {
        annotation_List.Add(new bounding_Box { Frames = Frame, label_Number = label, start_point = point, start_Coor = coor });
        actions += "B";
        label.transform.Find("Text").GetComponent<Text>().text = annotation_List.Count.ToString();
        update_bounding_Box(point, coor, pixels_Per_Unit);
    }

    /// <summary>
    /// Stretches the newest box from its start to the current point: lines 0 and 1 are the top and
    /// bottom, 2 and 3 the left and right; the label stands at the top-left corner.
    /// </summary>
    public void update_bounding_Box(Vector3 point, Vector2 coor, float pixels_Per_Unit)
    {
        bounding_Box box = annotation_List[annotation_List.Count - 1];
        box.end_point = point;
        box.end_Coor = coor;
        float left = Math.Min(box.start_point.x, point.x), right = Math.Max(box.start_point.x, point.x);
        float bottom = Math.Min(box.start_point.y, point.y), top = Math.Max(box.start_point.y, point.y);
        Place(box.Frames[0], (left + right) / 2, top, point.z, pixels_Per_Unit, right - left, Line_Width);
        Place(box.Frames[1], (left + right) / 2, bottom, point.z, pixels_Per_Unit, right - left, Line_Width);
        Place(box.Frames[2], left, (bottom + top) / 2, point.z, pixels_Per_Unit, Line_Width, top - bottom);
        Place(box.Frames[3], right, (bottom + top) / 2, point.z, pixels_Per_Unit, Line_Width, top - bottom);
        Place(box.label_Number, left, top, point.z, pixels_Per_Unit);
    }

    /// <summary>
    /// Gives the newest box its list button, showing its number, the typed text and its image
    /// coordinates (row, column) from start to end.
    /// </summary>
    public void settle_bounding_Box(GameObject button, string text)
    {
        bounding_Box box = annotation_List[annotation_List.Count - 1];
        box.list_Button = button;
        button.SetActive(true);
        button.transform.Find("Text").GetComponent<Text>().text = annotation_List.Count + ". " + text + " " + Coor(box.start_Coor) + "-" + Coor(box.end_Coor);
    }

    /// <summary>Starts a distance with its start marker.</summary>
    public void insert_distance(Vector3 point, Vector2 coor, GameObject sight, float pixels_Per_Unit)
    {
        measure_List.Add(new distance { start_point = sight, start_Coor = coor });
        actions += "D";
        Place(sight, point.x, point.y, point.z, pixels_Per_Unit);
    }

    /// <summary>
    /// Ends the newest distance: its end marker, the line between the points, its label and its list
    /// button, whose text ends with "$" and the unit. Measurement.py computes the distance, and the
    /// line it prints becomes last_Distance.
    /// </summary>
    public void settle_distance(Vector3 point, Vector2 coor, GameObject sight, GameObject line, GameObject label, float pixels_Per_Unit, GameObject button, int FrameID, string unit)
    {
        distance d = measure_List[measure_List.Count - 1];
        d.end_point = sight;
        d.end_Coor = coor;
        d.line = line;
        d.label_Distance = label;
        d.list_Button = button;
        Place(sight, point.x, point.y, point.z, pixels_Per_Unit);
        float start_x = d.start_point.transform.position.x * pixels_Per_Unit, start_y = d.start_point.transform.position.y * pixels_Per_Unit;
        float dx = point.x - start_x, dy = point.y - start_y;
        Place(line, (start_x + point.x) / 2, (start_y + point.y) / 2, point.z, pixels_Per_Unit, (float)Math.Sqrt(dx * dx + dy * dy), Line_Width);
        line.transform.eulerAngles = new Vector3(0, 0, (float)(Math.Atan2(dy, dx) * 180 / Math.PI));
        Place(label, (start_x + point.x) / 2, (start_y + point.y) / 2, point.z, pixels_Per_Unit);
        button.SetActive(true);
        button.transform.Find("Text").GetComponent<Text>().text = "Frame " + FrameID + ": " + Coor(d.start_Coor) + "-" + Coor(coor) + " $" + unit;

        Process p = new Process();
        p.StartInfo.FileName = "python.exe";
        p.StartInfo.Arguments = "\"" + Application.dataPath + "/Resources/Measurement.py\" " + FrameID + " " + d.start_Coor.x + " " + d.start_Coor.y + " " + coor.x + " " + coor.y + " " + unit;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.CreateNoWindow = true;
        p.OutputDataReceived += (sender, e) =>
        {
            if (!String.IsNullOrEmpty(e.Data))
                d.last_Distance = e.Data;
        };
        p.Start();
        p.BeginOutputReadLine();
        ThreadPool.QueueUserWorkItem(_ => { p.WaitForExit(); p.Close(); });
    }

    /// <summary>Shows obj at the canvas point, sized when a width is given.</summary>
    private static void Place(GameObject obj, float x, float y, float z, float pixels_Per_Unit, float width = 0, float height = 0)
    {
        obj.SetActive(true);
        obj.transform.position = new Vector3(x, y, z) / pixels_Per_Unit;
        if (width > 0)
            obj.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }

    private static string Coor(Vector2 coor)
    {
        return "(" + coor.x + "," + coor.y + ")";
    }
}
