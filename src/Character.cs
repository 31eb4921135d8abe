/*
 * Runs one battle unit: it picks a target, moves with a NavMeshAgent, drives animator parameters,
 * and takes damage, knockback and death. It can also be flown in first person by the player and
 * kept in step with a second player over Photon. Awake reads the performance settings and caches
 * the agent. Start then settles the team, tag, animator hashes and registration. From then on,
 * outside code drives the unit each frame through ManageUpdate and ManageFixedUpdate, not through
 * Unity's Update. In a multiplayer room, changes to damage, target, shooting, movement and control
 * go out as Photon events keyed by photonID. Each client applies them after a shared delay, so
 * enemy units here follow the other player's decisions.
 */
using LostPolygon.SwiftShadows;
using PathologicalGames;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine.AI;
using UnityEngine.Experimental.Director;
using UnityEngine.SceneManagement;
/// <summary>
/// IPunObservable lets a PhotonView stream this unit's transform through OnPhotonSerializeView once
/// SyncWithView switches synchronization on.
/// </summary>
public class Character : MonoBehaviour, IPunObservable {
    /// <summary>
    /// Ally and Enemy make SetupTeam rewrite tag, attackTag and layers. Auto returns before any
    /// change. Neutral matches no branch there, so it also leaves the prefab's tag and layers as
    /// they are.
    /// </summary>
    public enum teaming { Auto, Ally, Enemy, Neutral }
    /// <summary>
    /// Read by findCurrentTarget. Ground and Air weigh only that terrain. GroundAndAir weighs both
    /// and ends with the nearest of either. AirThenGround weighs ground units only until the first
    /// air unit in the list has been seen.
    /// </summary>
    public enum targetType { Ground, Air, GroundAndAir, AirThenGround }
    [SerializeField]
    private teaming _team;
    /// <summary>
    /// Applied in ManageUpdate once the current target is within stopping distance. StopMovement
    /// only halts. CircleAround strafes to the unit's right. PassThrough and Tackle set an extra
    /// point beyond the target, and Tackle also snaps that point onto the NavMesh.
    /// </summary>
    public enum attackMode { StopMovement, CircleAround, PassThrough, Tackle}
    public enum terrainType { Ground, Air }
    /// <summary>
    /// Start casts the value to int and sends it to the animator's WeaponType_int parameter. The
    /// position of each entry is therefore the number the animator controller sees, and inserting
    /// or reordering entries shifts every value after it.
    /// </summary>
    private enum weaponType
    {
        NoWeapon,
        Pistol,
        AssultRifle01,
        AssultRifle02,
        Shotgun,
        SniperRifle,
        Rifle,
        SubMachineGun,
        RPG,
        MiniGun,
        Grenades,
        Melee,
        Bow,
        Spear,
        Longsword,
        Farmer,
        Hammer,
        BigAxe,
        GreatSword,
        SwordAndShield,
        NinjaDoubleSword,
        spear2,
        Sourcer,
        Crossbow,
        Clown,
        Mage,
        BigOrk,
        zombie,
        Doctor,
        Teleport,
        scythes,
        Heavy_Halbert,
        Prisoner,
        SmallDragon,
        Golem,
        BigGolem,
        Dragon,
        Helicopter,
        Crocodile,
        Wiking,
        BloodDemon,
        EvilFairy,
        Dragonslayer,
        DragonMount,
        Elephant,
        Griffin,
        KingCobra,
        Scorpion,
        Tentacles,
        Chicken,
        Boar,
        Bat,
        DualDeagle,
        Cobra,
        DeathKnight,
        Throw,
    }
    [Tooltip("Extra distance to travel on PassThrough and Tackle mode")]
    [SerializeField]
    private float _travelDistance = 20;
    [Tooltip("Attack rotation is the same as idle rotation")]
    [SerializeField]
    private bool _sharedRotation = true;
    [SerializeField]
    private terrainType _terrainType;
    [SerializeField]
    private targetType _targetType;
    [SerializeField]
    private attackMode _attackMode;
    /// <summary>
    /// Seconds between target searches. Awake overwrites it from the debug menu or from GameSetup,
    /// so the value here only applies when Manager is absent.
    /// </summary>
    private float _targetUpdateRate = 2f;
    [SerializeField]
    private bool _haveDeadthAnimation = true;
    [Tooltip("Size of object used by AI to define real distance")]
    [SerializeField]
    private float _size;
    [SerializeField]
    [Tooltip("Resistance to Knockback")]
    private float _mass;
    [HideInInspector]
    public int photonID = -1;
    [SerializeField]
    private bool _bakeMesh = true;
    BattleGrid _grid;
    protected Transform _transform;
    [SerializeField]
    Vector3 _bodyCenterOffset;
    public Vector3 BodyCenter
    {
        get
        {
            // The offset's x runs along forward, its z along right and its y along up. An offset
            // of (1,2,0) therefore puts the center one unit ahead of the unit and two units above
            // it.
            Vector3 center = _transform.forward * _bodyCenterOffset.x;
            center += _transform.right * _bodyCenterOffset.z;
            center += _transform.up * _bodyCenterOffset.y;
            return center + _transform.position;
        }
    }
    /// <summary>
    /// Current health. Awake copies the inspector value into _maxLives, which then caps Heal and is
    /// the denominator of HealthPercent.
    /// </summary>
    public float lives;
    private float _maxLives;
    public float damage;
    [SerializeField][Range(0f,1f)]
    private float _lifeSteal;
    private archer _archer;
    /// <summary>
    /// Outer range. A target farther than this plus its Size is ignored for moving and attacking,
    /// and the unit idles.
    /// </summary>
    protected const float minAttackDistance = 250f;
    public string attackTag, attackCastleTag;
    public ParticleSystem dieParticles;
    [SerializeField]
    private ParticleSystem _healParticles;
    [SerializeField]
    private GameObject _dieEffect;
    private float _originalSpeed;
    [HideInInspector]
    public bool selected;
    private Character _currentTarget;
    private bool _noTargetsLeft;
    private Character _nearestEnemy;
    private bool _attackInputEnabled = true;
    private bool _goExtraTarget;
    private Vector3 _extraTarget;
    /// <summary>
    /// Position caches the transform position on its first read after ManageFixedUpdate clears this
    /// flag. Every reader within one fixed step therefore sees the same value, even if the unit
    /// moved meanwhile.
    /// </summary>
    private bool _positionCached = false;
    private Vector3 _newFramePositionValue;
    /// <summary>
    /// Written at the very end of ManageUpdate, so RotationSpeed read during ManageUpdate measures
    /// the turn made since the previous frame.
    /// </summary>
    private Quaternion _previousRotation;//Used for rotation speed
    [HideInInspector]
    public Vector3 castleAttackPosition;
    protected Animator _animator;
    protected NavMeshAgent agent;
    private Rigidbody _body;
    private GameObject[] enemies;
    private bool goingToClickedPos;
    private float startLives;
    private float defaultStoppingDistance;
    private GameObject castle;
    bool _shooting;
    bool _lastMoveFeedback;

    //ANIMATIONS
    [Header("Animations")]
    [SerializeField]
    weaponType _weaponType;
    [SerializeField]
    private float _bodyRotation;
    [SerializeField]
    private float _attackRotation;
    /// <summary>
    /// Start hashes these names only when an animator exists. The rotation hash is only set when
    /// _haveRotationAnimation is on, and the charge hashes only for archers with AttackCharge &gt;
    /// 0; otherwise they stay 0.
    /// </summary>
    const string _WeaponType_int = "WeaponType_int";
    const string _Body_Horizontal_f = "Body_Horizontal_f";
    const string _Body_Vertical_f = "Body_Vertical_f";
    const string _DeathType_int = "DeathType_int";
    const string _Speed_f = "Speed_f";
    const string _Death_b = "Death_b";
    const string _Shoot_b = "Shoot_b";
    const string _KnockBack = "KnockBack";
    const string _Death_S = "Death_S";
    const string _KnockBack_S = "KnockBack_S";
    const string _Rotation_speed = "Speed_rotation";
    const string _ChargeAttack = "Charge";
    const string _Charged_Attack = "Charged_Attack";
    int _WeaponType_intHash;
    int _Body_Horizontal_fHash;
    int _Body_Vertical_fHash;
    int _DeathType_intHash;
    protected int _Speed_fHash;
    int _Death_bHash;
    int _Shoot_bHash;
    int _ChargeAttackHash;
    int _Charged_AttackHash;
    int _KnockBackHash;
    int _Death_SHash;
    int _KnockBack_SHash;
    int _Rotation_speed_SHash;
    private Vector3 _knockBack;
    private bool _isKnockedBack;
    private bool _dead;
    private bool _cancelNextDamage;
    [SerializeField]
    [Tooltip("Use generic death animation or personalized one")]
    private bool _personalDeathAnimation;
    [Tooltip("Use generic knockback animation or personalized one")]
    [SerializeField]
    private bool _personalKnockbackAnimation;
    [SerializeField]
    private bool _haveRotationAnimation;


    [SerializeField]
    private Transform _fpsCameraPosition;
    [SerializeField]
    private Transform _thirdPersonPosition;
    [SerializeField]
    private Transform _flagHolder;
    private Transform _fpsCamera;
    /// <summary>
    /// When _onlyTargetKilled is on, this timer is never decremented. After the first search, a new
    /// search then only runs once the current target dies and resets the timer to 0.
    /// </summary>
    private float _currentTargetUpdate;//Update current target every delta seconds or if the target was destroyed
    [SerializeField]
    private Ability _ability;
    [SerializeField]
    [Header("Skin")]
    private SkinnedMeshRenderer _renderer;
    [SerializeField]
    private ColorGroup _skinColors;


    //SkinColors
    [System.Serializable]
    public class ColorGroup
    {
        [SerializeField]
        Color32 _targetColor;
        [SerializeField]
        Color32 _newColor;
        [Range(0,0.5f)]
        [SerializeField]
        float _threshold;
        public Color32 TargetColor
        {
            get
            {
                return _targetColor;
            }
        }
        public Color32 NewColor
        {
            get
            {
                return _newColor;
            }
        }
        public float Threshold
        {
            get
            {
                return _threshold;
            }
        }
    }






