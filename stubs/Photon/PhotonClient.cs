// Stand-in for the Photon PUN classic client: one connection to the relay (stubs/PhotonRelay).
// PhotonNetwork wraps the game's one; tests may open more to play other players. Messages are
// read on a thread and handled on the main thread at the next frame (EngineHost.Post). The game's
// client broadcasts PUN's callbacks to the MonoBehaviours, makes the objects instantiated in its
// room and writes its views ~10 times a second. Every client raises Callback(name, args) with the
// callbacks; the others also report "Instantiate" (prefab, viewID, position, rotation, sender)
// and "SerializeView" (viewID, object[] values, sender) there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public class PhotonClient
{
    static readonly Stopwatch Clock = Stopwatch.StartNew();

    readonly bool _game;
    readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();
    readonly Dictionary<int, string> _sent = new Dictionary<int, string>();
    TcpClient _tcp;
    Wire _wire;
    bool _closing;
    double _clockOffset;
    int _lastViewId;
    float _sendTimer;

    public PhotonClient(bool game = false)
    {
        _game = game;
        Player = new PhotonPlayer(this, true) { ID = -1 };
        if (game)
            EngineHost.BeforeFrame += SerializeViews;
    }

    // host:port of the relay; null: env PHOTON_SERVER, else localhost:5055. Loopback only.
    public string Server;
    public string UserId;
    // none: the best region, which is eu here.
    public CloudRegionCode Region;

    public event PhotonNetwork.EventCallback OnEventCall;
    public event Action<string, object[]> Callback;

    public bool Connected { get; private set; }
    public bool Connecting { get; private set; }
    public bool InsideLobby { get; private set; }
    public Room Room { get; private set; }
    public PhotonPlayer Player { get; private set; }
    public RoomInfo[] RoomList { get; private set; } = new RoomInfo[0];
    public List<FriendInfo> Friends { get; private set; }
    // The relay's clock, shared by its clients.
    public double Time => Clock.Elapsed.TotalSeconds + _clockOffset;
    public PhotonPlayer[] OtherPlayers => Room == null ? new PhotonPlayer[0] : Room.Players.Values.Where(p => !p.IsLocal).ToArray();

    #region Connection

    public bool Connect(string gameVersion)
    {
        if (_tcp != null)
            return false;
        string address = Server ?? Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "localhost:5055";
        var tcp = _tcp = new TcpClient();
        Connecting = true;
        _closing = false;
        Player.UserId = UserId;
        // Players meet only in the lobby of their region and game version.
        var hello = new JsonObject
        {
            ["op"] = "hello", ["user"] = UserId, ["nick"] = Player.NickName, ["props"] = EncodeProps(Player.CustomProperties),
            ["lobby"] = (Region == CloudRegionCode.none ? CloudRegionCode.eu : Region) + "/" + gameVersion,
        };
        new Thread(() => Run(tcp, address, hello)) { IsBackground = true }.Start();
        return true;
    }

    public void Disconnect()
    {
        _closing = true;
        _tcp?.Close();
    }

    void Run(TcpClient tcp, string address, JsonObject hello)
    {
        string error = null;
        try
        {
            string host = address.Substring(0, address.LastIndexOf(':'));
            IPAddress ip = host == "localhost" ? IPAddress.Loopback : IPAddress.Parse(host);
            if (!IPAddress.IsLoopback(ip))
                throw new ArgumentException("the relay must be on loopback");
            tcp.Connect(ip, int.Parse(address.Substring(host.Length + 1)));
            var wire = new Wire(tcp);
            wire.Send(hello);
            for (JsonObject m; (m = wire.Read()) != null;)
            {
                var message = m;
                EngineHost.Post(() => Handle(tcp, wire, message));
            }
        }
        catch (Exception e)
        {
            error = address + ": " + e.Message;
        }
        EngineHost.Post(() => Closed(tcp, error));
    }

    void Closed(TcpClient tcp, string error)
    {
        if (tcp != _tcp)
            return;
        bool failed = !Connected && !_closing;
        _tcp.Close();
        _tcp = null;
        _wire = null;
        Connected = Connecting = InsideLobby = false;
        LeftRoom();
        if (failed)
            Debug.LogWarning("Photon: cannot reach the relay " + error);
        Call(failed ? "OnFailedToConnectToPhoton" : "OnDisconnectedFromPhoton");
    }

    bool Send(JsonObject m)
    {
        _wire?.Send(m);
        return _wire != null;
    }

    void Call(string name, params object[] args)
    {
        Callback?.Invoke(name, args);
        if (_game)
            EngineHost.Broadcast(name, args);
    }

    #endregion

    #region Lobby and rooms

    public bool JoinLobby() => Send(new JsonObject { ["op"] = "lobby" });

    public bool CreateRoom(string roomName, RoomOptions options)
    {
        return Room == null && Send(new JsonObject
        {
            ["op"] = "create", ["name"] = roomName, ["max"] = options.MaxPlayers, ["open"] = options.IsOpen, ["visible"] = options.IsVisible,
            ["props"] = EncodeProps(options.CustomRoomProperties), ["lobbyKeys"] = Strings(options.CustomRoomPropertiesForLobby),
        });
    }

    public bool JoinRoom(string roomName) =>
        Room == null && Send(new JsonObject { ["op"] = "join", ["name"] = roomName });

    // Joins an open room with these lobby-visible properties (maxPlayers 0: any size), else
    // OnPhotonRandomJoinFailed.
    public bool JoinRandomRoom(Hashtable expectedProperties, byte maxPlayers) =>
        Room == null && Send(new JsonObject { ["op"] = "random", ["expect"] = EncodeProps(expectedProperties ?? new Hashtable()), ["max"] = maxPlayers });

    // The room is left at once; OnLeftRoom and OnConnectedToMaster follow.
    public bool LeaveRoom()
    {
        if (Room == null)
            return false;
        LeftRoom();
        return Send(new JsonObject { ["op"] = "leave" });
    }

    void LeftRoom()
    {
        Room = null;
        Player.ID = -1;
        // Leaving forgets the room's views but leaves their objects in the scene. PUN, with
        // autoCleanUpPlayerObjects on by default, destroys the objects instantiated in the room
        // when it is left.
        _views.Clear();
        _sent.Clear();
    }

    internal void SendPlayerProperties(Hashtable props) =>
        Send(new JsonObject { ["op"] = "pprops", ["nick"] = Player.NickName, ["props"] = EncodeProps(props ?? new Hashtable()) });

    public bool FindFriends(string[] userIds) =>
        Send(new JsonObject { ["op"] = "friends", ["ids"] = Strings(userIds) });

    #endregion

    #region Events, objects and views

    // Sent to the other players of the room.
    public bool RaiseEvent(byte eventCode, object content)
    {
        return Room != null && Send(new JsonObject { ["op"] = "ev", ["code"] = eventCode, ["data"] = Encode(content) });
    }

    public GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
    {
        int id = SendInstantiate(prefabName, position, rotation);
        return _game ? Make(prefabName, position, rotation, id, Player) : null;
    }

    // Tells the room of a new object and returns its view id, the same on every client.
    public int SendInstantiate(string prefabName, Vector3 position, Quaternion rotation)
    {
        // A view id is the actor number times 100000 plus a counter that only grows and is not
        // reset between rooms. PUN gives each actor 1000 view ids.
        int id = Player.ID * 100000 + ++_lastViewId;
        Send(new JsonObject { ["op"] = "inst", ["prefab"] = prefabName, ["view"] = id, ["pos"] = Encode(position), ["rot"] = Encode(rotation) });
        return id;
    }

    void SendView(int viewId, JsonNode data) =>
        Send(new JsonObject { ["op"] = "view", ["view"] = viewId, ["data"] = data });

    GameObject Make(string prefabName, Vector3 position, Quaternion rotation, int id, PhotonPlayer owner)
    {
        var go = (GameObject)Object.Instantiate(Resources.Load(prefabName), position, rotation);
        var view = go.GetComponent<PhotonView>();
        view.viewID = id;
        view.owner = owner;
        _views[id] = view;
        // The timestamp is this client's relay time when the object is made here. In PUN it is the
        // server time at which the instantiation was sent.
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(owner, Time, view), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    void SerializeViews()
    {
        _sendTimer += UnityEngine.Time.unscaledDeltaTime;
        if (Room == null || _sendTimer < 0.1f)
            return;
        _sendTimer = 0;
        foreach (var view in _views.Values.ToArray())
        {
            if (view == null)
            {
                _views.Remove(view.viewID);
                continue;
            }
            if (!view.isMine || !view.gameObject.activeInHierarchy || view.synchronization == ViewSynchronization.Off)
            {
                _sent.Remove(view.viewID);
                continue;
            }
            var stream = new PhotonStream(true, null);
            foreach (var o in view.Observed)
                o.OnPhotonSerializeView(stream, new PhotonMessageInfo(Player, Time, view));
            // UnreliableOnChange: values equal to the last ones sent are not sent again.
            var data = Encode(stream.Data.ToArray());
            string text = data.ToJsonString(), last;
            if (_sent.TryGetValue(view.viewID, out last) && last == text)
                continue;
            _sent[view.viewID] = text;
            SendView(view.viewID, data);
        }
    }

    #endregion

    #region Messages

    void Handle(TcpClient tcp, Wire wire, JsonObject m)
    {
        if (tcp != _tcp)
            return;
        _wire = wire;
        switch ((string)m["op"])
        {
            case "welcome":
                _clockOffset = (double)m["time"] - Clock.Elapsed.TotalSeconds;
                Connecting = false;
                Connected = true;
                Call("OnConnectedToMaster");
                break;
            case "lobby":
                InsideLobby = true;
                Call("OnJoinedLobby");
                break;
            case "rooms":
                RoomList = m["rooms"].AsArray().Select(r => new RoomInfo
                {
                    Name = (string)r["name"], PlayerCount = (int)r["count"], MaxPlayers = (byte)(int)r["max"],
                    IsOpen = (bool)r["open"], CustomProperties = DecodeProps(r["props"]),
                }).ToArray();
                Call("OnReceivedRoomListUpdate");
                break;
            case "joined":
                InsideLobby = false;
                Room = new Room
                {
                    Name = (string)m["name"], MaxPlayers = (byte)(int)m["max"], IsOpen = (bool)m["open"],
                    CustomProperties = DecodeProps(m["props"]), MasterClientId = (int)m["master"],
                };
                Player.ID = (int)m["actor"];
                foreach (var p in m["players"].AsArray())
                    AddPlayer(p);
                if ((bool)m["created"])
                    Call("OnCreatedRoom");
                Call("OnJoinedRoom");
                break;
            case "fail":
                // Failure callbacks get no arguments here. PUN passes them an object[] holding the
                // error code and message.
                Call((string)m["callback"]);
                break;
            case "left":
                Call("OnLeftRoom");
                Call("OnConnectedToMaster");
                break;
            case "friends":
                Friends = m["list"].AsArray().Select(f => new FriendInfo { Name = (string)f["id"], IsOnline = (bool)f["online"], Room = (string)f["room"] }).ToList();
                Call("OnUpdatedFriendList");
                break;
            default:
                // Messages of a room already left are dropped.
                if (Room != null)
                    HandleRoom((string)m["op"], m);
                break;
        }
    }

    void HandleRoom(string op, JsonObject m)
    {
        int senderId = (int?)m["sender"] ?? 0;
        PhotonPlayer sender;
        Room.Players.TryGetValue(senderId, out sender);
        switch (op)
        {
            case "enter":
                Call("OnPhotonPlayerConnected", AddPlayer(m["player"]));
                break;
            case "exit":
                var gone = Room.Players[(int)m["actor"]];
                // The leaving player's objects stay in the scene. PUN by default destroys the
                // objects a leaving player instantiated.
                Room.Players.Remove(gone.ID);
                Room.PlayerCount = Room.Players.Count;
                int master = Room.MasterClientId;
                Room.MasterClientId = (int)m["master"];
                Call("OnPhotonPlayerDisconnected", gone);
                if (Room != null && master != Room.MasterClientId)
                    Call("OnMasterClientSwitched", Room.Players[Room.MasterClientId]);
                break;
            case "pprops":
                sender.SetNickName((string)m["nick"]);
                var props = DecodeProps(m["props"]);
                Merge(sender.CustomProperties, props);
                Call("OnPhotonPlayerPropertiesChanged", (object)new object[] { sender, props });
                break;
            case "ev":
                OnEventCall?.Invoke((byte)(int)m["code"], Decode(m["data"]), senderId);
                break;
            case "inst":
                string prefab = (string)m["prefab"];
                int id = (int)m["view"];
                var position = (Vector3)Decode(m["pos"]);
                var rotation = (Quaternion)Decode(m["rot"]);
                if (_game)
                    Make(prefab, position, rotation, id, sender);
                else
                    Callback?.Invoke("Instantiate", new object[] { prefab, id, position, rotation, sender });
                break;
            case "view":
                id = (int)m["view"];
                var values = (object[])Decode(m["data"]);
                PhotonView view;
                if (!_game)
                    Callback?.Invoke("SerializeView", new object[] { id, values, sender });
                else if (_views.TryGetValue(id, out view) && view != null)
                {
                    var stream = new PhotonStream(false, values);
                    foreach (var o in view.Observed)
                        o.OnPhotonSerializeView(stream, new PhotonMessageInfo(sender, Time, view));
                }
                break;
        }
    }

    PhotonPlayer AddPlayer(JsonNode p)
    {
        int id = (int)p["actor"];
        var player = id == Player.ID ? Player : new PhotonPlayer(this, false) { ID = id, UserId = (string)p["user"] };
        if (!player.IsLocal)
        {
            player.SetNickName((string)p["nick"]);
            Merge(player.CustomProperties, DecodeProps(p["props"]));
        }
        Room.Players[id] = player;
        Room.PlayerCount = Room.Players.Count;
        return player;
    }

    #endregion

    #region Values

    // Each value travels as [tag, ...] so that its type survives; property tables as
    // {key: value} (keys become strings). A null property value removes the key.
    static readonly Type[] Types = { typeof(bool), typeof(int), typeof(float), typeof(double), typeof(string), typeof(object), typeof(Vector3), typeof(Quaternion), typeof(Color), typeof(Hashtable) };
    const string Tags = "bifdsovqch";

    internal static void Merge(Hashtable into, Hashtable props)
    {
        foreach (var kv in props)
            if (kv.Value == null)
                into.Remove(kv.Key);
            else
                into[kv.Key] = kv.Value;
    }

    static JsonArray Strings(string[] a) => new JsonArray(a.Select(x => (JsonNode)x).ToArray());

    static JsonObject EncodeProps(Hashtable h)
    {
        var o = new JsonObject();
        foreach (var kv in h)
            o[kv.Key.ToString()] = Encode(kv.Value);
        return o;
    }

    static Hashtable DecodeProps(JsonNode o)
    {
        var h = new Hashtable();
        foreach (var kv in o.AsObject())
            h[kv.Key] = Decode(kv.Value);
        return h;
    }

    static string Tag(Type t)
    {
        int i = Array.IndexOf(Types, t);
        if (i < 0)
            throw new NotSupportedException("Photon stand-in cannot send a " + t);
        return Tags[i].ToString();
    }

    /// <summary>
    /// Only the types listed in Types can be sent; any other, such as byte, short or long, throws
    /// NotSupportedException. PUN's serializer handles these types.
    /// </summary>
    static JsonNode Encode(object v)
    {
        switch (v)
        {
            case null: return null;
            case Array a:
                var array = new JsonArray("a", Tag(a.GetType().GetElementType()));
                foreach (var e in a)
                    array.Add(Encode(e));
                return array;
            case Hashtable h: return new JsonArray("h", EncodeProps(h));
            case Vector3 p: return new JsonArray("v", p.x, p.y, p.z);
            case Quaternion q: return new JsonArray("q", q.x, q.y, q.z, q.w);
            case Color c: return new JsonArray("c", c.r, c.g, c.b, c.a);
            case bool b: return new JsonArray("b", b);
            case int i: return new JsonArray("i", i);
            case float f: return new JsonArray("f", f);
            case double d: return new JsonArray("d", d);
            case string s: return new JsonArray("s", s);
        }
        throw new NotSupportedException("Photon stand-in cannot send a " + v.GetType());
    }

    static object Decode(JsonNode n)
    {
        if (n == null)
            return null;
        var a = n.AsArray();
        Func<int, float> f = i => (float)a[i];
        switch ((string)a[0])
        {
            case "a":
                var array = Array.CreateInstance(Types[Tags.IndexOf((string)a[1])], a.Count - 2);
                for (int i = 2; i < a.Count; i++)
                    array.SetValue(Decode(a[i]), i - 2);
                return array;
            case "h": return DecodeProps(a[1]);
            case "v": return new Vector3(f(1), f(2), f(3));
            case "q": return new Quaternion(f(1), f(2), f(3), f(4));
            case "c": return new Color(f(1), f(2), f(3), f(4));
            case "b": return (bool)a[1];
            case "i": return (int)a[1];
            case "f": return (float)a[1];
            case "d": return (double)a[1];
            default: return (string)a[1];
        }
    }

    #endregion
}
