/*
 * Offers a rewarded video ad that pays out gold. Refresh decides whether the button is usable. An
 * ad must be ready from Unity Ads or the AppAdvisory manager, and enough seconds must have passed
 * since the saved LastAd time, measured against AdsTimeLimit from whichever of Manager or MainMenu
 * exists. While that limit is not reached, _timeLeft holds the remaining seconds, and Update
 * counts it down into the text and calls Refresh again at zero. ShowAd saves the current time as
 * LastAd before showing, and HandleShowResult adds _reward gold only for a finished ad.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class AdsButton : MonoBehaviour {
	[SerializeField] private int _reward;

	private Button _button;
	[SerializeField] private Text _rewardText;
	private CanvasGroup _canvas;
	/// <summary>
	/// Guards Setup so the child lookups run once, on the first Refresh.
	/// </summary>
	private bool _setup;
	private float _timeLeft;

	private void Setup ()
	{
		if (_setup)
			return;
		_setup = true;
		_button = GetComponentInChildren<Button> (true);
		_canvas = GetComponentInChildren<CanvasGroup> (true);
	}

	void OnEnable ()
	{
		Refresh ();	
	}

	void OnApplicationPause (bool pause)
	{
		if (!pause)
			Refresh ();
	}

	void Refresh ()
	{
		Setup ();

		// Initialize ads.
		if (!Advertisement.isInitialized) {
			Advertisement.Initialize ("YOUR_UNITY_ADS_GAME_ID");
		}

        // Either provider being ready is enough; the time check below can still veto it.
        bool canShowAd = Advertisement.IsReady() || AppAdvisory.Ads.AdsManager.instance.IsReadyRewardedVideo() ;

		// Check ad time limit.
		TimeSpan t = (DateTime.Now - SaveManager.Instance.Data.LastAd);
		double time = t.TotalSeconds;
		print (time);
		print ("Ad time passed: " + time);

		// Stays 0 when neither a Manager nor a MainMenu instance exists, so the time check then
		// never blocks.
		float adsTimeLimit = 0f;
		if (Manager.Instance)
			adsTimeLimit = Manager.Instance.GameSetup.AdsTimeLimit;
		else if (MainMenu.Instance)
			adsTimeLimit = MainMenu.Instance.Setup.AdsTimeLimit;

		if (time < adsTimeLimit) {
			print ("Ad time limit not reached");
			canShowAd = false;

			// Example: a limit of 300 with 120 seconds elapsed gives _timeLeft 180, which Update
			// shows as 3:00.
			_timeLeft = adsTimeLimit - (float)time;
		} else {
			_timeLeft = 0f;
		}

		if (canShowAd) {
			if (_canvas) {
				_canvas.interactable = true;
				_canvas.blocksRaycasts = true;
			}

			// Restores the reward label, which Update overwrites with the countdown while the
			// limit runs.
			_rewardText.text = '+' + _reward.ToString ();
		} else if (_canvas) {
			_canvas.interactable = false;
			_canvas.blocksRaycasts = false;
		}
	}

	public void ShowAd ()
	{
		if (_timeLeft > 0f) {
			print ("Ad time limit not reached: " + _timeLeft);
			return;
		}

		if (Advertisement.IsReady ()) {
			{
				print ("Saving last ad date: " + DateTime.Now);
				// Saved before the ad plays, so the cooldown starts even if the ad is skipped; the
				// Refresh after it sets _timeLeft and disables the button.
				SaveManager.Instance.Data.LastAd = DateTime.Now;
				SaveManager.Instance.Save ();

				Refresh ();

				var options = new ShowOptions {resultCallback = HandleShowResult};
				Advertisement.Show ("rewardedVideo", options);
			}
        }
        else if (AppAdvisory.Ads.AdsManager.Instance.IsReadyRewardedVideo())
        {

            SaveManager.Instance.Data.LastAd = DateTime.Now;
            SaveManager.Instance.Save();

            AppAdvisory.Ads.AdsManager.instance.ShowRewardedVideo((success) =>
            {
                // This callback only reports success, so it maps to Finished or Failed; Skipped
                // can come only from Unity Ads.
                if (success)
                    HandleShowResult(ShowResult.Finished);
                else
                    HandleShowResult(ShowResult.Failed);
            });
        }
    }

	private void HandleShowResult (ShowResult result)
	{
		switch (result) {
		case ShowResult.Finished:
			Debug.Log ("The ad was successfully shown.");
			SaveManager.Instance.Data.Gold += _reward;
			PlayFabManager.Instance.OnGoldChanged (_reward, true);
			SaveManager.Instance.Save ();
			break;
		case ShowResult.Skipped:
			Debug.Log ("The ad was skipped before reaching the end.");
			break;
		case ShowResult.Failed:
			Debug.LogError ("The ad failed to be shown.");
			break;
		}
	}

    void Update()
    {
        if (_timeLeft > 0f)
        {
            _timeLeft = Mathf.Max(_timeLeft - Time.deltaTime, 0f);
            // Example: 125.4 seconds left gives minutes 2 and seconds 5, formatted as 2:05.
            int minutes = Mathf.FloorToInt(_timeLeft / 60F);
            int seconds = Mathf.FloorToInt(_timeLeft - minutes * 60);
            string niceTime = string.Format("{0:0}:{1:00}", minutes, seconds);
            _rewardText.text = niceTime;

            // Once the countdown reaches zero, Refresh re-enables the button if an ad is ready.
            if (_timeLeft <= 0f)
            {
                Refresh();
            }
        }
    }
}
