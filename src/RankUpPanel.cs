/*
 * Shows a multiplayer rank's icon, description and points on this panel, titled by whether the
 * rank went up or down.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown after a multiplayer match that changed the rank.
/// </summary>
public class RankUpPanel : MonoBehaviour
{
	#region # CONFIG #

	[SerializeField]
	private Image _icon;

	[SerializeField]
	private Text _description;

	[SerializeField]
	private Text _xp;

	[SerializeField]
	private Text _title;

	#endregion

	public void ShowRank(int xp, MultiplayerSettings.Rank rank, bool up)
	{
		gameObject.SetActive(true);
		_icon.sprite = rank.icon;
		_description.text = rank.description;
		// PTS follows the number with no space, so 1200 shows as 1200PTS.
		_xp.text = xp + "PTS";
		_title.text = up ? "RANK UP" : "RANK DOWN";
	}
}
