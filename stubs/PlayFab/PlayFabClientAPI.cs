// Stand-in for the PlayFab client SDK (PlayFabClientAPI, PlayFabError): the calls run against one JSON
// store file shared by every process on the machine (env PLAYFAB_STORE, default
// Application.persistentDataPath/../playfab-store.json), read and written under an exclusive file lock.
// Results and errors reach the game on the main thread at the start of the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// Only six codes exist here, numbered from 0. The SDK's enum holds many more, each with its
    /// own fixed service number, so the integer values of these codes differ from the SDK's.
    /// </summary>
    public enum PlayFabErrorCode { ServiceUnavailable, NotAuthenticated, InvalidParams, AccountNotFound, NameNotAvailable, UsersAlreadyFriends }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        /// <summary>
        /// Gives the code name followed by the message, whereas the SDK builds its report from the
        /// API endpoint, the message and any error details.
        /// </summary>
        public string GenerateErrorReport() => Error + ": " + ErrorMessage;
    }

    public static class PlayFabClientAPI
    {
        class Player
        {
            public string CustomId, DisplayName;
            public List<string> Friends = new List<string>();
            public Dictionary<string, int> Stats = new Dictionary<string, int>();
            public Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        class Store { public Dictionary<string, Player> Players = new Dictionary<string, Player>(); }

        class Failure : Exception { public PlayFabError Error; }

        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        static string _me; // PlayFabId of the logged-in player

        public static string StorePath => Path.GetFullPath(Environment.GetEnvironmentVariable("PLAYFAB_STORE")
            ?? Path.Combine(Application.persistentDataPath, "..", "playfab-store.json"));

        #region Calls

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, false, s =>
            {
                if (string.IsNullOrEmpty(request.CustomId)) throw Fail(PlayFabErrorCode.InvalidParams, "CustomId is required");
                var r = new LoginResult { PlayFabId = s.Players.FirstOrDefault(p => p.Value.CustomId == request.CustomId).Key };
                if (r.PlayFabId == null)
                {
                    if (!request.CreateAccount) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                    r.PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
                    s.Players[r.PlayFabId] = new Player { CustomId = request.CustomId };
                    r.NewlyCreated = true;
                }
                _me = r.PlayFabId;
                return r;
            });

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, true, s =>
            {
                var name = request.DisplayName ?? "";
                if (name.Length < 3 || name.Length > 25) throw Fail(PlayFabErrorCode.InvalidParams, "The display name must be 3 to 25 characters long");
                var owner = ByName(s, name);
                if (owner != null && owner != _me) throw Fail(PlayFabErrorCode.NameNotAvailable, "Name not available");
                Me(s).DisplayName = name;
                return new UpdateUserTitleDisplayNameResult { DisplayName = name };
            });

        public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, true, s =>
            {
                var id = request.PlayFabId ?? _me;
                return new GetPlayerProfileResult { PlayerProfile = new PlayerProfileModel { PlayFabId = id, DisplayName = Get(s, id).DisplayName } };
            });

        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, true, s =>
            {
                var id = ByName(s, request.FriendTitleDisplayName) ?? throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                if (id == _me) throw Fail(PlayFabErrorCode.InvalidParams, "Cannot add yourself as a friend");
                var me = Me(s);
                if (me.Friends.Contains(id)) throw Fail(PlayFabErrorCode.UsersAlreadyFriends, "Users are already friends");
                me.Friends.Add(id);
                return new AddFriendResult { Created = true };
            });

        // Friendship is one-way; an entry is tagged "Accepted" when the friend has added the player too.
        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, true, s => new GetFriendsListResult
            {
                Friends = Me(s).Friends.Select(id => new FriendInfo
                {
                    FriendPlayFabId = id,
                    TitleDisplayName = s.Players[id].DisplayName,
                    Tags = new List<string> { s.Players[id].Friends.Contains(_me) ? "Accepted" : "Requested" }
                }).ToList()
            });

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, true, s =>
            {
                // Each value simply replaces the stored one. The service instead applies the
                // statistic's aggregation method (last, minimum, maximum or sum), and by default
                // it refuses client-side statistic updates unless the title allows them.
                foreach (var u in request.Statistics) Me(s).Stats[u.StatisticName] = u.Value;
                return new UpdatePlayerStatisticsResult();
            });

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, true, s =>
            {
                var data = Me(s).Data;
                if (request.Data != null) foreach (var kv in request.Data) data[kv.Key] = kv.Value;
                if (request.KeysToRemove != null) foreach (var k in request.KeysToRemove) data.Remove(k);
                return new UpdateUserDataResult();
            });

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, true, s => new GetUserDataResult
            {
                Data = Get(s, request.PlayFabId ?? _me).Data.Where(kv => request.Keys == null || request.Keys.Contains(kv.Key))
                    .ToDictionary(kv => kv.Key, kv => new UserDataRecord { Value = kv.Value })
            });

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, true, s =>
            {
                var board = Ranking(s, request.StatisticName, null);
                var start = Math.Min(Math.Max(request.StartPosition, 0), board.Count);
                // There is no upper cap on the count here, while the service defaults
                // MaxResultsCount to 10 and allows at most 100.
                return new GetLeaderboardResult { Leaderboard = board.GetRange(start, Math.Min(request.MaxResultsCount ?? 10, board.Count - start)) };
            });

        // The window of MaxResultsCount rows is centred on the player, shifted to stay inside the board.
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> ok, Action<PlayFabError> fail) =>
            Call(ok, fail, true, s =>
            {
                var id = request.PlayFabId ?? _me;
                Get(s, id);
                var board = Ranking(s, request.StatisticName, id);
                int max = request.MaxResultsCount ?? 10;
                int start = Math.Max(0, Math.Min(board.FindIndex(e => e.PlayFabId == id) - max / 2, board.Count - max));
                return new GetLeaderboardAroundPlayerResult { Leaderboard = board.GetRange(start, Math.Min(max, board.Count - start)) };
            });

        #endregion

        #region Store

        // Players holding the statistic (and the one asked about, at 0 if not), highest value first; ties by id.
        static List<PlayerLeaderboardEntry> Ranking(Store s, string stat, string include)
        {
            if (string.IsNullOrEmpty(stat)) throw Fail(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            var board = s.Players.Where(p => p.Value.Stats.ContainsKey(stat) || p.Key == include)
                .Select(p => new PlayerLeaderboardEntry { PlayFabId = p.Key, DisplayName = p.Value.DisplayName, StatValue = p.Value.Stats.GetValueOrDefault(stat) })
                .OrderByDescending(e => e.StatValue).ThenBy(e => e.PlayFabId, StringComparer.Ordinal).ToList();
            for (int i = 0; i < board.Count; i++) board[i].Position = i;
            return board;
        }

        static string ByName(Store s, string name) => string.IsNullOrEmpty(name) ? null
            : s.Players.FirstOrDefault(p => string.Equals(p.Value.DisplayName, name, StringComparison.OrdinalIgnoreCase)).Key;

        static Player Me(Store s) => Get(s, _me);

        static Player Get(Store s, string id) => s.Players.TryGetValue(id, out var p) ? p : throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");

        static Failure Fail(PlayFabErrorCode code, string message) => new Failure { Error = new PlayFabError { Error = code, ErrorMessage = message } };

        // Runs the work on the store now; the answer is posted to the next frame.
        static void Call<T>(Action<T> ok, Action<PlayFabError> fail, bool needsLogin, Func<Store, T> work)
        {
            object answer;
            try
            {
                // Calling before login ends in a NotAuthenticated error passed to the fail
                // callback on the next frame here; the SDK instead throws a PlayFabException at
                // once from the call itself.
                if (needsLogin && _me == null) throw Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                answer = Locked(work);
            }
            catch (Failure f) { answer = f.Error; }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { answer = new PlayFabError { Error = PlayFabErrorCode.ServiceUnavailable, ErrorMessage = e.Message }; }
            EngineHost.Post(() =>
            {
                if (answer is PlayFabError e) fail?.Invoke(e);
                else ok?.Invoke((T)answer);
            });
        }

        // Read-modify-write under FileShare.None; other processes retry for up to 5 s. Unchanged stores are not rewritten.
        static T Locked<T>(Func<Store, T> work)
        {
            var path = StorePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            for (int attempt = 0; ; attempt++)
            {
                FileStream fs;
                try { fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (attempt < 500) { Thread.Sleep(10); continue; }
                using (fs)
                {
                    var before = new byte[fs.Length];
                    fs.ReadExactly(before);
                    var store = before.Length == 0 ? new Store() : JsonSerializer.Deserialize<Store>(before, Json);
                    var result = work(store);
                    var after = JsonSerializer.SerializeToUtf8Bytes(store, Json);
                    if (!after.AsSpan().SequenceEqual(before))
                    {
                        fs.Position = 0;
                        fs.SetLength(0);
                        fs.Write(after);
                    }
                    return result;
                }
            }
        }

        #endregion
    }
}
