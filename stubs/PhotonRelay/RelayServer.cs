// Stand-in for the Photon cloud servers: a relay on loopback that keeps the lobby, the rooms, their
// players and properties and the master client, relays events, instantiations and view updates,
// and answers friend look-ups. Property values stay opaque (the clients' encoding).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

public class RelayServer
{
    class Peer
    {
        public Wire Wire;
        public string User, Nick, Lobby;
        public bool InLobby;
        public Room Room;
        public int Actor;
        public JsonObject Props = new JsonObject();
    }

    class Room
    {
        public string Name, Lobby;
        public int Max, Master, NextActor = 1;
        public bool Open, Visible;
        public JsonObject Props;
        public string[] LobbyKeys;
        public List<Peer> Players = new List<Peer>();
    }

    readonly object _lock = new object();
    readonly List<Peer> _peers = new List<Peer>();
    readonly Dictionary<string, Room> _rooms = new Dictionary<string, Room>();
    readonly Stopwatch _clock = Stopwatch.StartNew();
    TcpListener _listener;

    // The port listened on (Start(0) picks a free one).
    public int Port { get; private set; }

    public void Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        _listener.Stop();
        lock (_lock)
            foreach (var p in _peers)
                p.Wire.Close();
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                var tcp = _listener.AcceptTcpClient();
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { }
    }

    void Serve(TcpClient tcp)
    {
        var p = new Peer { Wire = new Wire(tcp) };
        lock (_lock) _peers.Add(p);
        try
        {
            for (JsonObject m; (m = p.Wire.Read()) != null;)
                lock (_lock) Handle(p, m);
        }
        catch (Exception) { }
        // A dropped connection leaves its room like a leave.
        lock (_lock)
        {
            _peers.Remove(p);
            Leave(p);
        }
        p.Wire.Close();
    }

    void Handle(Peer p, JsonObject m)
    {
        Room r;
        switch ((string)m["op"])
        {
            case "hello":
                p.User = (string)m["user"];
                p.Nick = (string)m["nick"];
                p.Lobby = (string)m["lobby"];
                p.Props = m["props"].AsObject().DeepClone().AsObject();
                var welcome = Wire.Op("welcome");
                welcome["time"] = _clock.Elapsed.TotalSeconds;
                p.Wire.Send(welcome);
                break;
            case "lobby":
                p.InLobby = true;
                p.Wire.Send(Wire.Op("lobby"));
                p.Wire.Send(RoomList(p.Lobby));
                break;
            case "create":
                string name = (string)m["name"] ?? Guid.NewGuid().ToString("N");
                if (_rooms.ContainsKey(name))
                {
                    Fail(p, "OnPhotonCreateRoomFailed");
                    break;
                }
                r = _rooms[name] = new Room
                {
                    Name = name, Lobby = p.Lobby, Max = (int)m["max"], Open = (bool)m["open"], Visible = (bool)m["visible"],
                    Props = m["props"].DeepClone().AsObject(),
                    LobbyKeys = m["lobbyKeys"].AsArray().Select(k => (string)k).ToArray(),
                };
                Enter(p, r, true);
                break;
            case "join":
                if (_rooms.TryGetValue((string)m["name"], out r) && r.Lobby == p.Lobby && CanJoin(r))
                    Enter(p, r, false);
                else
                    Fail(p, "OnPhotonJoinRoomFailed");
                break;
            case "random":
                int max = (int)m["max"];
                var expect = m["expect"].AsObject();
                r = _rooms.Values.FirstOrDefault(x => x.Lobby == p.Lobby && x.Visible && CanJoin(x) && (max == 0 || x.Max == max)
                    && expect.All(kv => JsonNode.DeepEquals(LobbyProps(x)[kv.Key], kv.Value)));
                if (r != null)
                    Enter(p, r, false);
                else
                    Fail(p, "OnPhotonRandomJoinFailed");
                break;
            case "leave":
                Leave(p);
                p.Wire.Send(Wire.Op("left"));
                break;
            case "pprops":
                if (m["nick"] != null)
                    p.Nick = (string)m["nick"];
                Merge(p.Props, m["props"]);
                if (p.Room != null)
                    Relay(p, m, p.Room.Players.Where(x => x != p));
                break;
            case "ev":
            // Instantiations reach only the players in the room at that moment. Photon keeps them
            // in the room's cache so that players who join later receive them too.
            case "inst":
            case "view":
                if (p.Room != null)
                    Relay(p, m, p.Room.Players.Where(x => x != p));
                break;
            case "friends":
                var list = new JsonArray();
                foreach (var id in m["ids"].AsArray().Select(x => (string)x))
                {
                    var f = _peers.FirstOrDefault(x => x.User == id && x.Lobby == p.Lobby);
                    list.Add(new JsonObject { ["id"] = id, ["online"] = f != null, ["room"] = f?.Room?.Name });
                }
                var answer = Wire.Op("friends");
                answer["list"] = list;
                p.Wire.Send(answer);
                break;
        }
    }

    static bool CanJoin(Room r) => r.Open && (r.Max == 0 || r.Players.Count < r.Max);

    static void Fail(Peer p, string callback)
    {
        var m = Wire.Op("fail");
        m["callback"] = callback;
        p.Wire.Send(m);
    }

    static void Relay(Peer from, JsonObject m, IEnumerable<Peer> to)
    {
        m["sender"] = from.Actor;
        foreach (var x in to)
            x.Wire.Send(m);
    }

    static void Merge(JsonObject into, JsonNode props)
    {
        // A null value removes the key.
        foreach (var kv in props.AsObject())
            if (kv.Value == null)
                into.Remove(kv.Key);
            else
                into[kv.Key] = kv.Value.DeepClone();
    }

    static JsonObject PlayerState(Peer p) =>
        new JsonObject { ["actor"] = p.Actor, ["nick"] = p.Nick, ["user"] = p.User, ["props"] = p.Props.DeepClone() };

    static JsonObject LobbyProps(Room r)
    {
        var o = new JsonObject();
        foreach (var k in r.LobbyKeys)
            if (r.Props[k] != null)
                o[k] = r.Props[k].DeepClone();
        return o;
    }

    void Enter(Peer p, Room r, bool created)
    {
        Leave(p);
        p.InLobby = false;
        p.Room = r;
        p.Actor = r.NextActor++;
        if (r.Players.Count == 0)
            r.Master = p.Actor;
        var entered = Wire.Op("enter");
        entered["player"] = PlayerState(p);
        foreach (var x in r.Players)
            x.Wire.Send(entered);
        r.Players.Add(p);

        var joined = Wire.Op("joined");
        joined["created"] = created;
        joined["actor"] = p.Actor;
        joined["name"] = r.Name;
        joined["max"] = r.Max;
        joined["open"] = r.Open;
        joined["props"] = r.Props.DeepClone();
        joined["master"] = r.Master;
        joined["players"] = new JsonArray(r.Players.Select(x => (JsonNode)PlayerState(x)).ToArray());
        p.Wire.Send(joined);
        LobbyChanged();
    }

    void Leave(Peer p)
    {
        var r = p.Room;
        if (r == null)
            return;
        p.Room = null;
        r.Players.Remove(p);
        if (r.Players.Count == 0)
            _rooms.Remove(r.Name);
        else
        {
            // The oldest player left becomes the master client.
            if (r.Master == p.Actor)
                r.Master = r.Players[0].Actor;
            var m = Wire.Op("exit");
            m["actor"] = p.Actor;
            m["master"] = r.Master;
            foreach (var x in r.Players)
                x.Wire.Send(m);
        }
        LobbyChanged();
    }

    JsonObject RoomList(string lobby)
    {
        var list = new JsonArray();
        foreach (var r in _rooms.Values.Where(x => x.Lobby == lobby && x.Visible))
            list.Add(new JsonObject { ["name"] = r.Name, ["count"] = r.Players.Count, ["max"] = r.Max, ["open"] = r.Open, ["props"] = LobbyProps(r) });
        var m = Wire.Op("rooms");
        m["rooms"] = list;
        return m;
    }

    void LobbyChanged()
    {
        // Every change sends the whole room list to every peer in the lobby at once. Photon sends
        // lobbies updates that hold only the rooms that changed.
        foreach (var p in _peers.Where(x => x.InLobby))
            p.Wire.Send(RoomList(p.Lobby));
    }
}
