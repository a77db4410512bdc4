using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message box with a title and Yes and No buttons; each button calls its callback and closes
/// the box.
/// </summary>
public class MessageBoxUI : MonoBehaviour
{
    public Text Message;
    public Text Title;
    public Text YesText;
    public Text NoText;

    private Action onYes;
    private Action onNo;

    public static MessageBoxUI Show(string message, string title, string yes, string no, Action onYes, Action onNo)
    {
        var box = new GameObject("MessageBox").AddComponent<MessageBoxUI>();
        box.Message = AddText(box, "Message", message);
        box.Title = AddText(box, "Title", title);
        box.YesText = AddText(box, "Yes", yes);
        box.NoText = AddText(box, "No", no);
        box.onYes = onYes;
        box.onNo = onNo;
        return box;
    }

    private static Text AddText(MessageBoxUI box, string name, string value)
    {
        var go = new GameObject(name);
        go.transform.SetParent(box.transform);
        var text = go.AddComponent<Text>();
        text.text = value;
        return text;
    }

    /// <summary>
    /// The Yes button's handler.
    /// </summary>
    public void OnYesButton()
    {
        Destroy(gameObject);
        onYes.SafeInvoke();
    }

    /// <summary>
    /// The No button's handler.
    /// </summary>
    public void OnNoButton()
    {
        Destroy(gameObject);
        onNo.SafeInvoke();
    }
}
