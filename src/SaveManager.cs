using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the player's progress, loads it at start and persists it as JSON in PlayerPrefs. Kept
/// across scenes; the copy in a reloaded menu scene destroys itself.
/// </summary>
public class SaveManager : MonoBehaviour
{
    #region # SINGLETON #

    private static SaveManager _instance;
    public static SaveManager Instance { get { return _instance; } }

    #endregion

    #region # CONFIG #

    // One upgrade level per unit id (GridSlot.Id).
    [SerializeField]
    private int _unitCount = 16;

    [SerializeField]
    private Color _teamColor = Color.blue;

    #endregion

    #region # DATA #

    private const string SaveKey = "SaveData";

    private SaveData _data;
    public SaveData Data { get { return _data; } }

    public event Action OnDataChange;

    public enum DataSet { Gold, Level, PlayerExp, MultiplayerXP }

    [Serializable]
    public class SaveData
    {
        public int Gold, Level, PlayerExp, MultiplayerXP, Wins, Losses, InterstitialAdCounter;
        public int Region = (int)CloudRegionCode.none;
        public string DisplayName = string.Empty;
        public bool NoAds;
        public Color TeamColor;
        public int[] Upgrades = new int[0];
        // JsonUtility keeps no DateTime: the last ad is saved as its ticks.
        public long LastAdTicks;
        public DateTime LastAd { get { return new DateTime(LastAdTicks); } set { LastAdTicks = value.Ticks; } }
        public List<int> FinishedTutorials = new List<int>();
    }

    #endregion

    #region # METHODS #

    private void Awake()
    {
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        Load();
    }

    private void Load()
    {
        string json = PlayerPrefs.GetString(SaveKey, string.Empty);
        _data = string.IsNullOrEmpty(json)
            ? new SaveData { TeamColor = _teamColor }
            : JsonUtility.FromJson<SaveData>(json);

        // Units added since the last save start at upgrade level 0.
        if (_data.Upgrades.Length < _unitCount)
            Array.Resize(ref _data.Upgrades, _unitCount);
    }

    public void Save()
    {
        PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(_data));
        PlayerPrefs.Save();

        if (OnDataChange != null)
            OnDataChange();
    }

    public bool TutorialIsFinished(int id)
    {
        return _data.FinishedTutorials.Contains(id);
    }

    public int GetData(DataSet data)
    {
        switch (data)
        {
            case DataSet.Level: return _data.Level;
            case DataSet.PlayerExp: return _data.PlayerExp;
            case DataSet.MultiplayerXP: return _data.MultiplayerXP;
            default: return _data.Gold;
        }
    }

    #endregion
}
