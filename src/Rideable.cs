using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A mount inside a riding unit's prefab. At start it leaves the unit, seats it and then walks
/// towards the rider's target, stopping at the rider's attack range.
/// </summary>
public class Rideable : MonoBehaviour
{
	#region # CONFIG #

	[SerializeField]
	private Transform _seat;

	[SerializeField]
	private NavMeshAgent _agent;

	#endregion

	#region # PRIVATE #

	private Character _target;
	private Transform _transform;

	#endregion

	#region # PROPERTIES #

	public Transform Seat { get { return _seat; } }
	public NavMeshAgent Agent { get { return _agent; } }

	public Character Target
	{
		get { return _target; }
		set { _target = value; }
	}

	#endregion

	#region # METHODS #

	private void Start()
	{
		_transform = transform;
		Character rider = GetComponentInParent<Character>();

		// The mount carries the rider, so it moves to the scene root keeping its world pose
		_transform.SetParent(null);
		rider.Mount(this);
	}

	private void Update()
	{
		if(Manager.Instance.Paused || !_target || _target.Dead)
		{
			return;
		}

		// The agent stops by itself at its stopping distance
		Vector3 position = _target.Position;
		_agent.SetDestination(position);

		position.y = _transform.position.y;
		Vector3 direction = position - _transform.position;
		if(direction.sqrMagnitude > 0.01f)
		{
			_transform.rotation = Quaternion.RotateTowards(_transform.rotation,
				Quaternion.LookRotation(direction), _agent.angularSpeed * Time.deltaTime);
		}
	}

	// The rider died: the mount stands still
	public void DesMount()
	{
		_target = null;
		_agent.Stop();
		enabled = false;
	}

	#endregion
}
