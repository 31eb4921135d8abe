/*
 * Shows the Points leaderboard either from the top or around the current player, switched by UI
 * toggles. After login it requests both views at once and draws only when both have arrived,
 * reusing a fixed pool of 100 rows. In the around-player view it scrolls so the player's row sits
 * near the middle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.UI;

public class LeaderboardUI : MonoBehaviour
{
  public enum LeaderboardType
  {
    Global,
    Player
  }

  public LeaderboardEntry entryPrefab;
  public GameObject loading;
  public RectTransform contentPanel;
  public Toggle global;
  public ScrollRect scrollRect;
  public RectTransform viewoport;

  private List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
  private LeaderboardType leaderboardType = LeaderboardType.Global;
  private bool fetchedGlobal = false;
  private bool fetchedPlayer = false;

  public Color otherPlayersColor = Color.white;
  public Color playerColor = new Color(89f / 255f, 46f / 255f, 0f);

  private List<PlayerLeaderboardEntry> globalLeaderboard;
  private List<PlayerLeaderboardEntry> playerLeaderboard;

  void OnEnable()
  {
    loading.SetActive(true);
    entryPrefab.gameObject.SetActive(false);
    global.isOn = true;
    leaderboardType = LeaderboardType.Global;
    fetchedGlobal = false;
    fetchedPlayer = false;

    StartCoroutine(WaitUntilLoggdInAndGetDataCr());
  }

  void OnDisable()
  {
    foreach(var i in entries){
      Destroy(i.gameObject);
    }

    entries.Clear();
  }

  IEnumerator WaitUntilLoggdInAndGetDataCr()
  {
    // Polls every frame until the manager reports a login.
    while(PlayFabManager.Instance.IsLoggedIn == false){
      yield return null;
    }

    PlayFabClientAPI.GetLeaderboard(new GetLeaderboardRequest()
    {
      StatisticName = "Points",
      MaxResultsCount = 100
    }, (GetLeaderboardResult result) => {
      globalLeaderboard = result.Leaderboard;

      fetchedGlobal = true;
      // Either callback may finish first, so each one checks both flags and the later one draws.
      if(fetchedGlobal && fetchedPlayer){
        Show();
      }
    }, (PlayFabError error) => {
      Debug.LogError("PLAYFAB Error:" + error.GenerateErrorReport());
    });

    PlayFabClientAPI.GetLeaderboardAroundPlayer(new GetLeaderboardAroundPlayerRequest()
    {
      StatisticName = "Points",
      MaxResultsCount = 100
    }, (GetLeaderboardAroundPlayerResult result) => {
      playerLeaderboard = result.Leaderboard;

      fetchedPlayer = true;
      if(fetchedGlobal && fetchedPlayer){
        Show();
      }
    }, (PlayFabError error) => {
      Debug.LogError("PLAYFAB Error:" + error.GenerateErrorReport());
    });
  }

  public void ShowGlobal(bool value)
  {
    // Toggles also report being switched off; only the toggle being turned on redraws.
    if(value == false) return;

    leaderboardType = LeaderboardType.Global;
    Show();
  }

  public void ShowAroundPlayer(bool value)
  {
    if(value == false) return;
    
    leaderboardType = LeaderboardType.Player;
    Show();
  }

  private void Show()
  {
    // A toggle can fire before both requests finish; drawing is then left to the fetch callbacks.
    if((fetchedGlobal == false || fetchedPlayer == false))
      return;

    loading.SetActive(false);

    // The row pool matches the 100-result cap of both requests, so indexing rows by leaderboard
    // index stays in range.
    if(entries.Count == 0){
      entryPrefab.gameObject.SetActive(true);
      for(int i = 0; i < 100; i++){
        var entry = Instantiate(entryPrefab);
        entry.transform.SetParent(contentPanel);
        entry.transform.localScale = Vector3.one;
        entries.Add(entry);
      }

      entryPrefab.gameObject.SetActive(false);
    }

    var leaderboard = new List<PlayerLeaderboardEntry>();
    if(leaderboardType == LeaderboardType.Global){
      leaderboard = globalLeaderboard;
    }
    if(leaderboardType == LeaderboardType.Player){
      leaderboard = playerLeaderboard;
    }

    int playerIndex = -1;
    for(int i = 0; i < leaderboard.Count; i++){
      var entry = entries[i];
      var data = leaderboard[i];

      // Numbering is the board position plus one, so the around-player view shows real ranks.
      entry.nameText.text = (data.Position+1) + ". " + data.DisplayName;
      entry.scoreText.text = data.StatValue.ToString();
      entries[i].gameObject.SetActive(true);

      if(data.PlayFabId == PlayFabManager.Instance.PlayFabID){
        entry.nameText.color = playerColor;
        entry.scoreText.color = playerColor;
        // Remembers the player's row for the scroll step below; it stays -1 if the player is not
        // listed.
        playerIndex = i;
      }else{
        entry.nameText.color = otherPlayersColor;
        entry.scoreText.color = otherPlayersColor;
      }
    }

    for(int i = leaderboard.Count; i < entries.Count; i++){
      entries[i].gameObject.SetActive(false);
    }

    if(leaderboardType == LeaderboardType.Global){
      scrollRect.verticalNormalizedPosition = 1f;
    }

    if(leaderboardType == LeaderboardType.Player){
      // Fractional count of rows that fit in the viewport; for example, a viewport 400 high with
      // rows 40 high gives 10.
      float rowVisibleCount = viewoport.rect.height / entryPrefab.rectTransform.rect.height;
      // Number of rows to scroll so the player's row is centred, clamped at zero.
      float rowOffset = Mathf.Max((playerIndex - rowVisibleCount / 2f) + 0.5f, 0f);

      // All rows fit, so no scrolling is possible and the view stays at the top.
      if(leaderboard.Count - rowVisibleCount <= 0){
        scrollRect.verticalNormalizedPosition = 1f;
      }else if(leaderboard.Count - rowVisibleCount < 1f){
        if(playerIndex < Mathf.Floor(leaderboard.Count / 2f)){ //Player is near the top 50%
          scrollRect.verticalNormalizedPosition = 1f;
        }else if(playerIndex >= Mathf.Ceil(leaderboard.Count / 2f)){ //Player is near the bottom 50%
          scrollRect.verticalNormalizedPosition = 0f;
        }else{
          scrollRect.verticalNormalizedPosition = 0.5f;
        }
      }else{
        // The normalized position is 1 at the top. For example, with 30 rows, 10 visible and the
        // player at index 15, the offset is 10.5, so the position is 1 - 10.5/20 = 0.475.
        scrollRect.verticalNormalizedPosition = 1f - (rowOffset / (leaderboard.Count - rowVisibleCount));
      }
    }
  }
}
