using UnityEngine;

/// <summary>
/// Signs the local user in to the platform's social service and reports achievements. Kept across
/// scenes, since battles report the level achievements.
/// </summary>
public class SocialManager : MonoBehaviour
{
    #region # SINGLETON #

    private static SocialManager _instance;
    public static SocialManager Instance { get { return _instance; } }

    #endregion

    #region # METHODS #

    private void Awake()
    {
        // Only the first instance survives a reload of the menu scene.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        Social.localUser.Authenticate(success => Debug.Log("Social authentication: " + success));
    }

    public void ShowAchievements()
    {
        Social.ShowAchievementsUI();
    }

    public void ReportAchievement(double progress, string id)
    {
        Social.ReportProgress(id, progress, success => Debug.Log("Achievement " + id + " reported: " + success));
    }

    #endregion
}
