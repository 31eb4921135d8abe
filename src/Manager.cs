/*
 * Runs one battle scene as a singleton: it gathers UI and cameras, starts both battle grids,
 * registers spawned units, ticks their updates, detects the result, pays rewards and shows result
 * panels and ads. Awake clones the main camera, and Start finds the UI and starts the grids;
 * SetupComplete then bakes team meshes and unpauses once both teams have reported in. Update ticks
 * units and projectiles, turns taps into specials or a camera jump to the nearest ally, and hands
 * a finished battle to DelayedFinishCr. Sky, first-person and third-person views share one cloned
 * camera and one transition coroutine, gated by a transitioning flag.
 */
using System.Collections;
using System.Collections.Generic;
using BitBenderGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DigitalOpus.MB.Core;
using AppAdvisory.Ads;

public class Manager : MonoBehaviour
{
    public enum cameraMode { Sky, Fps, Tps };
    #region Fields

    /// <summary>
    /// Number of interstitials that must be shown before a ready video ad is preferred. ShowAds
    /// compares the saved InterstitialAdCounter against it, so with 1 the two kinds alternate when
    /// both are ready.
    /// </summary>
    private const int STATIC_ADS_PER_VIDEO = 1;
    public delegate void d_fpsMode();
    public delegate void d_setupComplete();

    [SerializeField]
    private GameSetup _gameSetup;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance is null outside this scene's lifetime; a
    /// second Manager would overwrite it.
    /// </summary>
    private static Manager _instance;
    
    private ShakeCamera _shakeCamera;
    private Camera _camera;
    private Transform _cameraTransform;
    /// <summary>
    /// Duration of the last shake, computed by ShakeCamera as a fifth of the requested amount.
    /// </summary>
    private float _stopTime;

    private GameObject GameOverMenu;
    private GameObject VictoryMenu;
    private GameObject GamePanel;

    // Menu for custom battles
    private GameObject _customModePanel;
    private Text _customModeWinnerText;
    
    // Multiplayer panel
    private GameObject _multiplayerPanel;
    private Text _multiplayerWinnerText;
    private Text _multiplayerGoldText;
    private RankUpPanel _multiplayerRankUpPanel;

    private GameObject playerCastleStrengthText;
    private GameObject enemyCastleStrengthText;
    private GameObject playerCastleStrengthBar;
    private GameObject enemyCastleStrengthBar;
    private Image playerCastleStrengthBarImage;
    private Image enemyCastleStrengthBarImage;

    private Text _totalAlliesText;
    private Text _totalEnemiesText;

    private float playerCastleStrengthStart;
    private float enemyCastleStrengthStart;
    private float playerCastleStrength;
    private float enemyCastleStrength;
    public static int enemiesKilled;

    private float AllPlayerUnits = 1f, AllEnemyUnits = 1f; // not zero to ignore division by 0

    private float time;
    /// <summary>
    /// Static result flags that survive scene loads. Start resets them and Update sets them when a
    /// team list is empty; both can be true at once, which the custom and multiplayer paths treat
    /// as a draw.
    /// </summary>
    public static bool gameOver;
    public static bool victory;
    public static GameObject StartMenu;

    [SerializeField]
    private Text _playerUnitsLabel;
    [SerializeField]
    private Text _enemyUnitsLabel;

    [SerializeField, Header("Fps Mode")]
    private Transform _firstPersonCamera;
    [SerializeField]
    private GameObject _exitFPSButton;
    [SerializeField]
    private GameObject _thirdPersonButton;
    /// <summary>
    /// Unit the cloned camera follows in first- or third-person view. While it is set, FPSMode
    /// refuses new targets until IeExitFPS clears it.
    /// </summary>
    private Character _cameraCharacter;
    /// <summary>
    /// True while fpsTransition is moving the cloned camera. The follow-up coroutines wait on it,
    /// and most camera entry points return early while it is set.
    /// </summary>
    private bool _cameraTransitioning;
    
    #region Specials

    [SerializeField, Header("Specials")]
    private Special _specialA;
    [SerializeField]
    private Button _specialAButton;
    [SerializeField]
    private Special _specialB;
    [SerializeField]
    private Button _specialBButton;
    /// <summary>
    /// Special armed by PickSpecial and consumed by the next ground tap through LaunchSpecial.
    /// </summary>
    private Special _selectedSpecial;
    [SerializeField]
    private LayerMask _groundLayer;

    #endregion

    #region Battle Summary
    [SerializeField, Header("Battle Summary")]
    private Text _experienceGainText;
    [SerializeField]
    private Text _goldGainText;
    /// <summary>
    /// Set once a battle result has been paid out. After that Pause ignores calls and Update stops
    /// ticking and reading input, so the battle cannot resume.
    /// </summary>
    private bool _rewarded;

    #endregion

    #region Baking

    [SerializeField, Header("Baking")]
    private MB3_MultiMeshBaker _meshBakerPlayer;
    [SerializeField]
    private MB3_MultiMeshBaker _meshBakerEnemy;

    #endregion

    #region Tutorial

    [SerializeField, Header("Tutorial"), Tooltip("Tutorial step where the player is allowed to tap on unit")]
    private int _tapUnitStep;
    [SerializeField]
    private TutorialManager.Tutorial.TargetType _tapOnUnit;

    #endregion

    [SerializeField, Header("Database")]
    private GameDatabase _database;

    // Teams setup
    private int _teamsSetup;

    // Gameplay variables
    private bool _paused;
    
    // Scene camera
    private Vector3 _defaultCameraPos;
    private Quaternion _defaultCameraRot;
    private cameraMode _cameraMode;
    private TouchInputController _TIC;
    private MobileTouchCamera _MTC;
    private FlyCamera _flyCamera;

    // Click detection
    private bool _clickDown;
    private Vector3 _clickPoint;

    // Character unit
    private Character _controlledUnit;

    /// <summary>
    /// Units ticked by Update and FixedUpdate. Entries are only ever added, and destroyed or
    /// inactive units are skipped when ticking.
    /// </summary>
    private List<Character> _worldCharacters = new List<Character>();
    private List<archer> _worldArchers = new List<archer>();
    /// <summary>
    /// Projectiles ticked in Update; only active ones are updated.
    /// </summary>
    private List<Projectile> _worldProjectiles = new List<Projectile>();

    private List<Character> _allies = new List<Character>();
    private List<Character> _enemies = new List<Character>();

    /// <summary>
    /// Maps each registered unit's colliders back to the unit so GetCharacter can resolve a hit. It
    /// is filled by the two-argument AddCharacter, and entries stay after RemoveCharacter.
    /// </summary>
    private Dictionary<Collider, Character> _characterCollision = new Dictionary<Collider, Character>();
    /// <summary>
    /// Lazy cache filled by GetProjectile on the first lookup of each transform.
    /// </summary>
    private Dictionary<Transform, Projectile> _projectileList = new Dictionary<Transform, Projectile>();

    /// <summary>
    /// Keeps only one DelayedFinishCr pending at a time. That coroutine resets it when its recheck
    /// finds both sides still alive.
    /// </summary>
    private bool isGameConcluded;

    [HideInInspector]
    public float myLag;

    /// <summary>
    /// Grids that spawn the two armies. Start finds them by name, and on a non-master multiplayer
    /// client it swaps their team sides.
    /// </summary>
    BattleGrid playerGrid, enemyGrid;
    private Color _playerColor;
    private Color _enemyColor;

