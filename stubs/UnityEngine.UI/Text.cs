// Stand-in for the Unity engine's UI Text: a plain component holding its text and looks.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;

        public Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;
    }
}
