/*
 * Holds references to one leaderboard row's name, score and layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour
{
  public Text nameText;
  public Text scoreText;
  public RectTransform rectTransform;
}
