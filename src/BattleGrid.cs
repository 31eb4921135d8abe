/*
 * Spawns one team's units at its spawn points from a GridFormation and reports when that team is
 * ready. ManagedStart picks the formation whose Team matches, or a debug level's slots. For each
 * filled slot it either spawns a unit at once or, on the enemy side of a shared Photon room,
 * queues the slot to be filled by units the opponent instantiates. SetupUnitGeneric gives each
 * unit a sequential photonID, its slot stats, tags and layers, plus saved upgrades on the player
 * side. OnSetupComplete sets the team color and tells Manager setup is done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class BattleGrid : MonoBehaviour
{
	public enum teamside {
		Player,
		Enemy
	}

    [SerializeField] private teamside _team;
    private GridFormation _gridData;
    [SerializeField] private Transform[] _spawnPoints;
    [SerializeField] private LevelBananaData _debugLevel;
    /// <summary>
    /// Holds one colored Material per skin texture, so ColorIt creates a material only the first
    /// time a texture is seen.
    /// </summary>
    private Dictionary<Texture, Material> _colorPair = new Dictionary<Texture, Material>();

    /// <summary>
    /// Copies spawned per filled slot; when above zero, every copy goes straight through SetupUnit
    /// and nothing is queued for the network.
    /// </summary>
    private int _cloneAmount;

    public teamside Team
    {
        get { return _team; }
        set { _team = value; }
    }

    public Transform[] SpawnPoints
    {
        get { return _spawnPoints; }
    }

    void OnDestroy()
    {

        if (PhotonManager.Instance != null)
        {
            PhotonManager.Instance.onOtherDisconnected -= OnRemotePlayerDisconnected;
        }
    }

    /// <summary>
    /// Advanced in SetupUnitGeneric for every unit of this grid; it is also the index of the next
    /// queued slot in gridSlotsToSetUp for RemoteUnitSetUp and OnRemotePlayerDisconnected.
    /// </summary>
    private int photonCounter;
    /// <summary>
    /// Makes sure only the first unit set up on this grid gets a flag.
    /// </summary>
    bool flagSpawned;

    public void ManagedStart()
    {
        if(Manager.Instance.GameSetup.EnableIngameDebugMenu)
        {
            _cloneAmount = DebugMenu.Options.CloneAmount;
        }else
        {
            _cloneAmount = Manager.Instance.GameSetup.CloneAmount;
        }

        // Takes the first GridFormation in the scene whose Team matches this grid.
        foreach (var f in FindObjectsOfType<GridFormation>())
        {
            if (f.Team == _team)
            {
                _gridData = f;
                break;
            }
        }

        // A debug level replaces the found formation with its own slots and marks it Enemy;
        // CloneAmount is not applied in this branch.
        if (_debugLevel)
        {
            _gridData = new GridFormation();
            _gridData.Team = teamside.Enemy;
            _gridData.Slots = _debugLevel.GridFormation.Slots;

            // Slots is read by spawn point index, so it needs at least as many entries as
            // SpawnPoints; an empty slot leaves its point unused.
            for (int i = 0; i < SpawnPoints.Length; i++)
            {
                var sp = SpawnPoints[i];
                var slot = _gridData.Slots[i];

                if (slot)
                {
                    // Offline or alone in the room, units are made locally. In a shared room the
                    // player side spawns its own networked units, while the enemy side only
                    // records slot and position and waits for the opponent's units through
                    // RemoteUnitSetUp.
                    if (PhotonManager.Instance == null || PhotonNetwork.room.PlayerCount == 1)
                    {
                        SetupUnit(slot.UnitPath, slot, sp.position, Quaternion.identity);
                    }
                    else
                    {
                        if (_team == teamside.Player)
                            SetupUnit(slot.UnitPath, slot, sp.position, Quaternion.identity);
                        else
                        {
                            gridSlotsToSetUp.Add(slot);
                            spawnPositionsToSetUp.Add(sp.position);
                        }
                    }

                }
            }
        }
        else
        {
            if (!_gridData)
            {
                Debug.LogError("No grid data!");
                return;
            }

            for (int i = 0; i < SpawnPoints.Length; i++)
            {
                var sp = SpawnPoints[i];
                var slot = _gridData.Slots[i];

                if (slot)
                {
                    // Example: CloneAmount 3 spawns three units at the same point for each filled
                    // slot.
                    if (_cloneAmount > 0)
                    {
                        for (int c = 0; c < _cloneAmount; c++)
                        {
                            SetupUnit(slot.UnitPath, slot, sp.position, Quaternion.identity);
                        }
                    }
                    else
                    {
                        if (PhotonManager.Instance == null || PhotonNetwork.room.PlayerCount == 1)
                        {
                            SetupUnit(slot.UnitPath, slot, sp.position, Quaternion.identity);
                        }
                        else
                        {
                            if (_team == teamside.Player)
                                SetupUnit(slot.UnitPath, slot, sp.position, Quaternion.identity);
                            else
                            {
                                gridSlotsToSetUp.Add(slot);
                                spawnPositionsToSetUp.Add(sp.position);

                            }
                        }
                    }
                }
            }
        }

        print(Team + "Setup!");

        // The enemy side of a shared room defers completion until RemoteUnitSetUp has filled every
        // queued slot or the opponent leaves, which OnRemotePlayerDisconnected handles.
        if (_team == teamside.Player || PhotonManager.Instance == null || PhotonNetwork.room.PlayerCount == 1)
        {
            hasSentSetupComplete = true;
            OnSetupComplete();
        }
        else
        {
            PhotonManager.Instance.onOtherDisconnected += OnRemotePlayerDisconnected;

        }
    }

    void OnSetupComplete()
    {
        if (_gridData.Team == teamside.Player)
        {
            Manager.Instance.SetTeamColor(_gridData.Team, SaveManager.Instance.Data.TeamColor);
        }
        else
        {
            bool colorSet = false;
            if (PhotonManager.Instance != null)
            {
                // The enemy color comes from the opponent when Photon has one, else from the
                // average color of the formation's flag sprite.
                Color? col = PhotonManager.Instance.GetOpponentColor();
                if (col != null)
                {
                    Manager.Instance.SetTeamColor(_gridData.Team, col.Value);

                    colorSet = true;
                }
            }

            if (!colorSet && _gridData.Flag)
            {
                // Copies only the sprite's rectangle out of its texture, which may be an atlas,
                // into a temporary texture that is destroyed right after averaging.
                Texture2D image = new Texture2D((int)_gridData.Flag.rect.width, ((int)_gridData.Flag.rect.height));
                Color[] pixels = _gridData.Flag.texture.GetPixels((int)_gridData.Flag.textureRect.x,
                    (int)_gridData.Flag.textureRect.y, (int)_gridData.Flag.textureRect.width,
                    (int)_gridData.Flag.textureRect.height);
                image.SetPixels(pixels);
                image.Apply();
                Color32 average = AverageColorFromTexture(image);
                Destroy(image);
                
                Manager.Instance.SetTeamColor(_gridData.Team, average);
            }
        }

        Manager.Instance.SetupComplete();
    }

    List<GridSlot> gridSlotsToSetUp = new List<GridSlot>();
    List<Vector3> spawnPositionsToSetUp = new List<Vector3>();
    /// <summary>
    /// Set once OnSetupComplete has run, so later units go to SpawnCharacterSetup instead of
    /// counting toward completion.
    /// </summary>
    bool hasSentSetupComplete = false;

    /// <summary>
    /// Queues a slot and position for a unit expected from the network; both lists are read with
    /// the same index and must stay the same length.
    /// </summary>
    public void RegisterUnit(GridSlot slot, Vector3 position)
    {
        gridSlotsToSetUp.Add(slot);
        spawnPositionsToSetUp.Add(position);
    }

    void OnRemotePlayerDisconnected()
    {
        // Spawns locally every queued slot not yet filled, starting at photonCounter; each
        // SetupUnit call also advances photonCounter, keeping it in step with i.
        for (int i = photonCounter; i < gridSlotsToSetUp.Count; i++)
        {
            var slot = gridSlotsToSetUp[i];

            var character = SetupUnit(slot.UnitPath, slot, spawnPositionsToSetUp[i], Quaternion.identity);

            if (hasSentSetupComplete)
            {
                Manager.Instance.SpawnCharacterSetup(character, this);

            }
        }

        if (!hasSentSetupComplete)
        {
            hasSentSetupComplete = true;
            OnSetupComplete();
        }
    }

    /// <summary>
    /// Binds an arriving remote unit to the next queued slot. SetupUnitGeneric advances
    /// photonCounter, so completion fires when it reaches the queue length. Example: with three
    /// queued slots, the third arrival makes photonCounter 3, equal to Count 3.
    /// </summary>
    public void RemoteUnitSetUp(Character character)
    {
        SetupUnitGeneric(character, gridSlotsToSetUp[photonCounter]);
        Debug.Log("UNIT SET UP " + photonCounter + "/" + gridSlotsToSetUp.Count);

        if (hasSentSetupComplete)
        {
            Manager.Instance.SpawnCharacterSetup(character, this);
        }
        else
        {
            if (photonCounter == gridSlotsToSetUp.Count)
            {
                hasSentSetupComplete = true;
                OnSetupComplete();
                // All queued slots are filled, so a later disconnect has nothing left to spawn;
                // OnDestroy also removes this handler.
                PhotonManager.Instance.onOtherDisconnected -= OnRemotePlayerDisconnected;
            }
        }
    }

    private Color32 AverageColorFromTexture(Texture2D tex)
    {

        // Sums each channel over all pixels and divides by the pixel count, with alpha set to 0.
        // Example: two pixels with red 100 and 200 give red 150.
        Color32[] texColors = tex.GetPixels32();

        int total = texColors.Length;

        float r = 0;
        float g = 0;
        float b = 0;

        for (int i = 0; i < total; i++)
        {
            r += texColors[i].r;
            g += texColors[i].g;
            b += texColors[i].b;
        }

        return new Color32((byte)(r / total), (byte)(g / total), (byte)(b / total), 0);
    }

    public Character SetupUnit(string characterPath, GridSlot gridslot, Vector3 position, Quaternion rotation)
    {
        GameObject instance;

        // Offline, the prefab is loaded from Resources and its PhotonView removed. Otherwise
        // PhotonNetwork.Instantiate creates it from the same resource path in group 0.
        if (PhotonManager.Instance == null || PhotonNetwork.room.PlayerCount == 1)
        {
            instance = Instantiate(Resources.Load(characterPath), position, rotation) as GameObject;
            var pv = instance.GetComponent<PhotonView>();
            Destroy(pv);
        }
        else
        {
            instance = PhotonNetwork.Instantiate(characterPath, position, rotation, 0);
        }

        var character = instance.GetComponent<Character>();

        SetupUnitGeneric(character, gridslot);

        return character;
    }

    public void SetupUnitGeneric(Character character, GridSlot gridslot)
    {
        character.photonID = photonCounter;
        photonCounter++;

        // Base stats come from the slot; the upgrade amounts below are percentages of these
        // values, so they must be set first.
        character.damage = gridslot.damage;
        character.lives = gridslot.lives;

        var nma = character.GetComponent<NavMeshAgent>();
        if (nma)
        {
            nma.speed = gridslot.speed;
            nma.stoppingDistance = gridslot.range;
        }

        var set = Manager.Instance.GameSetup;
        character.Grid = this;
        if (_team == teamside.Player)
        {
            character.tag = set.AllyTag;
            character.attackTag = set.EnemyTag;
            character.gameObject.layer = set.AllyUnitLayer.LayerIndex;

            var damageArea = character.GetComponentInChildren<DamageArea>();
            if (damageArea)
            {
                damageArea.gameObject.layer = set.AllyDamageLayer.LayerIndex;
            }

            var archer = character.GetComponent<archer>();
            if (archer)
            {
                archer.TargetsLayer = set.AllyTargetLayer;
            }

            // Setup upgrades
            var currentLevel = SaveManager.Instance.Data.Upgrades[gridslot.Id];

            float amount = 0f;
            if (gridslot.Upgrade == GridSlot.upgrade.Attack)
            {
                for (int i = 0; i < currentLevel + 1; i++)
                {
                    int v = Mathf.CeilToInt(MainMenu.Instance.Database.AttackLevels.Level(i) / 100f * character.damage);
                    amount += v;
                }
            }
            else if (gridslot.Upgrade == GridSlot.upgrade.Health)
            {
                for (int i = 0; i < currentLevel + 1; i++)
                {
                    int v = Mathf.CeilToInt(MainMenu.Instance.Database.HealthLevels.Level(i) / 100f * character.lives);
                    amount += v;
                }
            }
            else if (gridslot.Upgrade == GridSlot.upgrade.Speed)
            {
                for (int i = 0; i < currentLevel + 1; i++)
                {
                    int v = Mathf.CeilToInt(MainMenu.Instance.Database.SpeedLevels.Level(i) / 100f * nma.speed);
                    amount += v;
                }
            }

            character.Upgrade(gridslot.Upgrade, amount);
            
            Manager.Instance.AddCharacter(character, teamside.Player);
        }
        else if (_team == teamside.Enemy)
        {
            character.tag = set.EnemyTag;
            character.attackTag = set.AllyTag;
            character.gameObject.layer = set.EnemyUnitLayer.LayerIndex;

            character.damage = gridslot.damage;
            character.lives = gridslot.lives;

            var archer = character.GetComponent<archer>();
            if (archer)
            {
                archer.TargetsLayer = set.EnemyTargetLayer;
            }

            // On the enemy side the damage area comes from the archer component, while the player
            // side searches the children for a DamageArea.
            var damageArea = archer ? archer.DamageArea : null;
            if (damageArea)
            {
                damageArea.gameObject.layer = set.EnemyDamageLayer.LayerIndex;
            }

            Manager.Instance.AddCharacter(character, teamside.Enemy);
        }

        // The flag prefab is attached to the first unit set up, if the formation has a flag
        // sprite.
        if (!flagSpawned && _gridData.Flag)
        {
            flagSpawned = true;
            var flag = Instantiate(Manager.Instance.GameSetup.Database.FlagPrefab);
            flag.Setup(_gridData.Flag, character);
        }
    }

    /// <summary>
    /// Units that share a skin texture share one colored material. The first call for a texture
    /// makes it with Character.ColorIt and stores it; later calls just assign it. Units with no
    /// renderer, or with a threshold of zero or less, keep their material.
    /// </summary>
    public void ColorIt(Character character, GridSlot slot)
    {
        if (!character.Renderer)
            return;

        if (character.SkinColors.Threshold <= 0f)
            return;

        Material mat = null;
        if (_colorPair.TryGetValue(character.Renderer.material.mainTexture, out mat))
        {
            character.Renderer.material = mat;
        }
        else
        {
            Texture skinTexture = character.Renderer.material.mainTexture;
            _colorPair.Add(skinTexture, null);
            Material newMat = character.ColorIt();
            _colorPair[skinTexture] = newMat;
        }
    }

    /// <summary>
    /// Draws each spawn point in blue and the midpoint of the first and last points in red, with
    /// yellow lines from that midpoint along the x and z axes; it reads SpawnPoints[0], so it needs
    /// at least one point.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        for (int i = 0; i < SpawnPoints.Length; i++)
        {
            if (SpawnPoints[i])
            {
                Gizmos.DrawSphere(SpawnPoints[i].position, 0.5f);
            }
        }

        Vector3 sp1 = SpawnPoints[0].position;
        Vector3 sp2 = SpawnPoints[SpawnPoints.Length - 1].position;

        Vector3 lp = Vector3.Lerp(sp1, sp2, 0.5f);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(lp, 0.5f);

        Gizmos.color = Color.yellow;
        Vector3 pos = sp1;
        pos.z = lp.z;
        Gizmos.DrawLine(pos, lp);

        pos = sp2;
        pos.z = lp.z;
        Gizmos.DrawLine(pos, lp);

        pos = sp1;
        pos.x = lp.x;
        Gizmos.DrawLine(pos, lp);

        pos = sp2;
        pos.x = lp.x;
        Gizmos.DrawLine(pos, lp);
    }
}
