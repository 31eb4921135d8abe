using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu scene's root. Opens one panel at a time, shows messages and, when the scene comes back
/// after a battle, opens what GameDatabase.Match.MenuMode asks for.
/// </summary>
public class MainMenu : MonoBehaviour
{
    #region # SINGLETON #

    // Not cleared on destroy: battle scenes still read the Database through it.
    private static MainMenu _instance;
    public static MainMenu Instance { get { return _instance; } }

    public static Resolution _originalResolution;

    #endregion

    #region # CONFIG #

    [SerializeField]
    private GameSetup _setup;

    [SerializeField]
    private GameDatabase _database;

    [SerializeField]
    private LevelsUI _levels;

    // Every panel of the menu; all are closed at start, then one is opened.
    [SerializeField]
    private UIPanel[] _panels;

    [SerializeField]
    private UIPanel _startPanel;

    [SerializeField]
    private UIPanel _levelsPanel;

    [SerializeField]
    private UIPanel _gridPanel;

    [SerializeField]
    private UIPanel _multiplayerPanel;

    [Header("Message")]
    [SerializeField]
    private GameObject _messageBox;

    [SerializeField]
    private Text _messageText;

    #endregion

    #region # PUBLIC #

    public GameSetup Setup { get { return _setup; } }
    public GameDatabase Database { get { return _database; } }
    public UIPanel NextPanel { get; set; }

    #endregion

    #region # PRIVATE #

    private UIPanel _current;

    #endregion

    #region # METHODS #

    private void Awake()
    {
        _instance = this;

        if (_originalResolution.width == 0)
            _originalResolution = Screen.currentResolution;

        if (GameDatabase.Match == null)
            GameDatabase.Match = new GameDatabase.MatchSetup();

        _messageBox.SetActive(false);
    }

    private void Start()
    {
        _levels.Setup();

        foreach (UIPanel panel in _panels)
            panel.Close();

        GameDatabase.MatchSetup match = GameDatabase.Match;
        switch (match.MenuMode)
        {
            case GameDatabase.MatchSetup.menuMode.Levels:
                OpenPanel(_levelsPanel);
                break;
            case GameDatabase.MatchSetup.menuMode.NextLevel:
                // After the last level there is no next one; the levels panel opens instead.
                if (match.Level + 1 < _database.Levels.Length)
                    OpenLevel(match.Level + 1);
                else
                    OpenPanel(_levelsPanel);
                break;
            case GameDatabase.MatchSetup.menuMode.RematchLevel:
                OpenLevel(match.Level);
                break;
            case GameDatabase.MatchSetup.menuMode.RematchCustom:
                GridUI.Instance.OpenCustom();
                break;
            case GameDatabase.MatchSetup.menuMode.Multiplayer:
                OpenPanel(_multiplayerPanel);
                break;
            default:
                OpenPanel(_startPanel);
                break;
        }
        match.MenuMode = GameDatabase.MatchSetup.menuMode.None;

        // The menu tutorial (LevelsUI puts its level step first) runs until it is saved as finished.
        if (!SaveManager.Instance.TutorialIsFinished(TutorialManager.Instance.GetTutorialByIndex(0).Id))
            TutorialManager.Instance.ContinueTutorial(0);
    }

    /// <summary>
    /// Prepares the grid for a campaign level and opens it.
    /// </summary>
    private void OpenLevel(int level)
    {
        LevelBananaData data = _database.Levels[level];
        GameDatabase.Match.Level = level;
        GameDatabase.Match.Scene = data.Scene;
        GridUI.Instance.SetupLevel(level, data.PlayerCostLimit);
        OpenGridPanel();
    }

    public void OpenPanel(UIPanel panel)
    {
        if (_current && _current != panel)
            _current.Close();

        _current = panel;
        panel.Open();
    }

    public void OpenNextPanel()
    {
        OpenPanel(NextPanel);
    }

    public void OpenGridPanel()
    {
        OpenPanel(_gridPanel);
    }

    public void ShowMessage(string text)
    {
        _messageText.text = text;
        _messageBox.SetActive(true);
    }

    /// <summary>
    /// Called by the message's close button.
    /// </summary>
    public void CloseMessage()
    {
        _messageBox.SetActive(false);
    }

    #endregion
}