    /// <summary>
    /// Raised from SetupComplete once both teams have reported in and the meshes are baked.
    /// </summary>
    public d_setupComplete OnSetupComplete;
    /// <summary>
    /// Raised by IeFPSModeChar after the camera has finished flying to a unit. The tutorial
    /// subscribes to it only for one entry.
    /// </summary>
    public d_fpsMode OnFPSMode;

    #endregion

    // For raycasts, ignore map
    private bool _canRaycast = true;

    #region Properties

    public static Manager Instance { get { return _instance; } }
    public GameSetup GameSetup { get { return _gameSetup; } }

    // List of units on the field
    public List<Character> Allies { get { return _allies; } }
    public List<Character> Enemies { get { return _enemies; } }
    // Game state
    public bool Paused { get { return _paused; } }

    public Transform CameraTransform { get { return _cameraTransform; } }
    public Transform FirstPersonCamera { get { return _firstPersonCamera; } }
    public Character CameraCharacter { get { return _cameraCharacter; } }
    /// <summary>
    /// Becomes true only after the result has been paid out, not when the last unit dies; GameSet
    /// reports that earlier condition.
    /// </summary>
    public bool BattleEnded { get { return _rewarded; } }
    public bool GameSet { get { return (victory || gameOver); } }
    public cameraMode CameraMode { get { return _cameraMode; } }
    public Character ControlledUnit { get { return _controlledUnit; } }
    public Color PlayerColor { get { return _playerColor; } }
    public Color EnemyColor { get { return _enemyColor; } }

    #endregion

    #region Functions

    /// <summary>
    /// Clones the main camera as the first-person camera and strips the clone's listener, collider
    /// and touch/fly control components, so only the original handles input and audio. It then
    /// parks the clone through ExitFpsMode. The battle starts with the pause flag set, which
    /// SetupComplete clears.
    /// </summary>
    private void Awake()
    {
        // Singleton 
        _instance = this;
        // Add cameras
        _camera = Camera.main;
        _cameraTransform = _camera.transform;

        // Get shake camera
        _shakeCamera = FindObjectOfType<ShakeCamera>();

        // Get controls
        _TIC = _camera.GetComponent<TouchInputController>();
        _MTC = _camera.GetComponent<MobileTouchCamera>();
        _flyCamera = _camera.GetComponent<FlyCamera>();
        _flyCamera.enabled = false;

        // Default sky pose, restored when fly mode is turned off.
        _defaultCameraPos = _camera.transform.position;
        _defaultCameraRot = _camera.transform.rotation;

        // Initialize fps camera
        Camera fpsCameraComp = Instantiate(_camera);
        fpsCameraComp.name = "fpsCamera";
        fpsCameraComp.nearClipPlane = 0.01f;
        // A second active AudioListener would make Unity warn about multiple listeners in the
        // scene.
        Destroy(fpsCameraComp.GetComponent<AudioListener>());
        Destroy(fpsCameraComp.GetComponent<Collider>());
        fpsCameraComp.backgroundColor = _camera.backgroundColor;

        Component[] components = fpsCameraComp.GetComponents(typeof(Component));
        for (int i = 0; i < components.Length; i++)
        {
            if (components[i] is MobileTouchCamera || components[i] is MobileTouchPickable ||
                components[i] is TouchInputController || components[i] is FlyCamera)
            {
                // DestroyImmediate removes these controls at once, so they are gone before the
                // clone's components get any update.
                DestroyImmediate(components[i]);
            }
        }

        _firstPersonCamera = fpsCameraComp.transform;
        if (_firstPersonCamera)
        {
            _firstPersonCamera.gameObject.SetActive(false);
            // The clone starts at the main camera's pose, so the transition begun here ends at
            // once: distance 0 is within the 0.6 stop radius. IeExitFPS then hides the clone and
            // re-enables the main camera and touch control.
            ExitFpsMode();
        }
        if (_thirdPersonButton)
        {
            _thirdPersonButton.SetActive(false);
        }
        _paused = true;
    }

    /// <summary>
    /// Finds the HUD and result panels by exact object name, hides them, resets the static result
    /// flags and configures the specials for the match. It then starts the two grids, either at
    /// once or, in multiplayer, after the network grid-setup stage. Without a GameDatabase.Match it
    /// stops right after hiding the panels.
    /// </summary>
    private void Start()
    {
        playerCastleStrengthText = GameObject.Find("Player castle strength text");
        enemyCastleStrengthText = GameObject.Find("Enemy castle strength text");
        playerCastleStrengthBar = GameObject.Find("Player castle strength bar");
        enemyCastleStrengthBar = GameObject.Find("Enemy castle strength bar");
        enemyCastleStrengthBarImage = enemyCastleStrengthBar.GetComponent<Image>();
        playerCastleStrengthBarImage = playerCastleStrengthBar.GetComponent<Image>();

        _totalAlliesText = playerCastleStrengthText.GetComponent<Text>();
        _totalEnemiesText = enemyCastleStrengthText.GetComponent<Text>();

        GameOverMenu = GameObject.Find("Game over panel");
        VictoryMenu = GameObject.Find("Victory panel");
        GamePanel = GameObject.Find("Game panel");
        _customModePanel = GameObject.Find("CustomModePanel");

        GameObject customWinner = GameObject.Find("CustomWinner");
        if (customWinner) { _customModeWinnerText = customWinner.GetComponent<Text>(); }

        _multiplayerPanel = GameObject.Find("MultiplayerPanel");

        GameObject multWinner = GameObject.Find("MultiplayerWinner");
        if (multWinner) { _multiplayerWinnerText = multWinner.GetComponent<Text>(); }

        GameObject multGold = GameObject.Find("MultiplayerGoldAmount");
        if (multGold) { _multiplayerGoldText = multGold.GetComponent<Text>(); }

        GameObject rankUpPanel = GameObject.Find("RankUpPanel");
        if (rankUpPanel) { _multiplayerRankUpPanel = rankUpPanel.GetComponent<RankUpPanel>(); }

        // In a networked match the pause button is hidden.
        if (PhotonManager.Instance != null)
        {
            GameObject pauseButton = GameObject.Find("Pause");

            if (pauseButton)
            {
                pauseButton.SetActive(false);
            }
        }

        GameOverMenu.SetActive(false);
        VictoryMenu.SetActive(false);
        GamePanel.SetActive(false);
        _customModePanel.SetActive(false);
        _multiplayerPanel.SetActive(false);
        _multiplayerRankUpPanel.gameObject.SetActive(false);

        // These statics outlive scene loads, so they are reset for every battle.
        gameOver = false;
        victory = false;
        time = 0;

        if(GameDatabase.Match == null)
        {
            return;
        }
        // Show specials
        if(GameDatabase.Match.Level < 0)
        {
            // Levels below zero are the non-campaign modes, and they get no special A.
            _specialA = null;
            _specialAButton.gameObject.SetActive(false);
        }
        else
        { 
            _specialA = GameDatabase.Match.SpecialA;
            if (_specialA)
            {
                _specialAButton.image.sprite = _specialA.Icon;
            }
            else
            {
                _specialAButton.gameObject.SetActive(false);
            }
        }
        // Not used in Match
        if (_specialBButton)
        {
            // Special B is disabled whenever its button exists.
            _specialB = null;
            _specialBButton.gameObject.SetActive(false);
        }

        print("Manager Setup!");

        // Draws the counters before any unit exists. With no units the fill is 0 divided by the
        // initial total of 1, so both bars read empty.
        UpdateUI();

        // List of characters in each team
        GameObject playerGridObject = GameObject.Find("GridSpawnerPlayer");
        GameObject enemyGridObject = GameObject.Find("GridSpawnerEnemy");
        if(playerGridObject == null || enemyGridObject == null)
        {
            Debug.LogError("Could not find grids!");
        }

        playerGrid = playerGridObject.GetComponent<BattleGrid>();
        enemyGrid = enemyGridObject.GetComponent<BattleGrid>();

        if (playerGrid == null || enemyGrid == null) {
            Debug.LogError("Could not find grids!");
        }

        if (GameDatabase.Match.Level == -2 && PhotonManager.Instance != null)
        {
            // Each client's own army has to be the Player side, so the non-master swaps the grid
            // teams and the master keeps the scene layout.
            if (!PhotonManager.Instance.IsMaster())
            {
                // switch them around if you are not the master
                playerGrid.Team = BattleGrid.teamside.Enemy;
                enemyGrid.Team = BattleGrid.teamside.Player;
            }

            //setup multiplayer
            PhotonManager.Instance.onGridSetupStage += MultiplayerSetupGrid;
            // The grids start only when PhotonManager raises onGridSetupStage, which
            // MultiplayerSetupGrid handles.
            PhotonManager.Instance.SendGridSetupStage();
        } else {
            // setup normal
            playerGrid.ManagedStart();
            enemyGrid.ManagedStart();
        }

        // The tutorial runs only offline: tutorial 0 resumes unless it is saved as finished.
        if(PhotonManager.Instance == null)
        {
            // Start tutorial if not beaten yet
            int tutorialID = TutorialManager.Instance.GetTutorialByIndex(0).Id;

            if (!SaveManager.Instance.TutorialIsFinished(tutorialID))
            {
                TutorialManager.Instance.ContinueTutorial(0);
            }
        }
    }