    /// <summary>
    /// When above zero, Start switches the animator to manual time updates, and Animate advances it
    /// in discrete steps of this length plus a per-unit offset.
    /// </summary>
    float _animatorUpdateRate;
    float _currentAnimatorTime;
    float _animatorUpdateOffset;
    /// <summary>
    /// Looked up in Start only for units that can ride. Mount, UnMount and Start use it to set the
    /// riding leg layer's weight to 1 or 0.
    /// </summary>
    int _rideLayerIndex;
    const string _rideLayer = "RideLegs";
    /// <summary>
    /// Set from the tag in Start. It picks which Manager list is searched for targets, and in
    /// multiplayer whether this client or the other player owns the unit's decisions.
    /// </summary>
    bool _isEnemy;

    //CONTROL
    [Header("Controlling")]
    private bool _controlled;
    [Tooltip("This unit can aim down sights")]
    [SerializeField]
    private Scoper _scoper;
    [SerializeField]
    private Transform _verticalRotator;
    private Transform _baseTransform;
    [Tooltip("Activate when enter fps or tps on this unit")]
    [SerializeField]
    private GameObject _activateOnSelected;
    [SerializeField]
    private bool _canRide, _isRiding;
    private Rideable _rideable;
    [SerializeField]
    private Animator _extraAnimator;
    [SerializeField]
    private bool _neverStop;

    //AOI
    private FieldArea _area;
    private bool _useAreaMode;

    //Targets
    private Character _nearestTarget;
    private float _nearestDistance;

    /// <summary>
    /// Chosen in Awake. When true, targets are only searched again after the current one dies, not
    /// on a timer.
    /// </summary>
    private bool _onlyTargetKilled;

    public Character(){}//Needed



    private bool _isFPS;

    //PHOTON
    private Vector3 remoteUnitPos;
    private Quaternion remoteUnitRot;
    private Quaternion remoteUnitVerticalRot;
    public bool IsRemoteControlled { get; private set; }
    PhotonView photonView;
    /// <summary>
    /// Set when SetShooting starts a change and cleared when DelayedSetShooting applies it. Any
    /// request made in between is dropped.
    /// </summary>
    bool isChangingShootnig = false;
    bool gotRemotePosition = false;
    /// <summary>
    /// Lets the first findCurrentTarget pass run locally even for networked enemy units, and
    /// suppresses the target broadcast on that pass. ManageUpdate clears it at its end.
    /// </summary>
    bool isFirstUpdate = true;


    //DELEGATES
    public delegate void d_projectileHit(Projectile projectile);
    public d_projectileHit OnProjectileHit;
    public delegate void d_preDamage(Character inflicter);
    public d_preDamage OnPreDamage;
    public delegate void d_move(bool moving);
    public d_move OnMove;
    public delegate void d_dead();
    public d_dead OnDead;
    public delegate void d_kill(Character character);
    public d_kill OnKill;


