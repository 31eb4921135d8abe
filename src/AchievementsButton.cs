/*
 * Button handler asking the shared social manager to display achievements.
 */
using UnityEngine;

public class AchievementsButton : MonoBehaviour
{
  public void ShowAchievements()
  {
    SocialManager.Instance.ShowAchievements();
  }
}
