using System;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// The Photon side of multiplayer: connection and lobby, matchmaking and friend invites, and the
/// steps both players of a room take together (ready, final grids, loaded, grid setup). Made from
/// its prefab by MultiplayerMenu and kept across scenes; it destroys itself when disconnected, so
/// Instance == null means an offline game.
/// </summary>
public class PhotonManager : MonoBehaviour
{
    #region # SINGLETON #

    private static PhotonManager _instance;
    public static PhotonManager Instance { get { return _instance; } }

    #endregion

    #region # CONFIG #

    public MultiplayerSettings multiplayerSettings;

    #endregion

    #region # EVENTS #

    public event Action onProgressConnected, onProgressFailedToConnect, onPlayerDisconnected, onOtherDisconnected;
    public event Action onUpdatedFriendsList, onGameReadyToStart, onReceivedInvite, onInviteRejected;
    public event Action onOtherReady, onReadyPressedByBoth, onReadyFinalized, onLoadedByBoth, onGridSetupStage;

    #endregion

    #region # PUBLIC #

    public enum GameType { Ranked, Betting, Invited }

    [Serializable]
    public class RewardSetup
    {
        public int winGold, loseGold, drawGold, winXP, loseXP, drawXP, goldLossOnDisconnect, xpLossOnDisconnect;
    }

    public RewardSetup rewardSetup = new RewardSetup();
    public GameType gameType;

    public bool IsConnecting { get; private set; }
    public bool IsDisconnecting { get; private set; }

    #endregion

    #region # PRIVATE #

    // Event codes (Character uses 0 to 5). Every content leads with an id no unit has, as
    // Character reads the first item of any event as its unit id.
    private const byte InviteReplyEvent = 100, GridEvent = 101, FinalGridEvent = 102, LoadedEvent = 103, GridStageEvent = 104;
    private const int NoUnit = int.MinValue;

    // Steps both players take; each side's done steps are bits.
    private const int ReadyStep = 1, FinalStep = 2, LoadedStep = 4, StageStep = 8;

    // Room properties (all but the seed are seen in the lobby) and player properties.
    private const string TypeKey = "type", RankKey = "rank", BetKey = "bet", InviteKey = "invite", SeedKey = "seed";
    private const string XPKey = "xp", ColorKey = "color";

    private MultiplayerSettings.Rank _rankData;
    private CloudRegionCode _region;
    private bool _switchingRegion;
    // A room is wanted (matchmaking, invite, or an invite being joined); BackToLobby drops it.
    private bool _seeking;
    // This client is the invited friend.
    private bool _invited;
    private string _declinedRoom;
    private bool _started;
    private PhotonPlayer _opponent;
    private int _mySteps, _otherSteps;

    #endregion