    /// <summary>
    /// Handler for the network grid-setup stage. It starts both grids in the same order as the
    /// offline path.
    /// </summary>
    private void MultiplayerSetupGrid()
    {
        // setup
        playerGrid.ManagedStart();
        enemyGrid.ManagedStart();
    }

    private void OnDestroy()
    {
        _instance = null;
    }

    /// <summary>
    /// Enable clicks on units
    /// </summary>
    public void EnableClicks(bool enable)
    {
        _canRaycast = enable;
    }

    #region Tutorial Functions

    /// <summary>
    /// Tutorial callback. At the configured tap step it enables unit clicks. At the step after that
    /// it unpauses and flies the camera to the first ally, and TutorialFPSPhase pauses again when
    /// the flight ends. This needs at least one ally in _allies.
    /// </summary>
    public void TutorialListener(TutorialManager.Tutorial tutorial)
    {
        if(tutorial.CurrentStep == _tapUnitStep)
        {
            EnableClicks(true);
        }
        else if(tutorial.CurrentStep == _tapUnitStep + 1)
        {
            OnFPSMode += TutorialFPSPhase;
            Pause(false);
            FPSMode(_allies[0]);
        }
    }

    private void TutorialFPSPhase()
    {
        // Unsubscribes itself first, so later first-person entries do not pause the game.
        OnFPSMode -= TutorialFPSPhase;
        Pause(true);
    }

    #endregion
    /// <summary>
    /// Forces full opacity and tints the team's baked result material, so every mesh baked for that
    /// team takes the color. Team values other than Player and Enemy are ignored.
    /// </summary>
    public void SetTeamColor(BattleGrid.teamside team, Color color)
    {
        color.a = 1;
        if(team == BattleGrid.teamside.Player)
        {
            _playerColor = color;
            _meshBakerPlayer.textureBakeResults.resultMaterial.color = color;
        }
        else if(team == BattleGrid.teamside.Enemy)
        {
            _enemyColor = color;
            _meshBakerEnemy.textureBakeResults.resultMaterial.color = color;
        }
    }
    /// <summary>
    /// Counts team setup reports. From the second call on, it bakes both armies, sets the unit
    /// totals, unpauses and raises OnSetupComplete. Example: the first call makes the count 1 and
    /// does nothing; the second makes it 2 and the work runs; a third call would run it again.
    /// </summary>
    public void SetupComplete()
    {
        _teamsSetup++;

        if(_teamsSetup > 1)
        {
            // Team setup
            // Bake meshes
            print("Everything is setup");

            // Only units flagged BakeMesh are merged: their enabled skinned renderers plus every
            // MeshFilter object under them.
            List<GameObject> toBakePlayer = new List<GameObject>();
            List<GameObject> toBakeEnemy = new List<GameObject>();

            for (int i = 0; i < _allies.Count; i++)
            {
                if (_allies[i].BakeMesh)
                {
                    SkinnedMeshRenderer[] renderers = _allies[i].GetComponentsInChildren<SkinnedMeshRenderer>();
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        if (renderers[j].enabled)
                        {
                            toBakePlayer.Add(renderers[j].gameObject);
                        }
                    }
                    MeshFilter[] filters = _allies[i].GetComponentsInChildren<MeshFilter>();
                    for (int j = 0; j < filters.Length; j++)
                    {
                        toBakePlayer.Add(filters[j].gameObject);
                    }
                }
            }
            for (int i = 0; i < _enemies.Count; i++)
            {
                if (_enemies[i].BakeMesh)
                {
                    SkinnedMeshRenderer[] renderers = _enemies[i].GetComponentsInChildren<SkinnedMeshRenderer>();
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        if (renderers[j].enabled)
                        {
                            toBakeEnemy.Add(renderers[j].gameObject);
                        }
                    }
                    MeshFilter[] filters = _enemies[i].GetComponentsInChildren<MeshFilter>();
                    for (int j = 0; j < filters.Length; j++)
                    {
                        toBakeEnemy.Add(filters[j].gameObject);
                    }
                }
            }

            // Adds the collected objects to each team's combined mesh, and Apply then pushes the
            // combined mesh data.
            _meshBakerPlayer.AddDeleteGameObjects(toBakePlayer.ToArray(), null, true);
            _meshBakerEnemy.AddDeleteGameObjects(toBakeEnemy.ToArray(), null, true);

            _meshBakerPlayer.Apply();
            _meshBakerEnemy.Apply();

            // Enlarging every skinned renderer's local bounds to a 500-unit cube keeps animated
            // meshes from being culled when their parts move away from their original bounds.
            foreach (SkinnedMeshRenderer renderer in FindObjectsOfType<SkinnedMeshRenderer>())
            {
                renderer.localBounds = new Bounds(Vector3.zero, Vector3.one * 500f);
            }

            StartCoroutine(DisableLoading());

            // Unit totals are taken from the tagged objects now in the scene. UpdateUI divides the
            // live team counts by these totals to fill the strength bars.
            AllPlayerUnits = GameObject.FindGameObjectsWithTag("Knight").Length;
            AllEnemyUnits = GameObject.FindGameObjectsWithTag("Enemy").Length;

            GamePanel.SetActive(true);
            Resources.UnloadUnusedAssets();
            // Only the gameplay flag is cleared here; Time.timeScale is left as it is.
            _paused = false;

            // Setup tutorial
            _tapOnUnit.SetNewTarget(_allies[0].transform);
            // Inserts a tap-on-unit step aimed at the first ally into tutorial 0 at the configured
            // index, which needs _allies to be non-empty.
            TutorialManager.Instance.GetTutorialByIndex(0).AddStepAt(_tapOnUnit, _tapUnitStep);

