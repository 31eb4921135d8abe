using UnityEngine;

/// <summary>
/// A unit ability. Each unit works on its own copy, which listens to the owner's damage and
/// movement; subclasses override the Effect they need.
/// </summary>
public abstract class Ability : ScriptableObject
{
	protected Character _owner;

	public void Setup(Character owner)
	{
		_owner = owner;
		_owner.OnPreDamage += Effect;
		_owner.OnMove += Effect;
	}

	public abstract void Initialize();

	// Before the owner takes damage from inflicter
	protected virtual void Effect(Character inflicter)
	{
	}

	// When the owner starts or stops moving
	protected virtual void Effect(bool moving)
	{
	}
}
