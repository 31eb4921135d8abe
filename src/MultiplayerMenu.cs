/*
 * Drives the multiplayer lobby screen. It brings the player online by logging into PlayFab first
 * and then connecting the Photon manager, shows progress in a status light, and sends invites and
 * match starts on to the grid panel. PhotonManager and PlayFabManager events are hooked in
 * OnEnable, or in PhotonLogIn when that method creates the manager, and are released in OnDisable.
 * rankData is recomputed from saved XP in DisplayStats and sets the gold rewards for invites and
 * queued games. The game-start coroutines first wait in WaitUntilConnectedCr until login and the
 * lobby join have settled.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ExitGames.Client.Photon;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MultiplayerMenu : MonoBehaviour
{
    /// <summary>
    /// Instantiated by PhotonLogIn only when no manager instance was found when the menu was
    /// enabled.
    /// </summary>
    public PhotonManager photonPrefab;

    public MultiplayerSettings multiplayerSettings;

    public GameObject loadingPanel;
    public Image spinner;
    public Text infoText;

    public UIPanel gridPanel;

    public GameObject multiplayerRightPanel;
    public GameObject singlePlayerRightPanel;

    public GameObject displayNamePanel;
    public Text displayNameText;
    public Text displayNameErrorText;
    public InputField displayNameInputField;
    public Button displayNameOKButton;
    

    public YesNoBox yesNoBox;

    public FriendListViewer friendListViewer;

    public GameObject loadingCloseButton;


    public Text rankDescription;
    public Text pointsText;
    public Image rankImage;

    public Slider bettingSlider;
    public GameObject bettingWindow;
    public Text bettingText;

    public Image statusImage;
    public Text statusText;
    public GameObject leaderboard;

    public GameObject logInGoogle;
    public GameObject logInIOS;
    public GameObject reconnect;

    public Text winLossText;

    public Toggle regionBest;
    public Toggle regionEU;
    public Toggle regionUS;

    /// <summary>
    /// Endless spinner rotation started by InvitePlayer, and killed when a search is cancelled or
    /// fails.
    /// </summary>
    Tweener tween;
    PhotonManager photonInstance;

    /// <summary>
    /// Rank matching the saved multiplayer XP; its win, lose and draw rewards are copied into each
    /// RewardSetup built here.
    /// </summary>
    MultiplayerSettings.Rank rankData;

    public void OnEnable()
    {
        // The manager may already exist from an earlier visit, so the handlers are attached here;
        // PhotonLogIn subscribes only when it creates the instance itself.
        photonInstance = PhotonManager.Instance;
        if (photonInstance != null)
        {
            photonInstance.onProgressConnected += PhotonInstance_onProgressConnected;
            photonInstance.onProgressFailedToConnect += PhotonInstance_onProgressFailedToConnect;
            photonInstance.onGameReadyToStart += OnGameReadyToStart;
            photonInstance.onPlayerDisconnected += Photon_OnPlayerDisconnected;
            photonInstance.onReceivedInvite += PhotonInstance_onReceivedInvite;
            photonInstance.onInviteRejected += PhotonInstance_onInviteRejected;
            photonInstance.onOtherDisconnected += PhotonInstance_onOtherDisconnected;
        }

        // The login chain starts only when Photon is neither connected nor connecting, and PlayFab
        // must be logged in before PhotonLogIn is tried.
        if (!PhotonNetwork.connected && !PhotonNetwork.connecting)
        {
            ShowConnecting();

            if (PlayFabManager.Instance.IsLoggedIn)
            {
                Debug.Log("LOGGED IN");
                PhotonLogIn();
            }
            else
            {
                // The PlayFab result arrives through these events, and LogIn is called only if no
                // login is already in flight, so a second one is not started.
                PlayFabManager.Instance.onPlayfabLogin += OnPlayfabLogin;
                PlayFabManager.Instance.onPlayfabLoginFailed += OnPlayfabLoginFailed;

                if (!PlayFabManager.Instance.IsLoggingIn)
                {
                    Debug.Log("NOT LOGGING IN");
                    PlayFabManager.Instance.LogIn();
                }
                else
                {
                    Debug.Log("LOGGING IN");
                }
            }
        }
        else
        {
            ShowConnected();
        }

        SaveManager.Instance.OnDataChange += SaveManager_OnDataChange;
        DisplayStats();

        // Resets the overlays so the menu opens with no dialog or spinner left from the previous
        // visit.
        friendListViewer.gameObject.SetActive(false);
        loadingCloseButton.SetActive(false);
        loadingPanel.SetActive(false);
        bettingWindow.SetActive(false);
        yesNoBox.gameObject.SetActive(false);
        leaderboard.gameObject.SetActive(false);
    }

    public void OnDisable()
    {
        // Leaving the menu while not in a room drops the Photon connection; once a room is joined,
        // the connection is kept.
        if (!PhotonNetwork.inRoom && PhotonManager.Instance != null)
        {
            PhotonManager.Instance.Disconnect();
        }

        // These are removed without a check because removing a handler that was never added does
        // nothing in C#.
        PlayFabManager.Instance.onPlayfabLogin -= OnPlayfabLogin;
        PlayFabManager.Instance.onPlayfabLoginFailed -= OnPlayfabLoginFailed;
        SaveManager.Instance.OnDataChange -= SaveManager_OnDataChange;

        if (PhotonManager.Instance != null)
        {
            photonInstance.onProgressConnected -= PhotonInstance_onProgressConnected;
            photonInstance.onProgressFailedToConnect -= PhotonInstance_onProgressFailedToConnect;
            photonInstance.onGameReadyToStart -= OnGameReadyToStart;
            photonInstance.onPlayerDisconnected -= Photon_OnPlayerDisconnected;
            photonInstance.onReceivedInvite -= PhotonInstance_onReceivedInvite;
            photonInstance.onInviteRejected -= PhotonInstance_onInviteRejected;
            photonInstance.onOtherDisconnected -= PhotonInstance_onOtherDisconnected;
        }

        CancelInvoke();
        leaderboard.gameObject.SetActive(false);
        friendListViewer.gameObject.SetActive(false);
        loadingCloseButton.SetActive(false);
        loadingPanel.SetActive(false);
        bettingWindow.SetActive(false);
        yesNoBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reconnect entry point. It repeats the PlayFab-then-Photon chain, starting at PhotonLogIn if
    /// PlayFab is already logged in, and the result comes back through OnPlayfabLogin or the Photon
    /// progress handlers.
    /// </summary>
    public void TryConnect()
    {
        ShowConnecting();

        if (!PlayFabManager.Instance.IsLoggedIn)
        {
            PlayFabManager.Instance.LogIn();
        }
        else
        {
            PhotonLogIn();
        }
    }

    /// <summary>
    /// The OK button is hidden while the request is pending so it cannot be sent twice, and the
    /// callback restores it. An empty error closes the panel, "Unknown" closes it with a generic
    /// message, and any other error text is shown for the player to correct.
    /// </summary>
    public void OnNicknameEntered()
    {
        displayNameOKButton.gameObject.SetActive(false);
        displayNameErrorText.gameObject.SetActive(false);
        PlayFabManager.Instance.SetDisplayName(displayNameInputField.text, error =>
        {
            displayNameOKButton.gameObject.SetActive(true);
            if (string.IsNullOrEmpty(error))
            {
                displayNamePanel.SetActive(false);
            }
            else if (error.Equals("Unknown"))
            {
                displayNamePanel.SetActive(false);
                MainMenu.Instance.ShowMessage("Could not change nickname. Please try again later");
            }
            else
            {
                displayNameErrorText.gameObject.SetActive(true);
                displayNameErrorText.text = error;
            }
        });
    }

    /// <summary>
    /// Coroutine that starts a connection if needed and yields until it settles. It ends either
    /// inside the lobby or disconnected, so callers must check which.
    /// </summary>
    IEnumerator WaitUntilConnectedCr()
    {
        if (PhotonManager.Instance != null)
        {
            // Waits out any disconnect in progress, so a new connect is not started on a
            // connection that is closing.
            while (PhotonManager.Instance.IsDisconnecting)
            {
                yield return null;
            }
        }

        // The existing connection or attempt is reused, and the chain starts only when nothing is
        // under way.
        if (!(PhotonNetwork.connected || PhotonNetwork.connecting ||
              (photonInstance != null && photonInstance.IsConnecting)))
        {
            ShowConnecting();

            if (PlayFabManager.Instance.IsLoggedIn)
            {
                PhotonLogIn();
            }
            else if (!PlayFabManager.Instance.IsLoggingIn)
            {
                PlayFabManager.Instance.LogIn();
            }
            else
            {
                Debug.Log("LOGGING IN");
            }
        }

        // Keeps yielding while PlayFab is logging in, Photon is connecting, or Photon is connected
        // but not yet inside the lobby.
        while (PlayFabManager.Instance.IsLoggingIn ||
               (photonInstance != null && photonInstance.IsConnecting) ||
               (PhotonNetwork.connected && !PhotonNetwork.insideLobby))
        {
            yield return null;
        }
    }

    /// <summary>
    /// No XP values are set for an invite, only the current rank's gold rewards, and they are set
    /// before the invite is sent. The close button lets the player give up the wait.
    /// </summary>
    public void InvitePlayer(string id)
    {
        loadingCloseButton.SetActive(true);
        friendListViewer.gameObject.SetActive(false);
        photonInstance.rewardSetup = new PhotonManager.RewardSetup
        {
            winGold = rankData.winReward,
            loseGold = rankData.loseReward,
            drawGold = rankData.drawReward,
        };

        photonInstance.InvitePlayer(id);

        loadingPanel.SetActive(true);
        // Turns the spinner 360 degrees per second and loops forever (-1) until tween.Kill is
        // called.
        tween = spinner.rectTransform.DORotate(Vector3.forward * 360, 1, RotateMode.FastBeyond360).SetLoops(-1);
        infoText.text = "Waiting for reply...";
    }

    /// <summary>
    /// Shows a message and does not start StartRankedCr.
    /// </summary>
    public void OnRankedPressed()
    {
        MainMenu.Instance.ShowMessage("暂无数据");
    }

    /// <summary>
    /// Enters ranked matchmaking only if the wait ended inside the lobby. Ranked games add XP
    /// rewards to the rank's gold, and a disconnect costs the same XP as a loss.
    /// </summary>
    IEnumerator StartRankedCr()
    {
        yield return StartCoroutine(WaitUntilConnectedCr());

        if (PhotonNetwork.connected && PhotonNetwork.insideLobby)
        {
            photonInstance.rewardSetup = new PhotonManager.RewardSetup
            {
                winGold = rankData.winReward,
                loseGold = rankData.loseReward,
                drawGold = rankData.drawReward,
                winXP = multiplayerSettings.xpPointsOnWin,
                loseXP = multiplayerSettings.xpPointsOnLoss,
                drawXP = multiplayerSettings.xpPointsOnDraw,
                xpLossOnDisconnect = multiplayerSettings.xpPointsOnLoss,
            };
            photonInstance.ConnectToGame(PhotonManager.GameType.Ranked);
        }
        else
        {
            // Otherwise the player gets a retry message and the spinner stops.
            MainMenu.Instance.ShowMessage("找不到对手，请重试");
            loadingPanel.SetActive(false);
            tween.Kill();
        }
    }

    /// <summary>
    /// Toggle callbacks fire for both on and off; only the toggle being switched on acts, so the
    /// toggle being cleared applies nothing.
    /// </summary>
    public void RegionBest(bool value)
    {
        if (!value)
        {
            return;
        }
        SetRegion(CloudRegionCode.none);
    }

    public void RegionEU(bool value)
    {
        if (!value)
        {
            return;
        }
        SetRegion(CloudRegionCode.eu);
    }

    public void RegionUS(bool value)
    {
        if (!value)
        {
            return;
        }
        SetRegion(CloudRegionCode.us);
    }

    /// <summary>
    /// Saves the choice as the enum's int value, then applies it to the live manager if there is
    /// one, or otherwise directly as Photon's preferred server. CloudRegionCode.none is what the
    /// Best toggle selects.
    /// </summary>
    void SetRegion(CloudRegionCode code)
    {
        SaveManager.Instance.Data.Region = (int) code;
        SaveManager.Instance.Save();
        if (PhotonManager.Instance != null)
        {
            PhotonManager.Instance.SetRegion(code);
        }
        else
        {
            PhotonNetwork.OverrideBestCloudServer(code);
        }
    }

    public void ChangeNickname()
    {
        if (!PlayFabManager.Instance.IsLoggedIn)
        {
            MainMenu.Instance.ShowMessage("Cannot change nickname without being logged in");
            return;
        }

        displayNamePanel.SetActive(true);
    }

    public void ShowBetting()
    {
        MainMenu.Instance.ShowMessage("暂无数据!");
    }

    /// <summary>
    /// Shows the raw slider value; StartBettingCr rounds it to whole gold.
    /// </summary>
    public void OnSliderChanged()
    {
        bettingText.text = bettingSlider.value.ToString();
    }

    public void OnBettingPressed()
    {
        MainMenu.Instance.ShowMessage("暂无数据!");
    }

    /// <summary>
    /// Betting stakes the slider amount: a win gains it, a loss or a disconnect costs it, and a
    /// draw is zero. For example, a slider at 250.4 gives winGold 250 and loseGold -250.
    /// </summary>
    IEnumerator StartBettingCr()
    {
        yield return StartCoroutine(WaitUntilConnectedCr());

        if (PhotonNetwork.connected && PhotonNetwork.insideLobby)
        {
            photonInstance.rewardSetup = new PhotonManager.RewardSetup
            {
                winGold = Mathf.RoundToInt(bettingSlider.value),
                loseGold = -Mathf.RoundToInt(bettingSlider.value),
                drawGold = 0,
                goldLossOnDisconnect = -Mathf.RoundToInt(bettingSlider.value),
            };
            photonInstance.ConnectToGame(PhotonManager.GameType.Betting);
        }
        else
        {
            MainMenu.Instance.ShowMessage("找不到对手，请重试");
            loadingPanel.SetActive(false);
            tween.Kill();
        }
    }


    public void Disconnect()
    {
        PhotonManager.Instance.Disconnect();
    }

    /// <summary>
    /// Stops pending coroutines such as WaitUntilConnectedCr before returning the manager to the
    /// lobby, so a waiting coroutine cannot queue a game after the cancel.
    /// </summary>
    public void OnCancel()
    {
        StopAllCoroutines();
        PhotonManager.Instance.BackToLobby();
        loadingPanel.SetActive(false);
        tween.Kill();
    }

    void SaveManager_OnDataChange()
    {
        DisplayStats();
    }

    /// <summary>
    /// Refreshes the stats view from saved data and recomputes rankData, passing it to the manager
    /// so matchmaking uses the current rank. Runs on enable and whenever SaveManager reports a
    /// change.
    /// </summary>
    void DisplayStats()
    {
        displayNameText.text = SaveManager.Instance.Data.DisplayName;

        // The input field keeps its current text when no name is saved.
        if (!string.IsNullOrEmpty(SaveManager.Instance.Data.DisplayName))
        {
            displayNameInputField.text = SaveManager.Instance.Data.DisplayName;
        }

        int multiplayerXP = SaveManager.Instance.Data.MultiplayerXP;
        pointsText.text = $"积分: {multiplayerXP}";

        // GetRankData returns null when no rank threshold is at or below the XP; the fields read
        // below expect a match.
        rankData = multiplayerSettings.GetRankData(multiplayerXP);
        if (photonInstance != null)
        {
            photonInstance.SetRankData(rankData);
        }

        rankDescription.text = rankData.description;
        rankImage.sprite = rankData.icon;

        winLossText.text = $"胜:{SaveManager.Instance.Data.Wins} / 负:{SaveManager.Instance.Data.Losses}";

        // The saved region is shown in the toggles, and a value other than these three codes
        // leaves all three off.
        regionBest.isOn = SaveManager.Instance.Data.Region == (int) CloudRegionCode.none;
        regionEU.isOn = SaveManager.Instance.Data.Region == (int) CloudRegionCode.eu;
        regionUS.isOn = SaveManager.Instance.Data.Region == (int) CloudRegionCode.us;
    }

    /// <summary>
    /// On first use, creates the Photon manager, gives it the current rank and subscribes the same
    /// handlers OnEnable attaches, then asks it to connect. Later calls only retry the connect, and
    /// progress comes back through the onProgress handlers.
    /// </summary>
    void PhotonLogIn()
    {
        Debug.Log("MultiplayrMenu.PhotonLogIn");
        if (photonInstance == null)
        {
            photonInstance = Instantiate(photonPrefab);

            rankData = multiplayerSettings.GetRankData(SaveManager.Instance.Data.MultiplayerXP);
            photonInstance.SetRankData(rankData);

            photonInstance.onProgressConnected += PhotonInstance_onProgressConnected;
            photonInstance.onProgressFailedToConnect += PhotonInstance_onProgressFailedToConnect;
            photonInstance.onGameReadyToStart += OnGameReadyToStart;
            photonInstance.onPlayerDisconnected += Photon_OnPlayerDisconnected;
            photonInstance.onReceivedInvite += PhotonInstance_onReceivedInvite;
            photonInstance.onInviteRejected += PhotonInstance_onInviteRejected;
            photonInstance.onOtherDisconnected += PhotonInstance_onOtherDisconnected;
            photonInstance.TryConnect();
        }
        else
        {
            photonInstance.TryConnect();
        }

        RefreshFriendsList();
    }

    /// <summary>
    /// The invite dialog is closed here only for Invited games.
    /// </summary>
    private void PhotonInstance_onOtherDisconnected()
    {
        if (photonInstance.gameType == PhotonManager.GameType.Invited)
        {
            yesNoBox.gameObject.SetActive(false);
        }
    }

    private void PhotonInstance_onInviteRejected()
    {
        loadingPanel.SetActive(false);
        MainMenu.Instance.ShowMessage($"Your invite was rejected!");
    }

    /// <summary>
    /// The inviter is read as the first other player in the room. Rewards come from this player's
    /// own rank before the reply, and the yes/no answer is passed straight to ReplyToInvite.
    /// </summary>
    private void PhotonInstance_onReceivedInvite()
    {
        var player = PhotonNetwork.otherPlayers[0];
        photonInstance.rewardSetup = new PhotonManager.RewardSetup
        {
            winGold = rankData.winReward,
            loseGold = rankData.loseReward,
            drawGold = rankData.drawReward,
        };

        yesNoBox.ShowTextBox($"{player.NickName} challenged you to a match!",
            (bool reply) => { photonInstance.ReplyToInvite(reply); });
    }

    /// <summary>
    /// Closes every overlay, since a pending invite or search cannot go on once offline.
    /// </summary>
    void Photon_OnPlayerDisconnected()
    {
        MainMenu.Instance.ShowMessage("You were disconnected from the server. Please try again later");
        ShowDisconnected();

        friendListViewer.gameObject.SetActive(false);
        loadingCloseButton.SetActive(false);
        loadingPanel.SetActive(false);
        bettingWindow.SetActive(false);
        yesNoBox.gameObject.SetActive(false);
    }

    void OnPlayfabLoginFailed()
    {
        MainMenu.Instance.ShowMessage("连接不到服务器，请重试");
        ShowDisconnected();
    }

    /// <summary>
    /// Second step of the login chain, after PlayFab succeeds.
    /// </summary>
    void OnPlayfabLogin()
    {
        PhotonLogIn();
    }

    void PhotonInstance_onProgressFailedToConnect()
    {
        MainMenu.Instance.ShowMessage("连接不到服务器，请重试");
        ShowDisconnected();
        // Also tells the manager to disconnect, so the next attempt starts after the teardown;
        // WaitUntilConnectedCr waits while IsDisconnecting.
        PhotonManager.Instance.Disconnect();
    }

    private void PhotonInstance_onProgressConnected()
    {
        // A connection with no saved display name prompts for one.
        if (string.IsNullOrEmpty(SaveManager.Instance.Data.DisplayName))
        {
            displayNamePanel.SetActive(true);
        }

        ShowConnected();
    }

    /// <summary>
    /// Switches the menu to the grid panel in multiplayer mode and swaps the right-hand panel for
    /// the multiplayer one.
    /// </summary>
    void OnGameReadyToStart()
    {
        loadingPanel.SetActive(false);
        MainMenu.Instance.NextPanel = gridPanel;
        MainMenu.Instance.OpenNextPanel();
        multiplayerRightPanel.SetActive(true);
        singlePlayerRightPanel.SetActive(false);

        GridUI.Instance.SetupMultiplayer(true);
    }

    void OnOpponentFindFail()
    {
        MainMenu.Instance.ShowMessage("找不到对手，请重试");
    }

    void ShowConnecting()
    {
        statusImage.color = Color.yellow;
        statusText.text = "连接中";

        reconnect.SetActive(false);
        logInGoogle.SetActive(false);
        logInIOS.SetActive(false);
    }

    void ShowConnected()
    {
        statusImage.color = Color.green;
        statusText.text = "已连接";

        reconnect.SetActive(false);
        logInGoogle.SetActive(false);
        logInIOS.SetActive(false);
    }

    /// <summary>
    /// Offers Google login when PlayFab is not logged in, otherwise the reconnect button when
    /// Photon is down; if Photon is still connected, the buttons are left as they are.
    /// </summary>
    void ShowDisconnected()
    {
        statusImage.color = Color.red;
        statusText.text = "断开连接";

        if (!PlayFabManager.Instance.IsLoggedIn)
        {
            reconnect.SetActive(false);
            logInGoogle.SetActive(true);
            return;
        }

        if (!PhotonNetwork.connected
        )
        {
            reconnect.SetActive(true);
            logInGoogle.SetActive(false);
            logInIOS.SetActive(false);
        }
    }

    void RefreshFriendsList()
    {
    }
}