    #region # CONNECTION #

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        PhotonNetwork.OnEventCall += OnEvent;
    }

    private void OnDisable()
    {
        PhotonNetwork.OnEventCall -= OnEvent;
    }

    public void TryConnect()
    {
        if (PhotonNetwork.connected || PhotonNetwork.connecting)
        {
            return;
        }

        IsConnecting = true;
        _region = (CloudRegionCode)SaveManager.Instance.Data.Region;
        PhotonNetwork.AuthValues = new AuthenticationValues(PlayFabManager.Instance.PlayFabID);
        UpdatePlayer();
        PhotonNetwork.OverrideBestCloudServer(_region);
        PhotonNetwork.ConnectToBestCloudServer(multiplayerSettings.version.ToString());
    }

    public void SetRegion(CloudRegionCode code)
    {
        PhotonNetwork.OverrideBestCloudServer(code);
        // Another region is another server: a player in the lobby moves there.
        if (code != _region && PhotonNetwork.insideLobby)
        {
            _switchingRegion = true;
            PhotonNetwork.Disconnect();
        }
    }

    public void SetRankData(MultiplayerSettings.Rank rank)
    {
        _rankData = rank;
    }

    public void Disconnect()
    {
        IsDisconnecting = true;
        _switchingRegion = false;
        if (PhotonNetwork.connected || PhotonNetwork.connecting)
        {
            PhotonNetwork.Disconnect();
        }
        else
        {
            OnDisconnectedFromPhoton();
        }
    }

    public bool IsMaster()
    {
        return PhotonNetwork.isMasterClient;
    }

    /// <summary>
    /// The opponent reads the nickname, XP and team colour from this player.
    /// </summary>
    private void UpdatePlayer()
    {
        SaveManager.SaveData data = SaveManager.Instance.Data;
        PhotonNetwork.playerName = data.DisplayName;
        PhotonNetwork.player.SetCustomProperties(new Hashtable { { XPKey, data.MultiplayerXP }, { ColorKey, data.TeamColor } });
    }

    private void OnConnectedToMaster()
    {
        PhotonNetwork.JoinLobby();
    }

    private void OnJoinedLobby()
    {
        if (IsConnecting)
        {
            IsConnecting = false;
            if (onProgressConnected != null) onProgressConnected();
        }
    }

    private void OnFailedToConnectToPhoton()
    {
        IsConnecting = false;
        if (onProgressFailedToConnect != null) onProgressFailedToConnect();
    }

    private void OnDisconnectedFromPhoton()
    {
        if (_switchingRegion)
        {
            _switchingRegion = false;
            TryConnect();
            return;
        }

        bool lost = !IsDisconnecting;
        IsConnecting = false;
        IsDisconnecting = false;
        // Gone at once, so that nothing this frame takes the game for online without a room.
        DestroyImmediate(gameObject);
        if (lost && onPlayerDisconnected != null) onPlayerDisconnected();
    }

    private void OnUpdatedFriendList()
    {
        if (onUpdatedFriendsList != null) onUpdatedFriendsList();
    }

    #endregion

    #region # MATCHMAKING #

    public void ConnectToGame(GameType type)
    {
        gameType = type;
        _seeking = true;
        UpdatePlayer();
        PhotonNetwork.JoinRandomRoom(MatchProperties(), 2);
    }

    /// <summary>
    /// Ranked players meet their own rank, betting players the same stake.
    /// </summary>
    private Hashtable MatchProperties()
    {
        var props = new Hashtable { { TypeKey, (int)gameType } };
        if (gameType == GameType.Ranked)
        {
            props[RankKey] = _rankData.index;
        }
        else if (gameType == GameType.Betting)
        {
            props[BetKey] = rewardSetup.winGold;
        }
        return props;
    }

    private void OnPhotonRandomJoinFailed()
    {
        if (_seeking)
        {
            CreateRoom(MatchProperties());
        }
    }

    private void CreateRoom(Hashtable props)
    {
        string[] lobbyKeys = props.Keys.Cast<string>().ToArray();
        props[SeedKey] = UnityEngine.Random.Range(1, int.MaxValue);
        PhotonNetwork.CreateRoom(null, new RoomOptions { MaxPlayers = 2, CustomRoomProperties = props, CustomRoomPropertiesForLobby = lobbyKeys });
    }

    /// <summary>
    /// The inviter waits in a two-player room that names the friend; the friend, in the lobby,
    /// sees it in the room list and joins.
    /// </summary>
    public void InvitePlayer(string friendUserId)
    {
        gameType = GameType.Invited;
        _seeking = true;
        UpdatePlayer();
        CreateRoom(new Hashtable { { InviteKey, friendUserId } });
    }

    private void OnReceivedRoomListUpdate()
    {
        if (_seeking || PhotonNetwork.inRoom)
        {
            return;
        }

        foreach (RoomInfo room in PhotonNetwork.GetRoomList())
        {
            if ((string)room.CustomProperties[InviteKey] == PlayFabManager.Instance.PlayFabID && room.Name != _declinedRoom && room.PlayerCount < room.MaxPlayers)
            {
                gameType = GameType.Invited;
                _seeking = true;
                _invited = true;
                UpdatePlayer();
                PhotonNetwork.JoinRoom(room.Name);
                return;
            }
        }
    }

    private void OnPhotonJoinRoomFailed()
    {
        _seeking = false;
        _invited = false;
    }

    private void OnJoinedRoom()
    {
        // A room joined after the search was cancelled is left again.
        if (!_seeking)
        {
            PhotonNetwork.LeaveRoom();
            return;
        }

        if (_invited)
        {
            if (onReceivedInvite != null) onReceivedInvite();
        }
        else if (gameType != GameType.Invited && PhotonNetwork.room.PlayerCount == 2)
        {
            StartMatch();
        }
    }

    private void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        // A random opponent starts the match; an invited friend answers first.
        if (gameType != GameType.Invited && PhotonNetwork.room.PlayerCount == 2)
        {
            StartMatch();
        }
    }

    public void ReplyToInvite(bool reply)
    {
        if (!PhotonNetwork.inRoom)
        {
            return;
        }

        Raise(InviteReplyEvent, reply);
        if (reply)
        {
            StartMatch();
        }
        else
        {
            _declinedRoom = PhotonNetwork.room.Name;
            BackToLobby();
        }
    }

    private void StartMatch()
    {
        _started = true;
        _opponent = PhotonNetwork.otherPlayers[0];
        _mySteps = _otherSteps = 0;
        if (onGameReadyToStart != null) onGameReadyToStart();
    }

    public void BackToLobby()
    {
        _seeking = false;
        _invited = false;
        _started = false;
        _mySteps = _otherSteps = 0;
        PhotonNetwork.LeaveRoom();
    }

    private void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        if (_started)
        {
            if (onOtherDisconnected != null) onOtherDisconnected();
            return;
        }

        // Before the match: the inviter left (the friend's invite closes), or the friend left
        // without an answer (taken as a rejection).
        bool invited = _invited;
        BackToLobby();
        if (invited)
        {
            if (onOtherDisconnected != null) onOtherDisconnected();
        }
        else if (onInviteRejected != null)
        {
            onInviteRejected();
        }
    }

    #endregion

    #region # MATCH #

    public string GetOpponentNickname()
    {
        return _opponent != null ? _opponent.NickName : string.Empty;
    }

    public int GetOpponentXP()
    {
        return _opponent != null ? (_opponent.CustomProperties[XPKey] as int? ?? 0) : 0;
    }

    public Color? GetOpponentColor()
    {
        return _opponent != null ? _opponent.CustomProperties[ColorKey] as Color? : null;
    }

    /// <summary>
    /// Sends the player's grid as indices into GridUI.Units (-1 = empty cell). A grid counts as
    /// ready; a final one also as final.
    /// </summary>
    public void SendGridData(bool final)
    {
        GridSlot[] slots = GridUI.Instance.PlayerFormation.Slots;
        int[] grid = new int[slots.Length];
        for (int i = 0; i < slots.Length; i++)
        {
            grid[i] = slots[i] ? Array.IndexOf(GridUI.Instance.Units, slots[i]) : -1;
        }

        Raise(final ? FinalGridEvent : GridEvent, grid);
        Step(final ? ReadyStep | FinalStep : ReadyStep, true);
    }

    public void LoadComplete()
    {
        Raise(LoadedEvent, null);
        Step(LoadedStep, true);
    }

    public void SendGridSetupStage()
    {
        Raise(GridStageEvent, null);
        Step(StageStep, true);
    }

    private void Raise(byte code, object value)
    {
        PhotonNetwork.RaiseEvent(code, new object[] { NoUnit, value }, true, null);
    }

    private void OnEvent(byte code, object content, int senderId)
    {
        // Lower codes are the units' own.
        if (code < InviteReplyEvent)
        {
            return;
        }

        object value = ((object[])content)[1];
        switch (code)
        {
            case InviteReplyEvent:
                if ((bool)value)
                {
                    StartMatch();
                }
                else
                {
                    BackToLobby();
                    if (onInviteRejected != null) onInviteRejected();
                }
                break;
            case GridEvent:
            case FinalGridEvent:
                int[] grid = (int[])value;
                GridSlot[] slots = new GridSlot[grid.Length];
                for (int i = 0; i < grid.Length; i++)
                {
                    slots[i] = grid[i] < 0 ? null : GridUI.Instance.Units[grid[i]];
                }
                GridUI.Instance.EnemyFormation.Slots = slots;

                if (code == GridEvent && onOtherReady != null) onOtherReady();
                Step(code == FinalGridEvent ? ReadyStep | FinalStep : ReadyStep, false);
                break;
            case LoadedEvent:
                Step(LoadedStep, false);
                break;
            case GridStageEvent:
                Step(StageStep, false);
                break;
        }
    }

    /// <summary>
    /// Marks steps done on one side and raises the event of each step both sides have now done.
    /// </summary>
    private void Step(int steps, bool mine)
    {
        int before = _mySteps & _otherSteps;
        if (mine) _mySteps |= steps; else _otherSteps |= steps;
        int both = _mySteps & _otherSteps & ~before;

        if ((both & ReadyStep) != 0 && onReadyPressedByBoth != null) onReadyPressedByBoth();
        if ((both & FinalStep) != 0 && onReadyFinalized != null) onReadyFinalized();
        if ((both & LoadedStep) != 0 && onLoadedByBoth != null) onLoadedByBoth();
        if ((both & StageStep) != 0)
        {
            // Both clients draw the battle's random numbers from the room's seed.
            SyncedRandom.SetSeed((int)PhotonNetwork.room.CustomProperties[SeedKey]);
            if (onGridSetupStage != null) onGridSetupStage();
        }
    }

    #endregion
}
