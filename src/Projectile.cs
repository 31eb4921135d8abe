using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

/// <summary>
/// A shot driven by the Manager: it flies forward, damages the first character of its target
/// layers on its path (and everything in Radius when Radius > 0), then returns to its pool or is
/// destroyed. It also ends when its life time runs out.
/// </summary>
public class Projectile : MonoBehaviour
{
	#region # CONFIG #

	[SerializeField]
	private float _speed = 30;

	[SerializeField]
	private float _radius;

	// Camera shake of an area hit
	[SerializeField]
	private float _shakeAmount = 1;

	#endregion

	#region # PRIVATE #

	private Transform _transform;
	// Pool it was spawned from; null when instantiated
	private string _pool;
	private LayerMask _targets;
	private float _damage;
	private float _lifeTime;
	private float _knockBack;
	private Character _owner;
	private bool _flying;

	#endregion

	#region # PROPERTIES #

	public float Radius { get { return _radius; } }
	public float Damage { get { return _damage; } }
	public Character Owner { get { return _owner; } }

	#endregion

	#region # METHODS #

	private void Awake()
	{
		_transform = transform;
	}

	public void Setup(string poolName)
	{
		_pool = poolName;
	}

	public void Shoot(LayerMask targets, float damage, float lifeTime, float knockBack, Character owner = null)
	{
		_targets = targets;
		_damage = damage;
		_lifeTime = lifeTime;
		_knockBack = knockBack;
		_owner = owner;
		_flying = true;
		Manager.Instance.AddProjectile(this);
	}

	public void ManageUpdate()
	{
		if(!_flying)
		{
			return;
		}

		// The path of this frame is cast so a fast shot cannot skip a target
		float step = _speed * Time.deltaTime;
		Vector3 forward = _transform.forward;
		RaycastHit hit;
		if(Physics.Raycast(_transform.position, forward, out hit, step, _targets))
		{
			_transform.position = hit.point;
			Hit(Manager.Instance.GetCharacter(hit.collider));
			return;
		}
		_transform.position += forward * step;

		_lifeTime -= Time.deltaTime;
		if(_lifeTime <= 0)
		{
			Done();
		}
	}

	private void Hit(Character character)
	{
		Vector3 position = _transform.position;
		List<Character> hits = new List<Character>();

		if(character && !character.Dead)
		{
			hits.Add(character);
			character.Damage(_damage, position, _knockBack, 0, 0, this, _owner);
		}

		if(_radius > 0)
		{
			foreach(Collider col in Physics.OverlapSphere(position, _radius, _targets))
			{
				Character other = Manager.Instance.GetCharacter(col);
				if(other && !other.Dead && !hits.Contains(other))
				{
					hits.Add(other);
					other.Damage(_damage, position, _knockBack, 0, 0, this, _owner);
				}
			}
			Manager.Instance.ShakeCamera(_shakeAmount);
		}
		Done();
	}

	private void Done()
	{
		_flying = false;
		if(_pool != null)
		{
			PoolManager.Pools[_pool].Despawn(_transform);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	#endregion
}
