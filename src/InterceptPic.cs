/*
 * Captures the video player's current frame when the intercept button is pressed and hands it to
 * the measuring view. The frame is copied from the player's render texture into a reusable
 * Texture2D, resampled to 640x480 and written as temp_<frame>.jpg under StreamingAssets. The
 * overhead camera and canvas then replace the first-person ones, and Init_Measure_Cav is broadcast
 * with the same frame number so it can read that file back. Nothing happens until
 * MainControl.load_done is true.
 */
using UnityEngine;
using UnityEngine.UI;


public class InterceptPic : MonoBehaviour
{
    public UnityEngine.Video.VideoPlayer vp;

    private Texture2D videoFrameTexture;
    private RenderTexture renderTexture;
    public Button Intercept_button;
    public Camera firstPersonCamera;
    public Camera overheadCamera;
    public GameObject firstPersonCanvas;
    public GameObject overheadCanvas;

    void Start()
    {
        // Placeholder size only; the first capture resizes it to the render texture, e.g. 2x2
        // becomes 1920x1080 for a 1920x1080 target.
        videoFrameTexture = new Texture2D(2, 2);
        Intercept_button.onClick.AddListener(Get_Intercept_pic);

    }

    public void Get_Intercept_pic()
    {
        if(MainControl.load_done==false)
            return;
        try
        {
            renderTexture = vp.targetTexture;
            if (videoFrameTexture.width != renderTexture.width || videoFrameTexture.height != renderTexture.height)
            {
                videoFrameTexture.Resize(renderTexture.width, renderTexture.height);
   
            }
            // ReadPixels copies from whichever render texture is active, so the target must be
            // made active first and the active slot cleared afterwards.
            RenderTexture.active = renderTexture;
            videoFrameTexture.ReadPixels(
            new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
          
            videoFrameTexture.Apply();
            RenderTexture.active = null;

            if (!System.IO.File.Exists(Application.streamingAssetsPath + "\\temp_" + Global_obj.Current_Frame.ToString() + ".jpg"))
                System.IO.File.Delete(Application.streamingAssetsPath + "\\temp_" + Global_obj.Current_Frame.ToString() + ".jpg");
            ScaleTexture(videoFrameTexture, 640, 480, Application.streamingAssetsPath+ "\\temp_"+ Global_obj.Current_Frame.ToString()+".jpg");
            
                
            
            ShowOverheadView();
            // The broadcast must follow the file write, since the receiver opens temp_<frame>.jpg
            // by the same frame number; if no active object is named Measure_Canvas, Find returns
            // null and the catch below restores the first-person view.
            GameObject.Find("Measure_Canvas").BroadcastMessage("Init_Measure_Cav", Global_obj.Current_Frame, SendMessageOptions.DontRequireReceiver);
            
        }
        catch (System.Exception ex)
        {
            // A failed capture is logged and leaves the first-person view on.
            Debug.Log(ex);
            ShowFirstPersonView();
        }

    }

 


    public void ShowOverheadView()
    {
        firstPersonCanvas.SetActive(false);
        firstPersonCamera.enabled = false;
        overheadCanvas.SetActive(true);
        overheadCamera.enabled = true;
    }

    public void ShowFirstPersonView()
    {
        firstPersonCanvas.SetActive(true);
        firstPersonCamera.enabled = true;
        overheadCanvas.SetActive(false);
        overheadCamera.enabled = false;
    }


    private void OnDisable()
    {

    }

    void ScaleTexture(Texture2D source, int targetWidth, int targetHeight, string savePath)
    {
        Texture2D scaledTexture = new Texture2D(targetWidth, targetHeight, TextureFormat.ARGB32, false);

        for (int y = 0; y < scaledTexture.height; y++)
        {
            for (int x = 0; x < scaledTexture.width; x++)
            {
                // UV is x/width, so with 640 columns x=320 samples u=0.5 and the last column
                // samples 639/640, never 1.
                Color pixel = source.GetPixelBilinear((float)x / scaledTexture.width, (float)y / scaledTexture.height);
                scaledTexture.SetPixel(x, y, pixel);
            }
        }

        scaledTexture.Apply();

        byte[] jpgBytes = scaledTexture.EncodeToJPG();
        Destroy(scaledTexture);
        System.IO.File.WriteAllBytes(savePath, jpgBytes);
    }




}
