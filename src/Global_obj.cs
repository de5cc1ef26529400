/// <summary>
/// State shared by the scripts: the video frame the player is on, by which a capture is named.
/// </summary>
public static class Global_obj
{
    public static int Current_Frame = 0;
}
