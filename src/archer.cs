/*
 * Runs one character's attack from ManageFixedUpdate, which an outside caller must invoke every
 * step. Two shared timers gate firing: _currentShootRate counts up past _shootRate as a cooldown,
 * and _currentAttackCharge counts down from _attackCharge as a wind-up. Shoot either switches on
 * the DamageArea object or starts the bullet coroutine. That coroutine applies aim error, waits
 * _bulletDelay, then resolves the hit for the chosen shootMode. Bomber self-explosion and teleport
 * movement are handled directly in ManageFixedUpdate. When GameSetup.Pooling is on, spawned
 * objects come from a pool keyed by the prefab's name.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;
using Random = UnityEngine.Random;

public class archer : MonoBehaviour
{
    #region Properties

    /// <summary>
    /// Cached in Awake; later code uses _character and, in most paths, _animator without null
    /// checks.
    /// </summary>
    private Character _character;
    private NavMeshAgent _agent;
    private Animator _animator;
    private Transform _transform;

    public Transform[] ExtraSpawners
    {
        get { return _extraSpawners; }
    }

    public float KnockBackForce
    {
        get { return _knobackForce; }
    }

    /// <summary>
    /// True once the countdown reaches zero or below. With _attackCharge at 0 it is true from
    /// Awake, since the countdown starts equal to it.
    /// </summary>
    public bool AttackCharged
    {
        get { return _currentAttackCharge <= 0 ? true : false; }
    }

    /// <summary>
    /// True only while the countdown has started draining but not finished. For example, with
    /// _attackCharge 1, a current value of 0.4 is true and a value of 1 is false.
    /// </summary>
    public bool AttackCharging
    {
        get { return _currentAttackCharge > 0 && _currentAttackCharge < _attackCharge? true : false; }
    }

    public float BulletLifeTime
    {
        get { return _bulletLifeTime; }
    }

    public Projectile Projectile
    {
        get { return _projectilePrefab; }
    }

    public DamageArea DamageArea
    {
        get { return _damageArea; }
    }

    public float Radius
    {
        get { return _radius; }
    }

    public shootMode ShootMode
    {
        get { return _shootMode; }
    }

    public float ShootRate
    {
        get { return _shootRate; }
    }

    /// <summary>
    /// Elapsed cooldown divided by _shootRate; it goes above 1 once a shot is ready. A _shootRate
    /// of 0 yields infinity or NaN.
    /// </summary>
    public float ShootRatePercent
    {
        get { return _currentShootRate/_shootRate; }
    }

    public LayerMask TargetsLayer
    {
        get { return _targetsLayer; }
        set { _targetsLayer = value; }
    }

    public float AccuracyMarginError
    {
        set { _accuracyMarginError = value; }
        get { return _accuracyMarginError; }
    }

    public bool AlternateSpawn
    {
        get { return _alternateSpawn; }
    }

    public float AttackCharge
    {
        get { return _attackCharge; }
    }

    #endregion

    void Awake()
    {
        _transform = transform;
        _character = GetComponent<Character>();
        _animator = GetComponentInChildren<Animator>();
        _agent = GetComponent<NavMeshAgent>();

        // The agent is optional; speed and acceleration are recorded only when one exists.
        if (_agent)
        {
            _originalSpeed = _agent.speed;
            _orignalAcceleration = _agent.acceleration;
        }

        // Built once from _bulletDelay, so later changes to _bulletDelay are not reflected in this
        // object.
        _delay = new WaitForSeconds(_bulletDelay);

        // The damage area starts hidden and gets the character's damage and the shoot rate; Shoot
        // and ManageFixedUpdate toggle it afterwards.
        if (_damageArea)
        {
            _damageArea.gameObject.SetActive(false);

            _damageArea.Damage = _character.damage;
            _damageArea.Rate = ShootRate;
        }

        // Starting the countdown full means any positive _attackCharge must be drained before the
        // first attack counts as charged.
        _currentAttackCharge = _attackCharge;
    }

    /// <summary>
    /// Looks up a PoolManager pool by the prefab's name and creates it on first use. Prefabs that
    /// share a name therefore share one pool.
    /// </summary>
    Transform Spawn(GameObject gameobject,Vector3 position, Quaternion rotation) {
        PathologicalGames.SpawnPool sp;
        if (!PathologicalGames.PoolManager.Pools.TryGetValue(gameobject.name, out sp)) {
            sp = PathologicalGames.PoolManager.Pools.Create(gameobject.name);
        }

        return sp.Spawn(gameobject.transform, position, rotation);
    }

    public void ManageFixedUpdate()
    {
        // Nothing runs without a Manager, while paused or set, or after the character dies.
        if (!Manager.Instance)
            return;

        if (Manager.Instance.Paused || Manager.Instance.GameSet)
            return;

        if(_character.Dead)
            return;

        // Player, remote and Tackle characters advance the cooldown here. Other characters advance
        // it inside Shoot, so their cooldown only moves on steps where they are shooting.
        if (_character.Controlled || _character.IsRemoteControlled || _character.AttackMode == Character.attackMode.Tackle)
            _currentShootRate += Time.deltaTime;

        // In Tackle mode, shooting and its animation stay forced off until the cooldown passes
        // _shootRate.
        if (_character.AttackMode == Character.attackMode.Tackle)
        {   
            if (_currentShootRate <= _shootRate)
            {
                _character.SetShooting(false);
                _animator.SetBool(_character.ShootBHash, false);
            }
        }

        // Set only for controlled teleporters whose target is in the teleport band; it suppresses
        // the ordinary Shoot call below.
        bool wait = false;
        // While shooting with the cooldown ready (Bomber needs only shooting), the charge drains
        // at real time. Otherwise it refills at half speed, clamped to _attackCharge. For example,
        // with _attackCharge 1 it drains in one second and refills from 0 in two.
        if ((_character.Shooting && _currentShootRate > _shootRate)
            || (_character.Shooting && _shootMode == shootMode.Bomber))
        {
            if (_attackCharge > 0)
            {
                _currentAttackCharge -= Time.deltaTime;

                _animator.SetBool(_character.ChargeAttackHash, AttackCharging);
            }
        }
        else
        {   
            if (_attackCharge > 0)
            {   
                _animator.SetBool(_character.ChargeAttackHash, AttackCharging);
                _animator.SetBool(_character.Charged_AttackHash, false);
            }

            if (_currentAttackCharge < _attackCharge)
            {
                _currentAttackCharge += Time.deltaTime * .5f;
                if (_currentAttackCharge > _attackCharge)
                    _currentAttackCharge = _attackCharge;
            }
        }

        //if player is not very close to target dont fire
        float currentDistance = 0f;
        Vector3 direction = Vector3.zero;
        if (_character.Controlled || _character.IsRemoteControlled)
        {
            if (_shootMode == shootMode.Teleport && _character.CurrentTarget)
            {
                currentDistance =  (_transform.position - _character.CurrentTarget.Position).magnitude;
                direction = (_character.CurrentTarget.Position - _transform.position).normalized;

                // For example, with _teleportDistance 10 and _distance 2, a target 6 away sets
                // wait, while a target 1.5 away allows a normal shot.
                if (currentDistance <= _teleportDistance && currentDistance > _distance)
                    wait = true;
            }
        }

        if (_character.Shooting && !wait)
        {   
            if (_shootMode == shootMode.Bomber)
            {
                // Once charged, Bomber damages every character found in _radius, shows the
                // explosion, then deals 10000 damage to itself from a random point within a unit
                // and hides.
                if (!AttackCharged)
                    return;

                var cols = Physics.OverlapSphere(_transform.position, _radius, TargetsLayer);

                foreach (var col in cols)
                {
                    var chara = Manager.Instance.GetCharacter(col);

                    if (chara)
                        chara.Damage(_character.damage, _transform.position, _knobackForce, _force, _radius, _character, false);
                }

                if (_explosionEffect)
                {
                    if (!Manager.Instance.GameSetup.Pooling)
                        Instantiate(_explosionEffect, transform.position, Quaternion.identity);
                    else
                        Spawn(_explosionEffect, transform.position, Quaternion.identity);
                }

                _character.Damage(10000, _transform.position + SyncedRandom.insideUnitSphere, _knobackForce, _force, _radius, _character, false);
                _character.Hide();
            }
            else
                Shoot();
        }
        else if (ShootMode == shootMode.DamageArea)
        {
            // When not shooting and charged, the damage area and shoot animation are turned off.
            if (!AttackCharged)
                return;

            _animator.SetBool(_character.ShootBHash, false);
            _damageArea.gameObject.SetActive(false);
        }
        else if (ShootMode == shootMode.Teleport && _character.CurrentTarget) {
            // Teleport moves only once charged. Controlled characters sweep a 0.2-radius sphere
            // along their facing; others cast a ray toward the target, and only inside the band
            // between _distance and _teleportDistance.
            if (!AttackCharged)
                return;

            if (_character.Controlled || _character.IsRemoteControlled)
            {
                if (_character.Shooting) {
                    Debug.DrawRay(_transform.position + _originOffset, _transform.forward * _teleportDistance, Color.cyan, 0.2f);

                    RaycastHit hit;
                    if (Physics.SphereCast(_transform.position + _originOffset, 0.2f, _transform.forward, out hit, _teleportDistance, TargetsLayer)) {
                        Character character = Manager.Instance.GetCharacter(hit.collider);
                        if (character)
                        {
                            if (_teleportEffect)
                            {
                                if (!Manager.Instance.GameSetup.Pooling)
                                    Instantiate(_teleportEffect, _transform.position, Quaternion.identity);
                                else
                                    Spawn(_teleportEffect, _transform.position, Quaternion.identity);
                            }

                            // Stops 2 units short of the hit, floored at 0. For example, a hit at
                            // 7.5 moves 5.5 units and a hit at 1 moves none.
                            var distance = hit.distance - 2;
                            if (distance < 0)
                                distance = 0;

                            // The turn faces the current target rather than the character that was
                            // hit, and the move uses the new local forward.
                            _transform.LookAt(_character.CurrentTarget.Position);
                            _transform.Translate(Vector3.forward * distance);

                            if (_teleportEffect)
                            {
                                if (!Manager.Instance.GameSetup.Pooling)
                                    Instantiate(_teleportEffect, _transform.position, Quaternion.identity);
                                else
                                    Spawn(_teleportEffect, _transform.position, Quaternion.identity);
                            }
                        }
                    }
                }
            }
            else
            {
                // The same band test as the wait check above, recomputed for non-controlled
                // characters.
                currentDistance =  (_transform.position - _character.CurrentTarget.Position).magnitude;
                direction = (_character.CurrentTarget.Position - _transform.position).normalized;

                if (currentDistance <= _teleportDistance && currentDistance > _distance)
                {   
                    Debug.DrawRay(_transform.position + _originOffset, direction * _teleportDistance, Color.cyan, 0.05f);

                    RaycastHit hit;
                    if (Physics.Raycast(_transform.position + _originOffset, direction, out hit, _teleportDistance, TargetsLayer)) {
                        Character character = Manager.Instance.GetCharacter(hit.collider);
                        if (character)
                        {
                            if (_teleportEffect)
                            {
                                if (!Manager.Instance.GameSetup.Pooling)
                                    Instantiate(_teleportEffect, _transform.position, Quaternion.identity);
                                else
                                    Spawn(_teleportEffect, _transform.position, Quaternion.identity);
                            }

                            var distance = hit.distance - 2;
                            if (distance < 0)
                                distance = 0;

                            _transform.LookAt(_character.CurrentTarget.Position);
                            _transform.Translate(Vector3.forward * distance);

                            if (_teleportEffect)
                            {
                                if (!Manager.Instance.GameSetup.Pooling)
                                    Instantiate(_teleportEffect, _transform.position, Quaternion.identity);
                                else
                                    Spawn(_teleportEffect, _transform.position, Quaternion.identity);
                            }
                        }
                    }
                }
            }
        }
    }

    public void PlayShootSound()
    {
        // Random.Range with ints excludes the upper bound, so every clip index is reachable and
        // none overflows. An empty array plays nothing.
        if (_shootSound.Length > 0)
            ManagerAudio.Instance.Play(_shootSound[Random.Range(0, _shootSound.Length)], ManagerAudio.playMode.Normal);
    }

    #region Shoot Variables

    /// <summary>
    /// Prefab launched in Rigidbody mode; arrowSpawner is the main origin for Rigidbody and
    /// Projectile shots.
    /// </summary>
    public Arrow arrow;
    public Transform arrowSpawner;

    [Tooltip("Shoot from only one spawner at a time in order")]
    [SerializeField]
    bool _alternateSpawn;
    /// <summary>
    /// With _alternateSpawn, 0 selects arrowSpawner and values 1 to n select _extraSpawners[value -
    /// 1].
    /// </summary>
    int _currentSpawner;

    [SerializeField]
    Transform[] _extraSpawners;

    public GameObject animationArrow;
    [SerializeField]
    AudioClip[] _shootSound;

    bool shooting;
    Arrow newArrow;
    float shootingForce;

    [SerializeField]
    float _bulletDelay = 0;
    float _currentBulletDelay;
    WaitForSeconds _delay;

    [Range(0, 0.1f)]
    [SerializeField]
    //0 means perfect aim
    [Tooltip("0 means perfect aim")]
    float _accuracyMarginError;

    [SerializeField]
    //Make projectiles point directly to the target
    [Tooltip("Make projectiles point directly to the target")]
    bool _pointAtTarget;

    [SerializeField]
    float _shootRate;
    /// <summary>
    /// Counts up in seconds; a shot is allowed once it exceeds _shootRate, and it is reset to 0
    /// when a bullet fires.
    /// </summary>
    float _currentShootRate;

    [SerializeField]
    float _knobackForce;

    [SerializeField]
    //Wait time before perform attack, don't confuse with attack rate
    [Tooltip("Wait time before perform attack, don't confuse with attack rate")]
    float _attackCharge;
    /// <summary>
    /// Counts down toward zero while shooting; AttackCharged reads it.
    /// </summary>
    float _currentAttackCharge;

    bool _chargeCompleted;
    #endregion

    #region Shoot Methods
    [SerializeField]
    shootMode _shootMode;

    [SerializeField]
    float _duration = .1f;

    /// <summary>
    /// Reach of the Instant, Teleport strike and Beam casts, and the inner limit of the teleport
    /// band.
    /// </summary>
    [SerializeField]
    float _distance = 1;

    [Header("Instant Shoot Mode")]
    [SerializeField]
    GameObject _trail;

    [SerializeField]
    Vector3 _originOffset = Vector3.up;

    [SerializeField]
    LayerMask _targetsLayer;

    /// <summary>
    /// Moves the InstantArea sphere's centre forward along the character's facing.
    /// </summary>
    [SerializeField]
    float _forwardOriginOffset;

    [SerializeField]
    float _bulletLifeTime = 1;
    [Header("Projectile Mode")]
    [SerializeField]
    Projectile _projectilePrefab;

    [Header("Damage Area Mode")]
    [SerializeField]
    DamageArea _damageArea;

    [SerializeField]
    [Header("Bomber Mode")]
    GameObject _explosionEffect;
    [SerializeField]
    float _radius;
    /// <summary>
    /// In Rigidbody mode this is the arrow's launch speed; in area modes it is passed to Damage
    /// together with _radius.
    /// </summary>
    [SerializeField]
    float _force;
    [SerializeField]
    float _teleportDistance;

    [SerializeField]
    GameObject _teleportEffect;

    #endregion

    float _originalSpeed;
    float _orignalAcceleration;

    /// <summary>
    /// Explicit values keep serialized inspector choices stable; renumbering would change which
    /// mode existing objects use.
    /// </summary>
    public enum shootMode
    {
        Rigidbody = 0,
        Instant = 1,
        Projectile = 2,
        DamageArea = 3,
        Bomber = 4,
        InstantArea = 5,
        Teleport = 6,
        Beam = 7
    }

    //Attack
    IEnumerator bullet()
    {
        // Fires only when charged and a target exists. The cooldown is reset before the first
        // yield, so it already reads 0 when Shoot continues after StartCoroutine.
        if (AttackCharged && _character.CurrentTarget)
        {
            _currentShootRate = 0;

            var offsetRotation = _character.BaseTransform.rotation;

            // Non-controlled characters with _pointAtTarget aim the spawner at the target's body
            // centre; others use BaseTransform's rotation.
            if (_pointAtTarget && (!_character.Controlled && !_character.IsRemoteControlled)) {
                arrowSpawner.LookAt(_character.CurrentTarget.BodyCenter);
                offsetRotation = arrowSpawner.rotation;
            }

            var margin = AccuracyMarginError;

            if (_character.Controlled || _character.IsRemoteControlled)
            {
                // For example, a margin of 0.08 becomes 0.04 when controlled and 0.02 while
                // scoping.
                margin = AccuracyMarginError * .5f;

                if (_character.Scoper)
                {
                    if (_character.Scoper.Scoping)
                        margin = AccuracyMarginError * .25f;
                }
            }

            offsetRotation.w += SyncedRandom.Range(-margin, margin);
            offsetRotation.x += SyncedRandom.Range(-margin, margin);
            offsetRotation.y += SyncedRandom.Range(-margin, margin);
            offsetRotation.z += SyncedRandom.Range(-margin, margin);

            // The target can be lost during the delay, so it is checked again before anything is
            // spawned.
            yield return new WaitForSeconds(_bulletDelay);

            if (_character.CurrentTarget)
            {   
                PlayShootSound();

                if (ShootMode == shootMode.Rigidbody)
                {
                    if (!Manager.Instance.GameSetup.Pooling)
                        newArrow = Instantiate(arrow, arrowSpawner.position, offsetRotation);
                    else
                        newArrow = Spawn(arrow.gameObject, arrowSpawner.position, offsetRotation).GetComponent<Arrow>();

                    newArrow.Damage = _character.damage;
                    // VelocityChange ignores mass, so the arrow leaves at exactly _force along its
                    // forward axis.
                    newArrow.Body.AddForce(newArrow.transform.forward * _force, ForceMode.VelocityChange);
                }
                else if (ShootMode == shootMode.Projectile)
                {
                    var proceed = true;

                    // In alternating mode the main spawner fires only when the counter is 0;
                    // otherwise every spawner fires at once.
                    if (_alternateSpawn)
                    {
                        if (_currentSpawner > 0)
                            proceed = false;
                    }
                    
                    if(proceed)
                    {
                        Projectile p = null;

                        if (!Manager.Instance.GameSetup.Pooling)
                            p = Instantiate(_projectilePrefab, arrowSpawner.position, offsetRotation);
                        else
                        {
                            // The pooled path gets the Projectile through the Manager and calls
                            // Setup with the prefab's name before shooting.
                            p = Manager.Instance.GetProjectile(Spawn(_projectilePrefab.gameObject, arrowSpawner.position, offsetRotation));
                            p.Setup(_projectilePrefab.name);
                        }

                        p.Shoot(TargetsLayer, _character.damage, _bulletLifeTime, _knobackForce, _character);
                    }

                    int i = 0;
                    foreach (var extraSpawner in _extraSpawners)
                    {
                        proceed = true;

                        if (_alternateSpawn)
                        {
                            // Extra spawner i fires only when the counter equals i + 1.
                            if (_currentSpawner != i + 1)
                                proceed = false;
                        }

                        if (proceed)
                        {
                            // Each extra spawner starts from a fresh base rotation and gets its
                            // own noise.
                            offsetRotation = _character.BaseTransform.rotation;

                            if (_pointAtTarget && (!_character.Controlled && !_character.IsRemoteControlled))
                            {
                                extraSpawner.LookAt(_character.CurrentTarget.BodyCenter);
                                offsetRotation = extraSpawner.rotation;
                            }

                            offsetRotation.w += SyncedRandom.Range(-margin, margin);
                            offsetRotation.x += SyncedRandom.Range(-margin, margin);
                            offsetRotation.y += SyncedRandom.Range(-margin, margin);
                            offsetRotation.z += SyncedRandom.Range(-margin, margin);

                            Projectile p2 = null;

                            if (!Manager.Instance.GameSetup.Pooling)
                                p2 = Instantiate(_projectilePrefab, extraSpawner.position, offsetRotation);
                            else
                            {
                                p2 = Manager.Instance.GetProjectile(Spawn(_projectilePrefab.gameObject, extraSpawner.position, offsetRotation));
                                p2.Setup(_projectilePrefab.name);
                            }

                            p2.Shoot(TargetsLayer, _character.damage, _bulletLifeTime, _knobackForce, _character);
                        }

                        i++;
                    }

                    if (_alternateSpawn)
                    {
                        // Wraps past the last extra spawner. With two extras, the firing origin
                        // cycles 0, 1, 2, 0, and so on.
                        _currentSpawner++;

                        if (_currentSpawner > _extraSpawners.Length)
                            _currentSpawner = 0;
                    }
                }
                else if (ShootMode == shootMode.Instant)
                {
                    // Controlled characters fire along their facing; others aim at the target's
                    // body centre. Only the first collider within _distance is considered.
                    var fromPos = _transform.position + _originOffset;
                    var direction = Vector3.zero;

                    if (_character.Controlled || _character.IsRemoteControlled)
                        direction = _character.BaseTransform.forward;
                    else
                        direction = (_character.CurrentTarget.BodyCenter - fromPos).normalized;

                    Debug.DrawRay(fromPos, direction * _distance, Color.magenta, .2f);

                    RaycastHit hit;
                    if (Physics.Raycast(fromPos, direction, out hit, _distance, TargetsLayer)) {
                        Character character = Manager.Instance.GetCharacter(hit.collider);
                        if (character)
                            character.Damage(_character.damage, _transform.position, _knobackForce, 0, 0, _character, false);
                    }

                    if (_trail)
                    {
                        _trail.SetActive(true);

                        // Suspends the coroutine so the trail stays visible for _duration, then
                        // hides it.
                        yield return new WaitForSeconds(_duration);

                        _trail.SetActive(false);
                    }
                }
                else if (ShootMode == shootMode.InstantArea) {
                    // Air targets raise the sphere 5 units; ground targets keep it at character
                    // height.
                    var addHeight = Vector3.up;

                    if (_character.CurrentTarget.TerrainType == Character.terrainType.Air)
                        addHeight = addHeight * 5;
                    else
                        addHeight = addHeight * 0;

                    var cols = Physics.OverlapSphere(_transform.position + ((_transform.forward * _forwardOriginOffset) + addHeight), 
                                _radius, TargetsLayer);

                    foreach (var col in cols)
                    {
                        var chara = Manager.Instance.GetCharacter(col);

                        if (chara)
                            chara.Damage(_character.damage, _transform.position, _knobackForce, _force, _radius, _character, false);
                    }
                }
                else if (ShootMode == shootMode.Teleport) {
                    // The strike after a teleport is a plain ray along the character's current
                    // facing.
                    RaycastHit hit;
                    if (Physics.Raycast(_transform.position + _originOffset, _transform.forward, out hit, _distance, TargetsLayer)) {
                        Character character = Manager.Instance.GetCharacter(hit.collider);
                        if (character)
                            character.Damage(_character.damage, _transform.position, _knobackForce, 0f, 0f, _character, false);
                    }
                }
                else if (ShootMode == shootMode.Beam) {
                    var origin = _transform;
                    if (arrowSpawner)
                        origin = arrowSpawner;

                    // Sweeps a sphere of radius 1 from the character's offset origin along
                    // arrowSpawner's forward, or its own forward without a spawner, and damages
                    // every character collider it passes.
                    var cols = Physics.SphereCastAll(_transform.position + _originOffset, 1, origin.forward, 
                        _distance, TargetsLayer);

                    foreach (var col in cols)
                    {
                        var chara = Manager.Instance.GetCharacter(col.collider);

                        if (chara)
                            chara.Damage(_character.damage, _transform.position, _knobackForce, _force, _radius, _character, false);
                    }

                    if (_trail)
                    {
                        _trail.SetActive(true);

                        yield return new WaitForSeconds(_duration);

                        _trail.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Editor-only visuals. The InstantArea sphere drawn here includes the forward offset but not
    /// the air-target height.
    /// </summary>
    void OnDrawGizmos()
    {
        if (arrowSpawner)
            Debug.DrawRay(arrowSpawner.position, arrowSpawner.right * _distance, Color.blue, 1.01f);
        else
            Debug.DrawRay(transform.position + _originOffset, transform.forward * _distance, Color.blue, 1.01f);

        if (_shootMode == shootMode.InstantArea) {
            var fromPos = transform.position + (transform.forward * _forwardOriginOffset);

            Color c = Color.red;
            Gizmos.color = c;
            Gizmos.DrawWireSphere(fromPos, _radius);
            c.a = 0.1f;
            Gizmos.color = c;
            Gizmos.DrawSphere(fromPos, _radius);
        }else if (_shootMode == shootMode.Teleport) {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, _teleportDistance);
        }
        else if (_shootMode == shootMode.Bomber) {
            Color c = Color.red;
            Gizmos.color = c;
            Gizmos.DrawWireSphere(transform.position, _radius);
        }
    }

    void Shoot()
    {
        // DamageArea mode switches the area and animation on every call; ManageFixedUpdate
        // switches them off once shooting stops.
        if (ShootMode == shootMode.DamageArea)
        {
            _animator.SetBool(_character.ShootBHash, true);
            _damageArea.gameObject.SetActive(true);
        }
        else
        {   
            // The coroutine starts whenever the cooldown is ready, but it fires only when charged.
            if (_currentShootRate > ShootRate)
            {
                if(_animator)
                    _animator.SetBool(_character.ShootBHash, true);

                StartCoroutine(bullet());

                // Because bullet resets the cooldown synchronously, this check sees the same
                // charge state it used. A fired shot restarts the wind-up and triggers the
                // charged-attack animation.
                if (AttackCharged)
                {   
                    if (_attackCharge > 0)
                    {
                        _currentAttackCharge = _attackCharge;
                        _animator.SetBool(_character.Charged_AttackHash, true);
                    }

                    _currentShootRate = 0;
                }
            }
            else
            {
                if (_animator)
                    _animator.SetBool(_character.ShootBHash, false);
            }

            // Non-controlled characters advance their cooldown here rather than in
            // ManageFixedUpdate.
            if (!_character.Controlled && !_character.IsRemoteControlled)
                _currentShootRate += Time.deltaTime;
        }
    }
}
