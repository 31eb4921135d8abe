/*
 * Runs the pre-match grid setup screen for a multiplayer game. It shows the opponent's name and
 * rank, counts down the setup time, and exchanges grid data through PhotonManager. The player may
 * send a non-final ready, and the final send happens once, guarded by sentFinal, when both have
 * pressed ready or when the countdown runs out. After the manager reports the exchange finalized,
 * the game starts if both formations have units; otherwise the player returns to the lobby.
 * Without a PhotonManager the panel turns itself off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class MultiplayerRightPanel : MonoBehaviour {

    public MultiplayerSettings multiplayerSettings;

    public GameObject matchPanel;
    public Text opponentName;
    public Text opponentRankDescription;
    public Image opponentRankImage;
    public Text countdownText;
    public Animator _gridWarning;
	public PanelButton closeButton;
	public Image opponentReadyCheckmark;
	public MatchMenuPanel matchMenuPanel;
	public Image readyButton;
	public Sprite readyPressed;
	public Sprite readyDefault;
    public GameObject overlay;
    public GameObject singlePlayerText;
    public Text side;
    public GameObject gridObject;

    float countdownStart;
    bool onCountdownFinished;
    bool sentFinal;

	void OnEnable () {

        overlay.gameObject.SetActive(false);

        if (PhotonManager.Instance == null)
        {
            side.gameObject.SetActive(false);
            gameObject.SetActive(false);
            return;
        }

        singlePlayerText.SetActive(false);
        side.gameObject.SetActive(true);

        // The master client plays the left side, and the other client mirrors the grid
        // horizontally with a negative x scale.
        if (PhotonNetwork.isMasterClient)
        {
            side.text = "LEFT SIDE";
            gridObject.transform.localScale = Vector3.one;
        }
        else
        {
            side.text = "RIGHT SIDE";
            gridObject.transform.localScale = new Vector3(-1,1,1);
        }

        onCountdownFinished = false;

        PhotonManager.Instance.onReadyPressedByBoth += Instance_onReadyPressedByBoth;
        PhotonManager.Instance.onPlayerDisconnected += Instance_onPlayerDisconnected;
        PhotonManager.Instance.onOtherDisconnected += Instance_onOtherDisconnected;
        PhotonManager.Instance.onOtherReady += Instance_onOtherReady;
        PhotonManager.Instance.onReadyFinalized += Instance_onReadyFinalized;

		opponentName.text = PhotonManager.Instance.GetOpponentNickname();

        var rankData = multiplayerSettings.GetRankData(PhotonManager.Instance.GetOpponentXP());
        opponentRankDescription.text = rankData.description;
        opponentRankImage.sprite = rankData.icon;

        // realtimeSinceStartup ignores timeScale, so the countdown is measured in real seconds.
        countdownStart = Time.realtimeSinceStartup;
        opponentReadyCheckmark.gameObject.SetActive(false);

        sentFinal = false;
        readyButton.sprite = readyDefault;
	}

	/// <summary>
	/// Restores the single-player layout first, so it happens even when no manager exists to
	/// unsubscribe from.
	/// </summary>
	void OnDisable()
    {
		matchMenuPanel.gameObject.SetActive(true);
        overlay.gameObject.SetActive(false);
        singlePlayerText.SetActive(true);
        side.gameObject.SetActive(false);
        gridObject.transform.localScale = Vector3.one;

        if (PhotonManager.Instance == null) return;

        PhotonManager.Instance.onReadyPressedByBoth -= Instance_onReadyPressedByBoth;
        PhotonManager.Instance.onPlayerDisconnected -= Instance_onPlayerDisconnected;
        PhotonManager.Instance.onOtherDisconnected -= Instance_onOtherDisconnected;
        PhotonManager.Instance.onOtherReady -= Instance_onOtherReady;
        PhotonManager.Instance.onReadyFinalized -= Instance_onReadyFinalized;
	}

    void Update()
    {
        if(!onCountdownFinished)
        {
            // For example, gridSetupTime 90 with 89.2 seconds elapsed leaves 0.8, shown as 1; the
            // final send fires once the remainder drops below zero.
            var timeRemains = multiplayerSettings.gridSetupTime - (Time.realtimeSinceStartup - countdownStart);
            countdownText.text = Mathf.CeilToInt(timeRemains).ToString();

            if(timeRemains < 0)
            {
                onCountdownFinished = true;

                if(!sentFinal)
                {
                    overlay.gameObject.SetActive(true);
                    sentFinal = true;
                    PhotonManager.Instance.SendGridData(true);
                    // If the other side does not confirm within 5 seconds, this counts as the
                    // opponent leaving; onReadyPressedByBoth stops the coroutine first.
                    StartCoroutine(DisconnectIfOtherNotReadyCr());
                }
            }
        }
    }

    IEnumerator DisconnectIfOtherNotReadyCr()
    {
        yield return new WaitForSeconds(5);
        Instance_onOtherDisconnected();
    }

	/// <summary>
	/// Refuses a formation that costs less than 1 and plays the warning animation if one is
	/// assigned; otherwise sends a non-final grid.
	/// </summary>
	public void OnReadyPressed()
	{
		if(GridUI.Instance.PlayerFormation.TotalCost < 1)
		{
			if(_gridWarning)
			{
				_gridWarning.SetTrigger("Show");
			}
			return;
		}

        PhotonManager.Instance.SendGridData(false);
		readyButton.sprite = readyPressed;
	}

	public void OnBackPressed()
	{
		PhotonManager.Instance.BackToLobby();
	}

    void Instance_onReadyPressedByBoth()
    {
        StopAllCoroutines();

        if(!sentFinal)
        {
            overlay.gameObject.SetActive(true);
            sentFinal = true;

            PhotonManager.Instance.SendGridData(true);
        }
    }

    void Instance_onOtherDisconnected()
    {
        MainMenu.Instance.ShowMessage("The opponent left the game");
        closeButton.Press();
        PhotonManager.Instance.BackToLobby();
    }

    void Instance_onPlayerDisconnected()
    {
        MainMenu.Instance.ShowMessage("You have been disconnected");
        closeButton.Press();
        PhotonManager.Instance.BackToLobby();
    }

    void Instance_onOtherReady()
    {
        opponentReadyCheckmark.gameObject.SetActive(true);
    }

    /// <summary>
    /// Both formations must cost at least 1. The abandon penalty is registered with PlayFab before
    /// the start, using the disconnect losses in the current RewardSetup.
    /// </summary>
    void Instance_onReadyFinalized()
    {
        if (GridUI.Instance.PlayerFormation.TotalCost < 1)
        {
            MainMenu.Instance.ShowMessage("You did not set up any units");
            closeButton.Press();
            PhotonManager.Instance.BackToLobby();
            return;
        }

        if (GridUI.Instance.EnemyFormation.TotalCost < 1)
        {
            MainMenu.Instance.ShowMessage("Your opponent did not set up his grid");
            closeButton.Press();
            PhotonManager.Instance.BackToLobby();
            return;
        }

        PlayFabManager.Instance.SetAbandonGamePenalty(PhotonManager.Instance.rewardSetup.goldLossOnDisconnect, PhotonManager.Instance.rewardSetup.xpLossOnDisconnect);

        GridUI.Instance.StartMultiplayer();
    }

}
