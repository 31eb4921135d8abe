// Stand-in for Unity's Social API: a signed-in local user and recorded achievement progress, listed when shown.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class Social
    {
        static readonly Dictionary<string, double> _progress = new Dictionary<string, double>();

        public static LocalUser localUser { get; } = new LocalUser();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            _progress[achievementID] = progress;
            callback?.Invoke(true);
        }

        public static void ShowAchievementsUI()
        {
            foreach (KeyValuePair<string, double> a in _progress)
                Debug.Log("Achievement " + a.Key + ": " + a.Value.ToString(CultureInfo.InvariantCulture) + "%");
        }

        public class LocalUser
        {
            /// <summary>
            /// Always reports success at once, whereas on a real platform authentication may fail
            /// or finish later.
            /// </summary>
            public void Authenticate(Action<bool> callback) => callback?.Invoke(true);
        }
    }
}
