using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A question with yes and no buttons; the answer goes to the callback once and the box hides.
/// </summary>
public class YesNoBox : MonoBehaviour
{
    [SerializeField]
    private Text _text;

    private Action<bool> _callback;

    public void ShowTextBox(string text, Action<bool> callback)
    {
        _text.text = text;
        _callback = callback;
        gameObject.SetActive(true);
    }

    public void Yes()
    {
        Answer(true);
    }

    public void No()
    {
        Answer(false);
    }

    private void Answer(bool yes)
    {
        Action<bool> callback = _callback;
        _callback = null;
        gameObject.SetActive(false);

        if (callback != null)
            callback(yes);
    }
}
