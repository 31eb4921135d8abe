/*
 * Deals damage at a fixed rate to every Character inside its trigger. Trigger enter and exit keep
 * _targets free of duplicates. Each time the _rate timer runs out in FixedUpdate, Affect runs on
 * every living target and dead ones are dropped from the list. Subclasses can override Affect to
 * change what each hit does.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageArea : MonoBehaviour
{
	[SerializeField] protected float _amount;
	[SerializeField] private float _rate;
	[SerializeField] private float _knockBack;
	[SerializeField] private float _explosion;

	private float _currentRate;
	private Transform _transform;
	private Character _owner;

	private List<Character> _targets = new List<Character> ();

	private void Awake ()
	{
		_transform = transform;
		_currentRate = _rate;
		_owner = GetComponentInParent<Character> ();
	}

	public float Damage {
		get { return _amount; }
		set { _amount = value; }
	}

	public float Rate {
		get { return _rate; }
		set { _rate = value; }
	}

	public float Area {
		// Length of the box collider's size vector, its diagonal.
		get { return GetComponent<BoxCollider> ().size.magnitude; }
	}

	private void OnTriggerEnter (Collider collider)
	{
		var character = collider.GetComponent<Character> ();
		if (character && !_targets.Contains (character)) {
			_targets.Add (character);
		}
	}

	private void OnTriggerExit (Collider collider)
	{
		var character = collider.GetComponent<Character> ();
		if (character && _targets.Contains (character)) {
			_targets.Remove (character);
		}
	}

	protected virtual void Affect (Character character)
	{
		character.Damage (_amount, _transform.position, _knockBack, _explosion, 0f, _owner);
	}

	private void FixedUpdate ()
	{
		_currentRate -= Time.deltaTime;
		if (_currentRate <= 0f) {
			_currentRate = _rate;
			// Dead targets are collected first and removed after the loop, so the list isn't
			// changed while it is being indexed.
			List<Character> dead = new List<Character> ();
			for (int i = 0; i < _targets.Count; i++) {
				Character c = _targets [i];
				if (c.Dead) {
					dead.Add (c);
				} else {
					Affect (c);
				}
			}
			for (int i = 0; i < dead.Count; i++) {
				_targets.Remove (dead [i]);
			}
		}
	}
}
