/*
 * While the owner moves it goes underground. The Underground animation flag is set, its collider
 * is turned off so it takes no physics contacts, and attack input is disabled. Stopping reverses
 * all three.
 */
using UnityEngine;

public class UndergroundAbility : Ability
{
    private bool _moving;
    private Collider _collider;

    private const string _animUnderground = "Underground";
    private int _animUndergroundHash;

    public override void Initialize()
    {
        _animUndergroundHash = Animator.StringToHash(_animUnderground);
        _collider = _owner.GetComponent<Collider>();
    }

    protected override void Effect(bool moving)
    {
        _moving = moving;
        _owner.Animator.SetBool(_animUndergroundHash, _moving);
        _collider.enabled = !_moving;
        _owner.AttackInputEnabled = !_moving;
    }
}
