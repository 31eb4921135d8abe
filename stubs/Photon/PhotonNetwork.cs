// Stand-in for the Photon PUN classic client: PhotonNetwork (static, over the game's PhotonClient)
// and the small types of its API.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    // The game's connection: its callbacks reach the MonoBehaviours.
    public static readonly PhotonClient Client = new PhotonClient(true);

    public static event EventCallback OnEventCall
    {
        add { Client.OnEventCall += value; }
        remove { Client.OnEventCall -= value; }
    }

    public static bool connected => Client.Connected;
    public static bool connecting => Client.Connecting;
    public static bool insideLobby => Client.InsideLobby;
    public static bool inRoom => Client.Room != null;
    public static Room room => Client.Room;
    public static PhotonPlayer player => Client.Player;
    public static PhotonPlayer[] otherPlayers => Client.OtherPlayers;
    public static bool isMasterClient => Client.Player.IsMasterClient;
    public static double time => Client.Time;
    public static List<FriendInfo> Friends => Client.Friends;
    public static string playerName { get { return Client.Player.NickName; } set { Client.Player.NickName = value; } }

    public static AuthenticationValues AuthValues
    {
        // The getter builds a new object on each call and never returns null, so changing its
        // fields keeps nothing. The setter throws on null. PUN returns the object it was given,
        // which is null until one is set.
        get { return new AuthenticationValues(Client.UserId); }
        set { Client.UserId = value.UserId; }
    }

    // "Best" is the region set here; none means the stand-in's best one (eu).
    public static bool OverrideBestCloudServer(CloudRegionCode region) { Client.Region = region; return true; }
    public static bool ConnectToBestCloudServer(string gameVersion) => Client.Connect(gameVersion);
    public static void Disconnect() { Client.Disconnect(); }
    public static bool JoinLobby() => Client.JoinLobby();
    public static RoomInfo[] GetRoomList() => Client.RoomList;
    public static bool CreateRoom(string roomName, RoomOptions roomOptions) => Client.CreateRoom(roomName, roomOptions);
    public static bool JoinRoom(string roomName) => Client.JoinRoom(roomName);
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers) => Client.JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers);
    public static bool LeaveRoom() => Client.LeaveRoom();
    public static bool FindFriends(string[] friendsToFind) => Client.FindFriends(friendsToFind);

    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        // sendReliable and options are ignored, and the event always goes to the room's other
        // players only. PUN takes reliability and the receivers, caching and interest group from
        // its arguments.
        return Client.RaiseEvent(eventCode, eventContent);
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        // group is ignored. Outside a room the object is still made locally, whereas PUN logs an
        // error and returns null.
        return Client.Instantiate(prefabName, position, rotation);
    }
}

public enum CloudRegionCode { eu, us, none }

public enum ViewSynchronization { Off, UnreliableOnChange }

public class AuthenticationValues
{
    public string UserId;

    public AuthenticationValues(string userId) { UserId = userId; }
}

public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();

    public byte SequenceChannel;
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public Hashtable CustomRoomProperties = new Hashtable();
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class RoomInfo
{
    public string Name { get; internal set; }
    public int PlayerCount { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public bool IsOpen { get; internal set; }
    // In the lobby's list only the lobby-visible properties.
    public Hashtable CustomProperties { get; internal set; }
}

public class Room : RoomInfo
{
    internal readonly SortedDictionary<int, PhotonPlayer> Players = new SortedDictionary<int, PhotonPlayer>();
    internal int MasterClientId;
}

public class PhotonPlayer
{
    readonly PhotonClient _client;
    string _nickName = "";

    internal PhotonPlayer(PhotonClient client, bool isLocal)
    {
        _client = client;
        IsLocal = isLocal;
        CustomProperties = new Hashtable();
    }

    // The actor number in the room (-1 outside).
    public int ID { get; internal set; }
    public bool IsLocal { get; private set; }
    public string UserId { get; internal set; }
    public Hashtable CustomProperties { get; private set; }
    public bool IsMasterClient => _client.Room != null && _client.Room.MasterClientId == ID;

    public string NickName
    {
        get { return _nickName; }
        set { _nickName = value ?? ""; if (IsLocal) _client.SendPlayerProperties(null); }
    }

    internal void SetNickName(string nickName) { _nickName = nickName ?? ""; }

    // Only the local player's properties are set through here.
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        PhotonClient.Merge(CustomProperties, propertiesToSet);
        _client.SendPlayerProperties(propertiesToSet);
    }
}

public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
    public bool IsInRoom => !string.IsNullOrEmpty(Room);
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public struct PhotonMessageInfo
{
    public PhotonPlayer sender;
    public double timestamp;
    public PhotonView photonView;

    internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender;
        this.timestamp = timestamp;
        photonView = view;
    }
}

public class PhotonStream
{
    internal readonly List<object> Data;
    int _next;

    internal PhotonStream(bool write, object[] data)
    {
        isWriting = write;
        Data = data == null ? new List<object>() : data.ToList();
    }

    public bool isWriting { get; private set; }

    public void SendNext(object obj) { Data.Add(obj); }

    // Null past the end of what the owner wrote.
    public object ReceiveNext() => _next < Data.Count ? Data[_next++] : null;
}
