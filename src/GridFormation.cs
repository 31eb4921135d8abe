using UnityEngine;

/// <summary>
/// One team's formation: a unit card per spawn point (null = empty) and the team flag.
/// </summary>
public class GridFormation : MonoBehaviour
{
	#region # CONFIG #

	[SerializeField]
	private BattleGrid.teamside _team;

	[SerializeField]
	private GridSlot[] _slots = new GridSlot[0];

	[SerializeField]
	private Sprite _flag;

	#endregion

	#region # PROPERTIES #

	public BattleGrid.teamside Team
	{
		get { return _team; }
		set { _team = value; }
	}

	public GridSlot[] Slots
	{
		get { return _slots; }
		set { _slots = value; }
	}

	public Sprite Flag
	{
		get { return _flag; }
		set { _flag = value; }
	}

	public int TotalCost
	{
		get
		{
			int total = 0;
			for(int i = 0; i < _slots.Length; i++)
			{
				if(_slots[i])
				{
					total += _slots[i].Cost;
				}
			}
			return total;
		}
	}

	#endregion
}
