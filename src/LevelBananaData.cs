using UnityEngine;

/// <summary>
/// One campaign level: the enemy formation, its rewards and the battle scene.
/// </summary>
public class LevelBananaData : ScriptableObject
{
	#region # CONFIG #

	[SerializeField]
	private GridFormation _gridFormation;

	[SerializeField]
	private int _goldReward;

	[SerializeField]
	private int _expReward;

	[SerializeField]
	private string _achievementId;

	// Cost the player's formation may reach
	[SerializeField]
	private int _playerCostLimit;

	[SerializeField]
	private string _scene;

	#endregion

	#region # PROPERTIES #

	public GridFormation GridFormation { get { return _gridFormation; } }
	public int GoldReward { get { return _goldReward; } }
	public int ExpReward { get { return _expReward; } }
	public string AchievementId { get { return _achievementId; } }
	public int PlayerCostLimit { get { return _playerCostLimit; } }
	public string Scene { get { return _scene; } }

	#endregion
}
