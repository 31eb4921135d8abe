// Stand-in for the PlayFab client SDK: the request and result classes of the client calls the game makes.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    /// <summary>
    /// The SDK's request has more fields, among them CustomTags and InfoRequestParameters; only the
    /// two that the stubbed login reads are kept.
    /// </summary>
    public class LoginWithCustomIDRequest { public string CustomId; public bool CreateAccount; }
    public class LoginResult { public string PlayFabId; public bool NewlyCreated; }

    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }

    public class GetPlayerProfileRequest { public string PlayFabId; }
    public class GetPlayerProfileResult { public PlayerProfileModel PlayerProfile; }
    public class PlayerProfileModel { public string PlayFabId; public string DisplayName; }

    public class AddFriendRequest { public string FriendTitleDisplayName; }
    public class AddFriendResult { public bool Created; }

    public class GetFriendsListRequest { }
    public class GetFriendsListResult { public List<FriendInfo> Friends; }
    public class FriendInfo { public string FriendPlayFabId; public string TitleDisplayName; public List<string> Tags; }

    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }

    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public List<string> KeysToRemove; }
    public class UpdateUserDataResult { }
    public class GetUserDataRequest { public string PlayFabId; public List<string> Keys; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UserDataRecord { public string Value; }

    public class GetLeaderboardRequest { public string StatisticName; public int StartPosition; public int? MaxResultsCount; }
    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerRequest { public string StatisticName; public string PlayFabId; public int? MaxResultsCount; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class PlayerLeaderboardEntry { public string PlayFabId; public string DisplayName; public int StatValue; public int Position; }
}
