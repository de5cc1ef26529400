// Stand-in for Unity's UI, events and video player, not Unity: only what the project's scripts
// and its host call. Nothing is drawn; the host reads the components' values.
using System.IO;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public static bool operator ==(ColorBlock a, ColorBlock b) => a.Equals(b);
        public static bool operator !=(ColorBlock a, ColorBlock b) => !a.Equals(b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
        public ColorBlock colors;
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Text : Component
    {
        public string text = "";
    }

    public class InputField : Component
    {
        public string text = "";
    }

    /// <summary>The chosen option is shown by its "Label" child.</summary>
    public class Dropdown : Component { }
}

namespace UnityEngine.Video
{
    /// <summary>No video is decoded: url names an image that stands for every frame of the video.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler prepareCompleted;
        public string url;
        public RenderTexture targetTexture;
        /// <summary>The frame shown, where the host seeks to.</summary>
        public long frame;

        /// <summary>Loads the image into targetTexture; a url that can't be opened is never prepared.</summary>
        public void Prepare()
        {
            if (!File.Exists(url))
                return;
            targetTexture.Load(File.ReadAllBytes(url));
            prepareCompleted?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Nothing of it is called; MeasureControl only names the namespace.</summary>
    public static class SceneManager { }
}