    //PROPERTIES
    public teaming Team
    {
        get
        {
            return _team;
        }
    }
    public float Size
    {
        get
        {
            return _size;
        }
    }
    public float Mass
    {
        get
        {
            return _mass;
        }
    }
    public float HealthPercent
    {
        get
        {
            // With lives 30 and _maxLives 120 this returns 0.25. _maxLives is only filled in
            // Awake, and Heal never lets lives exceed it.
            return lives / _maxLives;
        }
    }
    public float TotalDamage
    {
        get
        {
            // An archer that fires from all spawners at once multiplies its damage. With damage
            // 10, two ExtraSpawners and AlternateSpawn false, the total is 10 + 10·2 = 30. With
            // AlternateSpawn true it stays 10.
            float total = damage;
            if (Archer && !Archer.AlternateSpawn)
            {
                total += damage * Archer.ExtraSpawners.Length;
            }
            return total;
        }
    }
    public archer Archer
    {
        get
        {
            // The archer component is fetched on first use and cached, so units without one repeat
            // the lookup on each access.
            if (!_archer)
            {
                _archer = GetComponent<archer>();
            }
            return _archer;
        }
    }
    public Character CurrentTarget
    {
        get
        {
            return _currentTarget;
        }
    }
    public Vector3 Position
    {
        get
        {
            // The cache is cleared in ManageFixedUpdate. Between fixed steps this returns the
            // first position read, not a live value.
            if (_positionCached)
            {
                return _newFramePositionValue;
            }
            if (!_transform)
            {
                _transform = transform;
            }
            _positionCached = true;
            _newFramePositionValue = _transform.position;
            return _newFramePositionValue;
        }
    }
    public float RotationSpeed
    {
        get
        {
            // Angle in degrees between the current rotation and the one stored at the end of the
            // last ManageUpdate. ManageUpdate compares it with 0.1 to drive the rotation
            // animation.
            return Quaternion.Angle(_transform.rotation, _previousRotation);
        }
    }
    public Animator Animator
    {
        get
        {
            return _animator;
        }
    }
    public NavMeshAgent Agent
    {
        get
        {
            return agent;
        }
    }
    public bool Shooting
    {
        get
        {
            return _shooting;
        }
    }
    public bool Dead
    {
        get
        {
            return _dead;
        }
    }
    public Transform FpsCameraPosition
    {
        get
        {
            return _fpsCameraPosition;
        }
    }
    public bool KnockedBack
    {
        get
        {
            return _isKnockedBack;
        }
    }
    public Transform ThirdPersonPosition
    {
        get
        {
            return _thirdPersonPosition;
        }
    }
    public Transform FlagHolder
    {
        get
        {
            return _flagHolder;
        }
    }
    public SkinnedMeshRenderer Renderer
    {
        get
        {
            return _renderer;
        }
    }
    public ColorGroup SkinColors
    {
        get
        {
            return _skinColors;
        }
    }
    public BattleGrid Grid
    {
        get
        {
            return _grid;
        }
        set
        {
            _grid = value;
        }
    }
    public bool BakeMesh
    {
        get
        {
            return _bakeMesh;
        }
    }
    public bool Controlled
    {
        get
        {
            return _controlled;
        }
        set
        {
            // A unit without a mount halts its agent while the player steers it, since Input moves
            // it by hand with agent.Move, and resumes pathing when released.
            _controlled = value;
            if (!_rideable)
            {
                if (_controlled)
                {
                    agent.Stop();
                }
                else
                {
                    agent.Resume();
                }
            }
            // A present PhotonManager plus more than one player in the room is the test for an
            // active multiplayer match used throughout this class. Event code 4 carries photonID
            // and the new control flag on sequence channel 0.
            if (PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
            {
                object[] data = new object[2];
                data[0] = photonID;
                data[1] = value;
                RaiseEventOptions options = RaiseEventOptions.Default;
                options.SequenceChannel = 0;
                PhotonNetwork.RaiseEvent(4, data, true, options);
                if (photonView != null)
                {
                    // Turns stream synchronization on while controlled, so the other client can
                    // mirror the steered unit.
                    SyncWithView = _controlled;
                }
            }
        }
    }
    public terrainType TerrainType
    {
        get
        {
            return _terrainType;
        }
    }
    public float AbsorbAmount
    {
        get
        {
            // LifeSteal is the fraction of dealt damage that Damage heals back to the inflicter.
            return LifeSteal;
        }
    }
    public FieldArea Area
    {
        get
        {
            return _area;
        }
        set
        {
            _area = value;
        }
    }
    public float LifeSteal
    {
        get
        {
            return _lifeSteal;
        }
        set
        {
            _lifeSteal = value;
        }
    }
    public int ShootBHash
    {
        get
        {
            return _Shoot_bHash;
        }
    }
    public int ChargeAttackHash
    {
        get
        {
            return _ChargeAttackHash;
        }
    }
    public int Charged_AttackHash
    {
        get
        {
            return _Charged_AttackHash;
        }
    }
    public bool IsEnemy
    {
        get
        {
            return _isEnemy;
        }
    }
    public Scoper Scoper
    {
        get
        {
            return _scoper;
        }
    }
    public Transform BaseTransform
    {
        get
        {
            return _baseTransform;
        }
    }
    public bool CanRide
    {
        get
        {
            return _canRide;
        }
    }
    public bool IsFPS
    {
        get
        {
            return _isFPS;
        }
    }
    public bool SyncWithView
    {
        get
        {
            // True when the PhotonView streams in any mode, false when there is no view or
            // synchronization is Off.
            if (photonView == null)
            {
                return false;
            }
            return photonView.synchronization != ViewSynchronization.Off;
        }
        set
        {
            if (photonView == null)
            {
                return;
            }
            // A unit steered by either player always streams, whatever value is passed. Every
            // other branch also resets gotRemotePosition, so ManageUpdate waits for a fresh packet
            // before interpolating again.
            if (Controlled || IsRemoteControlled)
            {
                photonView.synchronization = ViewSynchronization.UnreliableOnChange;
                return;
            }
            if (value)
            {
                photonView.synchronization = ViewSynchronization.UnreliableOnChange;
                gotRemotePosition = false;
            }
            else
            {
                photonView.synchronization = ViewSynchronization.Off;
                gotRemotePosition = false;
            }
        }
    }
    public bool AttackInputEnabled
    {
        get
        {
            return _attackInputEnabled;
        }
        set
        {
            _attackInputEnabled = value;
        }
    }
    public attackMode AttackMode
    {
        get
        {
            return _attackMode;
        }
    }


    /// <summary>
    /// Leaves nine seconds for the death animation and any ragdoll to play before the object is
    /// deactivated.
    /// </summary>
    IEnumerator delayeddeath()
    {
        yield return new WaitForSeconds(9f);
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Without a Manager it returns at once, leaving agent, _transform and _maxLives unset. In that
    /// case Start also stops after SetupTeam.
    /// </summary>
    void Awake()
    {
        if (!Manager.Instance)
        {
            return;
        }
        //DEBUG MENU
        bool shadows = true;
        bool animators = true;
        if (Manager.Instance.GameSetup.EnableIngameDebugMenu)
        {
            shadows = DebugMenu.Options.Shadows;
            _targetUpdateRate = DebugMenu.Options.TargetFrequency;
            animators = DebugMenu.Options.Animators;
            _onlyTargetKilled = DebugMenu.Options.TargetKill;
            _useAreaMode = DebugMenu.Options.AreaMode;
        }
        else
        {
            shadows = Manager.Instance.GameSetup.DisableShadows;
            _targetUpdateRate = Manager.Instance.GameSetup.LookTargetFrequency;
            animators = Manager.Instance.GameSetup.DisableAnimators;
            _onlyTargetKilled = Manager.Instance.GameSetup.OnlyTargetWhenKilled;
            _useAreaMode = Manager.Instance.GameSetup.UseAreaMode;
        }
        //END DEBUG
        if (shadows)
        {
            Destroy(GetComponentInChildren<SwiftShadow>());
        }
        if (animators)
        {
            Destroy(GetComponentInChildren<Animator>());
        }
        agent = GetComponent<NavMeshAgent>();
        if (agent)
        {
            // The base speed that SpeedUp adds to and that the slow-down in ManageUpdate decays
            // back toward.
            _originalSpeed = agent.speed;
            agent.autoBraking = true;
        }
        _maxLives = lives;
        //Cache it
        if (!_transform)
        {
            _transform = transform;
        }
        //Set BaseTransform
        if (_verticalRotator)
        {
            // Consumers needing the pitch-aware transform get the vertical rotator when one
            // exists. Input tilts that rotator for aiming.
            _baseTransform = _verticalRotator;
        }
        else
        {
            _baseTransform = _transform;
        }
        if (_activateOnSelected)
        {//Deactivate everything controller related
            _activateOnSelected.SetActive(false);
        }
    }
    /// <summary>
    /// SetupTeam must run before the tag checks below, because it may rewrite the tag that _isEnemy
    /// is derived from.
    /// </summary>
    void Start()
    {
        SetupTeam();
        if (!Manager.Instance)
        {
            return;
        }

        photonView = GetComponent<PhotonView>();
        if (photonView != null)
        {
            // Sync stays off until Controlled or a remote control event turns it on through
            // SyncWithView.
            photonView.synchronization = ViewSynchronization.Off;//Need to be aware after enable view
        }

        //Set team flag
        if (CompareTag(Manager.Instance.GameSetup.AllyTag))
        {
            _isEnemy = false;
        }
        else if (CompareTag(Manager.Instance.GameSetup.EnemyTag))
        {
            _isEnemy = true;
        }

        // Registers with the Manager on the Player or Enemy side, based on the _isEnemy value just
        // derived. The later AddCharacter(this) call is a separate overload that also runs.
        AddAsCharacter();

        //ANIMATOR
        _animator = GetComponentInChildren<Animator>();
        if (_animator)
        {
            _WeaponType_intHash = Animator.StringToHash(_WeaponType_int);
            _Body_Horizontal_fHash = Animator.StringToHash(_Body_Horizontal_f);
            _Body_Vertical_fHash = Animator.StringToHash(_Body_Vertical_f);
            _DeathType_intHash = Animator.StringToHash(_DeathType_int);
            _Speed_fHash = Animator.StringToHash(_Speed_f);
            _Death_bHash = Animator.StringToHash(_Death_b);
            _Shoot_bHash = Animator.StringToHash(_Shoot_b);
            _KnockBackHash = Animator.StringToHash(_KnockBack);
            _Death_SHash = Animator.StringToHash(_Death_S);
            _KnockBack_SHash = Animator.StringToHash(_KnockBack_S);
            if (_haveRotationAnimation)
            {
                _Rotation_speed_SHash = Animator.StringToHash(_Rotation_speed);
            }
            // The weapon type selects the animation set in the controller, and Body_Horizontal_f
            // starts at the idle body rotation.
            _animator.SetInteger(_WeaponType_intHash, (int)_weaponType);
            _animator.SetFloat(_Body_Horizontal_fHash, _bodyRotation);
            if (CanRide)
            {
                _rideLayerIndex = _animator.GetLayerIndex(_rideLayer);
            }
            if (Archer && Archer.AttackCharge > 0)
            {
                _ChargeAttackHash = Animator.StringToHash(_ChargeAttack);
                _Charged_AttackHash = Animator.StringToHash(_Charged_Attack);
            }
        }
        Manager.Instance.AddCharacter(this);
        selected = false;
        goingToClickedPos = false;
        startLives = lives;
        if (agent)
        {
            defaultStoppingDistance = agent.stoppingDistance;
        }
        findClosestCastle();
        //Ability
        if (_ability)
        {
            // The ability asset is cloned so each unit owns its own copy. It is then bound to this
            // unit with Setup before Initialize runs.
            _ability = Instantiate(_ability);
            _ability.Setup(this);
            _ability.Initialize();
        }
        if (_animator)
        {
            if (_animatorUpdateRate > 0)
            {
                // The random offset of 0 to 0.4 seconds gives each unit a different step interval,
                // so units created together do not all step their animators on the same frame.
                _animatorUpdateOffset = Random.Range(0, 0.4f);
                _animator.SetTimeUpdateMode(DirectorUpdateMode.Manual);
            }
            if (_isRiding)
            {
                _animator.SetLayerWeight(_rideLayerIndex, 1f);
            }
        }
        foreach (Collider c in GetComponents<Collider>())
        {
            // Every collider on the root gets the ragdoll physics material, so a later Ragdoll
            // call tumbles with it.
            c.sharedMaterial = Manager.Instance.GameSetup.RagdollMaterial;
        }
    }
    void OnEnable()
    {
        if (PhotonManager.Instance != null)
        {
            // Subscribes only when a PhotonManager exists. OnDisable always removes the handler,
            // which has no effect if it was never added.
            PhotonNetwork.OnEventCall += this.OnRemoteMessage;
            PhotonManager.Instance.onOtherDisconnected += OnRemotePlayerDisconnected;
        }
    }
    void OnDisable()
    {
        PhotonNetwork.OnEventCall -= this.OnRemoteMessage;
        if (PhotonManager.Instance != null)
        {
            PhotonManager.Instance.onOtherDisconnected -= OnRemotePlayerDisconnected;
        }
    }
    public void SetMaterial(Material material)
    {
        if (_renderer)
        {
            _renderer.material = material;
        }
    }
    public Material ColorIt()
    {
        if (!_renderer)
        {
            return null;
        }
        // The new material starts from the shader alone, so it only carries over _MainTex.
        // GetPixels32 requires the source texture to be readable.
        Material newMaterialRef = new Material(_renderer.sharedMaterial.shader);
        Texture2D oldTexture = (Texture2D)_renderer.sharedMaterial.GetTexture("_MainTex");
        Texture2D newTextureRef = Instantiate(_renderer.sharedMaterial.mainTexture) as Texture2D;
        Color32[] current = oldTexture.GetPixels32();
        Color32[] newTexture = new Color32[current.Length];
        for (int i = 0; i < newTexture.Length; i++)
        {
            // The Color32 values convert to Color with channels in 0–1, so the Threshold range of
            // 0 to 0.5 compares against fractions of full intensity.
            if (ColorEqual(current[i], _skinColors.TargetColor, _skinColors.Threshold))
            {
                newTexture[i] = ColorDifference(current[i], _skinColors.TargetColor, _skinColors.NewColor);
            }
            else
            {
                newTexture[i] = current[i];
            }
        }
        newTextureRef.SetPixels32(newTexture);
        // Apply(true) regenerates the mipmaps from the edited pixels and uploads the texture.
        newTextureRef.Apply(true);
        newMaterialRef.SetTexture("_MainTex", newTextureRef);
        SetMaterial(newMaterialRef);
        return newMaterialRef;
    }
    /// <summary>
    /// Alpha is ignored, and each of r, g and b must differ by strictly less than the threshold, so
    /// a threshold of 0 matches nothing.
    /// </summary>
    private bool ColorEqual(Color color1, Color color2, float threshold)
    {
        return (Mathf.Abs(color1.r - color2.r) < threshold &&
            Mathf.Abs(color1.g - color2.g) < threshold &&
            Mathf.Abs(color1.b - color2.b) < threshold);
    }
    /// <summary>
    /// Each channel lerps from the new color toward the original by the channel's distance from the
    /// target. With original r 0.8, target 0.7 and new 0.2, t = 0.1 and r = 0.2 + 0.6·0.1 = 0.26.
    /// An exact match to the target yields the new color.
    /// </summary>
    private Color ColorDifference(Color original, Color target, Color newColor)
    {
        return new Color
        {
            r = Mathf.Lerp(newColor.r, original.r, Mathf.Abs(original.r - target.r)),
            b = Mathf.Lerp(newColor.b, original.b, Mathf.Abs(original.b - target.b)),
            g = Mathf.Lerp(newColor.g, original.g, Mathf.Abs(original.g - target.g)),
            a = Mathf.Lerp(newColor.a, original.a, Mathf.Abs(original.a - target.a))
        };
    }
    //END SkinColors
    void SetupTeam()
    {
        if(_team== teaming.Auto)
        {
            return;
        }
        // Manager.Instance is read here without a null check, so a team other than Auto needs a
        // Manager.
        GameSetup gs = Manager.Instance.GameSetup;
        //Allied
        if (_team == teaming.Ally)
        {
            tag = gs.AllyTag;
            attackTag = gs.EnemyTag;
            gameObject.layer = gs.AllyUnitLayer.LayerIndex;
            DamageArea dArea = GetComponentInChildren<DamageArea>();
            if (dArea)
            {
                dArea.gameObject.layer = gs.AllyDamageLayer.LayerIndex;
            }
            // An archer's target layer is switched with the team so its shots look for the other
            // side.
            archer a = GetComponent<archer>();
            if (a)
            {
                a.TargetsLayer = gs.AllyTargetLayer;
            }
        }
        //Enemy
        else if (_team == teaming.Enemy)
        {
            tag = gs.EnemyTag;
            attackTag = gs.AllyTag;
            gameObject.layer = gs.EnemyUnitLayer.LayerIndex;
            DamageArea dArea = GetComponentInChildren<DamageArea>();
            if (dArea)
            {
                dArea.gameObject.layer = gs.EnemyDamageLayer.LayerIndex;
            }
            archer a = GetComponent<archer>();
            if (a)
            {
                a.TargetsLayer = gs.EnemyTargetLayer;
            }
        }
    }

    /// <summary>
    /// Virtual so subclasses can register differently. The default sends the unit to the Player
    /// side unless _isEnemy is set.
    /// </summary>
    protected virtual void AddAsCharacter()
    {
        //Set if is ally or enemy
        if (!_isEnemy)
        {
            Manager.Instance.AddCharacter(this, BattleGrid.teamside.Player);
        }
        else if (_isEnemy)
        {
            Manager.Instance.AddCharacter(this, BattleGrid.teamside.Enemy);
        }
    }

    //UPGRADE
    public void Upgrade(GridSlot.upgrade upgrade, float amount)
    {
        if (upgrade == GridSlot.upgrade.Attack)
        {
            damage += amount;
        }
        else if (upgrade == GridSlot.upgrade.Health)
        {
            // The cap becomes the new current health, not the old cap plus the amount. A unit at
            // 60 of 100 given 20 ends at 80 of 80.
            lives += amount;
            _maxLives = lives;
        }
        else if (upgrade == GridSlot.upgrade.Speed)
        {
            NavMeshAgent _agent = GetComponent<NavMeshAgent>();
            _agent.speed += amount;
            // Updating _originalSpeed makes the slow-down in ManageUpdate decay toward the
            // upgraded speed instead of back to the old one.
            _originalSpeed = agent.speed;
        }
    }

    //RIDE
    public void Mount(Rideable rideable)
    {
        // Ignored for units that cannot ride or are already mounted.
        if (!_canRide || _isRiding)
        {
            return;
        }
        _rideable = rideable;
        // The unit is parented to the seat at zero local pose, hands its current target and
        // stopping distance to the mount, and disables its own agent so the mount's agent carries
        // it.
        _transform.SetParent(_rideable.Seat);
        _transform.localPosition = Vector3.zero;
        _transform.localRotation = Quaternion.identity;
        _isRiding = true;
        _rideable.Target = CurrentTarget;
        _rideable.Agent.stoppingDistance = Agent.stoppingDistance;
        if (_animator)
        {
            _animator.SetLayerWeight(_rideLayerIndex, 1f);
        }
        //Agent
        agent.enabled = false;
    }
    private void UnMount()
    {
        // Does nothing when no mount was ever set. Otherwise it releases the seat, unparents the
        // unit and drops the riding leg layer.
        if (_rideable)
        {
            _rideable.DesMount();
            _transform.SetParent(null);
            _isRiding = false;
            if (_animator)
            {
                _animator.SetLayerWeight(_rideLayerIndex, 0f);
            }
        }
    }
    //CONTROL
    public void FpsMode(Transform camera)
    {
        // The camera is parented to the first-person anchor at zero local pose, and objects needed
        // only while steering are shown. ExitFPS reverses this, unparenting the camera at its
        // current world pose.
        _isFPS = true;
        _fpsCamera = camera;
        _fpsCamera.SetParent(FpsCameraPosition);
        _fpsCamera.localPosition = Vector3.zero;
        _fpsCamera.localRotation = Quaternion.identity;
        if (_activateOnSelected)
        {
            _activateOnSelected.SetActive(true);
        }
    }
    public void ExitFPS()
    {
        _isFPS = false;
        if (_activateOnSelected)
        {
            _activateOnSelected.SetActive(false);
        }
        if (_fpsCamera)
        {
            _fpsCamera.SetParent(null);
            _fpsCamera = null;
        }
    }
    private Transform Spawn(GameObject gameobject, Vector3 position, Quaternion rotation)
    {
        SpawnPool _pool;
        // Pools are keyed by prefab name and created on first use, so prefabs sharing a name share
        // a pool.
        if (!PoolManager.Pools.TryGetValue(gameobject.name, out _pool))
        {
            _pool = PoolManager.Pools.Create(gameobject.name);
        }
        return _pool.Spawn(gameobject.transform, position, rotation);
    }
    public void Heal(float amount, bool showparticles)
    {
        // Returns only at exactly full health. Otherwise the result is clamped to the cap, so
        // lives 90 of 100 healed by 25 ends at 100.
        if (lives == _maxLives)
            return;
        lives += amount;
        if (lives > _maxLives)
        {
            lives = _maxLives;
        }
        if (_healParticles)
        {
            // Particles play only when asked for. The lifesteal heal in Damage passes false.
            if (showparticles)
            {
                if (!Manager.Instance.GameSetup.Pooling)
                {
                    Instantiate(_healParticles, _transform.position, _transform.rotation);
                }
                else
                {
                    Spawn(_healParticles.gameObject, _transform.position, _transform.rotation);
                }
            }
        }
    }

    //PHOTON
    private void OnRemoteMessage(byte eventcode, object content, int senderid)
    {
        // Every event on OnEventCall is cast to this layout, with photonID first. Events meant for
        // other units return here.
        object[] data = (object[])content;

        int remoteID = (int)data[0];
        if (remoteID != photonID)
        {
            return;
        }

        //Control selected
        if (eventcode == 4)
        {
            // Only enemy copies accept control changes, because on this client the other player's
            // units are the enemies. Code 4 carries no timestamp and is handled before the lag
            // math.
            if (_isEnemy)
            {
                IsRemoteControlled = (bool)data[1];
                if (photonView != null)
                {
                    if (IsRemoteControlled)
                    {
                        SyncWithView = true;
                    }
                    else
                    {
                        SyncWithView = false;
                    }
                }
            }
            return;
        }

        // For codes other than 4, element 1 is the sender's PhotonNetwork.time. The measured
        // transit is folded into myLag as a running average: with myLag 0.2 and a new lag of 0.1,
        // it becomes 0.15.
        double timestamp = (double)data[1];
        float lag = (float)(PhotonNetwork.time - timestamp);
        Manager.Instance.myLag = (Manager.Instance.myLag + lag) / 2;

        //Move
        if (eventcode == 5)
        {
            if (_isEnemy)
            {
                bool moving = (bool)data[2];
                MoveFeedback(moving);
            }
            return;
        }

        // Element 2 is the delay the sender used locally. Subtracting the transit time makes both
        // clients apply the change at about the same moment: a delay of 0.5 arriving 0.2 seconds
        // late waits 0.3.
        float delay = (float)data[2];
        float theoreticalDelay = delay - (float)(PhotonNetwork.time - timestamp);

        //Damage
        if (eventcode == 0)
        {
            // The sender hit one of its enemies, which is an ally here. The inflicter is looked up
            // among local enemies by photonID, and an ID of -1 or no match leaves it null.
            if (!_isEnemy)
            {
                float amount = (float)data[3];
                Vector3 origin = (Vector3)data[4];
                float knockback = (float)data[5];
                float explosion = (float)data[6];
                float radius = (float)data[7];
                int inflicterID = (int)data[8];
                Character inflicter = null;
                for (int i = 0; i < Manager.Instance.Enemies.Count; i++)
                {
                    if (Manager.Instance.Enemies[i].photonID == inflicterID)
                    {
                        inflicter = Manager.Instance.Enemies[i];
                        break;
                    }
                }
                StartCoroutine(DelayedDamage(theoreticalDelay, amount, origin, knockback, explosion, radius, inflicter, true));
            }
            return;
        }

        //Target
        if (eventcode == 1)
        {
            // Element 3 is the new current target's photonID and element 4 the fallback nearest
            // enemy's, with -1 for none. Both are looked up among local allies.
            if (_isEnemy)
            {
                Character nextCurrentTarget = null;
                Character nextNearestEnemy = null;
                for (int i = 0; i < Manager.Instance.Allies.Count; i++)
                {
                    if (Manager.Instance.Allies[i].photonID == (int)data[3])
                    {
                        nextCurrentTarget = Manager.Instance.Allies[i];
                        break;
                    }
                }
                for (int i = 0; i < Manager.Instance.Allies.Count; i++)
                {
                    if (Manager.Instance.Allies[i].photonID == (int)data[4])
                    {
                        nextNearestEnemy = Manager.Instance.Allies[i];
                        break;
                    }
                }
                StartCoroutine(DelayedSetTarget(theoreticalDelay, nextCurrentTarget, nextNearestEnemy));
            }
            return;
        }

        //Shooting
        if (eventcode == 3)
        {
            if (_isEnemy)
            {
                StartCoroutine(DelayedSetShooting(theoreticalDelay, (bool)data[3]));
            }
            return;
        }
    }
    public IEnumerator DelayedSetTarget(float delay, Character nextCurrentTarget, Character nextNearestEnemy)
    {
        if (Dead)
        {
            yield break;
        }
        // Both references are cleared right away, so during the delay the unit has no target and
        // idles. Afterwards the current target is preferred, and the nearest enemy is set only
        // when no current target was given.
        _currentTarget = null;
        _nearestEnemy = null;
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        if (nextCurrentTarget != null)
        {
            _currentTarget = nextCurrentTarget;
            if (_rideable)
            {
                _rideable.Target = _currentTarget;
            }
        }
        else
        {
            _nearestEnemy = nextNearestEnemy;
            if (_rideable)
            {
                _rideable.Target = _nearestEnemy;
            }
        }
    }
    public IEnumerator DelayedDamage(float delay, float amount, Vector3 origin, float knockback, float explosion, float radius, Character inflicter = null, bool isRemote = false)//Remote
    {
        // A zero or negative delay resumes on the next frame. Passing isRemote true makes Damage
        // skip its network branch and apply the hit locally.
        yield return new WaitForSeconds(delay);
        Damage(amount, origin, knockback, explosion, radius, inflicter, isRemote);
    }
    //DAMAGE
    public void Damage(float amount, Vector3 origin, float knockback, float explosion, float radius, Projectile projectile, Character inflicter = null, bool isRemote = false)
    {
        if (OnProjectileHit != null)
        {
            OnProjectileHit(projectile);
        }
        // Forwards with isRemote false whatever was passed in, so projectile hits always go
        // through the multiplayer routing below.
        Damage(amount, origin, knockback, explosion, radius, inflicter, false);
    }
    public void Damage(float amount, Vector3 origin, float knockback, float explosion, float radius, Character inflicter = null, bool isRemote = false)
    {
        if (!isRemote && PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
        {
            // In a match, only enemy units broadcast event 0 and schedule their own copy after the
            // same myLag + 0.3 delay, so both clients apply the hit together. Local hits on allies
            // return without effect; their damage arrives through OnRemoteMessage.
            if (_isEnemy)
            {
                object[] data = new object[9];
                data[0] = photonID;
                data[1] = PhotonNetwork.time;
                data[2] = Manager.Instance.myLag + 0.3f;
                data[3] = amount;
                data[4] = origin;
                data[5] = knockback;
                data[6] = explosion;
                data[7] = radius;
                data[8] = inflicter != null ? inflicter.photonID : -1;
                RaiseEventOptions options = RaiseEventOptions.Default;
                options.SequenceChannel = 1;
                PhotonNetwork.RaiseEvent(0, data, true, options);

                StartCoroutine(DelayedDamage(Manager.Instance.myLag + 0.3f, amount, origin, knockback, explosion, radius, inflicter, true));
            }
            return;
        }
        
        //Predamage callback
        if (OnPreDamage != null)
        {
            OnPreDamage(inflicter);
        }
        //Cancel damage
        if (_cancelNextDamage)
        {
            _cancelNextDamage = false;
            return;
        }
        //Absorb
        lives -= amount;
        //Effect
        if (dieParticles)
        {
            if (Manager.Instance.GameSetup.Pooling)
            {
                Vector3 position = _transform.position;
                Vector3 partPos = new Vector3(position.x, _transform.position.y + 2, _transform.position.z);
                Transform part = Spawn(dieParticles.gameObject, partPos, _transform.rotation);
                part.Rotate(Vector3.up * Random.Range(160f, 20f));
                // The pooled particle returns to its pool after one second.
                PoolManager.Pools[dieParticles.name].Despawn(part, 1f);
            }
            else
            {
                Vector3 position = _transform.position;
                Vector3 partPos = new Vector3(position.x, _transform.position.y + 2, _transform.position.z);
                ParticleSystem part = Instantiate(dieParticles, partPos, _transform.rotation);
                part.transform.Rotate(Vector3.up * Random.Range(160f, 20f));
            }
        }
        //AI LifeSteal/Absorb
        if (inflicter)
        {
            // Lifesteal heals the inflicter by a fraction of the raw amount: LifeSteal 0.25 on a
            // 40-point hit heals 10. A hit dealt from first person also shows a hitmark and plays
            // its sound.
            if (inflicter.AbsorbAmount > 0)
            {
                inflicter.Heal(inflicter.AbsorbAmount * amount, false);
            }
            if (inflicter.IsFPS)
            {
                UIManager.Instance.Hitmark();
                ManagerAudio.Instance.Play(Manager.Instance.GameSetup.HitmarkAudio, ManagerAudio.playMode.Priority);
            }
            if (lives <= 0)
            {
                inflicter.ConfirmKill(this);//Let inflicter know it killed me
            }
        }
        //Knockback, consider unit's MASS
        if (knockback > 0)
        {
            // Mass is subtracted first, and the rest becomes a horizontal push away from the
            // origin that adds to any push already pending. Knockback 8 against Mass 3 adds a push
            // of 5, which ManageFixedUpdate applies and decays.
            float newKnockBack = knockback - Mass;
            if (newKnockBack > 0)
            {
                Vector3 actualPos = _transform.position;
                Vector3 ogOrigin = origin;
                ogOrigin.y = actualPos.y;
                _knockBack += (actualPos - ogOrigin).normalized * newKnockBack;
                _isKnockedBack = true;
                if (_personalKnockbackAnimation && _animator)
                {
                    _animator.SetBool(_KnockBack_SHash, true);
                }
                else if (_animator)
                {
                    _animator.SetBool(_KnockBackHash, true);
                }
            }
        }
        //Dead?
        if (lives <= 0)
        {
            // Explode must run before Die, because it returns early once the unit is Dead.
            if (explosion > 0)
            {
                Explode(origin, explosion, radius);
            }
            Die();
        }
    }

    public void CancelNextDamage()
    {
        _cancelNextDamage = true;
    }
    void Explode(Vector3 origin, float explosion, float radius)
    {
        if (Dead)
        {
            return;
        }
        if (explosion <= 0)
        {
            return;
        }
        // Disabling the agent and leaving any mount lets the added rigidbody move the unit freely.
        // The upward modifier of 1.2 lifts it from the blast.
        agent.enabled = false;
        UnMount();
        Ragdoll(origin, explosion, radius, 1.2f, 0);
    }
    public void Hide()
    {
        // Uses the animator's object without a check, so it needs a unit that kept its Animator.
        _animator.gameObject.SetActive(false);
    }
    public void Ragdoll(Vector3 origin, float explosion, float radius, float up, float angular = 0)
    {
        if (_animator)
        {
            // The animator is disabled so physics alone moves the unit.
            _animator.enabled = false;
        }
        _body = gameObject.AddComponent<Rigidbody>();
        // AddComponent returns null when a Rigidbody already exists, for example after an earlier
        // explosion, and the method then stops.
        if(!_body)
        {
            return;
        }
        // Mass 20 gives 20·0.05 + 1 = 2, and the +1 keeps even a massless unit at 1.
        float mass = Mass * 1f;
        mass *= 0.05f;
        mass ++;
        _body.mass = mass;
        _body.angularDrag = 0.05f;
        _body.AddExplosionForce(explosion, origin, radius, up, ForceMode.Impulse);
        if (angular != 0)
        {
            _body.AddTorque(Random.insideUnitSphere * angular);
        }
    }
    public void SpeedUp(float speed)
    {
        // Speed is set relative to the base, not stacked. ManageUpdate then lowers it by 5 per
        // second back to _originalSpeed for units without a mount.
        agent.speed = _originalSpeed + speed;
    }
    private void RotateToTarget(Vector3 target)
    {
        Vector3 targetTmp = target;
        // The target is flattened to the unit's height so it only turns around the vertical axis.
        // Each frame it turns at most agent.angularSpeed·deltaTime as the RotateTowards step.
        targetTmp.y = _transform.position.y;
        Vector3 vectorDestination = targetTmp - _transform.position;
        Vector3 newDir = Vector3.RotateTowards(_transform.forward, vectorDestination, agent.angularSpeed * Time.deltaTime, 0.0f);
        _transform.rotation = Quaternion.LookRotation(newDir);
    }
    void Animate()
    {
        if (!_animator)
        {
            return;
        }
        if (_animatorUpdateRate > 0)
        {
            _currentAnimatorTime -= Time.deltaTime;
            if (_currentAnimatorTime <= 0)
            {
                // The animator normally sits at speed 0 and is advanced in one chunk when the
                // countdown ends. With a rate of 0.2 and an offset of 0.1, it steps 0.3 seconds
                // every 0.3 seconds.
                _currentAnimatorTime = _animatorUpdateRate + _animatorUpdateOffset;
                _animator.speed = 1;
                _animator.Update(_animatorUpdateRate + _animatorUpdateOffset);
                _animator.speed = 0;
            }
        }
    }
    private void MoveFeedback(bool move)
    {
        // Listeners hear every call. The network event and the stored state change only when the
        // value differs from the last one.
        if (OnMove != null)
        {
            OnMove(move);
        }
        if (move == _lastMoveFeedback)
        {
            return;
        }
        // Only locally owned allies broadcast movement as event 5. The other client plays it on
        // its enemy copy.
        if (!_isEnemy && PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
        {
            object[] data = new object[3];
            data[0] = photonID;
            data[1] = PhotonNetwork.time;
            data[2] = move;
            RaiseEventOptions options = RaiseEventOptions.Default;
            options.SequenceChannel = 0;
            PhotonNetwork.RaiseEvent(5, data, true, options);
        }
        _lastMoveFeedback = move;
    }
    public virtual void ManageUpdate()
    {
        // Animation keeps stepping even after the game is set. A dead unit only halts its agent,
        // and a paused game skips all logic.
        Animate();
        if (Manager.Instance.GameSet)
        {
            return;
        }
        if (Dead)
        {
            if (agent.enabled)
            {
                agent.Stop();
            }
            return;
        }
        if (Time.timeScale==0)
        {
            return;
        }

        // A copy that this client does not own follows the streamed pose once a packet has
        // arrived. It paths to the received position, nudges there by deltaTime·5 and blends its
        // rotation, then skips all local AI.
        if (photonView != null && !photonView.isMine && SyncWithView && gotRemotePosition)
        {
            // A stopping distance of 0 lets the agent reach the streamed point exactly instead of
            // stopping short.
            agent.stoppingDistance = 0;
            Vector3 distVector = transform.position - remoteUnitPos;
            // Movement counts as walking when the copy is more than √0.005 ≈ 0.07 units from the
            // streamed position.
            if (distVector.sqrMagnitude > 0.005f)
            {
                _animator.SetFloat(_Speed_fHash, 1);
                if (_extraAnimator)
                {
                    _extraAnimator.SetFloat(_Speed_fHash, 1);
                }
            }
            else
            {
                _animator.SetFloat(_Speed_fHash, 0);
                if (_extraAnimator)
                {
                    _extraAnimator.SetFloat(_Speed_fHash, 0);
                }
            }
            if (_haveRotationAnimation)
            {
                Vector3 distRot = transform.eulerAngles - remoteUnitRot.eulerAngles;
                if (distRot.sqrMagnitude > 0.005f)
                {
                    _animator.SetFloat(_Rotation_speed_SHash, 1);
                }
                else
                {
                    _animator.SetFloat(_Rotation_speed_SHash, 0);
                }
            }
            if (IsRemoteControlled)
            {
                if (_verticalRotator)
                {
                    _verticalRotator.localRotation = Quaternion.Lerp(_verticalRotator.localRotation, remoteUnitVerticalRot, Time.deltaTime * 5);
                }
            }
            agent.Resume();
            agent.SetDestination(remoteUnitPos);
            agent.nextPosition = Vector3.Lerp(transform.position, remoteUnitPos, Time.deltaTime * 5);
            transform.rotation = Quaternion.Lerp(transform.rotation, remoteUnitRot, Time.deltaTime * 5);
            return;
        }

        // A unit steered by the other player does nothing locally until its first stream packet
        // arrives.
        if (IsRemoteControlled)
        {
            return;
        }

        //Find Current Target
        if (!KnockedBack)
        {
            if (!_goExtraTarget)
            {
                findCurrentTarget();
            }
        }

        //Special cases when stoppingDistance is too short
        if (agent)
        {
            // Units that never stop, or are heading for an extra point, use a stopping distance of
            // 1 so they reach the point instead of halting at their attack range.
            if (_neverStop || _goExtraTarget)
            {
                agent.stoppingDistance = 1;
            }
            else
            {
                agent.stoppingDistance = defaultStoppingDistance;
            }
        }

        if (!goingToClickedPos && !KnockedBack && !Controlled)
        {
            //If is not a Rideable, rotate to target no matter the distance
            if (!_rideable)
            {
                if (_goExtraTarget)
                {
                    _animator.SetFloat(_Speed_fHash, 1);
                    RotateToTarget(_extraTarget);
                    Agent.SetDestination(_extraTarget);
                    Vector3 destinationAtMyHeight = _extraTarget;
                    destinationAtMyHeight.y = Position.y;
                    float distance;
                    distance = (Position - destinationAtMyHeight).sqrMagnitude;
                    // The extra point ends when the unit is within √0.1 ≈ 0.32 units of it, or
                    // when the agent stalls below that speed while still away.
                    if (distance >= 0.1f)
                    {
                        if (Agent.velocity.sqrMagnitude < 0.1f)
                        {
                            _goExtraTarget = false;
                        }
                    }
                    else if (distance < 0.1f)
                    {
                        _goExtraTarget = false;
                    }
                }
                else if (_currentTarget)
                {
                    RotateToTarget(CurrentTarget.Position);
                }
                else if (_nearestEnemy)
                {
                    RotateToTarget(_nearestEnemy.Position);
                }
            }

            //we's moving
            if (_goExtraTarget)
            {
                if (!KnockedBack)
                {
                    agent.Resume();
                }
                RotateToTarget(_extraTarget);
                Agent.SetDestination(_extraTarget);
                MoveFeedback(true);
            }
            //IDLE
            else
            {
                // The current target is checked first. Within 250 + Size it counts as in range:
                // within stoppingDistance + Size the unit attacks, and farther out it chases. Both
                // distances include height.
                bool targetInRange = false;
                if (CurrentTarget != null)
                {
                    Vector3 dis = _transform.position - CurrentTarget.Position;
                    if (dis.magnitude < minAttackDistance + CurrentTarget.Size)
                    {
                        targetInRange = true;
                        float distance = (CurrentTarget.Position - _transform.position).magnitude;
                        if (distance <= agent.stoppingDistance + CurrentTarget.Size)
                        {
                            
                            if (!_rideable && !_neverStop)
                            {
                                if (_goExtraTarget)
                                {
                                    //Keep moving Extra Target
                                }
                                else
                                {
                                    agent.Stop();
                                    MoveFeedback(false);
                                }
                            }
                            // The attack mode is applied each frame while in attack range, so
                            // PassThrough and Tackle immediately set an extra point. On later
                            // frames the unit moves there instead of re-evaluating.
                            if (AttackMode == attackMode.CircleAround)
                            {
                                _animator.SetFloat(_Speed_fHash, 1);
                                Agent.Move((_transform.right) * Agent.speed * Time.deltaTime);
                                MoveFeedback(true);
                            }
                            else if (AttackMode == attackMode.PassThrough)
                            {
                                Vector3 destinationPoint = CurrentTarget.Position;
                                Vector3 unitPoint = _transform.position;
                                destinationPoint.y = unitPoint.y;
                                Vector3 unitDestination = destinationPoint - _transform.position;
                                _goExtraTarget = true;
                                _extraTarget = destinationPoint + unitDestination.normalized * _travelDistance;
                                Agent.SetDestination(_extraTarget);
                                MoveFeedback(true);
                            }
                            else if (AttackMode == attackMode.Tackle)
                            {
                                Vector3 destinationPoint = CurrentTarget.Position;
                                Vector3 unitPoint = _transform.position;
                                destinationPoint.y = unitPoint.y;
                                Vector3 unitDestination = destinationPoint - _transform.position;
                                _goExtraTarget = true;
                                _extraTarget = destinationPoint + unitDestination.normalized * _travelDistance;
                                NavMeshHit hit;
                                // The point is pulled onto the NavMesh within 2 units across all
                                // areas, so the tackle ends on walkable ground.
                                NavMesh.SamplePosition(_extraTarget, out hit, 2,-1);
                                _extraTarget = hit.position;
                                Agent.SetDestination(hit.position);
                                MoveFeedback(true);
                            }
                            if (_animator)
                            {
                                if (!_neverStop && AttackMode != attackMode.CircleAround)
                                {
                                    _animator.SetFloat(_Speed_fHash, 0);
                                    if (_extraAnimator)
                                    {
                                        _extraAnimator.SetFloat(_Speed_fHash, 0);
                                    }
                                }
                                if (_haveRotationAnimation)
                                {
                                    if (RotationSpeed > 0.1f)
                                    {
                                        _animator.SetFloat(_Rotation_speed_SHash, 1);
                                    }
                                    else
                                    {
                                        _animator.SetFloat(_Rotation_speed_SHash, 0);
                                    }
                                }
                            }
                            // Only the current target triggers shooting. The nearest enemy below
                            // is a fallback for when no unit matched the target type, so the unit
                            // approaches it but never attacks.
                            SetShooting(true);

                            MoveFeedback(false);
                        }
                        if (distance > agent.stoppingDistance + CurrentTarget.Size)
                        {
                            if (!_rideable && !_goExtraTarget)
                            {
                                agent.Resume();
                                agent.SetDestination(CurrentTarget.Position);
                                MoveFeedback(true);
                            }

                            if (_animator)
                            {
                                _animator.SetFloat(_Speed_fHash, 1);
                                if (_extraAnimator)
                                {
                                    _extraAnimator.SetFloat(_Speed_fHash, 1);
                                }
                                if (_haveRotationAnimation)
                                {
                                        _animator.SetFloat(_Rotation_speed_SHash, 0);
                                }
                            }

                            SetShooting(false);
                        }
                    }
                }
                // The fallback is only used when the current target is missing or out of range.
                if (!targetInRange && _nearestEnemy != null)
                {
                    Vector3 dis = _transform.position - _nearestEnemy.Position;
                    if (dis.magnitude < minAttackDistance + _nearestEnemy.Size)
                    {
                        targetInRange = true;
                        float distance = (_nearestEnemy.Position - _transform.position).magnitude;
                        if (distance <= agent.stoppingDistance + _nearestEnemy.Size)
                        {
                            if (!_rideable && !_neverStop)
                            {
                                agent.Stop();
                                MoveFeedback(false);
                            }
                            if (_animator)
                            {
                                if (!_neverStop)
                                {
                                    _animator.SetFloat(_Speed_fHash, 0);
                                    if (_extraAnimator)
                                    {
                                        _extraAnimator.SetFloat(_Speed_fHash, 0);
                                    }
                                }
                                if (_haveRotationAnimation)
                                {
                                    _animator.SetFloat(_Rotation_speed_SHash, 0);
                                }
                            }

                            SetShooting(false);
                        }
                        if (distance > agent.stoppingDistance + _nearestEnemy.Size)
                        {
                            if (!_rideable)
                            {
                                agent.Resume();
                                agent.SetDestination(_nearestEnemy.Position);
                                MoveFeedback(true);
                            }
                            if (_animator)
                            {
                                _animator.SetFloat(_Speed_fHash, 1);
                                if (_extraAnimator)
                                {
                                    _extraAnimator.SetFloat(_Speed_fHash, 1);
                                }
                                if (_haveRotationAnimation)
                                {
                                    _animator.SetFloat(_Rotation_speed_SHash, 0);
                                }
                            }
                            SetShooting(false);
                        }
                    }
                }
                // With nothing in range the unit idles. A mounted unit keeps its agent state and
                // shooting flag, and its mount handles movement.
                if (!targetInRange)
                {
                    if (_animator)
                    {
                        if (!_neverStop)
                        {
                            _animator.SetFloat(_Speed_fHash, 0);
                            if (_extraAnimator)
                            {
                                _extraAnimator.SetFloat(_Speed_fHash, 0);
                            }
                        }
                        if (_haveRotationAnimation)
                        {
                            _animator.SetFloat(_Rotation_speed_SHash, 0);
                        }
                    }
                    if (!_rideable)
                    {
                        SetShooting(false);
                        agent.Stop();
                        MoveFeedback(false);
                    }
                }
            }
        }

        if (_animator)
        {
            // While shooting, units with a separate attack pose swap to the attack body rotation.
            if (_shooting && !_sharedRotation)
            {
                _animator.SetFloat(_Body_Horizontal_fHash, _attackRotation);
            }
            else
            {
                _animator.SetFloat(_Body_Horizontal_fHash, _bodyRotation);
            }
        }

        if (agent.enabled)
        {
            if (!_rideable)
            {//Slow Down
                if (agent.speed > _originalSpeed)
                {
                    // Extra speed from SpeedUp bleeds off at 5 per second. Speed 5 over a base of
                    // 3 returns to 3 in 0.4 seconds.
                    agent.speed -= Time.deltaTime * 5f;
                    if (agent.speed < _originalSpeed)
                    {
                        agent.speed = _originalSpeed;
                    }
                }
            }
        }

        //Controlled
        Input();

        _previousRotation = _transform.rotation;
        if (isFirstUpdate)
        {
            isFirstUpdate = false;
        }
    }
    void Input()
    {
        if (!Controlled)
        {
            if (_verticalRotator && !IsRemoteControlled)
            {
                // The pitch is reset only when the other player is not steering it either, since
                // remote aiming comes through the stream.
                _verticalRotator.localRotation = Quaternion.identity;
            }
            return;
        }
        // Scoping halves movement and turn speed, and backing up multiplies movement by a further
        // 0.4. At agent speed 4, full reverse without a scope moves 4·0.9·0.4 = 1.44 units per
        // second.
        float speedMultiplier = 1;
        float horizontalSpeedMultiplier = 2;
        bool _scoping = false;
        if (_scoper)
        {
            _scoping = _scoper.Scoping;
            if (_scoping)
            {
                speedMultiplier = 0.5f;
                horizontalSpeedMultiplier = 1f;
            }
        }
        float vertical = ControlFreak2.CF2Input.GetAxis("Vertical");
        float horizontal = ControlFreak2.CF2Input.GetAxis("Horizontal");
        float mouseHorizontal = ControlFreak2.CF2Input.GetAxis("Mouse X");
        float mouseVertical = ControlFreak2.CF2Input.GetAxis("Mouse Y");
        if (vertical < 0)
        {
            speedMultiplier *= 0.4f;//Slow down when going backwards
        }
        Vector3 eulerAngles = Vector3.zero;
        agent.Move((_transform.forward) * agent.speed * Time.deltaTime * vertical * 0.9f * speedMultiplier);
        agent.Move((_transform.right) * agent.speed * Time.deltaTime * horizontal * 0.9f * speedMultiplier);
        // Mouse X turns the body at twice the agent's angular speed when not scoping.
        eulerAngles.y = agent.angularSpeed * horizontalSpeedMultiplier * Time.deltaTime * mouseHorizontal;
        float up;
        float movement;
        Quaternion rot;
        Quaternion newRot;
        if (_verticalRotator && mouseVertical != 0)
        {
            up = 45;
            movement = agent.angularSpeed * horizontalSpeedMultiplier * Time.deltaTime * mouseVertical;
            // Pitch is kept under 45 degrees from level. A step that would cross the limit is
            // dropped entirely, not clamped.
            rot = Quaternion.AngleAxis(movement, -Vector3.right);
            newRot = _verticalRotator.localRotation * rot;
            float angle = Quaternion.Angle(Quaternion.identity, newRot);
            if (angle < up)
            {
                _verticalRotator.localRotation = newRot;
            }
        }
        _transform.rotation = Quaternion.Euler(_transform.rotation.eulerAngles + eulerAngles);
        
        if (_animator)
        {
            if (!_rideable)
            {
                if (vertical != 0 || horizontal != 0)
                {
                    // A scoped unit still moves, but plays idle and reports itself as not moving.
                    if (!_scoping)
                    {
                        _animator.SetFloat(_Speed_fHash, 1);
                        if (_extraAnimator)
                        {
                            _extraAnimator.SetFloat(_Speed_fHash, 1);
                        }
                        MoveFeedback(true);
                    }
                    else
                    {
                        _animator.SetFloat(_Speed_fHash, 0);
                        if (_extraAnimator)
                        {
                            _extraAnimator.SetFloat(_Speed_fHash, 0);
                        }
                        MoveFeedback(false);
                    }
                }
                else
                {
                    _animator.SetFloat(_Speed_fHash, 0);
                    if (_extraAnimator)
                    {
                        _extraAnimator.SetFloat(_Speed_fHash, 0);
                    }
                    MoveFeedback(false);
                }
            }
        }

        bool shoot = false;
        // Fire1 is read only while attack input is enabled, so disabling it also stops any ongoing
        // fire.
        if (AttackInputEnabled)
        {
            shoot = ControlFreak2.CF2Input.GetButton("Fire1");
        }
        else
        {
            shoot = false;
        }
        SetShooting(shoot);

        if (ControlFreak2.CF2Input.GetButtonDown("Fire2"))
        {
            if (_scoper)
            {
                // Fire2 toggles the scope on the first-person camera.
                _scoper.Scope(Manager.Instance.FirstPersonCamera, !_scoping);
            }
        }
        //END CONTROLLER
    }
    void Die()
    {
        // Repeated deaths are ignored. A steered unit first hands the camera back through
        // Manager.ExitFpsMode.
        if (Dead)
        {
            return;
        }
        if (_fpsCamera)
        {
            _fpsCamera.SetParent(null);
            Manager.Instance.ExitFpsMode();
        }
        if (Area)
        {
            if (!_isEnemy)
            {
                Area.RemoveCharacter(this, false);
            }
            else if (_isEnemy)
            {
                Area.RemoveCharacter(this, true);
            }
        }
        _dead = true;
        // The tag and layer change take the unit out of tag and layer based targeting. The agent
        // and knockback stop so the body no longer moves on its own.
        tag = "Dead";
        gameObject.layer = 11;
        _shooting = false;
        agent.enabled = false;
        _knockBack = Vector3.zero;
        _isKnockedBack = false;
        MoveFeedback(false);

        if (_extraAnimator)
        {
            _extraAnimator.SetBool(_Death_bHash, true);
            // The extra animator is detached so it can play its own death apart from the rider.
            _extraAnimator.transform.SetParent(null);
        }
        if (_isRiding)
        {
            // A unit killed while riding is thrown from the mount with a small blast and a random
            // spin before unmounting.
            Ragdoll(Position + new Vector3(0, 1, 0), 4f, 5, 0.5f, 100);
        }
        UnMount();

        Manager.Instance.RemoveCharacter(this);

        if (_dieEffect)
        {
            if (Manager.Instance.GameSetup.Pooling)
            {
                Vector3 position = _transform.position;
                Vector3 partPos = new Vector3(position.x, _transform.position.y + 2, _transform.position.z);
                Transform part = Spawn(_dieEffect.gameObject, partPos, _transform.rotation);
                PoolManager.Pools[_dieEffect.name].Despawn(part, 2f);
            }
            else
            {
                Instantiate(_dieEffect, _transform.position, _transform.rotation);
            }
        }
        //Animator
        if (_animator)
        {
            //Death
            if (_haveDeadthAnimation)
            {
                if (_personalDeathAnimation)
                {
                    _animator.SetBool(_Death_SHash, true);
                }
                else
                {
                    // The integer Random.Range excludes its upper bound, so the death type is 1 or
                    // 2.
                    int deathType = Random.Range(1, 3);
                    _animator.SetInteger(_DeathType_intHash, deathType);
                }
            }
            //Caution, never mixe Death_f with KnockBack
            if (!_personalDeathAnimation)
            {
                _animator.SetBool(_Death_bHash, true);
            }
            if (_personalKnockbackAnimation)
            {
                _animator.SetBool(_KnockBack_SHash, false);
            }
            else
            {
                _animator.SetBool(_KnockBackHash, false);
            }
            //End Death
            StartCoroutine(delayeddeath());
        }
        else
        {
            gameObject.SetActive(false);
        }
        //Callback
        if (OnDead != null)
        {
            OnDead();
        }
    }
    public void ConfirmKill(Character character)
    {
        // Called by the victim's Damage on a hit that leaves its health at zero or less.
        if (OnKill != null)
        {
            OnKill(character);
        }
    }
    void findClosestCastle()
    {
    }
    void findCurrentTarget()
    {
        // The previous references are kept so a new choice is only applied and broadcast when it
        // differs.
        Character OldCurrentTarget = _currentTarget;
        Character OldNearestEnemy = _nearestEnemy;
        if (_onlyTargetKilled)
        {
            if (_currentTarget && _currentTarget.Dead)
            {
                _currentTargetUpdate = 0;
                _currentTarget = null;
            }
            if (_nearestEnemy && _nearestEnemy.Dead)
            {
                _nearestEnemy = null;
            }
        }
        else
        {
            _currentTargetUpdate -= Time.deltaTime;
            if (_currentTarget && _currentTarget.Dead)
            {
                _currentTargetUpdate = 0;
                _currentTarget = null;
            }
            if (_nearestEnemy && _nearestEnemy.Dead)
            {
                _nearestEnemy = null;
            }
        }

        //Enemy units are managed by enemy Player
        if (!isFirstUpdate && PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1 && _isEnemy)
        {
            return;
        }

        if (_currentTargetUpdate <= 0)
        {
            // In Photon sessions, ±0.5 seconds of jitter spreads the searches. A rate of 2 gives a
            // gap between 1.5 and 2.5 seconds.
            _currentTargetUpdate = _targetUpdateRate;
            if (PhotonManager.Instance != null)
            {
                _currentTargetUpdate += Random.Range(-0.5f, 0.5f);
            }
            float nearest = Mathf.Infinity;
            List<Character> characters = new List<Character>();
            Character nearestCharacter = null;
            Vector3 localPos = Position;
            int j;
            if (_area && _useAreaMode)
            {
                // Area mode first queries the area with 0 and false. If that is empty, it retries
                // with 1 through 15 and true, stopping at the first non-empty result.
                characters = Area.GetCharacters(!_isEnemy, 0, false);
                if (characters.Count == 0)
                {
                    for (j = 0; j < 15; j++)
                    {
                        characters = Area.GetCharacters(!_isEnemy, j + 1, true);
                        if (characters.Count > 0)
                        {
                            break;
                        }
                    }
                }
            }
            else if (!_isEnemy)
            {
                characters = Manager.Instance.Enemies;
            }
            else if (_isEnemy)
            {
                characters = Manager.Instance.Allies;
            }

            bool airOnTheMap = false;
            // Distances are compared squared, which keeps the same order without square roots.
            // Dead units are skipped.
            for (int i = 0; i < characters.Count; i++)
            {
                Character character = characters[i];
                if (!character.Dead)
                {
                    bool foundAirTarget = false;
                    if (_targetType == targetType.Air || _targetType == targetType.GroundAndAir || _targetType == targetType.AirThenGround)
                    {
                        if (character.TerrainType == terrainType.Air)
                        {
                            airOnTheMap = true;
                            float curDistance;
                            Vector3 diff = localPos - character.Position;
                            curDistance = diff.sqrMagnitude;
                            if (curDistance < nearest)
                            {
                                nearestCharacter = character;
                                nearest = curDistance;
                                foundAirTarget = true;
                            }
                        }
                    }
                    if (((_targetType == targetType.Ground) ||
                        ((_targetType == targetType.GroundAndAir) && !foundAirTarget)||
                        ((_targetType == targetType.AirThenGround) && !airOnTheMap))
                        && character.TerrainType == terrainType.Ground)
                    {
                        float curDistance;
                        Vector3 diff = localPos - character.Position;
                        curDistance = (diff).sqrMagnitude;
                        if (curDistance < nearest)
                        {
                            nearestCharacter = character;
                            nearest = curDistance;
                        }
                    }
                }
            }

            if (nearestCharacter)
            {
                // A new target is applied through DelayedSetTarget after the same delay the other
                // client will wait. It is broadcast as event 1 with -1 for the nearest enemy,
                // except on the first pass.
                if (OldCurrentTarget != nearestCharacter)
                {
                    _currentTarget = null;
                    float networkdelay = 0;
                    if (PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
                    {
                        networkdelay = Manager.Instance.myLag + 0.3f;
                    }
                    StartCoroutine(DelayedSetTarget(networkdelay, nearestCharacter, null));
                    if (!isFirstUpdate && PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
                    {
                        object[] data = new object[5];
                        data[0] = photonID;
                        data[1] = PhotonNetwork.time;
                        data[2] = networkdelay;
                        data[3] = nearestCharacter.photonID;
                        data[4] = -1;
                        RaiseEventOptions options = RaiseEventOptions.Default;
                        options.SequenceChannel = 0;
                        PhotonNetwork.RaiseEvent(1, data, true, options);
                    }
                }
            }
            else
            {
                // No unit matched the target type, so the nearest living unit of any terrain
                // becomes _nearestEnemy. The unit approaches it without shooting.
                Character newNearestCharacter = null;
                float newNearest = Mathf.Infinity;
                for (int i = 0; i < characters.Count; i++)
                {
                    Character character = characters[i];
                    if (!character.Dead)
                    {
                        Vector3 diff = Position - character.Position;
                        float curDistance = diff.sqrMagnitude;
                        if (curDistance < newNearest)
                        {
                            newNearestCharacter = character;
                            newNearest = curDistance;
                        }
                    }
                }
                // Changes are broadcast as event 1 with -1 for the current target. The nearest
                // enemy is -1 too when the list held no living unit.
                if (OldNearestEnemy != newNearestCharacter)
                {
                    _nearestEnemy = null;
                    float networkdelay = 0;
                    if (PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
                    {
                        networkdelay = Manager.Instance.myLag + 0.3f;
                    }
                    StartCoroutine(DelayedSetTarget(networkdelay, null, newNearestCharacter));
                    if (!isFirstUpdate && PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
                    {
                        object[] data;
                        if (newNearestCharacter != null)
                        {
                            data = new object[5];
                            data[0] = photonID;
                            data[1] = PhotonNetwork.time;
                            data[2] = networkdelay;
                            data[3] = -1;
                            data[4] = newNearestCharacter.photonID;
                        }
                        else
                        {
                            data = new object[5];
                            data[0] = photonID;
                            data[1] = PhotonNetwork.time;
                            data[2] = networkdelay;
                            data[3] = -1;
                            data[4] = -1;
                        }
                        RaiseEventOptions options = RaiseEventOptions.Default;
                        options.SequenceChannel = 0;
                        PhotonNetwork.RaiseEvent(1, data, true, options);
                    }
                }
            }
        }
    }
    void checkForClickedPosition()
    {

    }
    public void Stop()
    {
        // Resets the animator directly without touching _shooting or the agent, and needs an
        // animator.
        _animator.SetBool(_Shoot_bHash, false);
        _animator.SetFloat(_Speed_fHash, 0);
        MoveFeedback(false);
    }
    public void ManageFixedUpdate()
    {
        if (Manager.Instance.GameSet)
        {
            return;
        }
        if (Dead)
        {
            // The ragdoll's angular drag grows by 0.5 per second, so the spin of a dead body dies
            // out.
            if (_body)
            {
                _body.angularDrag += Time.deltaTime * 0.5f;
            }
            return;
        }
        // Clears the Position cache so the next read in this step takes a fresh value.
        _positionCached = false;
        float knockBackX = _knockBack.x;

        float knockBackZ = _knockBack.z;

        if (KnockedBack)
        {
            _shooting = false;
            Vector3 dir = new Vector3(_knockBack.x, 0, _knockBack.z);
            agent.Move(dir * Time.deltaTime);
            MoveFeedback(true);
            // Each horizontal axis decays toward zero at 10 per second and is clamped there. A
            // push of (5,0,-3) loses its x after 0.5 seconds and its z after 0.3 seconds.
            if (knockBackX > 0)
            {
                knockBackX -= 10 * Time.deltaTime;
                if (knockBackX < 0)
                {
                    knockBackX = 0;
                }
            }
            else if (knockBackX < 0)
            {
                knockBackX += 10 * Time.deltaTime;
                if (knockBackX > 0)
                {
                    knockBackX = 0;
                }
            }

            if (knockBackZ > 0)
            {
                knockBackZ -= 10 * Time.deltaTime;
                if (knockBackZ < 0)
                {
                    knockBackZ = 0;
                }
            }
            else if (knockBackZ < 0)
            {
                knockBackZ += 10 * Time.deltaTime;
                if (knockBackZ > 0)
                {
                    knockBackZ = 0;
                }
            }

            _knockBack = new Vector3(knockBackX, 0, knockBackZ);
            // Knockback ends only when both axes reach exactly zero, which the clamps ensure.
            if (_knockBack == Vector3.zero)
            {
                _isKnockedBack = false;
                MoveFeedback(false);
                if (_personalKnockbackAnimation && _animator)
                {
                    _animator.SetBool(_KnockBack_SHash, false);
                }
                else if (_animator)
                {
                    _animator.SetBool(_KnockBackHash, false);
                }
            }
        }
        // The agent stays halted while knocked back, so its path does not fight the push.
        if (KnockedBack)
        {
            agent.Stop();
        }
    }

    private void OnDrawGizmos()
    {
        // Gizmos can draw in the editor before Awake has cached the transform.
        if (_transform == null)
        {
            _transform = transform;
        }
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, Size);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(BodyCenter, 0.5f);
        if (_goExtraTarget)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(_transform.position, _extraTarget);
            Gizmos.DrawCube(_extraTarget, Vector3.one);
        }
    }
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The writer sends the pitch only while Controlled and the reader reads it only while
        // IsRemoteControlled. Both flags are set from the same event 4, which keeps the stream
        // order in step.
        if (stream.isWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            if (Controlled)
            {
                if (_verticalRotator)
                {
                    stream.SendNext(_verticalRotator.localRotation);
                }
            }
        }
        else
        {
            remoteUnitPos = (Vector3)stream.ReceiveNext();
            remoteUnitRot = (Quaternion)stream.ReceiveNext();
            if (IsRemoteControlled)
            {
                if (_verticalRotator) {
                    remoteUnitVerticalRot = (Quaternion)stream.ReceiveNext();
                }
            }
            gotRemotePosition = true;
        }
    }
    void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        //Ignore self instantiate
        if (PhotonNetwork.player == info.sender)
        {
            // The owner's own instantiation is skipped, and only copies created for the other
            // player are set up.
            return;
        }
        GameObject grid1Game = GameObject.Find("GridSpawnerPlayer");
        GameObject grid2Game = GameObject.Find("GridSpawnerEnemy");
        if (grid1Game == null || grid2Game == null)
        {
            Debug.LogError("Could not find grids!");
        }
        BattleGrid grid1 = grid1Game.GetComponent<BattleGrid>();
        BattleGrid grid2 = grid2Game.GetComponent<BattleGrid>();
        if (grid1 == null || grid2 == null)
        {
            Debug.LogError("Could not find grids!");
        }
        // The copy is handed to whichever of the two grids is the enemy side.
        if (grid2.Team == BattleGrid.teamside.Enemy)
        {
            grid2.RemoteUnitSetUp(this);
        }
        if (grid1.Team == BattleGrid.teamside.Enemy)
        {
            grid1.RemoteUnitSetUp(this);
        }
    }
    public void SetShooting(bool newShooting)
    {
        // Requests are ignored when nothing changes, while a change is pending, and for enemy
        // units in a match, which follow event 3 from their owner.
        if (newShooting == _shooting)
        {
            return;
        }
        if (isChangingShootnig)
        {
            return;
        }
        if (_isEnemy && PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
        {
            return;
        }

        isChangingShootnig = true;
        float networkdelay = 0;
        // With a delay of 0, the coroutine sets _shooting and clears the pending flag before
        // StartCoroutine returns. Event 3 tells the other client to follow.
        StartCoroutine(DelayedSetShooting(networkdelay, newShooting));
        if (!_isEnemy && PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount > 1)
        {
            object[] data = new object[4];
            data[0] = photonID;
            data[1] = PhotonNetwork.time;
            data[2] = networkdelay;
            data[3] = newShooting;
            RaiseEventOptions options = RaiseEventOptions.Default;
            options.SequenceChannel = 0;
            PhotonNetwork.RaiseEvent(3, data, true, options);
        }
    }
    private IEnumerator DelayedSetShooting(float delay, bool newShooting)
    {
        if (delay > 0)
        {
            // Only a positive delay waits. Otherwise the change applies right away.
            yield return new WaitForSeconds(delay);
        }
        _shooting = newShooting;
        isChangingShootnig = false;
    }

    private void OnRemotePlayerDisconnected()
    {
        // When the other player leaves, the unit stops following remote control and streaming, and
        // returns to local AI.
        IsRemoteControlled = false;
        SyncWithView = false;
    }
}
