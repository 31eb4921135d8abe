/*
 * Takes a nickname from an input field and sends a friend request through the shared PlayFab
 * manager. On success it switches to the friend list, and on failure it shows an error.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;
using PlayFab;

public class FriendFinder : MonoBehaviour
{
  public InputField inputField; 
  public Text errorMessage;
  public Button okButton;
  public FriendListViewer viewer;

  /// <summary>
  /// Each time the panel opens, it clears the previous entry and hides any old error.
  /// </summary>
  public void OnEnable()
  {
    inputField.text = string.Empty;
    errorMessage.gameObject.SetActive(false);
  }

  public void OnNicknameEntered(){
    // Names shorter than three characters are rejected here, without sending any request.
    if(inputField.text.Length < 3){
      errorMessage.gameObject.SetActive(true);
      errorMessage.text = "名字太短";
      return;
    }

    // Hiding the button blocks repeat sends until a result arrives.
    okButton.gameObject.SetActive(false);
    errorMessage.gameObject.SetActive(false);
    PlayFabManager.Instance.onFriendRequestSuccessful += Instance_onFriendRequestSuccessful;
    PlayFabManager.Instance.onFriendRequestFail += Instance_onFriendRequestFail;
    PlayFabManager.Instance.SendFriendRequest(inputField.text);
  }

  void Instance_onFriendRequestFail()
  {
    errorMessage.gameObject.SetActive(true);
    okButton.gameObject.SetActive(true);
    errorMessage.text = "用户未发现";
  }

  void Instance_onFriendRequestSuccessful()
  {
    viewer.gameObject.SetActive(true);
    gameObject.SetActive(false);
    okButton.gameObject.SetActive(true);
  }

  void OnAddFriend(AddFriendResult result){
    viewer.gameObject.SetActive(true);
    gameObject.SetActive(false);
    okButton.gameObject.SetActive(true);
  }
}
