// Stand-in for Unity Ads: ready once initialised; a show logs and reports Finished on the next frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId) => isInitialized = true;

        public static bool IsReady() => isInitialized;

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ad shown: " + placementId);
            EngineHost.Post(() => options?.resultCallback?.Invoke(ShowResult.Finished));
        }
    }
}
