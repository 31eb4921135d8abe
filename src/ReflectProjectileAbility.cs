/*
 * Lets a unit block enemy shots and send them back. Effect plays the block animation and cancels
 * the owner's next damage when the attacker fires point projectiles (Radius not above zero) and
 * the owner isn't shooting. Deflect, subscribed in Initialize to the owner's projectile hits,
 * turns the hit projectile round and spawns a pooled copy of the shooter's projectile. That copy
 * flies back at the owner's targets with the same damage.
 */
using UnityEngine;

public class ReflectProjectileAbility : Ability
{
    [SerializeField] private float _accuracy;

    private const string _animBlock = "Block";
    private int _animBlockHash;

    public override void Initialize()
    {
        _animBlockHash = Animator.StringToHash(_animBlock);
        _owner.OnProjectileHit += Deflect;
    }

    protected override void Effect(Character character)
    {
        if (_owner.Shooting)
            return;

        if (character && character.Archer.ShootMode == archer.shootMode.Projectile &&
            character.Archer.Projectile.Radius <= 0f)
        {
            _owner.Animator.SetTrigger(_animBlockHash);
            _owner.CancelNextDamage();
            _owner.Archer.PlayShootSound();
        }
    }

    void Deflect(Projectile projectile)
    {
        if (projectile.Radius > 0f || _owner.Shooting) return;

        // Turning the incoming projectile 180 degrees about the vertical axis gives the return
        // direction for the new copy.
        projectile.transform.Rotate(Vector3.up * 180);
        Quaternion rotation = projectile.transform.rotation;

        Projectile instance = null;

        instance = Manager.Instance.GetProjectile(Spawn(projectile.Owner.Archer.Projectile.gameObject,
            projectile.transform.position, rotation));
        instance.Setup(projectile.Owner.Archer.Projectile.name);
        instance.Shoot(_owner.Archer.TargetsLayer, projectile.Damage, projectile.Owner.Archer.BulletLifeTime, 0f, _owner);
    }

    Transform Spawn(GameObject gameobject, Vector3 position, Quaternion rotation)
    {
        PathologicalGames.SpawnPool spawnpool = null;
        // Pools are keyed by prefab name and created the first time that prefab is spawned.
        if (!PathologicalGames.PoolManager.Pools.TryGetValue(gameobject.name, out spawnpool))
        {
            spawnpool = PathologicalGames.PoolManager.Pools.Create(gameobject.name);
        }

        return spawnpool.Spawn(gameobject.transform, position, rotation);
    }
}
