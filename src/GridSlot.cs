using UnityEngine;

/// <summary>
/// A unit card: the prefab to load, its stats, the upgrade it takes and its cost.
/// </summary>
public class GridSlot : ScriptableObject
{
	public enum upgrade { Attack, Health, Speed }

	#region # STATS #

	public float damage;
	public float lives;
	public float speed;
	public float range;

	#endregion

	#region # CONFIG #

	// Resources path of the unit prefab
	[SerializeField]
	private string _unitPath;

	// Index into the saved upgrades
	[SerializeField]
	private int _id;

	[SerializeField]
	private upgrade _upgrade;

	[SerializeField]
	private int _cost;

	#endregion

	#region # PROPERTIES #

	public string UnitPath { get { return _unitPath; } }
	public int Id { get { return _id; } }
	public upgrade Upgrade { get { return _upgrade; } }
	public int Cost { get { return _cost; } }

	#endregion
}
