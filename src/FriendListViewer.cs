/*
 * Builds one panel per PlayFab friend and, while Photon is connected, polls Photon once a second
 * to mark which friends are online. PlayFab IDs double as Photon friend names, so one ID list
 * drives both lookups. Panels, IDs, the polling coroutine and the event subscriptions exist only
 * while the object is enabled, and are torn down on disable.
 */
using UnityEngine;
using System.Collections;
using PlayFab.ClientModels;
using System.Collections.Generic;

public class FriendListViewer : MonoBehaviour
{
  public FriendPanel friendPrefab;
  public RectTransform contentPanel;
  public GameObject loadingText;

  private List<FriendPanel> friendInstances = new List<FriendPanel>();
  private List<string> photonIDs = new List<string>();

  void OnEnable()
  {
    ShowFriends();

    // If Photon is not connected yet, polling waits for the connected event instead.
    if(PhotonManager.Instance != null){
      if(PhotonNetwork.connected){
        StartCoroutine(RefreshOnlineStatusCr());
        PhotonManager.Instance.onUpdatedFriendsList += Photon_onUpdatedFriendsList;
      }else{
        PhotonManager.Instance.onProgressConnected += Photon_OnConnected;
      }
    }
  }

  void Photon_OnConnected()
  {
    StartCoroutine(RefreshOnlineStatusCr());
    PhotonManager.Instance.onUpdatedFriendsList += Photon_onUpdatedFriendsList;
  }

  void OnDisable()
  {
    // Destroying the panels and clearing both lists lets the next enable rebuild from the current
    // friend list.
    foreach(var i in friendInstances){
      Destroy(i.gameObject);
    }

    friendInstances.Clear();
    photonIDs.Clear();
    StopAllCoroutines();

    if(PhotonManager.Instance != null){
      PhotonManager.Instance.onUpdatedFriendsList -= Photon_onUpdatedFriendsList;
      PhotonManager.Instance.onProgressConnected -= Photon_OnConnected;
    }
  }

	public void ShowFriends ()
  {
    loadingText.SetActive(false);
    // The prefab is switched on only while cloning, so the copies start active.
    friendPrefab.gameObject.SetActive(true);

    foreach(var friend in PlayFabManager.Instance.friends){
      // Existing panels are reused by ID, so calling this again updates panels rather than
      // duplicating them.
      var instance = GetPanelFromID(friend.FriendPlayFabId);
      if(instance == null){
        instance = Instantiate(friendPrefab);
        instance.transform.SetParent(contentPanel);
        instance.transform.localScale = Vector3.one;

        photonIDs.Add(friend.FriendPlayFabId);
        friendInstances.Add(instance);
      }

      instance.Setup(
        friend.TitleDisplayName,
        friend.FriendPlayFabId,
        friend.Tags.Contains("Accepted") || friend.Tags.Contains("NewAccepted"));
    }

    friendPrefab.gameObject.SetActive(false);
  }

  private FriendPanel GetPanelFromID(string id)
  {
    foreach(var i in friendInstances){
      if(i.PhotonID == id)
        return i;
    }

    return null;
  }

  IEnumerator RefreshOnlineStatusCr()
  {
    while(true){
      if(photonIDs.Count > 0){
        PhotonNetwork.FindFriends(photonIDs.ToArray());
      }

      yield return new WaitForSeconds(1.0f);
    }
  }

  void Photon_onUpdatedFriendsList()
  {
    // Online states are applied only when both lists have equal length; otherwise nothing is
    // updated.
    if(PhotonNetwork.Friends == null || PhotonNetwork.Friends.Count != friendInstances.Count){
      Debug.LogError("Something went wrong. Photon Friends count is different than PlayFab friend count!");
      return;
    }

    foreach(var fr in PhotonNetwork.Friends){
      foreach(var i in friendInstances){
        if(i.PhotonID == fr.Name){
          // A friend who is in a room is shown as not online.
          i.SetOnline(fr.IsOnline && !fr.IsInRoom);
        }
      }
    }
  }
}
