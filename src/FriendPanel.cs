using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One friend in the friend list: name, pending request mark, online mark and the invite button.
/// </summary>
public class FriendPanel : MonoBehaviour
{
    [SerializeField]
    private Text _name;

    // Shown while the friend request is not accepted yet.
    [SerializeField]
    private GameObject _pending;

    [SerializeField]
    private GameObject _online;

    [SerializeField]
    private Button _invite;

    private string _photonID;
    private bool _isOnline;

    public string PhotonID { get { return _photonID; } }

    public void Setup(string name, string id, bool accepted)
    {
        _name.text = name;
        _photonID = id;
        _pending.SetActive(!accepted);
        SetOnline(_isOnline);
    }

    public void SetOnline(bool online)
    {
        _isOnline = online;
        _online.SetActive(online);
        _invite.interactable = online;
    }

    /// <summary>
    /// Called by the invite button.
    /// </summary>
    public void Invite()
    {
        GetComponentInParent<MultiplayerMenu>().InvitePlayer(_photonID);
    }
}
