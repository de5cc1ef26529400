/*
 * Drives the measuring screen shown over a captured 640x480 frame, where the user draws labelled
 * bounding boxes or measures the distance between two points with the right mouse button. Start
 * caches the screen-pixel bounds of the image. Update converts the mouse into centred screen
 * coordinates and an image row and column, and feeds them to a shared user_action. That
 * user_action keeps the boxes, the distances and an actions string of 'B' and 'D' in creation
 * order, which undo and clear walk backwards. Button colours double as mode state, and Save writes
 * each entry's list-button text to files under Output.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MeasureControl : MonoBehaviour
{
    public Button annotation_Button;
    public Button measure_Button;
    public Button undo_Button;
    public Button clear_Button;
    public Button save_Button;
    public Button exit_Button;
    public Button confirm_Button;
    public Image img;
    public GameObject ScrollView;
    public Image sight;
    public Text Label_sight;
    public Image Label_bound;
    public Image image_L;
    public RectTransform LineParent;
    public Transform bound_Scroll;
    public Button bound_Button;
    public Transform distance_Scroll;
    public Button distance_Button;
    public Dropdown metric;
    public Camera firstPersonCamera;
    public Camera overheadCamera;
    public GameObject firstPersonCanvas;
    public GameObject overheadCanvas;
    public InputField Input_Block;

    /// <summary>
    /// Scale between world units and screen pixels, used to place the image in Start and passed to
    /// every user_action call.
    /// </summary>
    private float pixels_Per_Unit = 27.0f;
    private user_action user_Action = new user_action();
    private int FrameID = 0;

    private float Scroll_x;
    private float Scroll_y;
    private float Image_x;
    private float Image_y;
    private float org_x;
    private float org_y;
    private float Canvas_z;
    private ColorBlock Color_org;
    private ColorBlock Color_green;
    private bool Annotation_Start = false;
    private bool press_mouse = false;
    private bool Measure_Start = false;
    private int press_count = 0;
    private Vector2 pos;
    private Vector2 pos_C;
    private Vector2 pos_U;

    private float mouse_hotel_x;
    private float mouse_hotel_y;
    private float mouse_sum_x;
    private float mouse_sum_y;
    void Start()
    {

        annotation_Button.onClick.AddListener(Annotation);
        measure_Button.onClick.AddListener(Measure);
        undo_Button.onClick.AddListener(Undo_Action);
        clear_Button.onClick.AddListener(Clear_Action);
        save_Button.onClick.AddListener(Save_Action);
        exit_Button.onClick.AddListener(ShowFirstPersonView);
        confirm_Button.onClick.AddListener(Add_Information);

        // Screen-pixel origin of the scroll view's lower-left corner, found by scaling its world
        // position by pixels_Per_Unit and shifting from a screen-centred origin to the bottom-left.
        // This is computed once, so later resizes or moves are not reflected.
        Scroll_x = ScrollView.transform.position.x * pixels_Per_Unit - ScrollView.GetComponent<RectTransform>().rect.width / 2 + Screen.width / 2f;
        Scroll_y = ScrollView.transform.position.y * pixels_Per_Unit - ScrollView.GetComponent<RectTransform>().rect.height / 2 + Screen.height / 2f;
        // The image is centred in the scroll view: a 1000-wide view around a 960-wide image gives
        // Image_x = Scroll_x + 20.
        Image_x = Scroll_x + (ScrollView.GetComponent<RectTransform>().rect.width - img.GetComponent<RectTransform>().rect.width) / 2;
        Image_y = Scroll_y + (ScrollView.GetComponent<RectTransform>().rect.height - img.GetComponent<RectTransform>().rect.height) / 2;
        org_x = img.transform.position.x * pixels_Per_Unit;
        org_y = img.transform.position.y * pixels_Per_Unit;
        Canvas_z = ScrollView.transform.position.z * pixels_Per_Unit;

        // ColorBlock is a struct, so Color_green is a separate copy; these blocks are compared
        // with == elsewhere as mode flags, green on a button meaning its action is running or
        // awaiting confirmation.
        Color_green = Color_org = annotation_Button.colors;
        Color_green.normalColor = Color.green;
        Color_green.highlightedColor = Color.green;
        Color_green.pressedColor = Color.green;
        Color_green.selectedColor = Color.green;
        Color_green.disabledColor = Color.white;


        // The templates stay hidden; Update and Add_Information place clones of them under
        // LineParent or the scroll lists.
        sight.gameObject.SetActive(false);
        Label_sight.gameObject.SetActive(false);
        Label_bound.gameObject.SetActive(false);
    }
  
    void Update()
    {
        pos = Input.mousePosition;
        // Offset from the screen centre, e.g. (960, 540) on a 1920x1080 screen gives (0, 0).
        pos_C = pos - new Vector2(Screen.width / 2f, Screen.height / 2f);
        if (Annotation_Start == true)
        {
            // Mouse input is handled only while the pointer is strictly inside the image
            // rectangle.
            if (pos.x > Image_x)
            {
                if (pos.x < Image_x + img.GetComponent<RectTransform>().rect.width)
                {
                    if (pos.y > Image_y)
                    {
                        if (pos.y < Image_y + img.GetComponent<RectTransform>().rect.height)
                        {
                            // Row from the top and column from the left, each divided by 1.5: with
                            // an image 720 high, a pointer 300 right of and 150 above its
                            // lower-left corner gives ((720-150)/1.5, 300/1.5) = (380, 200).
                            pos_U = new Vector2((int)((img.GetComponent<RectTransform>().rect.height - (pos.y - Image_y)) / 1.5f), (int)((pos.x - Image_x) / 1.5f));
                            // On the press frame GetMouseButton is also true but press_mouse is
                            // still false, so the insert branch runs first; later held frames
                            // stretch the box.
                            if (Input.GetMouseButton(1) && press_mouse)
                            {
                                user_Action.update_bounding_Box(new Vector3(pos_C.x, pos_C.y, Canvas_z), pos_U, pixels_Per_Unit);
                            }
                            else if (Input.GetMouseButtonDown(1))
                            {
                                List<GameObject> Frame = new List<GameObject>();
                                // Each box gets four line pieces cloned from image_L for its
                                // sides.
                                for (int i = 0; i < 4; i++)
                                {
                                    Frame.Add(Instantiate<GameObject>(image_L.gameObject, LineParent));
                                }
                                user_Action.insert_bounding_Box(new Vector3(pos_C.x, pos_C.y, Canvas_z), pos_U, Instantiate<GameObject>(Label_bound.gameObject, LineParent), Frame, pixels_Per_Unit);
                                press_mouse = true;
                            }
                            else if (Input.GetMouseButtonUp(1) && press_mouse)
                            {
                                press_mouse = false;
                                Annotation_Start = false;
                                // Annotation_Start ends but annotation_Button stays green, so
                                // Annotation and Measure, which both require its original colours,
                                // stay blocked until Add_Information or undo resets it.
                                confirm_Button.colors = Color_green;
                            }
                        }

                    }

                }
            }
        }
        else if (Measure_Start == true)
        {
            if (pos.x > Image_x)
            {
                if (pos.x < Image_x + img.GetComponent<RectTransform>().rect.width)
                {
                    if (pos.y > Image_y)
                    {
                        if (pos.y < Image_y + img.GetComponent<RectTransform>().rect.height)
                        {
                            pos_U = new Vector2((int)((img.GetComponent<RectTransform>().rect.height - (pos.y - Image_y)) / 1.5f), (int)((pos.x - Image_x) / 1.5f));
                            if (Input.GetMouseButtonUp(1))
                            {
                                   
 
                                // The first release places the start marker; the second settles
                                // the end marker, line, label and list button, tagged with FrameID
                                // and the unit shown on the metric dropdown, and leaves measuring
                                // mode.
                                if (press_count <= 0)
                                {
                                    user_Action.insert_distance(new Vector3(pos_C.x, pos_C.y, Canvas_z), pos_U, Instantiate<GameObject>(sight.gameObject, LineParent), pixels_Per_Unit);
                                    press_count++;
                                    
                                }
                                else if (press_count == 1)
                                {

                                    user_Action.settle_distance(new Vector3(pos_C.x, pos_C.y, Canvas_z), pos_U, Instantiate<GameObject>(sight.gameObject, LineParent), Instantiate<GameObject>(image_L.gameObject, LineParent), Instantiate<GameObject>(Label_sight.gameObject, LineParent), pixels_Per_Unit, Instantiate<GameObject>(distance_Button.gameObject, distance_Scroll), FrameID, metric.transform.Find("Label").GetComponent<Text>().text);
                                    press_count = 0;
                                    Measure_Start = false;
                                    measure_Button.colors = Color_org;
                                    
                                }

                            }

                        }

                    }

                }
            }

        }


        if (user_Action.measure_List.Count > 0)
        {
            // Number of 'D' characters minus one, the index of the newest distance: actions "BDBD"
            // gives 4 - 2 - 1 = 1.
            int index = user_Action.actions.Length - user_Action.actions.Replace("D", "").Length - 1;
            // last_Distance starts as "$", so this waits until it holds a longer string, and the
            // last flag makes each result get shown once.
            if (user_Action.measure_List[index].last == false && user_Action.measure_List[index].last_Distance.Length > 1)
            {
                // The button text is split on '$' and text_Parts[1] is read as the unit, so the text
                // must contain at least one '$' or the index fails.
                string[] text_Parts = user_Action.measure_List[index].list_Button.GetComponent<Button>().transform.Find("Text").GetComponent<Text>().text.Split('$');
                // A five-character value is taken as a result, e.g. "1.234" becomes "1.234 (m)"
                // when the stored unit is Meter and "(in)" otherwise; any other length is shown as
                // an error message. The on-image label takes its unit from the dropdown's current
                // label, not from the button text.
                if (user_Action.measure_List[index].last_Distance.Length == 5)
                {
                    user_Action.measure_List[index].list_Button.GetComponent<Button>().transform.Find("Text").GetComponent<Text>().text = text_Parts[0] + user_Action.measure_List[index].last_Distance + " " + (text_Parts[1] == "Meter" ? "(m)" : "(in)");
                    user_Action.measure_List[index].label_Distance.GetComponent<Text>().text = user_Action.measure_List[index].last_Distance + " " + (metric.transform.Find("Label").GetComponent<Text>().text == "Meter" ? "(m)" : "(in)");
                }
                else
                {
                    user_Action.measure_List[index].list_Button.GetComponent<Button>().transform.Find("Text").GetComponent<Text>().text = text_Parts[0] + "0.000" + text_Parts[1];
                    user_Action.measure_List[index].list_Button.GetComponent<Button>().transform.Find("Text").GetComponent<Text>().text += "\r\nError:" + user_Action.measure_List[index].last_Distance;
                    user_Action.measure_List[index].label_Distance.GetComponent<Text>().text = "Error";
                }
                user_Action.measure_List[index].last = true;
            }
        }
    }

    /// <summary>
    /// Receives the frame number broadcast after a capture and shows temp_&lt;FrameID&gt;.jpg;
    /// FrameID is later stored with each settled distance.
    /// </summary>
    public void Init_Measure_Cav(int FrameID)
    {
        this.FrameID = FrameID;
        FileStream stream = new FileStream(Application.streamingAssetsPath + "/temp_" + FrameID.ToString() + ".jpg", FileMode.Open, FileAccess.Read);
        byte[] buffer = new byte[stream.Length];
        stream.Read(buffer, 0, (int)stream.Length);
        stream.Close();
        stream.Dispose();
        int w = 640, h = 480;
        // LoadImage sizes the texture from the JPEG itself; the sprite rectangle assumes 640x480,
        // the size the capture writes.
        Texture2D texture2D = new Texture2D(w, h);
        texture2D.LoadImage(buffer);
        img.sprite = Sprite.Create(texture2D, new Rect(0f, 0f, w, h), new Vector2(0, 0));

    }
    /// <summary>
    /// Starts box drawing only when neither mode is running and annotation_Button has its original
    /// colours, which also rules out a box still waiting for confirmation.
    /// </summary>
    public void Annotation()
    {
        if (!Annotation_Start)
        {
            if (Measure_Start == false)
            {
                if (annotation_Button.colors == Color_org)
                {
                    Annotation_Start = true;
                    annotation_Button.colors = Color_green;
              
                }
            }
        }
    }


    /// <summary>
    /// This checks annotation_Button rather than measure_Button, so measuring can't start while a
    /// box is being drawn or is unconfirmed.
    /// </summary>
    public void Measure()
    {
        if (Annotation_Start == false)
        {
            if (Measure_Start == false)
            {
                if (annotation_Button.colors == Color_org)
                {
                    Measure_Start = true;
                    measure_Button.colors = Color_green;
                }

 
            }

        }
    }

    /// <summary>
    /// The last character of actions says which list holds the newest entry, and its index comes
    /// from counting that character as in Update. That entry's objects are destroyed and it is
    /// removed, and one character is trimmed even when it is unknown, so each call shortens actions
    /// by one.
    /// </summary>
    public void Undo_Action()
    {
        if (user_Action.actions.Length < 1)
        {
            return;
        }
        char control_Char = user_Action.actions[user_Action.actions.Length - 1];
        switch (control_Char)
        {
            case 'B':
                {
                    int index = user_Action.actions.Length - user_Action.actions.Replace("B", "").Length - 1;
                    DestroyImmediate(user_Action.annotation_List[index].label_Number);
                    for (int i = 0; i < 4; i++)
                    {
                        DestroyImmediate(user_Action.annotation_List[index].Frames[i]);
                    }
                    DestroyImmediate(user_Action.annotation_List[index].list_Button);
                    user_Action.annotation_List.RemoveAt(index);
                    // A box still waiting for confirmation is the newest one: undoing it ends the wait.
                    if (confirm_Button.colors == Color_green)
                        annotation_Button.colors = confirm_Button.colors = Color_org;
                }
                break;
            case 'D':
                {
                    int index = user_Action.actions.Length - user_Action.actions.Replace("D", "").Length - 1;
                    DestroyImmediate(user_Action.measure_List[index].start_point);
                    DestroyImmediate(user_Action.measure_List[index].end_point);
                    DestroyImmediate(user_Action.measure_List[index].line);
                    DestroyImmediate(user_Action.measure_List[index].label_Distance);
                    DestroyImmediate(user_Action.measure_List[index].list_Button);
                    user_Action.measure_List.RemoveAt(index);
                    // A distance with only its start point is the newest one: the next click starts anew.
                    press_count = 0;
                }
                break;
            default:
                break;
        }
        user_Action.actions = user_Action.actions.Substring(0, user_Action.actions.Length - 1);

    }

    public void Clear_Action()
    {
        // Ends because every Undo_Action call on a non-empty string removes one character.
        while (user_Action.actions.Length >= 1)
        {
            Undo_Action();
        }
    }

    public void Save_Action()
    {
        if (!System.IO.Directory.Exists(Application.dataPath + "\\Output"))
            System.IO.Directory.CreateDirectory(Application.dataPath + "\\Output");

        if (user_Action.measure_List.Count > 0)
        {
            if (!System.IO.File.Exists(Application.dataPath + "\\Output\\Measure.txt"))
                System.IO.File.Delete(Application.dataPath + "\\Output\\Measure.txt");
            // The file is recreated empty, then filled with one list-button text per entry; an
            // empty list writes nothing, so a file from an earlier save stays as it was.
            System.IO.File.Create(Application.dataPath + "\\Output\\Measure.txt").Close();
            for (int i = 0; i < user_Action.measure_List.Count; i++)
            {
                System.IO.File.AppendAllText(Application.dataPath + "\\Output\\Measure.txt", user_Action.measure_List[i].list_Button.GetComponent<Button>().transform.Find("Text").GetComponent<Text>().text + "\r\n");
            }
        }
        if (user_Action.annotation_List.Count > 0)
        {
            if (!System.IO.File.Exists(Application.dataPath + "\\Output\\Annotation.txt"))
                System.IO.File.Delete(Application.dataPath + "\\Output\\Annotation.txt");
            System.IO.File.Create(Application.dataPath + "\\Output\\Annotation.txt").Close();
            for (int i = 0; i < user_Action.annotation_List.Count; i++)
            {
                System.IO.File.AppendAllText(Application.dataPath + "\\Output\\Annotation.txt", user_Action.annotation_List[i].list_Button.GetComponent<Button>().transform.Find("Text").GetComponent<Text>().text + "\r\n");
            }
        }

    }

    public void ShowFirstPersonView()
    {
        // Clearing first destroys every box and distance, so returning to the first-person view
        // discards unsaved work.
        Clear_Action();
        firstPersonCanvas.gameObject.SetActive(true);
        firstPersonCamera.enabled = true;
        overheadCanvas.gameObject.SetActive(false);
        overheadCamera.enabled = false;
    }

    /// <summary>
    /// Runs only after a finished drag, when confirm is green and no drag is under way. The box
    /// gets a list button under bound_Scroll with the typed text, and resetting both buttons
    /// re-enables Annotation and Measure.
    /// </summary>
    public void Add_Information()
    {
        if (Annotation_Start == false)
        {
            if (confirm_Button.colors == Color_green)
            {
                user_Action.settle_bounding_Box(Instantiate<GameObject>(bound_Button.gameObject, bound_Scroll), Input_Block.text);
                Input_Block.text = "";
                annotation_Button.colors = Color_org;               
                confirm_Button.colors = Color_org;

            }
        }
    }
}

/// <summary>
/// Holds one annotated box: its four side objects, the label above it, its list-button entry and
/// its start and current corner positions, filled in by user_action.
/// </summary>
public class bounding_Box
{
    /// <summary>
    /// 四个框，0,1分别为上下的水平框，2,3分别为左右的垂直框
    /// </summary>
    public List<GameObject> Frames;
    /// <summary>
    /// label的button
    /// </summary>
    public GameObject list_Button;
    /// <summary>
    /// 框上方的标签
    /// </summary>
    public GameObject label_Number;
    /// <summary>
    /// 点下鼠标右键的虚拟坐标
    /// </summary>
    public Vector3 start_point ;
    /// <summary>
    /// 当前鼠标便宜距离的虚拟坐标
    /// </summary>
    public Vector3 end_point;
    public Vector3 z_point;
    public Vector3 y_point;
    /// <summary>
    /// 点下鼠标右键的相对坐标
    /// </summary>
    public Vector2 start_Coor = new Vector2();
    /// <summary>
    /// 当前鼠标便宜距离的相对坐标
    /// </summary>
    public Vector2 end_Coor = new Vector2();


}

/// <summary>
/// Holds one measurement: its two markers, line, label and list button, the coordinates of both
/// ends, last_Distance with the result text read by Update, and last marking that the result has
/// been shown.
/// </summary>
public class distance
{
    public GameObject list_Button;
    public GameObject start_point;
    public GameObject end_point;
    public GameObject line;
    public GameObject label_Distance;
    public string last_Distance = "$";
    public Vector2 start_Coor = new Vector2();
    public Vector2 end_Coor = new Vector2();
    public bool last = false;

}
