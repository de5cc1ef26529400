using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Prepares the video, marks when loading is done, and keeps Global_obj.Current_Frame on the
/// player's frame.
/// </summary>
public class MainControl : MonoBehaviour
{
    public static bool load_done = false;
    public VideoPlayer vp;

    void Start()
    {
        vp.prepareCompleted += Prepare_Completed;
        vp.Prepare();
    }

    void Update()
    {
        Global_obj.Current_Frame = (int)vp.frame;
    }

    void Prepare_Completed(VideoPlayer source)
    {
        load_done = true;
    }
}
