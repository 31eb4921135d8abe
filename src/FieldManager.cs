/*
 * Holds the grid of field areas, stored as columns indexed [x].Pairs[y], and answers neighbour
 * queries on it. Awake disables the whole object when area mode is off. It takes that flag from
 * the debug menu's Options if the in-game menu is enabled, and from GameSetup otherwise.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FieldManager : MonoBehaviour {
	#region # CONFIG #

	[SerializeField]
	private FieldArea _areaTemplate;

	[SerializeField]
	private FieldArea[] _areas;

	[SerializeField]
	private GridPair[] _areaGrid = new GridPair[0];

	#endregion

	#region # SETUP #

	public FieldArea[] Areas
	{
		get { return _areas;}
		set { _areas = value;}
	}

	public GridPair[] AreaGrid
	{
		get { return _areaGrid;}
		set { _areaGrid = value;}
	}

	public int Width
	{
		get { return _areaGrid.Length; }
	}

	public int Lenght
	{
		// Reads the first column, so an empty grid throws.
		get { return _areaGrid[0].Pairs.Length; }
	}

	#endregion

	#region # METHODS #

	private void Awake()
	{
		bool areaMode = true;

		if(Manager.Instance.GameSetup.EnableIngameDebugMenu)
		{
			areaMode = DebugMenu.Options.AreaMode;
		}
		else
		{
			areaMode = Manager.Instance.GameSetup.UseAreaMode;
		}

		if(!areaMode)
		{
			gameObject.SetActive(false);
		}
	}

	public FieldArea[] GetAdjacent(int x, int y, int level = 1, bool strict = false)
	{
		FieldArea[] areaList;

		// Levels below 1 return just the area at (x, y).
		if(level < 1)
		{
			areaList = new FieldArea[1];
			areaList[0] = _areaGrid[x].Pairs[y];
			return areaList;
		}

		int left = x - level;
		int back = y - level;

		int right = x + level;
		int forward = y + level;

		List<FieldArea> areas = new List<FieldArea>();
		if(Manager.Instance)
		{
			areas.Capacity = Manager.Instance.Allies.Count + Manager.Instance.Enemies.Count;
		}

		// Scans the square from x-level to x+level and y-level to y+level, skipping cells outside
		// the grid, and strict keeps only its border, e.g. level 1 at (2,2) gives 9 areas, or 8
		// without the center.
		for(int h = left; h < right + 1; h++)
		{
			if(h < 0) continue;
			if(h >= _areaGrid.Length) continue;

			for(int v = back; v < forward + 1; v++)
			{
				if(v < 0) continue;
				if(v >= _areaGrid[h].Pairs.Length) continue;
				if(strict)
				{
					if(h == left ||
						h == right ||
						v == back ||
						v == forward)
					{
						areas.Add(_areaGrid[h].Pairs[v]);
					}
				}
				else
				{
					areas.Add(_areaGrid[h].Pairs[v]);
				}
			}
		}

		return areas.ToArray();
	}
	#endregion

	#region # CLASS #

	[Serializable]
	public class GridPair
	{
		[SerializeField]
		private FieldArea[] _pairs;

		public FieldArea[] Pairs
		{
			get { return _pairs; }
			set { _pairs = value; }
		}
	}

	#endregion
}
