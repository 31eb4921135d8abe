// Stand-in for AppAdvisory's ads manager: every kind is ready; a show logs and finishes on the next frame.
using System;
using UnityEngine;

namespace AppAdvisory.Ads
{
    public class AdsManager
    {
        public static readonly AdsManager instance = new AdsManager();
        public static AdsManager Instance => instance;

        public bool IsReadyRewardedVideo() => true;
        public bool IsReadyVideoAds() => true;
        public bool IsReadyInterstitial() => true;

        public void ShowRewardedVideo(Action<bool> callback) => Show("rewarded video", callback);
        public void ShowVideoAds() => Show("video", null);
        public void ShowInterstitial() => Show("interstitial", null);

        static void Show(string kind, Action<bool> callback)
        {
            Debug.Log("Ad shown: " + kind);
            EngineHost.Post(() => callback?.Invoke(true));
        }
    }
}
