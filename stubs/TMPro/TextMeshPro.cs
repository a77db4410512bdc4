// Stand-in for TextMesh Pro: a label component holding its text and looks, and a font asset that
// knows the characters it has.
using System.Linq;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>The characters the font has; set by the host, as the font's import would.</summary>
        public string characters = string.Empty;

        public bool HasCharacters(string text)
        {
            return text.All(c => characters.IndexOf(c) >= 0);
        }
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; }

        public Color color { get; set; } = Color.white;

        public float alpha
        {
            get { return color.a; }
            set { color = new Color(color.r, color.g, color.b, value); }
        }

        public bool raycastTarget { get; set; } = true;

        public TMP_FontAsset font { get; set; }
    }
}