            if(OnSetupComplete != null)
            {
                OnSetupComplete();
            }
        }
    }

    /// <summary>
    /// Pushes the loading screen to 90% and holds it for 2 seconds of unscaled time, so a zero time
    /// scale cannot stall it. It then completes the screen and deactivates the main camera object,
    /// which IstartGame reactivates.
    /// </summary>
    private IEnumerator DisableLoading()
    {
        yield return new WaitForEndOfFrame();

        LoadingScreen load = FindObjectOfType<LoadingScreen>();

        if (load)
        {
            load.SetProgress(.9f);

            float start = Time.unscaledTime;
            while(Time.unscaledTime - start < 2)
            {
                yield return null;
            }

            load.SetProgress(1);
            _camera.gameObject.SetActive(false);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Spawns a unit for a slot through the given grid, then registers its meshes with that team's
    /// baker.
    /// </summary>
    public Character SpawnCharacter(GridSlot slot, BattleGrid team, Vector3 position, Quaternion rotation)
    {
        Character unit = team.SetupUnit(slot.UnitPath, slot, position, rotation);
        SpawnCharacterSetup(unit, team);
        return unit;
    }

    /// <summary>
    /// Adds a late-spawned unit's enabled skinned renderers and all of its mesh renderer objects to
    /// its team's baker, then reapplies, so the unit joins the team's combined mesh. Any team other
    /// than Player goes to the enemy baker.
    /// </summary>
    public void SpawnCharacterSetup(Character character, BattleGrid team)
    {
        List<GameObject> toBake = new List<GameObject>();

        SkinnedMeshRenderer[] renderers = character.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int j = 0; j < renderers.Length; j++)
        {
            if (renderers[j].enabled)
            {
                toBake.Add(renderers[j].gameObject);
            }
        }
        MeshRenderer[] meshRenderers = character.GetComponentsInChildren<MeshRenderer>();
        for (int j = 0; j < meshRenderers.Length; j++)
        {
            toBake.Add(meshRenderers[j].gameObject);
        }

        if (team.Team == BattleGrid.teamside.Player)
        {
            _meshBakerPlayer.AddDeleteGameObjects(toBake.ToArray(), null, true);
            _meshBakerPlayer.Apply();
        }
        else
        {

            _meshBakerEnemy.AddDeleteGameObjects(toBake.ToArray(), null, true);
            _meshBakerEnemy.Apply();
        }
    }

    /// <summary>
    /// Adds character to field
    /// </summary>
    public void AddCharacter(Character character, BattleGrid.teamside team)
    {
        // Add to team
        if (team == BattleGrid.teamside.Player)
        {
            // Duplicates are skipped, so calling this twice for one unit leaves the counts
            // unchanged.
            if (!Allies.Contains(character))
            {
                print("Adding " + character + " to allies");
                Allies.Add(character);  // Add to allies
            }
        }
        else if (team == BattleGrid.teamside.Enemy)
        {
            if (!Enemies.Contains(character))
            {
                print("Adding " + character + " to enemies");
                Enemies.Add(character); // Add to enemies
            }
        }

        // Add to list
        foreach (Collider col in character.GetComponents<Collider>())
        {
            // A collider that is already mapped keeps its first owner.
            if (!_characterCollision.ContainsKey(col))
            {
                _characterCollision.Add(col, character);
            }
        }

        // Update interface
        UpdateUI();
    }
    /// <summary>
    /// Removes character from field
    /// </summary>
    /// <param name="character"></param>
    public void RemoveCharacter(Character character)
    {
        // Remove from team
        if (_allies.Contains(character))
        {
            // Only the team lists change; the collider map and world update lists keep the unit.
            // Update declares a result as soon as either team list is empty.
            _allies.Remove(character);
        }
        else if (_enemies.Contains(character))
        {
            _enemies.Remove(character);
        }
        // Update interface
        UpdateUI();
    }
    /// <summary>
    /// Returns null for a collider that was never registered.
    /// </summary>
    public Character GetCharacter(Collider collider)
    {
        Character unit = null;
        _characterCollision.TryGetValue(collider, out unit);
        return unit;
    }
    /// <summary>
    /// Caches the Projectile component per transform on the first request; a transform without one
    /// is cached as null.
    /// </summary>
    public Projectile GetProjectile(Transform projectile)
    {
        Projectile pr = null;
        if (!_projectileList.TryGetValue(projectile, out pr))
        {
            pr = projectile.GetComponent<Projectile>();
            _projectileList.Add(projectile, pr);
        }
        return pr;
    }

    #region Game states

    public void Pause()
    {
        Pause(!_paused);
    }
    /// <summary>
    /// Sets both the flag read by Update and FixedUpdate and Time.timeScale, so coroutines that
    /// wait on scaled time also stop while paused.
    /// </summary>
    public void Pause(bool pause)
    {
        // Cannot unpause if battle ended
        if (_rewarded)
        {
            return;
        }
        _paused = pause;
        if (Paused)
        {
            Time.timeScale = 0f;
        }
        else
        {
            Time.timeScale = 1f;
        }
    }
    /// <summary>
    /// These menu buttons record the menu mode on the current match before loading MatchScene.
    /// OpenScene reads the same mode to decide which formations survive.
    /// </summary>
    public void LevelsMenu()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.Levels;
        OpenScene("MatchScene");
    }
    public void NextLevelMenu()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.NextLevel;
        OpenScene("MatchScene");
    }
    public void RematchCustom()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.RematchCustom;
        OpenScene("MatchScene");
    }
    public void RematchLevel()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.RematchLevel;
        OpenScene("MatchScene");
    }

    public void MultiplayerMenu()
    {
        GameDatabase.Match.MenuMode = GameDatabase.MatchSetup.menuMode.Multiplayer;
        OpenScene("MatchScene");
    }
    public void OpenScene(string name)
    {
        // Destroy all formations!
        if(
            GameDatabase.Match.MenuMode != GameDatabase.MatchSetup.menuMode.RematchCustom ||
            GameDatabase.Match.MenuMode != GameDatabase.MatchSetup.menuMode.RematchLevel)
        {
            // Of the formations found, RematchCustom destroys none, RematchLevel destroys only the
            // non-player ones, and any other mode destroys all of them.
            GridFormation[] formations = FindObjectsOfType<GridFormation>();

            for (int i = 0; i < formations.Length; i++)
            {
                if ((GameDatabase.Match.MenuMode != GameDatabase.MatchSetup.menuMode.RematchLevel ||
                   formations[i].Team != BattleGrid.teamside.Player))
                {
                    if (GameDatabase.Match.MenuMode != GameDatabase.MatchSetup.menuMode.RematchCustom)
                    {
                        Destroy(formations[i].gameObject);
                    }
                }
            }

        }
        SceneManager.LoadScene(name);
    }
    public void RestartScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Registers a unit for ticking in Update and FixedUpdate. A unit carrying an archer component
    /// also goes into the archer list, so the archer's own ManageFixedUpdate runs too.
    /// </summary>
    public void AddCharacter(Character character)
    {
        Debug.Log("MP SPAWN CHAR " + character.name);
        if (!_worldCharacters.Contains(character))
        {
            _worldCharacters.Add(character);
            archer ar = character.GetComponent<archer>();
            if (ar)
            {
                _worldArchers.Add(ar);
            }
        }
    }
    public void AddProjectile(Projectile projectile)
    {
        if (!_worldProjectiles.Contains(projectile))
        {
            _worldProjectiles.Add(projectile);
        }
    }
    #endregion

    #region For testing

    /// <summary>
    /// Hands input control to the unit the camera follows; ExitFpsMode later releases it.
    /// </summary>
    public void ControlUnit()
    {
        if(_cameraCharacter)
        {
            _controlledUnit = _cameraCharacter;
            _controlledUnit.Controlled = true;
        }
    }

    #endregion

    #region Camera modes
    public void FlyMode()
    {
        FlyMode(!_flyCamera.enabled);
    }
    /// <summary>
    /// Turning fly mode on exits first person and disables touch controls. Turning it off snaps the
    /// camera back to the pose saved in Awake and restores touch controls.
    /// </summary>
    public void FlyMode(bool activate)
    {
        if (activate)
        {
            ExitFpsMode();
            // Activate fly cam
            _MTC.enabled = false;
            _TIC.enabled = false;
            _flyCamera.enabled = true;
        }
        else
        {
            // Reset camera
            _camera.transform.position = _defaultCameraPos;
            _camera.transform.rotation = _defaultCameraRot;
            _MTC.enabled = true;
            _TIC.enabled = true;
            _flyCamera.enabled = false;
        }
    }

    #region Fps mode

    public void FPSMode(RaycastHit hit)
    {
        FPSMode(hit.collider);
    }

    /// <summary>
    /// Only colliders tagged Knight lead to a unit, and only while no unit is being followed.
    /// </summary>
    public void FPSMode(Collider collider)
    {
        if (_cameraCharacter)
        {
            return;
        }
        if (collider.CompareTag("Knight"))
        {
            FPSMode(GetCharacter(collider));
        }
    }

    /// <summary>
    /// Enters first person on a unit unless fly mode, an existing target or a running transition
    /// blocks it. The camera flies from the main camera's pose to the unit's FpsCameraPosition
    /// while looking at it. IeFPSModeChar hands the camera to the unit once the flight ends.
    /// </summary>
    public void FPSMode(Character character)
    {
        // Disable if on fly mode or not enabled
        if(_flyCamera.enabled)
        {
            return;
        }

        // Disable clicking if already on fps
        if (_cameraCharacter)
        {
            return;
        }
        // Disable clicking if already transitioning
        if (_cameraTransitioning)
        {
            return;
        }

        // Show exit button
        if (_exitFPSButton)
        {
            _exitFPSButton.SetActive(true);
        }
        _firstPersonCamera.gameObject.SetActive(true);

        _cameraCharacter = character;
        _cameraMode = cameraMode.Fps;
        // The main camera stops rendering, and the clone activated above renders from now on.
        _camera.enabled = false;
        if (_thirdPersonButton)
        {
            _thirdPersonButton.SetActive(true);
        }

        // Enter FPS mode
        StartCoroutine(fpsTransition(_cameraTransform.position, _cameraTransform.rotation,
            _cameraCharacter.FpsCameraPosition, Vector3.zero, Quaternion.identity, true));
        StartCoroutine(IeFPSModeChar());
    }

    /// <summary>
    /// Waits for the transition started alongside it, then gives the cloned camera to the unit and
    /// raises OnFPSMode.
    /// </summary>
    private IEnumerator IeFPSModeChar()
    {
        while (_cameraTransitioning)
        {
            yield return null;
        }
        _cameraCharacter.FpsMode(_firstPersonCamera);

        if(OnFPSMode != null)
        {
            OnFPSMode();
        }
    }

    /// <summary>
    /// Returns from third person to first person on the same unit. The clone flies from its current
    /// pose to FpsCameraPosition and matches the target's rotation instead of looking at it. This
    /// needs _cameraCharacter to be set, which the ThirdMode path ensures.
    /// </summary>
    public void FPSMode()
    {
        //If camera is transitioning or flycam is on, return
        if (_cameraTransitioning || _flyCamera.enabled) { return; }

        _camera.enabled = false;
        _MTC.enabled = false;

        _firstPersonCamera.gameObject.SetActive(true);

        // Enter FPS mode
        StartCoroutine(fpsTransition(_firstPersonCamera.position, _firstPersonCamera.rotation,
            _cameraCharacter.FpsCameraPosition, Vector3.zero, Quaternion.identity, false));

        StartCoroutine(IeFPSModeChar());

        _cameraMode = cameraMode.Fps;

        if (_thirdPersonButton)
        {
            _thirdPersonButton.SetActive(true);
        }
    }

    /// <summary>
    /// Moves the cloned camera toward target.position + offsetPosition at a speed that grows by the
    /// movement acceleration each second, until it is within 0.6 units. Example: an acceleration of
    /// 10 gives speed 10 after one second and 20 after two. Uses scaled delta time, so a zero time
    /// scale freezes the flight.
    /// </summary>
    private IEnumerator fpsTransition(Vector3 startPosition, Quaternion startRotation,
        Transform target, Vector3 offsetPosition, Quaternion offsetRotation, bool lookAtTarget)
    {
        float movementAcceleration = _gameSetup.CameraMovementAcceleration;
        float rotationAcceleration = _gameSetup.CameraRotationAcceleration;
        float rotationDelay = _gameSetup.CameraRotationDelay;

        float movementSpeed = 0;
        float rotationSpeed = 0;

        _cameraTransitioning = true;

        // Snaps the clone to the start pose, so a caller can begin the flight from the main
        // camera's pose.
        _firstPersonCamera.position = startPosition;
        _firstPersonCamera.rotation = startRotation;

        // The end test reads the target's current position every frame, so a moving unit is chased
        // until it is reached.
        while ((_firstPersonCamera.position - (target.position + offsetPosition)).magnitude > 0.6f)
        {
            // Accelerate movement
            movementSpeed += movementAcceleration * Time.deltaTime;

            // Wait for movement to start looking at character
            rotationDelay -= Time.deltaTime;

            // When looking at the target, rotation speed starts growing at once; the rotation
            // delay applies only when matching the target's rotation.
            if (rotationDelay <= 0 || lookAtTarget)
            {
                // Accelerate rotation
                rotationSpeed += rotationAcceleration * Time.deltaTime;
            }

            // Move towards character at movement speed
            Vector3 nextPosition = Vector3.MoveTowards(_firstPersonCamera.position, target.position + offsetPosition, Time.deltaTime * movementSpeed);
            _firstPersonCamera.position = nextPosition;

            if (!lookAtTarget)
            {
                // Rotate towards character's rotation at rotation speed
                Quaternion nextRotation = Quaternion.RotateTowards(_firstPersonCamera.rotation, target.rotation * offsetRotation, Time.deltaTime * rotationSpeed);
                _firstPersonCamera.rotation = nextRotation;
            }
            else
            {
                // Look at target
                Quaternion lookTowards = Quaternion.LookRotation(target.position - _firstPersonCamera.position);
                // Each frame the camera turns by the fraction rotationSpeed × 0.5 × deltaTime of
                // the remaining angle, so turning eases in as rotationSpeed grows.
                _firstPersonCamera.rotation = Quaternion.Slerp(_firstPersonCamera.rotation, lookTowards, rotationSpeed * .5f * Time.deltaTime);
            }
            yield return null;
        }

        // Cleared only once the target is reached; callers waiting on the flag stay blocked until
        // then.
        _cameraTransitioning = false;
    }
    /// <summary>
    /// Toggles between first and third person on the followed unit, and does nothing in fly mode or
    /// during a transition. Third person flies to the unit's ThirdPersonPosition if it has one;
    /// otherwise it flies to an offset from the unit's origin.
    /// </summary>
    public void ThirdMode()
    {
        if (_flyCamera.enabled)
        {
            return;
        }
        if (_cameraCharacter && !_cameraTransitioning)
        {
            if (_cameraMode == cameraMode.Tps)
            {
                FPSMode();
            }
            else
            {

                _cameraMode = cameraMode.Tps;
                bool parent = true;

                Vector3 offsetPos = Vector3.zero;
                Quaternion offsetRot = Quaternion.identity;

                Transform board;
                if (_cameraCharacter.ThirdPersonPosition)
                {
                    board = _cameraCharacter.ThirdPersonPosition;
                    parent = false;
                }
                else
                {
                    board = _cameraCharacter.transform;
                }

                if (parent)
                {
                    // The offset is 5 up and 5 back. Euler(15, 0, 0) pitches the camera down 15
                    // degrees.
                    offsetPos = new Vector3(0, 5, -5);
                    offsetRot *= Quaternion.Euler(Vector3.left * -15);
                }

                StartCoroutine(fpsTransition(_firstPersonCamera.position, _firstPersonCamera.rotation,
                    board, offsetPos, offsetRot, false));
                StartCoroutine(IEThirdMode());
            }
        }
    }

    /// <summary>
    /// After the flight, parents the camera to its anchor so it follows the unit, and zeroes its
    /// local pose. With no ThirdPersonPosition it then moves 5 up and 5 back in the unit's local
    /// frame and pitches down 15 degrees.
    /// </summary>
    private IEnumerator IEThirdMode()
    {
        while (_cameraTransitioning)
        {
            yield return null;
        }

        // Parent to character
        Transform board = null;
        bool parent = true;

        if (_cameraCharacter.ThirdPersonPosition)
        {
            board = _cameraCharacter.ThirdPersonPosition;
            parent = false;
        }
        else
        {
            board = _cameraCharacter.transform;
        }

        _firstPersonCamera.SetParent(board);
        _firstPersonCamera.localRotation = Quaternion.identity;
        _firstPersonCamera.localPosition = Vector3.zero;

        if (parent)
        {
            _firstPersonCamera.Translate(new Vector3(0, 5, -5));
            _firstPersonCamera.Rotate(Vector3.left * -15);
        }
    }

    /// <summary>
    /// Returns to the sky view unless a transition is running. It hides the mode buttons, gives any
    /// controlled unit back to its Agent, and flies the clone back to the main camera's pose;
    /// IeExitFPS then swaps the cameras.
    /// </summary>
    public void ExitFpsMode()
    {
        // Disable clicking if already transitioning
        if (_cameraTransitioning)
        {
            return;
        }

        // Hide exit button
        if (_exitFPSButton)
        {
            _exitFPSButton.SetActive(false);
        }
        if (_thirdPersonButton)
        {
            _thirdPersonButton.SetActive(false);
        }

        _cameraMode = cameraMode.Sky;

        // Free control from character
        if (_controlledUnit)
        {
            if (_controlledUnit.Scoper)
            {
                _controlledUnit.Scoper.ResetScope();
            }

            _controlledUnit.Agent.enabled = true;
            _controlledUnit.Controlled = false;
            _controlledUnit = null;
        }

        StartCoroutine(fpsTransition(_firstPersonCamera.position, _firstPersonCamera.rotation,
            _cameraTransform, Vector3.zero, Quaternion.identity, false));

        StartCoroutine(IeExitFPS());
    }
    /// <summary>
    /// Runs after the return flight. It hides the clone and re-enables the main camera, plus touch
    /// camera control unless fly mode is on. It then tells the followed unit to leave first person
    /// and forgets it.
    /// </summary>
    private IEnumerator IeExitFPS()
    {
        while (_cameraTransitioning)
        {
            yield return null;
        }
        _firstPersonCamera.gameObject.SetActive(false);
        _camera.enabled = true;

        if (!_flyCamera.enabled)
        {
            _MTC.enabled = true;
        }

        // Exit fps mode in character
        if (_cameraCharacter)
        {
            _cameraCharacter.ExitFPS();
            _cameraCharacter = null;
        }
    }
    #endregion Fps mode

    #endregion Camera modes

    /// <summary>
    /// 1 selects special A and 2 selects special B; any other number clears the selection.
    /// </summary>
    public void PickSpecial(int number)
    {
        Special special = null;
        if (number == 1)
        {
            special = _specialA;
        }
        else if(number == 2)
        {
            special = _specialB;
        }

        _selectedSpecial = special;
    }

    /// <summary>
    /// Spawns the selected special prefab at the tapped point plus its spawn offset, with the
    /// prefab's own rotation. The selection works for one launch only.
    /// </summary>
    public void LaunchSpecial(Vector3 point)
    {
        // Proceed to launch special only if one is selected
        if (!_selectedSpecial)
        {
            return;
        }
        // Launch special
        Instantiate(_selectedSpecial, point + _selectedSpecial.SpawnOffset, _selectedSpecial.transform.rotation);

        _selectedSpecial = null;
    }

    /// <summary>
    /// Example: 12 allies left out of 20 counted at setup fills the player bar to 0.6.
    /// </summary>
    private void UpdateUI()
    {
        int allies = _allies.Count;
        int enemies = _enemies.Count;

        _totalAlliesText.text = string.Empty + allies;
        _totalEnemiesText.text = string.Empty + enemies;

        enemyCastleStrengthBarImage.fillAmount = enemies / AllEnemyUnits;
        playerCastleStrengthBarImage.fillAmount = allies / AllPlayerUnits;
    }

    /// <summary>
    /// The duration is a fifth of the amount and the intensity is 100 times the duration, scaled by
    /// the multiplier. Example: amount 2 with multiplier 1 gives duration 0.4 and intensity 40.
    /// </summary>
    public void ShakeCamera(float amount, float shakeMultiplier = 1)
    {
        if(!_shakeCamera)
        {
            return;
        }
        _stopTime = amount * 0.2f;
        _shakeCamera.Shake(_stopTime * 100 * shakeMultiplier, _stopTime);
    }

    /// <summary>
    /// Waits 2 seconds, swaps the game panel for the victory panel, opens its popup if it has one,
    /// then tries to show an ad. The lose and custom panels below follow the same pattern.
    /// </summary>
    private IEnumerator displayWin()
    {
        yield return new WaitForSeconds(2f);
        GamePanel.SetActive(false);
        VictoryMenu.SetActive(true);

        PopupControl ctrl = VictoryMenu.GetComponent<PopupControl>();

        if (ctrl)
        {
            ctrl.Open();
        }
        ShowAds();
    }

    private IEnumerator displayLose()
    {
        yield return new WaitForSeconds(2f);
        GamePanel.SetActive(false);
        GameOverMenu.SetActive(true);

        PopupControl ctrl = GameOverMenu.GetComponent<PopupControl>();

        if (ctrl)
        {
            ctrl.Open();
        }
        ShowAds();
    }

    private IEnumerator displayCustom()
    {
        yield return new WaitForSeconds(2f);
        GamePanel.SetActive(false);
        _customModePanel.SetActive(true);

        PopupControl ctrl = _customModePanel.GetComponent<PopupControl>();

        if (ctrl)
        {
            ctrl.Open();
        }
        ShowAds();
    }

    /// <summary>
    /// The multiplayer panel is shown without the popup step.
    /// </summary>
    private IEnumerator displayMultiplayer(bool showRankScreen)
    {
        yield return new WaitForSeconds(2f);
        GamePanel.SetActive(false);
        _multiplayerPanel.SetActive(true);
        ShowAds();
    }

    /// <summary>
    /// Skips ads when the player owns no-ads, unless the game setup forces them. Otherwise it
    /// prefers a video once enough interstitials have been shown, then an interstitial, then a
    /// video. Example with the threshold of 1: counter 0 shows an interstitial and sets the counter
    /// to 1; next time a ready video is shown and the counter resets to 0.
    /// </summary>
    private void ShowAds()
    {
        if (SaveManager.Instance.Data.NoAds && !_gameSetup.AlwaysShowAds)
        {
            return;
        }

        if (AdsManager.instance.IsReadyVideoAds() && SaveManager.Instance.Data.InterstitialAdCounter >= STATIC_ADS_PER_VIDEO)
        {
            
            Debug.Log("Showing video ads");
            AdsManager.instance.ShowVideoAds();
            SaveManager.Instance.Data.InterstitialAdCounter = 0;
            SaveManager.Instance.Save();

        }
        else if (AdsManager.instance.IsReadyInterstitial())
        {
            Debug.Log("Showing admob ads");
            AdsManager.instance.ShowInterstitial();

            // The counter is saved at once, so the alternation carries over between sessions.
            SaveManager.Instance.Data.InterstitialAdCounter += 1;
            SaveManager.Instance.Save();
        }
        else if (AdsManager.instance.IsReadyVideoAds())
        {
            Debug.Log("Showing video ads because admob isn't available");
            AdsManager.instance.ShowVideoAds();
            SaveManager.Instance.Data.InterstitialAdCounter = 0;
            SaveManager.Instance.Save();
        } else {
            Debug.Log("Not showing ads because none are available");
        }
    }

    /// <summary>
    /// Calls Stop on every living unit of both teams and skips destroyed entries.
    /// </summary>
    private void StopUnits()
    {
        for (int i = 0; i < _allies.Count; i++)
        {
            Character character = _allies[i];

            if(character && !character.Dead)
            {
                character.Stop();
            }
        }
        for (int i = 0; i < _enemies.Count; i++)
        {
            Character character = _enemies[i];

            if (character && !character.Dead)
            {
                character.Stop();
            }
        }
    }

    /// <summary>
    /// Returns the living ally nearest to the point. Distances are compared squared, so the
    /// threshold is squared too: Update's 1000 allows about 31.6 units. Returns null when no ally
    /// is that close.
    /// </summary>
    private Character GetClosestAlly(Vector3 point, float thresold)
    {
        Character character = null;

        float smallestDist = Mathf.Infinity;

        for (int i = 0; i < _allies.Count; i++)
        {
            var ally = _allies[i];
            if(!ally.Dead)
            {
                float dist = (point - ally.Position).sqrMagnitude;
                if (dist < smallestDist && dist < thresold)
                {
                    character = ally;
                    smallestDist = dist;
                }
            }
        }

        return character;
    }

    /// <summary>
    /// Each frame, while the battle is live, ticks all active units and projectiles, flags the
    /// result when a team list empties, and handles tap input.
    /// </summary>
    private void Update()
    {
        if(GameDatabase.Match == null)
        {
            return;
        }

        // After the payout or while paused, nothing below runs, input handling included.
        if (_rewarded || Paused)
        {
            return;
        }

        for (int i = 0; i < _worldCharacters.Count; i++)
        {
            var c = _worldCharacters[i];
            if (c && c.gameObject.activeInHierarchy)
            {
                c.ManageUpdate();

                // Each unit syncs only in the whole network seconds that match its photonID mod 3.
                // Example: photonID 7 gives 1, so the unit syncs in seconds 1, 4, 7 and so on,
                // which spreads syncing over three slots.
                if (PhotonManager.Instance != null && PhotonNetwork.room.PlayerCount == 2)
                {
                    // enables photon syncing every 3 seconds
                    c.SyncWithView = (Mathf.FloorToInt((float)PhotonNetwork.time) % 3) == (c.photonID % 3);
                }
            }
        }

        for (int i = 0; i < _worldProjectiles.Count; i++)
        {
            var p = _worldProjectiles[i];
            if (p.gameObject.activeInHierarchy)
            {
                p.ManageUpdate();
            }
        }

        if (ShooterManager.instance != null)
        {
            ShooterManager.instance.ManageUpdate();
        }

        // Count time
        time += Time.deltaTime;

        // A result is raised as soon as a team list is empty, and DelayedFinishCr checks it again.
        if (_allies.Count <= 0)
        {
            gameOver = true;
        }
        if (_enemies.Count <= 0)
        {
            victory = true;
        }

        if (!isGameConcluded)
        {
            if (gameOver || victory)
            {
                isGameConcluded = true;
                // delay finish
                StartCoroutine(DelayedFinishCr());
            }
        }

        // Input management
        if (Input.GetMouseButtonDown(0) && _cameraMode == cameraMode.Sky && Time.timeScale > 0 && _canRaycast)
        {
            // A press counts only in sky view, while time runs and while EnableClicks has not
            // turned clicks off.
            _clickDown = true;
            _clickPoint = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0) && _clickDown)
        {
            _clickDown = false;
            RaycastHit hit = new RaycastHit();

            // On release, the ray hits only the ground layer within 500 units. A hit launches any
            // selected special and, in sky view, also jumps the camera to the nearest ally within
            // range.
            if (Physics.Raycast(_camera.ScreenPointToRay(Input.mousePosition), out hit, 500, _groundLayer))
            {
                // Use abilities
                if (_selectedSpecial)
                {
                    LaunchSpecial(hit.point);
                }

                // Activate FPS mode, in sky mode
                if (_cameraMode == cameraMode.Sky)
                {
                    Character ally = GetClosestAlly(hit.point, 1000);
                    if (ally)
                    {
                        FPSMode(ally);
                    }
                }
            }
        }
        else if (_clickDown)
        {
            // Moving the pointer more than 10 pixels while held cancels the tap, so camera drags
            // do not trigger it.
            float dist = (Input.mousePosition - _clickPoint).magnitude;
            if (dist > 10)
            {
                _clickDown = false;
            }
        }

        // Unselect controlled unit if it dies
        if (ControlledUnit && ControlledUnit.Dead)
        {
            _controlledUnit = null;
        }
    }

    /// <summary>
    /// Waits half a second, checks the team lists again and cancels if both still have units;
    /// otherwise it pauses and pays out once. A level above -1 is a campaign level, -1 is a custom
    /// battle, and anything else is the networked match.
    /// </summary>
    private IEnumerator DelayedFinishCr()
    {
        // Scaled time, so dying units have time to leave the team lists.
        yield return new WaitForSeconds(.5f);

        // Sometimes it's not enough time to die, so check them again
        if (Allies.Count > 0)
        {
            gameOver = false;
        }
        if (Enemies.Count > 0)
        {
            victory = false;
        }

        if (gameOver || victory)
        {
            // successfully won or lost
        } else {
            // Update can start another delayed check the next time a list empties.
            isGameConcluded = false;
            // fail safe, it is not yet game set
            yield break;
        }

        // Only the pause flag is set; Time.timeScale is unchanged, so the 2-second result-panel
        // delays still elapse.
        _paused = true;

        if (GameDatabase.Match.Level > -1)
        {
            if (gameOver)
            {
                if (!GameOverMenu.activeSelf)
                {
                    // _rewarded keeps the loss reward from being paid twice.
                    if (!_rewarded)
                    {
                        _rewarded = true;
                        _flyCamera.DisableControls();
                        SaveManager.Instance.Data.Gold += _gameSetup.LoseMatchGoldReward;
                        PlayFabManager.Instance.OnGoldChanged(_gameSetup.LoseMatchGoldReward, true);
                        SaveManager.Instance.Save();
                        UIManager.Instance.GainedGold(_gameSetup.LoseMatchGoldReward);
                        print("Lose, reward: " + _gameSetup.LoseMatchGoldReward);

                        StartCoroutine(displayLose());
                    }
                }
            }
            // Both sides wiped out at once is a defeat here, paid once.
            else if (victory)
            {
                if (!VictoryMenu.activeSelf)
                {
                    _rewarded = true;
                    _flyCamera.DisableControls();
                    StartCoroutine(displayWin());

                    if (GameDatabase.Match.Level > -1)
                    {
                        // The level number indexes the database Levels array directly.
                        int currentLevel = GameDatabase.Match.Level;
                        LevelBananaData data = _database.Levels[currentLevel];

                        // Calculate rewards
                        int reward = data.GoldReward;
                        print("Current: " + currentLevel + ", This: " + SaveManager.Instance.Data.Level);

                        // Saved Level is the first unbeaten level. Example: with saved level 3,
                        // winning level 3 pays the level's gold and raises the saved level to 4,
                        // while replaying level 1 pays only the replay reward. Experience is
                        // granted either way.
                        if(currentLevel < SaveManager.Instance.Data.Level)
                        {
                            print("Level already beaten");
                            reward = _gameSetup.WinReplayLevelReward;
                        }
                        if (_experienceGainText)
                        {
                            _experienceGainText.text = "+" + data.ExpReward;
                        }
                        UIManager.Instance.GainedGold(reward);

                        print("Reward: " + reward);
                        print("Total gold: " + SaveManager.Instance.Data.Gold);

                        SaveManager.Instance.Data.Gold += reward;
                        PlayFabManager.Instance.OnGoldChanged(reward, true);
                        SaveManager.Instance.Data.PlayerExp += data.ExpReward;
                        // Update level if needed
                        if (currentLevel == SaveManager.Instance.Data.Level)
                        {
                            SaveManager.Instance.Data.Level++;
                        }
                        SaveManager.Instance.Save();
                        PlayFabManager.Instance.PushData();

                        string ach = data.AchievementId;
                        if (!string.IsNullOrEmpty(ach))
                        {
                            SocialManager.Instance.ReportAchievement(100, ach);
                        }
                        print("New gold: " + SaveManager.Instance.Data.Gold);
                    }
                }
            }
        }
        else
        {
            // Custom and multiplayer results are shown once, and both flags being true means a
            // draw.
            if (!_rewarded && (victory || gameOver))
            {
                _rewarded = true;
                _flyCamera.DisableControls();
                if (GameDatabase.Match.Level == -1)
                {
                    StartCoroutine(displayCustom());
                    if (victory && !gameOver)
                    {
                        print("Left Won!");
                        _customModeWinnerText.text = "LEFT WON!";
                    }
                    if (gameOver && !victory)
                    {
                        print("Right Won!");
                        _customModeWinnerText.text = "RIGHT WON!";
                    }
                    if (victory && gameOver)
                    {
                        print("Draw!");
                        _customModeWinnerText.text = "DRAW!";
                    }
                }
                else
                {
                    // Called with zeros once the match has ended by a result.
                    PlayFabManager.Instance.SetAbandonGamePenalty(0, 0);
                    int goldReward = 0;
                    int XPReward = 0;

                    if (victory && !gameOver)
                    {
                        print("Left Won!");
                        _multiplayerWinnerText.text = "WINNER: " + PhotonNetwork.player.NickName;
                        goldReward = PhotonManager.Instance.rewardSetup.winGold;
                        XPReward = PhotonManager.Instance.rewardSetup.winXP;
                    }
                    if (gameOver && !victory)
                    {
                        print("Right Won!");
                        _multiplayerWinnerText.text = "WINNER: " + PhotonManager.Instance.GetOpponentNickname();
                        goldReward = PhotonManager.Instance.rewardSetup.loseGold;
                        XPReward = PhotonManager.Instance.rewardSetup.loseXP;
                    }
                    if (victory && gameOver)
                    {
                        print("Draw!");
                        _multiplayerWinnerText.text = "DRAW!";
                        goldReward = PhotonManager.Instance.rewardSetup.drawGold;
                        XPReward = PhotonManager.Instance.rewardSetup.drawXP;
                    }

                    string rewardMessage = goldReward.ToString();
                    bool showRankScreen = false;

                    // XP and rank are updated only when the reward is nonzero; a zero XP reward
                    // leaves XP, rank and the win/loss counters untouched.
                    if (XPReward != 0)
                    {
                        var oldRankIndex = PhotonManager.Instance.multiplayerSettings.GetRankData(SaveManager.Instance.Data.MultiplayerXP).index;

                        SaveManager.Instance.Data.MultiplayerXP += XPReward;
                        // XP is clamped at zero. Example: 10 XP with a -25 reward ends at 0, not
                        // -15.
                        if (SaveManager.Instance.Data.MultiplayerXP < 0)
                        {
                            SaveManager.Instance.Data.MultiplayerXP = 0;
                        }

                        PlayFabManager.Instance.PushMultiplayerXP();

                        rewardMessage = rewardMessage + " & " + XPReward + "PTS";

                        MultiplayerSettings.Rank newRank =  PhotonManager.Instance.multiplayerSettings.GetRankData( SaveManager.Instance.Data.MultiplayerXP);
                        int newRankIndex = newRank.index;
                        // The rank panel appears on any rank change, and the last argument says
                        // whether the rank rose.
                        if (oldRankIndex != newRankIndex)
                        {
                            _multiplayerRankUpPanel.ShowRank(SaveManager.Instance.Data.MultiplayerXP, newRank, newRankIndex > oldRankIndex);
                            showRankScreen = true;
                        }

                        // The win/loss counters follow the sign of the XP reward, not the winner
                        // text.
                        if (XPReward > 0)
                        {
                            SaveManager.Instance.Data.Wins++;
                        }
                        else
                        {
                            SaveManager.Instance.Data.Losses++;
                        }
                    }

                    _multiplayerGoldText.text = rewardMessage;

                    // Gold is added after the XP step, then saved and pushed before the panel is
                    // shown.
                    SaveManager.Instance.Data.Gold += goldReward;
                    PlayFabManager.Instance.OnGoldChanged(goldReward, true);
                    SaveManager.Instance.Save();
                    PlayFabManager.Instance.PushData();

                    StartCoroutine(displayMultiplayer(showRankScreen));

                    // The network session ends as soon as the result is recorded.
                    PhotonManager.Instance.Disconnect();
                }
            }
        }
    }

    /// <summary>
    /// Physics-step ticks for registered units and archers. Only the pause flag stops them.
    /// </summary>
    private void FixedUpdate()
    {
        if (Paused)
        {
            return;
        }

        for (int i = 0; i < _worldCharacters.Count; i++)
        {
            var c = _worldCharacters[i];
            if (c && c.gameObject.activeInHierarchy)
            {
                c.ManageFixedUpdate();
            }
        }
        for (int i = 0; i < _worldArchers.Count; i++)
        {
            var c = _worldArchers[i];

            if (c && c.gameObject.activeInHierarchy)
            {
                c.ManageFixedUpdate();
            }
        }
    }

    public void startGame()
    {
        StartCoroutine(IstartGame());
    }

    /// <summary>
    /// Reactivates the main camera hidden by DisableLoading, unloads unused assets between two
    /// frame ends, then restores the normal time scale.
    /// </summary>
    private IEnumerator IstartGame()
    {
        _camera.gameObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
        yield return new WaitForEndOfFrame();
        Time.timeScale = 1;
    }

    public void endGame()
    {
        // Quits the built application; in the editor this call has no effect.
        Application.Quit();
    }

    #endregion
}
