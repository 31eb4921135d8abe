using UnityEngine;

/// <summary>
/// A menu panel; MainMenu keeps one open at a time.
/// </summary>
public class UIPanel : MonoBehaviour
{
    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
