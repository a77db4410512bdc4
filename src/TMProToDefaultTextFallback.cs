/*
 * Copies text, color, alpha and raycast settings onto a required TextMeshProUGUI and an optional
 * legacy Text. This lets text fall back to the legacy component when the TMP font lacks the needed
 * characters. Both components are found lazily and cached. The text setter writes to both
 * components and then blanks the one that should stay hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMProToDefaultTextFallback : MonoBehaviour
{
    /// <summary>
    /// Holds the last value given to text. The getter returns it even when a component was blanked.
    /// </summary>
    string _text;

    TextMeshProUGUI textMeshPro;
    private TextMeshProUGUI TextMeshProUGUI
    {
        get
        {
            // Unity's overloaded bool test treats a destroyed component as missing, so it is
            // looked up again.
            if (!textMeshPro)
            {
                textMeshPro = GetComponent<TextMeshProUGUI>();
            }
            return textMeshPro;
        }
    }

    /// <summary>
    /// Can be set in the inspector. If it is empty, the first Text among the children, inactive
    /// ones included, is used.
    /// </summary>
    [SerializeField] Text textUI;
    private Text TextUI
    {
        get
        {
            if (!textUI)
            {
                textUI = GetComponentInChildren<Text>(true);
            }
            return textUI;
        }
    }

    public string text
    {
        get
        {
            return _text;
        }

        set
        {
            // A null value goes to both components and nothing is blanked.
            _text = value;
            if(TextUI)
            {
                TextUI.text = _text;
            }
            if (TextMeshProUGUI)
            {
                TextMeshProUGUI.text = _text;
                // if font has no chars, clear textMeshPro text
                if((TextUI)
                    && _text!=null)
                {
                    // When both components exist, only one keeps the text. TMP is blanked if its
                    // font lacks any of the characters; otherwise the legacy Text is blanked.
                    if(!TextMeshProUGUI.font.HasCharacters(_text))
                        TextMeshProUGUI.text = string.Empty;
                    else
                        TextUI.text = string.Empty;
                }
            }
        }
    }
    
    public Color Color
    {
        get
        {
            // TMP takes priority. The result is white when neither component exists.
            if(TextMeshProUGUI)
                return TextMeshProUGUI.color;
            if(TextUI)
                return TextUI.color;
            return Color.white;
        }
        set
        {
            if(TextMeshProUGUI)
                TextMeshProUGUI.color = value;
            if(TextUI)
                TextUI.color = value;
        }
    }

    public float alpha
    {
        get
        {
            if(TextMeshProUGUI)
                return TextMeshProUGUI.alpha;
            if(TextUI)
                return TextUI.color.a;
            // Returns 0 when neither component exists.
            return 0f;
        }
        set
        {
            if(TextMeshProUGUI)
                TextMeshProUGUI.alpha = value;
            // Color is a struct, so a new one is built from the old RGB and the new alpha.
            if(TextUI)
                TextUI.color = new Color(TextUI.color.r, TextUI.color.g, TextUI.color.b, value);
        }
    }

    public bool raycastTarget
    {
        get
        {
            if(TextMeshProUGUI)
                return TextMeshProUGUI.raycastTarget;
            // Without TMP, this reports the legacy Text's setting, or true if that is missing too.
            return !TextUI || TextUI.raycastTarget;
        }
        set
        {
            if(TextMeshProUGUI)
                TextMeshProUGUI.raycastTarget = value;
            if(TextUI)
                TextUI.raycastTarget = value;
        }
    }
}
