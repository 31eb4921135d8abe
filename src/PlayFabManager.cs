using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// The PlayFab account of this device: login, display name, friends, and the save data mirrored to
/// the user data and the "Points" statistic (the leaderboard).
/// </summary>
public class PlayFabManager : MonoBehaviour
{
    #region # SINGLETON #

    private static PlayFabManager _instance;
    public static PlayFabManager Instance { get { return _instance; } }

    #endregion

    #region # EVENTS #

    public event Action onPlayfabLogin;
    public event Action onPlayfabLoginFailed;
    // Raised once per request: FriendFinder adds its handlers before each request, so both lists are
    // cleared when one of them fires.
    public event Action onFriendRequestSuccessful;
    public event Action onFriendRequestFail;

    #endregion

    #region # PUBLIC #

    public bool IsLoggedIn { get; private set; }
    public bool IsLoggingIn { get; private set; }
    public string PlayFabID { get; private set; }
    public List<PlayFab.ClientModels.FriendInfo> friends { get; private set; } = new List<PlayFab.ClientModels.FriendInfo>();

    #endregion

    #region # PRIVATE #

    private const string CustomIdKey = "PlayFabCustomId";
    private const string PenaltyKey = "AbandonPenalty";

    #endregion

    #region # METHODS #

    private void Awake()
    {
        // A reloaded MatchScene brings a second copy; the first one stays.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        if (_instance == this)
        {
            LogIn();
        }
    }

    public void LogIn()
    {
        if (IsLoggedIn || IsLoggingIn)
        {
            return;
        }

        IsLoggingIn = true;
        // The custom id of this device: a GUID made on the first login and kept in PlayerPrefs.
        if (!PlayerPrefs.HasKey(CustomIdKey))
        {
            PlayerPrefs.SetString(CustomIdKey, Guid.NewGuid().ToString());
            PlayerPrefs.Save();
        }

        var request = new LoginWithCustomIDRequest { CustomId = PlayerPrefs.GetString(CustomIdKey), CreateAccount = true };
        PlayFabClientAPI.LoginWithCustomID(request, result =>
        {
            PlayFabID = result.PlayFabId;
            PlayFabClientAPI.GetUserData(new GetUserDataRequest { Keys = new List<string> { PenaltyKey } }, OnUserData, OnLoginError);
        }, OnLoginError);
    }

    private void OnUserData(GetUserDataResult result)
    {
        // A match left before its end costs its penalty now: gold and points go down, points not below 0.
        UserDataRecord penalty;
        if (result.Data.TryGetValue(PenaltyKey, out penalty))
        {
            var values = penalty.Value.Split(',');
            var data = SaveManager.Instance.Data;
            data.Gold -= Math.Abs(int.Parse(values[0]));
            data.MultiplayerXP = Math.Max(0, data.MultiplayerXP - Math.Abs(int.Parse(values[1])));
            SaveManager.Instance.Save();
            SetAbandonGamePenalty(0, 0);
        }

        // The device's save data is the newest copy: it is pushed on every login.
        PushData();
        PushMultiplayerXP();
        PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest(), OnProfile, OnLoginError);
    }

    private void OnProfile(GetPlayerProfileResult result)
    {
        // The display name is the service's; the save data follows it (empty = ask for one).
        var name = result.PlayerProfile.DisplayName ?? "";
        if (name != (SaveManager.Instance.Data.DisplayName ?? ""))
        {
            SaveManager.Instance.Data.DisplayName = name;
            SaveManager.Instance.Save();
        }

        RefreshFriends(() =>
        {
            IsLoggingIn = false;
            IsLoggedIn = true;
            if (onPlayfabLogin != null)
                onPlayfabLogin();
        });
    }

    private void OnLoginError(PlayFabError error)
    {
        LogError(error);
        IsLoggingIn = false;
        if (onPlayfabLoginFailed != null)
            onPlayfabLoginFailed();
    }

    // The callback gets null on success, the service's message for a rejected name, "Unknown" otherwise.
    public void SetDisplayName(string name, Action<string> callback)
    {
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, result =>
        {
            SaveManager.Instance.Data.DisplayName = result.DisplayName;
            SaveManager.Instance.Save();
            callback(null);
        }, error =>
        {
            bool rejected = error.Error == PlayFabErrorCode.NameNotAvailable || error.Error == PlayFabErrorCode.InvalidParams;
            callback(rejected ? error.ErrorMessage : "Unknown");
        });
    }

    public void SendFriendRequest(string displayName)
    {
        PlayFabClientAPI.AddFriend(new AddFriendRequest { FriendTitleDisplayName = displayName },
            result => RefreshFriends(() => FriendRequestDone(onFriendRequestSuccessful)),
            error =>
            {
                LogError(error);
                FriendRequestDone(onFriendRequestFail);
            });
    }

    private void FriendRequestDone(Action handler)
    {
        onFriendRequestSuccessful = null;
        onFriendRequestFail = null;
        if (handler != null)
            handler();
    }

    private void RefreshFriends(Action done)
    {
        PlayFabClientAPI.GetFriendsList(new GetFriendsListRequest(), result =>
        {
            friends = result.Friends;
            done();
        }, error =>
        {
            LogError(error);
            done();
        });
    }

    // The save data's gold has already changed by amount; push sends the new total now.
    public void OnGoldChanged(int amount, bool push)
    {
        if (push && PlayFabID != null)
        {
            UpdateData(new Dictionary<string, string> { { "Gold", SaveManager.Instance.Data.Gold.ToString() } }, null);
        }
    }

    public void PushData()
    {
        if (PlayFabID == null)
        {
            return;
        }

        var data = SaveManager.Instance.Data;
        UpdateData(new Dictionary<string, string>
        {
            { "Gold", data.Gold.ToString() },
            { "Level", data.Level.ToString() },
            { "PlayerExp", data.PlayerExp.ToString() },
            { "MultiplayerXP", data.MultiplayerXP.ToString() },
            { "Wins", data.Wins.ToString() },
            { "Losses", data.Losses.ToString() },
        }, null);
    }

    public void PushMultiplayerXP()
    {
        if (PlayFabID == null)
        {
            return;
        }

        var points = new StatisticUpdate { StatisticName = "Points", Value = SaveManager.Instance.Data.MultiplayerXP };
        PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> { points } }, null, LogError);
    }

    // Kept in the user data while a match runs; the next login charges it. 0, 0 clears it.
    public void SetAbandonGamePenalty(int gold, int xp)
    {
        if (PlayFabID == null)
        {
            return;
        }

        if (gold == 0 && xp == 0)
        {
            UpdateData(null, new List<string> { PenaltyKey });
        }
        else
        {
            UpdateData(new Dictionary<string, string> { { PenaltyKey, gold + "," + xp } }, null);
        }
    }

    private void UpdateData(Dictionary<string, string> data, List<string> remove)
    {
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data, KeysToRemove = remove }, null, LogError);
    }

    private void LogError(PlayFabError error)
    {
        Debug.LogError("PLAYFAB Error:" + error.GenerateErrorReport());
    }

    #endregion
}
