/*
 * One cell of the field grid, tracking which allies and enemies are inside its trigger. When a
 * tagged character enters, it is removed from the list of the area it was in, added here, and its
 * Area is updated. Neighbouring areas come from FieldManager by grid Id. CacheLevels stores them
 * as rings by distance, so GetCharacters can gather the characters in a ring without recomputing
 * it.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class FieldArea : MonoBehaviour
{

	#region # CONFIG #

	[SerializeField]
	private Vector2 _id;

	[SerializeField]
	private FieldManager _manager;

	[SerializeField]
	private AreaGroup[] _cachedLevels;

	#endregion

	#region # REF #

	private BoxCollider _collider;

	#endregion

	#region # PRIVATE #

	private List<Character> _allies = new List<Character>();

	private List<Character> _enemies = new List<Character>();

	#endregion

	#region # SETUP #

	public AreaGroup[] CachedLevels{ get { return _cachedLevels; } }

	public Vector2 Id
	{
		get { return _id; }
		set { _id = value; }
	}

	public FieldManager FieldManager
	{
		get { return _manager; }
		set { _manager = value; }
	}

	public List<Character> Allies
	{
		get { return _allies; }
	}

	public List<Character> Enemies
	{
		get { return _enemies; }
	}

	#endregion

	#region # METHODS #

	private void OnTriggerEnter(Collider collider)
	{
		Character character = Manager.Instance.GetCharacter(collider);

		if(collider.CompareTag(Manager.Instance.GameSetup.AllyTag))
		{
			if(character.Area)
			{
				character.Area.RemoveCharacter(character, false);
			}
			AddCharacter(character, false);
			character.Area = this;
		}
		else if(collider.CompareTag(Manager.Instance.GameSetup.EnemyTag))
		{
			if(character.Area)
			{
				character.Area.RemoveCharacter(character, true);
			}
			AddCharacter(character, true);
			character.Area = this;
		}
	}

	public void AddCharacter(Character character, bool enemy)
	{
		if(enemy)
		{
			// Duplicates are ignored, so repeated enters leave one entry.
			if(!Enemies.Contains(character))
			{
				Enemies.Add(character);
			}
		}
		else
		{
			if(!Allies.Contains(character))
			{
				Allies.Add(character);
			}
		}
	}

	public void RemoveCharacter(Character character, bool enemy)
	{
		if(enemy)
		{
			if(Enemies.Contains(character))
			{
				Enemies.Remove(character);
			}
		}
		else
		{
			if(Allies.Contains(character))
			{
				Allies.Remove(character);
			}
		}
	}

	/// <summary>
	/// Casts the Id components to int and uses them as grid column and row.
	/// </summary>
	public FieldArea[] GetAdjacent(int level = 1, bool strict = false)
	{
		return _manager.GetAdjacent((int)_id.x, (int)_id.y, level, strict);
	}

	public List<Character> GetCharacters(bool enemies, int level = 1, bool strict = false)
	{
		List<Character> characters = new List<Character>();

		// Level 0 returns this area's own list, not a copy.
		if(level == 0)
		{
			if(enemies)
			{
				characters = Enemies;
			}
			else
			{
				characters = Allies;
			}
		}
		else
		{
			// Levels beyond the cached rings give an empty list. Level n reads entry n-1 of
			// _cachedLevels, which holds the areas exactly n cells away.
			if(level > _cachedLevels.Length)
			{
				return characters;
			}
		
			foreach(FieldArea area in _cachedLevels[level - 1].Links)
			{
				if(enemies)
				{
					characters.AddRange(area.Enemies);
				}
				else
				{
					characters.AddRange(area.Allies);
				}
			}
		}

		return characters;
	}

	public void CacheLevels()
	{
		// Tries distances 1 to 100 and keeps only the non-empty strict rings. A ring is empty only
		// past the grid's farthest cell, so entries stay indexed by distance, e.g. a corner of a
		// 5x5 grid gets 4 rings.
		int attempts = 100;
		int level = 0;
		List<AreaGroup> cachedLevels = new List<AreaGroup>();
		while(attempts > 0)
		{
			attempts -= 1;
			level += 1;
			FieldArea[] adjacent = GetAdjacent(level, true);
			if(adjacent.Length > 0)
			{
				AreaGroup group = new AreaGroup();
				group.Links = adjacent;
				cachedLevels.Add(group);
			}
		}

		_cachedLevels = cachedLevels.ToArray();
	}

	private void OnDrawGizmos()
	{
		if(!_collider)
		{
			_collider = GetComponent<BoxCollider>();
		}

		Gizmos.color = new Color(0.5f, 0.9f, 0.5f, 0.1f);
		// Draws at the transform position with the collider's local size, leaving out its center
		// offset and scale.
		Gizmos.DrawCube(transform.position, _collider.size);
		Gizmos.color = new Color(0.4f, 0.7f, 0.7f, 0.2f);
		Gizmos.DrawWireCube(transform.position, _collider.size);
	}

	private void OnDrawGizmosSelected()
	{
		if(!_collider)
		{
			_collider = GetComponent<BoxCollider>();
		}
	}

	#endregion

	#region # CLASS #

	[Serializable]
	public class AreaGroup
	{
		[SerializeField]
		private FieldArea[] _links;

		public FieldArea[] Links
		{
			get { return _links; }
			set { _links = value; }
		}
	}

	#endregion
}
