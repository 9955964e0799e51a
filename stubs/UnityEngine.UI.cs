// Stand-in for the Unity engine's UI components (UnityEngine.UI), part of the Unity host that is
// not rebuilt here. It draws nothing: a Text keeps its text and an Image its fill and sprite.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : Behaviour
    {
        float fill = 1f;
        public float fillAmount { get { return fill; } set { fill = System.Math.Clamp(value, 0f, 1f); } }
        public Sprite sprite { get; set; }
    }
}
