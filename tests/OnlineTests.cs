// Two-player jobs (J25-J30) over an in-process relay; the opponent "Bob" is a second PhotonClient that
// does on the wire what the opponent's PhotonManager would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OnlineTests : GameTest
{
    /// <summary>
    /// Bob's account id; Accounts seeds it into the PlayFab store, and Bob() connects with it as
    /// UserId, so both the lobby and the invites find him under this id.
    /// </summary>
    const string BobId = "B0B0000000000001";
    readonly RelayServer _relay = new RelayServer();
    readonly List<PhotonClient> _clients = new List<PhotonClient>();
    readonly List<(byte code, object value)> _got = new List<(byte, object)>();
    readonly List<string> _seen = new List<string>();
    /// <summary>
    /// Grid Bob sends and spawns from: one unit index per cell, with -1 for an empty cell. The
    /// static ArcherGrid is set before any instance exists, so this initializer always sees it
    /// filled.
    /// </summary>
    int[] _bobGrid = ArcherGrid;

    public OnlineTests()
    {
        // Port 0 lets the relay pick a free port; the game and every Bob then connect to it
        // through the port the relay reports.
        _relay.Start(0);
        PhotonNetwork.Client.Server = "localhost:" + _relay.Port;
        Accounts((BobId, "Bob", 30));
    }

    public override void Dispose()
    {
        // Bob's clients, then the game, then the relay: each disconnect can still reach a running
        // relay. The wait then lets the game's client settle before its server setting is cleared
        // for the next test.
        foreach (var c in _clients) c.Disconnect();
        PhotonNetwork.Disconnect();
        _relay.Stop();
        Net(() => !PhotonNetwork.connected && !PhotonNetwork.connecting, 300);
        PhotonNetwork.Client.Server = null;
        base.Dispose();
    }

    static void Accounts(params (string id, string name, int points)[] players)
    {
        string path = PlayFab.PlayFabClientAPI.StorePath;
        var store = JsonNode.Parse(File.ReadAllText(path));
        foreach (var p in players)
            store["Players"][p.id] = new JsonObject
            {
                ["CustomId"] = "c" + p.id, ["DisplayName"] = p.name, ["Friends"] = new JsonArray(),
                ["Stats"] = new JsonObject { ["Points"] = p.points }, ["Data"] = new JsonObject(),
            };
        File.WriteAllText(path, store.ToJsonString());
    }

    // Replies come on other threads: frames go on (simulated time) with a short pause each while waiting.
    static bool Net(Func<bool> done, float s = 60) => Until(() => { if (done()) return true; Thread.Sleep(5); return false; }, s);

    /// <summary>
    /// Takes the game through the name prompt into the connected lobby. Each step waits on the
    /// relay, since the panels change only after server replies.
    /// </summary>
    void Lobby(string name = "Alice")
    {
        Play("click MultiplayerButton");
        Assert.True(Net(() => Shown("NamePanel")));
        Play("type NameInput " + name, "click NameOK");
        Assert.True(Net(() => !Shown("NamePanel")));
    }

    PhotonClient Bob(int xp = 0, CloudRegionCode region = CloudRegionCode.eu)
    {
        // Bob keeps his own connection settings. Only Region varies, which lets J25 put him in the
        // same region as the game.
        var b = new PhotonClient { Server = "localhost:" + _relay.Port, UserId = BobId, Region = region };
        _clients.Add(b);
        b.Player.NickName = "Bob";
        // The lobby and setup screens read these properties as the opponent's stats. For example,
        // J28 passes 60 and expects rank SILVER.
        b.Player.SetCustomProperties(new Hashtable { { "xp", xp }, { "color", Color.red } });
        // Records the unit path each time the game instantiates over the network. This lets J29
        // check that only the game's own units reach Bob.
        b.Callback += (name, args) => { if (name == "Instantiate") _seen.Add((string)args[0]); };
        b.OnEventCall += (code, content, sender) =>
        {
            // Keeps the code and the payload of every event Bob receives. Codes of 100 and up
            // carry their value in slot 1 (as Send lays it out); lower codes carry it in slot 0.
            _got.Add((code, ((object[])content)[code < 100 ? 0 : 1]));
            // Bob answers 103 and 104 with the same code, as the opponent's game would, so the
            // game's handshake can go on.
            if (code == 103 || code == 104) Send(b, code, null);
            if (code == 104)
            {
                // On 104 Bob spawns his army. Each cell of _bobGrid that is not negative puts that
                // unit on the matching spawn point of the enemy-side grid in the game's scene.
                var points = UnityEngine.Object.FindObjectsOfType<BattleGrid>().First(g => g.Team == BattleGrid.teamside.Enemy).SpawnPoints;
                for (int i = 0; i < _bobGrid.Length; i++)
                    if (_bobGrid[i] >= 0)
                        b.SendInstantiate(Example.Assets.Units[_bobGrid[i]].UnitPath, points[i].position, Quaternion.identity);
            }
        };
        // Each step waits on relay replies: connected first, then inside the lobby, where room
        // lists and friend lookups work.
        b.Connect("1");
        Assert.True(Net(() => b.Connected));
        b.JoinLobby();
        Assert.True(Net(() => b.InsideLobby));
        return b;
    }

    static void Send(PhotonClient b, byte code, object value) => b.RaiseEvent(code, new object[] { int.MinValue, value });

    object Got(byte code)
    {
        // Waits for at least one event with this code and returns the latest one's value. Older
        // entries stay in _got until Invite or Invited clears it.
        Assert.True(Net(() => _got.Any(g => g.code == code)));
        return _got.Last(g => g.code == code).value;
    }

    static void Leave(PhotonClient b)
    {
        // Rejoining the lobby after leaving lets Bob see room lists and create or join the next
        // room.
        b.LeaveRoom();
        b.JoinLobby();
    }

    // Bob invites the game (a room naming its PlayFab id, as PhotonManager.InvitePlayer makes).
    void Invite(PhotonClient b)
    {
        // Bob leaves any earlier room first. Clearing _got keeps replies from an earlier match out
        // of Got(100).
        Leave(b);
        _got.Clear();
        // Listing "invite" in the lobby properties is what lets the game see, from the lobby, that
        // this room names it. The room itself has no name.
        b.CreateRoom(null, new RoomOptions
        {
            MaxPlayers = 2, CustomRoomProperties = new Hashtable { { "invite", PlayFabManager.Instance.PlayFabID }, { "seed", 7 } },
            CustomRoomPropertiesForLobby = new[] { "invite" },
        });
        Assert.True(Net(() => Shown("InviteBox")));
    }

    void Setup(PhotonClient b)
    {
        Invite(b);
        Play("click Yes");
        Assert.True(Net(() => Shown("Side")));
    }

    static readonly int[] ArcherGrid = { 0, -1, -1, -1, -1, -1 };

    // Match setup to battle: the game a Gunner (or the cards given), Bob an Archer (or _bobGrid); both ready and final.
    void Battle(PhotonClient b, params int[] cards)
    {
        Setup(b);
        // With no cards given, one card 2 is used. Cards {13, 2} play as click Card13,
        // PlayerCell1, Card2, PlayerCell2, then Ready.
        cards = cards.Length > 0 ? cards : new[] { 2 };
        Play(cards.SelectMany((c, i) => new[] { "click Card" + c, "click PlayerCell" + (i + 1) }).Append("click Ready").ToArray());
        // The game sends its grid (101) on Ready; Bob answers with his. Then the final grids (102)
        // go both ways, after which the battle scene loads.
        Got(101);
        Send(b, 101, _bobGrid);
        Got(102);
        Send(b, 102, _bobGrid);
        Assert.True(Net(() => Manager.Instance && Find<Text>("TapText").enabled));
        Play("click Play");
        // The battle counts as started when both armies are complete: one ally per card and one
        // enemy per non-negative cell of _bobGrid. The clock must also be running.
        Assert.True(Net(() => Manager.Instance.Allies.Count == cards.Length && Manager.Instance.Enemies.Count == _bobGrid.Count(u => u >= 0) && Time.timeScale > 0));
    }

    // Bob leaves too, as the opponent's game disconnects at its result.
    void Result(PhotonClient b)
    {
        // The game's PhotonManager is gone once the result is reached. Only then does Bob leave,
        // and the winner panel must follow within 5 seconds.
        Assert.True(Net(() => PhotonManager.Instance == null, 60));
        Leave(b);
        Assert.True(Until(() => Shown("MultiplayerWinner"), 5));
    }

    static void Kill(PhotonClient b, Character c) =>
        b.RaiseEvent(0, new object[] { c.photonID, b.Time, 0f, 1000f, c.transform.position, 0f, 0f, 0f, -1 });

    [Fact]
    public void J25_LobbyConnectsShowsStatsAsksNameAndSwitchesRegion()
    {
        Data.MultiplayerXP = 60;
        Data.Wins = 3;
        Data.Losses = 2;
        string status = null;
        // Runs before every frame but keeps only the first Status text, so the text shown while
        // connecting is caught before the reply arrives.
        Action first = () => status = status ?? Text("Status");
        EngineHost.BeforeFrame += first;
        Play("click MultiplayerButton");
        EngineHost.BeforeFrame -= first;
        Assert.Equal("连接中", status);
        Assert.True(Net(() => Shown("NamePanel")));
        Assert.Equal("已连接", Text("Status"));
        Assert.Equal(Color.green, Find<Image>("StatusIcon").color);
        Assert.False(Shown("Reconnect") || Shown("LogIn"));
        Assert.Equal(new[] { "SILVER", "积分: 60", "胜:3 / 负:2" }, new[] { Text("Rank"), Text("Points"), Text("WinLoss") });

        // An empty name fails the length rule. "bob" is rejected because the store already holds
        // Bob, and that check needs a server reply, hence the Net wait.
        Play("type NameInput ", "click NameOK");
        Assert.True(Net(() => Shown("NameError")));
        Assert.Equal("The display name must be 3 to 25 characters long", Text("NameError"));
        Play("type NameInput bob", "click NameOK");
        Assert.True(Net(() => Text("NameError") == "Name not available"));
        Play("type NameInput Alice", "click NameOK");
        Assert.True(Net(() => !Shown("NamePanel")));
        Assert.Equal("Alice", Text("DisplayName"));
        Assert.Equal("Alice", Data.DisplayName);

        Play("toggle RegionUS on");
        Assert.Equal((int)CloudRegionCode.us, Data.Region);
        // Bob joins in the region the toggle chose. FindFriends shows the game online only if both
        // sit in the same region.
        var b = Bob(region: CloudRegionCode.us);
        string me = PlayFabManager.Instance.PlayFabID;
        Assert.True(Net(() => b.FindFriends(new[] { me }) && b.Friends != null && b.Friends[0].IsOnline));
        Assert.Equal("已连接", Text("Status"));
        var points = Find<Text>("Points");
        // The Points label found before leaving keeps "60" even after the XP is raised to 90 and
        // saved.
        Play("click LobbyBack");
        Data.MultiplayerXP = 90;
        SaveManager.Instance.Save();
        Assert.Equal("积分: 60", points.text);
    }

    [Fact]
    public void J26_FriendAddedByNameIsListedAndMarkedOnline()
    {
        Lobby();
        var b = Bob();
        // "Bo" is rejected at once, with no wait. "Zed" is not in the store, so its error comes
        // only after a server lookup.
        Play("click AddFriendButton", "type FriendInput Bo", "click FriendOK");
        Assert.Equal("名字太短", Text("FriendError"));
        Play("type FriendInput Zed", "click FriendOK");
        Assert.True(Net(() => Shown("FriendError")));
        Assert.Equal("用户未发现", Text("FriendError"));
        Play("type FriendInput Bob", "click FriendOK");
        Assert.True(Net(() => Shown("FriendName")));
        Assert.Equal("Bob", Text("FriendName"));
        Assert.True(Shown("Pending"));
        Assert.True(Net(() => Shown("Online")));
        // Once Bob is inside a room, the game's friend row drops the Online mark.
        b.CreateRoom("busy", new RoomOptions { MaxPlayers = 2 });
        Assert.True(Net(() => !Shown("Online")));
    }

    [Fact]
    public void J27_InviteIsShownAndAnsweredNoThenYes()
    {
        Lobby();
        var b = Bob();
        Invite(b);
        Assert.Equal("Bob challenged you to a match!", Text("InviteText"));
        Play("click No");
        // Answering No sends false as event 100. Bob's room falls back to just himself, and the
        // game shows neither the invite nor the setup.
        Assert.Equal(false, Got(100));
        Assert.True(Net(() => b.Room.PlayerCount == 1));
        Assert.False(Shown("InviteBox") || Shown("Side"));
        Invite(b);
        Play("click Yes");
        Assert.Equal(true, Got(100));
        Assert.True(Shown("MultiplayerSetup"));
    }

    [Fact]
    public void J28_MatchSetupShowsOpponentSendsGridsAndStartsTheBattle()
    {
        Lobby();
        var b = Bob(60);
        Setup(b);
        Assert.Equal(new[] { "RIGHT SIDE", "Bob", "SILVER", "90" }, new[] { Text("Side"), Text("OpponentName"), Text("OpponentRank"), Text("Countdown") });
        Play("click Ready");
        Assert.True(Find<Animator>("GridWarning").GetBool("Show"));
        Play("click Card2", "click PlayerCell1", "click Ready");
        // Card 2 in cell 1 is sent as {1, -1, -1, -1, -1, -1}. OpponentReady appears only after
        // Bob's own 101 arrives.
        Assert.Equal(new[] { 1, -1, -1, -1, -1, -1 }, Got(101));
        Assert.False(Shown("OpponentReady"));
        Send(b, 101, ArcherGrid);
        Assert.True(Net(() => Shown("OpponentReady")));
        Assert.Equal(new[] { 1, -1, -1, -1, -1, -1 }, Got(102));
        Send(b, 102, ArcherGrid);
        Assert.True(Net(() => Manager.Instance != null));
        Assert.Equal(-2, GameDatabase.Match.Level);
    }

    [Fact]
    public void J29_TwoPlayerBattleShowsBothArmiesPaysGoldAndDisconnects()
    {
        Lobby();
        var b = Bob();
        Battle(b);
        Character mine = Manager.Instance.Allies[0], his = Manager.Instance.Enemies[0];
        Assert.Equal(("Gunner(Clone)", "Archer(Clone)"), (mine.name, his.name));
        // The two armies stand on opposite sides of z = 0: the game's on the positive side and
        // Bob's on the negative.
        Assert.True(mine.transform.position.z > 0 && his.transform.position.z < 0);
        Assert.Equal(new[] { "Units/Gunner" }, _seen);
        Result(b);
        Assert.Contains("Left Won!", Log.ToString());
        Assert.Equal("WINNER: Alice", Text("MultiplayerWinner"));
        Assert.Equal("50", Text("MultiplayerGoldAmount"));
        Assert.Equal(50, Data.Gold);
        Assert.False(PhotonNetwork.connected);
    }

    [Fact]
    public void J29_OpponentLeavingHandsItsUnitsToTheLocalSide()
    {
        Lobby();
        var b = Bob();
        Battle(b);
        Character his = Manager.Instance.Enemies[0];
        // For three seconds Bob's archer stays idle, since Bob drives it. After Bob leaves, the
        // local side runs it and it starts shooting.
        EngineHost.Run(3);
        Assert.False(his.Shooting);
        b.LeaveRoom();
        Assert.True(Net(() => his.Shooting, 20));
    }

    [Fact]
    public void J29_TargetsAndControlAreExchangedWithTheOpponent()
    {
        Lobby();
        var b = Bob();
        // Three units for Bob, so Enemies[1] is the middle entry, 7. The game plays cards 13 and
        // 2.
        _bobGrid = new[] { -1, -1, 0, 7, -1, 0 };
        Battle(b, 13, 2);
        // Bob controls his ninja (teleport) and it has no target
        var ninja = Manager.Instance.Enemies[1];
        // Event 4 with true hands the unit to Bob's control. Event 1 with -1 clears its target.
        b.RaiseEvent(4, new object[] { ninja.photonID, true });
        Assert.True(Net(() => ninja.IsRemoteControlled));
        b.RaiseEvent(1, new object[] { ninja.photonID, b.Time, 0f, -1, -1 });
        Assert.True(Net(() => !ninja.CurrentTarget, 5));
        EngineHost.Run(1);
        Assert.DoesNotContain("NullReferenceException", Log.ToString());
        // The hunter shoots only air units, so it walks to the nearest enemy; when the gunner has shot that archer,
        // Bob is told the hunter's next nearest.
        var (hunter, first) = (Manager.Instance.Allies[0], Manager.Instance.Enemies[0]);
        int told = 0;
        // Catches event 1 about the hunter and keeps slot 4, the target id the game tells Bob.
        b.OnEventCall += (code, content, sender) => { if (code == 1 && (int)((object[])content)[0] == hunter.photonID) told = (int)((object[])content)[4]; };
        Assert.True(Net(() => first.Dead, 30));
        Assert.True(Net(() => told > 0, 10));
        Assert.Contains(told, Manager.Instance.Enemies.Where(u => !u.Dead).Select(u => u.photonID));
    }

    [Fact]
    public void J30_LeaderboardTabsListNamesAndPointsWithOwnRowColouredAndShown()
    {
        // 105 players with ids from hex counters, each with 1000 - i points, plus Bob (30) and
        // Alice (0): 107 ranked players in all.
        Accounts(Enumerable.Range(0, 105).Select(i => ($"{i:X16}", "P" + i, 1000 - i)).ToArray());
        Lobby();
        Play("click LeaderboardButton");
        Assert.True(Net(() => Shown("RowName")));
        var board = Find<LeaderboardUI>("Leaderboard");
        Func<(string, string, bool)[]> rows = () => UnityEngine.Object.FindObjectsOfType<LeaderboardEntry>().OrderBy(e => e.GetInstanceID())
            .Select(e => (e.nameText.text, e.scoreText.text, e.nameText.color == board.playerColor)).ToArray();
        var global = rows();
        Assert.Equal(100, global.Length);
        // The global tab shows the top 100, from P0 at 1000 down to P99 at 901, scrolled to the
        // top.
        Assert.Equal(("1. P0", "1000", false), global[0]);
        Assert.Equal(("100. P99", "901", false), global[99]);
        Assert.Equal(1f, board.scrollRect.verticalNormalizedPosition);

        Play("toggle AroundTab on");
        var around = rows();
        Assert.Equal(100, around.Length);
        // The around tab ends at Alice, who ranks 107. So its 100 rows run from rank 8 (P7, 993)
        // to 107, and the list is scrolled to the bottom.
        Assert.Equal(("8. P7", "993", false), around[0]);
        Assert.Equal(("106. Bob", "30", false), around[98]);
        Assert.Equal(("107. Alice", "0", true), around[99]);
        Assert.True(board.scrollRect.verticalNormalizedPosition < 0.05f);
    }

    [Fact]
    public void ResultsPayRewardSetupAndCountXPWinsLossesAndRank()
    {
        Lobby();
        var b = Bob();
        // Set right after each battle starts, so the values apply to that match's result only.
        var rewards = new PhotonManager.RewardSetup { winGold = 7, loseGold = 3, drawGold = 5, winXP = 60, loseXP = -100, drawXP = -4 };
        Action<int, int, int, int, string, string> check = (gold, xp, wins, losses, text, rank) =>
        {
            Result(b);
            Assert.Equal((gold, xp, wins, losses), (Data.Gold, Data.MultiplayerXP, Data.Wins, Data.Losses));
            Assert.Equal(text, Text("MultiplayerGoldAmount"));
            Assert.Equal(rank, Shown("RankUpPanel") ? Text("RankTitle") + " " + Text("RankDescription") : null);
            Play("click Multiplayer");
            Assert.True(Net(() => Shown("Status") && Text("Status") == "已连接"));
        };

        Battle(b);
        PhotonManager.Instance.rewardSetup = rewards;
        // Win: gold 0 + 7 and XP 0 + 60. Reaching 60 brings the rank-up to SILVER.
        check(7, 60, 1, 0, "7 & 60PTS", "RANK UP SILVER");

        Battle(b);
        PhotonManager.Instance.rewardSetup = rewards;
        // Bob kills the game's gunner just after victory is reached, so both sides are out and the
        // match ends in a draw.
        Assert.True(Net(() => Manager.victory, 60));
        Kill(b, Manager.Instance.Allies[0]);
        Thread.Sleep(300); // the kill must land within the 0.5 s before the result (no frames run meanwhile)
        // Draw: gold 7 + 5 = 12 and XP 60 - 4 = 56. Losses also rise to 1, and the rank holds.
        check(12, 56, 1, 1, "5 & -4PTS", null);
        Assert.Contains("Draw!", Log.ToString());

        Battle(b);
        PhotonManager.Instance.rewardSetup = rewards;
        Kill(b, Manager.Instance.Allies[0]);
        // Loss: gold 12 + 3 = 15. XP 56 - 100 ends at 0, not below, and the rank drops to BRONZE.
        check(15, 0, 1, 2, "3 & -100PTS", "RANK DOWN BRONZE");
        Assert.Contains("Right Won!", Log.ToString());
    }

    void Message(string text)
    {
        // Waits for the message box, checks its text, then closes it so the next step starts from
        // the lobby.
        Assert.True(Net(() => Shown("MessageText")));
        Assert.Equal(text, Text("MessageText"));
        Play("click MessageClose");
    }

    // The game invites Bob, who joins its room and answers.
    void Invited(PhotonClient b, bool reply)
    {
        // The game creates a room naming Bob as invitee. Bob finds it in his room list, joins by
        // name, and sends his answer as event 100.
        _got.Clear();
        Play("click FriendsButton");
        Assert.True(Net(() => Shown("Online") && PhotonNetwork.insideLobby));
        Play("click Invite");
        Assert.True(Net(() => PhotonNetwork.inRoom && b.RoomList.Any(r => r.Name == PhotonNetwork.room.Name && (string)r.CustomProperties["invite"] == BobId)));
        b.JoinRoom(PhotonNetwork.room.Name);
        Assert.True(Net(() => b.Room != null));
        Send(b, 100, reply);
        if (reply) Assert.True(Net(() => Shown("Side")));
    }

    [Fact]
    public void OnlineErrorPathsCloseTheMatchOrTellThePlayer()
    {
        Lobby();
        var b = Bob();
        var empty = new[] { -1, -1, -1, -1, -1, -1 };
        Setup(b);
        // Bob leaving during setup ends the match. The game reports it and returns to the lobby
        // outside any room.
        b.LeaveRoom();
        Message("The opponent left the game");
        Assert.True(Net(() => Shown("Status") && !PhotonNetwork.inRoom));

        // From here the game invites: its own room names Bob, so once it has left nothing joins it back.
        b.JoinLobby();
        Play("click AddFriendButton", "type FriendInput Bob", "click FriendOK");
        Invited(b, true);
        // No units placed and no reply from Bob: once the setup time runs out, the game sends an
        // empty final grid.
        Assert.True(Until(() => Shown("Overlay"), 95));
        Assert.Equal(empty, Got(102));
        Message("The opponent left the game");

        // Bob is ready just after the time ran out: the game waits for his final grid.
        Leave(b);
        Invited(b, true);
        Assert.True(Until(() => Shown("Overlay"), 95));
        // Bob is ready only after the timeout. The game shows OpponentReady and keeps waiting with
        // no message for six seconds, until his final grid arrives.
        Send(b, 101, ArcherGrid);
        Assert.True(Net(() => Shown("OpponentReady")));
        EngineHost.Run(6);
        Assert.False(Shown("MessageText"));
        Send(b, 102, ArcherGrid);
        Message("You did not set up any units");

        Leave(b);
        Invited(b, false);
        Message("Your invite was rejected!");

        Leave(b);
        Invited(b, true);
        Play("click Card2", "click PlayerCell1", "click Ready");
        Got(101);
        // Bob's final grid has every cell empty, so the game closes the match even though its own
        // grid is set.
        Send(b, 102, empty);
        Message("Your opponent did not set up his grid");
        Assert.True(Net(() => !PhotonNetwork.inRoom));

        // Stopping the relay drops the game's connection. The lobby then shows the disconnected
        // status and the Reconnect button.
        _relay.Stop();
        Message("You were disconnected from the server. Please try again later");
        Assert.Equal("断开连接", Text("Status"));
        Assert.True(Shown("Reconnect"));
    }
}
