using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A campaign level in the levels menu. Locked past the saved level; an unlocked one prepares the
/// match and opens the grid panel.
/// </summary>
public class LevelButton : MonoBehaviour
{
    [SerializeField]
    private Text _number;

    [SerializeField]
    private GameObject _lock;

    private int _level;
    private int _costLimit;
    private string _scene;

    public void Setup(int level, int playerLevel, int costLimit, string scene)
    {
        _level = level;
        _costLimit = costLimit;
        _scene = scene;

        _number.text = (level + 1).ToString();

        bool locked = level > playerLevel;
        GetComponent<Button>().interactable = !locked;
        _lock.SetActive(locked);
    }

    /// <summary>
    /// Called by the button; a locked button is not interactable, so this only runs unlocked.
    /// </summary>
    public void Press()
    {
        GameDatabase.Match.Level = _level;
        GameDatabase.Match.Scene = _scene;
        GridUI.Instance.SetupLevel(_level, _costLimit);
        MainMenu.Instance.OpenGridPanel();
    }
}
