using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The grid panel. The player picks a unit card, then a cell, within the cost limit (in a custom
/// battle the enemy cells too) and starts the match. The formations are kept across scenes.
/// </summary>
public class GridUI : MonoBehaviour
{
    #region # SINGLETON #

    private static GridUI _instance;
    public static GridUI Instance { get { return _instance; } }

    #endregion

    #region # CONFIG #

    // The cards call SelectCard(i).
    [SerializeField]
    private GridSlot[] _units;

    // Cell texts; the cell buttons call PressPlayerCell(i) / PressEnemyCell(i).
    [SerializeField]
    private Text[] _playerCells;

    [SerializeField]
    private Text[] _enemyCells;

    [SerializeField]
    private GameObject _enemyGrid;

    [SerializeField]
    private Text _costText;

    [SerializeField]
    private MatchMenuPanel _matchMenu;

    // The flag the player's army carries.
    [SerializeField]
    private Sprite _playerFlag;

    [Header("Scenes")]
    [SerializeField]
    private int _customCostLimit = 1000;

    [SerializeField]
    private string _customScene;

    [SerializeField]
    private string _multiplayerScene;

    #endregion

    #region # PRIVATE #

    private GridFormation _playerFormation;
    private GridFormation _enemyFormation;
    private int _costLimit;
    private int _card = -1;
    private bool _custom;

    #endregion

    #region # PUBLIC #

    public GridSlot[] Units { get { return _units; } }
    public GridFormation PlayerFormation { get { return _playerFormation; } }
    public GridFormation EnemyFormation { get { return _enemyFormation; } }

    #endregion

    #region # METHODS #

    private void Awake()
    {
        _instance = this;
        _playerFormation = GetFormation(BattleGrid.teamside.Player);
        _enemyFormation = GetFormation(BattleGrid.teamside.Enemy);
        Refresh();
    }

    private GridFormation GetFormation(BattleGrid.teamside team)
    {
        // Formations kept by a rematch are reused.
        foreach (GridFormation f in FindObjectsOfType<GridFormation>())
        {
            if (f.Team == team)
                return f;
        }

        GameObject go = new GameObject(team + "Formation");
        DontDestroyOnLoad(go);
        GridFormation formation = go.AddComponent<GridFormation>();
        formation.Team = team;
        formation.Slots = new GridSlot[_playerCells.Length];
        if (team == BattleGrid.teamside.Player)
            formation.Flag = _playerFlag;
        return formation;
    }

    public void SetupLevel(int level, int costLimit)
    {
        GridFormation data = MainMenu.Instance.Database.Levels[level].GridFormation;
        _enemyFormation.Slots = (GridSlot[])data.Slots.Clone();
        _enemyFormation.Flag = data.Flag;
        Setup(level, costLimit, false);
    }

    /// <summary>
    /// Called by the custom battle button and for a custom rematch; both grids are editable.
    /// </summary>
    public void OpenCustom()
    {
        GameDatabase.Match.Level = -1;
        GameDatabase.Match.Scene = _customScene;
        Setup(-1, _customCostLimit, true);
        MainMenu.Instance.OpenGridPanel();
    }

    private void Setup(int level, int costLimit, bool custom)
    {
        _costLimit = costLimit;
        _custom = custom;
        _matchMenu.Setup(level);
        SetupMultiplayer(false);
    }

    public void SetupMultiplayer(bool multiplayer)
    {
        _enemyGrid.SetActive(!multiplayer);
        _matchMenu.gameObject.SetActive(!multiplayer);

        if (multiplayer)
        {
            // Each match starts empty; the opponent's grid arrives in EnemyFormation.
            _custom = false;
            _playerFormation.Slots = new GridSlot[_playerCells.Length];
            _enemyFormation.Slots = new GridSlot[_playerCells.Length];
            _enemyFormation.Flag = null;

            MultiplayerSettings settings = PhotonManager.Instance.multiplayerSettings;
            _costLimit = settings.unlimitedUnits ? 10000 : settings.GetRankData(SaveManager.Instance.Data.MultiplayerXP).unitLimitMax;
        }
        Refresh();
    }

    public void SelectCard(int card)
    {
        _card = card;
    }

    public void PressPlayerCell(int cell)
    {
        Place(_playerFormation, cell);
    }

    public void PressEnemyCell(int cell)
    {
        if (_custom)
            Place(_enemyFormation, cell);
    }

    /// <summary>
    /// An occupied cell is cleared; an empty one takes the picked card if its cost fits the limit.
    /// </summary>
    private void Place(GridFormation formation, int cell)
    {
        if (formation.Slots[cell])
        {
            formation.Slots[cell] = null;
        }
        else if (_card >= 0)
        {
            if (formation.TotalCost + _units[_card].Cost > _costLimit)
            {
                MainMenu.Instance.ShowMessage("Not enough points for this unit");
                return;
            }
            formation.Slots[cell] = _units[_card];
        }
        Refresh();
    }

    private void Refresh()
    {
        Show(_playerCells, _playerFormation);
        Show(_enemyCells, _enemyFormation);
        _costText.text = _playerFormation.TotalCost + "/" + _costLimit;
    }

    private static void Show(Text[] cells, GridFormation formation)
    {
        for (int i = 0; i < cells.Length; i++)
        {
            GridSlot slot = i < formation.Slots.Length ? formation.Slots[i] : null;
            cells[i].text = slot ? slot.name : string.Empty;
        }
    }

    /// <summary>
    /// Called by the start button of a campaign level or a custom battle.
    /// </summary>
    public void StartMatch()
    {
        if (_playerFormation.TotalCost < 1 || (_custom && _enemyFormation.TotalCost < 1))
        {
            MainMenu.Instance.ShowMessage("Place at least one unit on the grid");
            return;
        }

        // A formation kept from another level may cost more than this one allows.
        if (_playerFormation.TotalCost > _costLimit)
        {
            MainMenu.Instance.ShowMessage("Your units cost more than this level allows");
            return;
        }

        SceneManager.LoadScene("Loading");
    }

    public void StartMultiplayer()
    {
        GameDatabase.Match.Level = -2;
        GameDatabase.Match.Scene = _multiplayerScene;
        SceneManager.LoadScene("Loading");
    }

    #endregion
}
