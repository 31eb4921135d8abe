// The project's assets as the editor would hold them: settings, database, unit cards and the unit
// prefabs they load (Resources), projectiles, the special, the flag, the layers and their matrix.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using static Example.Build;
using Mode = archer.shootMode;

namespace Example
{
    /// <summary>
    /// Builds every shared asset once into static fields. The scene builders in BattleScenes and
    /// MenuScene read these fields when a scene is made, so Create has to run before any of those
    /// scenes is built.
    /// </summary>
    public static class Assets
    {
        // Project layers (Character.Die puts the dead on 11)
        public const int Ground = 8, AllyUnit = 9, EnemyUnit = 10, Dead = 11, AllyDamage = 12, EnemyDamage = 13, Areas = 14;

        /// <summary>
        /// Setup goes to the Battle1 and Battle2 scenes and to the menu and debug menu. PooledSetup
        /// is the copy handed to the custom and online scenes.
        /// </summary>
        public static GameSetup Setup, PooledSetup;
        /// <summary>
        /// One Database instance is shared by both setups, the loading screen, the battle Manager
        /// and the menu.
        /// </summary>
        public static GameDatabase Database;
        /// <summary>
        /// A card's position in this array is its card index. Level formations and the menu's Card
        /// buttons both address cards by that index, so reordering the array changes which unit
        /// they mean.
        /// </summary>
        public static GridSlot[] Units;
        public static MultiplayerSettings Multiplayer;
        public static PhotonManager PhotonPrefab;
        public static Special SpecialA;
        public static Projectile Bullet, Shell;
        public static Transform Joystick;
        /// <summary>
        /// These two fields are filled at the start of Create, before any Unit call. Every unit
        /// prefab takes its skin material and shot sound from them.
        /// </summary>
        static Material _skin;
        static AudioClip _shot;

        /// <summary>
        /// Fills the fields in a fixed order, because later steps read what earlier ones stored.
        /// The unit cards read Bullet, Shell, the arrow and the two effects; the levels read Units;
        /// PooledSetup copies Setup only once Setup is complete.
        /// </summary>
        public static void Create()
        {
            // Damage layers meet the other side's units and the ground; areas meet units; the dead nothing
            int[] meets = { Dead, 0, AllyDamage, 1 << EnemyUnit | 1 << Ground, EnemyDamage, 1 << AllyUnit | 1 << Ground, Areas, 1 << AllyUnit | 1 << EnemyUnit };
            // Each pair is a layer and the mask of layers it may touch, and every layer b missing
            // from the mask is ignored for it. Example: AllyDamage (12) has mask 1<<10 | 1<<8 =
            // 1280, so it keeps only EnemyUnit and Ground and stops touching ally units, itself
            // and EnemyDamage. Dead's mask 0 drops all 32 layers. IgnoreLayerCollision acts on the
            // pair both ways, so unit layers also stop touching Dead. Pairs between layers that
            // are not listed, such as units with units or with ground, keep their defaults.
            for (int i = 0; i < meets.Length; i += 2)
                for (int b = 0; b < 32; b++)
                    if ((meets[i + 1] & 1 << b) == 0)
                        Physics.IgnoreLayerCollision(meets[i], b);

            // One material serves every unit body through sharedMaterial, so a change to it shows
            // on all units.
            _skin = new Material(Shader.Find("Standard")) { name = "Unit skin" };
            _shot = Clip("Shot", 0.3f);
            // Bullet (speed 40, radius 0) goes to the Rifleman. Shell (speed 25, radius 3) goes to
            // the Mortar and the Battle2 turret. Both are built before the cards that use them.
            Bullet = Shot("Bullet", 40, 0);
            Shell = Shot("Shell", 25, 3);
            // The Archer's arrow sits on AllyDamage, so by the matrix above it only meets enemy
            // units and the ground. Its trigger box is long along local z (1.2 against 0.2).
            Arrow arrow = Asset(() =>
            {
                var go = Go("Arrow");
                go.layer = AllyDamage;
                go.AddComponent<Rigidbody>();
                var box = go.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(0.2f, 0.2f, 1.2f);
                return go.AddComponent<Arrow>();
            });
            // Explosion is given to the Bomber and Smoke to the Ninja.
            GameObject explosion = Effect("Explosion"), smoke = Effect("Smoke");

            // Each card is tied to one of these upgrade kinds. Database holds a level table for
            // each kind.
            var up = GridSlot.upgrade.Attack;
            var hp = GridSlot.upgrade.Health;
            var sp = GridSlot.upgrade.Speed;
            // The arguments after the name are upgrade, cost, damage, lives, speed and range, and
            // each id equals its array index. The closing lambda gets the prefab, its Character
            // and archer after Unit has set the defaults, so whatever the lambda sets wins.
            Units = new[]
            {
                Unit(0, "Archer", up, 10, 20, 60, 4, 12, Mode.Rigidbody, (g, c, a) => { a.arrow = arrow; Set(a, "_force", 60f); }),
                Unit(1, "Gunner", hp, 15, 25, 70, 4, 10, Mode.Instant, (g, c, a) =>
                {
                    // Gunner: adds a charge and a trail, then a first-person rig on a torso that
                    // turns with the vertical rotator.
                    Set(a, "_attackCharge", 1f);
                    Set(c, "_targetType", Character.targetType.GroundAndAir);
                    Trail(a);
                    var torso = Go("Torso", g.transform, Vector3.up);
                    Set(c, "_verticalRotator", torso.transform);
                    // Points the first-person camera at eyes under the torso, so they turn with
                    // it. The default Eyes object made by Unit stays in the prefab but is no
                    // longer referenced by this field.
                    Set(c, "_fpsCameraPosition", Go("Eyes", torso.transform, new Vector3(0, 0.8f, 0.2f)).transform);
                    var scope = Go("Scope", torso.transform).AddComponent<Scoper>();
                    Set(scope, "_cameraContainer", Go("Sight", scope.transform, new Vector3(0, 0.7f, 0.6f)).transform);
                    Set(scope, "_visuals", Go("Scope visuals", scope.transform));
                    Set(c, "_scoper", scope);
                    Set(c, "_thirdPersonPosition", Go("Shoulder", g.transform, new Vector3(1, 3, -4)).transform);
                }),
                Unit(2, "Rifleman", sp, 15, 10, 60, 4, 12, Mode.Projectile, (g, c, a) =>
                {
                    Set(a, "_projectilePrefab", Bullet);
                    Set(a, "_alternateSpawn", true);
                    // The two spawners at x -0.4 and 0.4 (1.5 up, 0.8 ahead) replace the empty
                    // _extraSpawners array that Unit set.
                    Set(a, "_extraSpawners", new[] { -0.4f, 0.4f }.Select(x => Go("Spawner", g.transform, new Vector3(x, 1.5f, 0.8f)).transform).ToArray());
                }),
                Unit(3, "Mortar", up, 20, 20, 50, 3, 15, Mode.Projectile, (g, c, a) => { Set(a, "_projectilePrefab", Shell); Set(a, "_knobackForce", 8f); Set(a, "_shootRate", 2f); }),
                Unit(4, "Knight", hp, 20, 10, 150, 5, 2, Mode.DamageArea, (g, c, a) =>
                {
                    Set(c, "_attackMode", Character.attackMode.CircleAround);
                    Set(c, "_lifeSteal", 0.5f);
                    Set(c, "_mass", 5f);
                    var blade = Go("Blade", g.transform);
                    blade.layer = AllyDamage;
                    var box = blade.AddComponent<BoxCollider>();
                    box.isTrigger = true;
                    box.center = new Vector3(0, 1, 1);
                    // The blade box is centred 1 ahead and 1 up with size 3 x 2 x 3. It therefore
                    // reaches from 0.5 behind to 2.5 in front and from the ground to 2 high. On
                    // AllyDamage it meets only enemy units and ground.
                    box.size = new Vector3(3, 2, 3);
                    Set(a, "_damageArea", blade.AddComponent<DamageArea>());
                }),
                Unit(5, "Bomber", up, 15, 60, 40, 6, 2, Mode.Bomber, (g, c, a) =>
                {
                    Set(a, "_attackCharge", 0.5f);
                    Set(a, "_radius", 4f);
                    Set(a, "_force", 6f);
                    // The Bomber gets the shared Explosion effect built before the cards.
                    Set(a, "_explosionEffect", explosion);
                }),
                Unit(6, "Mage", hp, 20, 20, 60, 3, 6, Mode.InstantArea, (g, c, a) =>
                {
                    Set(c, "_targetType", Character.targetType.AirThenGround);
                    Set(a, "_radius", 3f);
                    Set(a, "_forwardOriginOffset", 4f);
                    Set(a, "_force", 5f);
                }),
                Unit(7, "Ninja", sp, 15, 25, 70, 4, 2.5f, Mode.Teleport, (g, c, a) =>
                {
                    // Ninja: range 2.5 would give _distance 4.5 in Unit, and 3 overrides that. The
                    // card itself keeps range 2.5.
                    Set(a, "_teleportDistance", 15f);
                    Set(a, "_distance", 3f);
                    Set(a, "_teleportEffect", smoke);
                }),
                Unit(8, "Dragon", up, 30, 15, 120, 5, 10, Mode.Beam, (g, c, a) =>
                {
                    // The Dragon is the only card put on the Air terrain type. The Hunter targets
                    // Air only, while Gunner and Dragon target GroundAndAir.
                    Set(c, "_terrainType", Character.terrainType.Air);
                    Set(c, "_targetType", Character.targetType.GroundAndAir);
                    Set(a, "_force", 3f);
                    Trail(a);
                }),
                Unit(9, "Shield", hp, 15, 15, 200, 3, 2, Mode.Instant, (g, c, a) =>
                {
                    // Shield and Mole each get a fresh ScriptableObject ability created here, so
                    // each prefab holds its own instance.
                    Set(c, "_ability", ScriptableObject.CreateInstance<ReflectProjectileAbility>());
                    Set(c, "_attackMode", Character.attackMode.Tackle);
                    Set(c, "_travelDistance", 6f);
                    Set(c, "_mass", 10f);
                }),
                Unit(10, "Mole", sp, 15, 20, 80, 4, 2, Mode.Instant, (g, c, a) =>
                {
                    Set(c, "_ability", ScriptableObject.CreateInstance<UndergroundAbility>());
                    Set(c, "_attackMode", Character.attackMode.PassThrough);
                    Set(c, "_travelDistance", 5f);
                }),
                Unit(11, "Rider", up, 25, 20, 100, 4, 3, Mode.Instant, (g, c, a) =>
                {
                    Set(c, "_canRide", true);
                    // The Rider's body Animator, added by Unit, gets a second layer named
                    // RideLegs. The mount below is a child with its own NavMeshAgent at speed 6,
                    // against the rider's 4.
                    g.GetComponentInChildren<Animator>().layers = new[] { "Base Layer", "RideLegs" };
                    var mount = Go("Mount", g.transform);
                    var agent = mount.AddComponent<NavMeshAgent>();
                    agent.speed = 6;
                    var ride = mount.AddComponent<Rideable>();
                    Set(ride, "_seat", Go("Seat", mount.transform, Vector3.up).transform);
                    Set(ride, "_agent", agent);
                }),
                Unit(12, "Hunter", up, 10, 20, 100, 4, 12, Mode.Instant, (g, c, a) => Set(c, "_targetType", Character.targetType.Air)),
            };

            SpecialA = Asset(() =>
            {
                var go = Go("Meteor");
                go.layer = AllyDamage;
                var box = go.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.center = Vector3.up;
                // With its centre one up and size 8 x 4 x 8, the meteor box spans 4 each way and
                // from 1 below to 3 above the object's origin. On AllyDamage it meets enemy units
                // and ground.
                box.size = new Vector3(8, 4, 8);
                var area = go.AddComponent<DamageArea>();
                area.Damage = 20;
                area.Rate = 0.5f;
                Set(area, "_explosion", 5f);
                // DeleteParticles gets lifetime 1. The Special returned, with its icon, is what
                // the menu and battle hold as SpecialA.
                go.AddComponent<DeleteParticles>().lifetime = 1;
                return Set(go.AddComponent<Special>(), "_icon", Sprite("Meteor icon"));
            });
            // The joystick prefab is handed to each battle's FlyCamera.
            Joystick = Asset(() => Ui("Joystick", null, 150, 150, 200, 200).transform);

            Database = ScriptableObject.CreateInstance<GameDatabase>();
            // There is one table per upgrade kind the cards name. Each table has five entries
            // under the name percents, and each starts at 0.
            Set(Database, "_attackLevels", Upgrades(0, 10, 15, 20, 25));
            Set(Database, "_healthLevels", Upgrades(0, 20, 20, 25, 25));
            Set(Database, "_speedLevels", Upgrades(0, 10, 10, 15, 15));
            Set(Database, "_flagPrefab", Asset(() =>
            {
                var go = Go("Flag");
                var r = go.AddComponent<MeshRenderer>();
                r.sharedMaterial = new Material(Shader.Find("Unlit")) { name = "Flag cloth" };
                return Set(go.AddComponent<Flag>(), "_renderer", r);
            }));
            // The same two paths are stored as the image list and registered below as sprites, so
            // both arrays must change together.
            Set(Database, "_loadingImages", new[] { "Loading/Castle", "Loading/Field" });
            foreach (string path in new[] { "Loading/Castle", "Loading/Field" })
                Resources.Register(path, Sprite(path));
            Set(Database, "_loadingHints", new[] { "Tap near a unit to see the battle through its eyes.", "Knights heal from every blow they land.", "Shields send bullets back." });
            // Enemy formations by spawn point (card index, -1 empty), rewards, cost limit, scene
            Set(Database, "_levels", new[]
            {
                Level(0, new[] { 4, 1, -1, -1, -1, -1 }, 100, 20, "ach_level1", 60, BattleScenes.Level1, new Color(0.9f, 0.1f, 0.1f)),
                Level(1, new[] { 4, 9, 4, 3, 1, 2 }, 150, 30, "ach_level2", 80, BattleScenes.Level2, new Color(0.1f, 0.7f, 0.1f)),
                Level(2, new[] { 8, 4, 8, 6, 5, 7 }, 200, 40, "", 100, BattleScenes.Level2, new Color(0.6f, 0.1f, 0.8f)),
            });

            Setup = ScriptableObject.CreateInstance<GameSetup>();
            // Each of the four team layers is wrapped in its own GameSetup.Layer holding the layer
            // index.
            foreach (var (field, layer) in new[] { ("_allyUnitLayer", AllyUnit), ("_enemyUnitLayer", EnemyUnit), ("_allyDamageLayer", AllyDamage), ("_enemyDamageLayer", EnemyDamage) })
                Set(Setup, field, Set(new GameSetup.Layer(), "_layerIndex", layer));
            // Each side targets the other side's unit layer: allies use 1 << 10 = 1024 and enemies
            // use 1 << 9 = 512.
            Set(Setup, "_allyTargetLayer", (LayerMask)(1 << EnemyUnit));
            Set(Setup, "_enemyTargetLayer", (LayerMask)(1 << AllyUnit));
            Set(Setup, "_loseMatchGoldReward", 25);
            Set(Setup, "_winReplayLevelReward", 40);
            Set(Setup, "_enableIngameDebugMenu", true);
            Set(Setup, "_enableUnitControlling", true);
            Set(Setup, "_ragdollMaterial", new PhysicMaterial { name = "Ragdoll" });
            Set(Setup, "_hitmarkAudio", Clip("Hitmark", 0.2f));
            Set(Setup, "_adsTimeLimit", 60f);
            Set(Setup, "_database", Database);
            // The custom and online scenes' settings pool their shots and always show ads
            PooledSetup = UnityEngine.Object.Instantiate(Setup);
            PooledSetup.name = "GameSetup pooled";
            Set(PooledSetup, "_pooling", true);
            Set(PooledSetup, "_alwaysShowAds", true);

            Multiplayer = ScriptableObject.CreateInstance<MultiplayerSettings>();
            string[] ranks = { "Bronze", "Silver", "Gold" };
            // Rank i takes xp 0, 50 or 150, and its other numbers grow linearly with i. Gold (i =
            // 2) gets unit limits 80 to 120, win reward 100 and weekly reward 300. Lose and draw
            // rewards stay 10 and 25 for every rank, and the description is the rank name in
            // capitals.
            for (int i = 0; i < ranks.Length; i++)
                Multiplayer.ranks.Add(new MultiplayerSettings.Rank
                {
                    index = i, xp = new[] { 0, 50, 150 }[i], icon = Sprite(ranks[i]), description = ranks[i].ToUpper(),
                    unitLimitMin = 40 + 20 * i, unitLimitMax = 60 + 30 * i, winReward = 50 + 25 * i, loseReward = 10, drawReward = 25, weeklyReward = 100 * (i + 1),
                });
            // Built after the ranks are filled. The settings link is set on the prefab that Asset
            // returns.
            PhotonPrefab = Asset(() => Go("PhotonManager").AddComponent<PhotonManager>());
            PhotonPrefab.multiplayerSettings = Multiplayer;
        }

        // Blank placeholder art (a 4x4 texture, of one colour when given)
        public static Sprite Sprite(string name, Color? color = null)
        {
            // Makes a 4 x 4 texture. Without a colour, no pixels are written; with one, all 16
            // pixels get that colour.
            var tex = new Texture2D(4, 4) { name = name };
            if (color != null)
                tex.SetPixels(Enumerable.Repeat(color.Value, 16).ToArray());
            // The sprite covers the whole texture, with its pivot in the centre.
            var s = UnityEngine.Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        public static AudioClip Clip(string name, float seconds)
        {
            // Makes a mono clip at 44100 Hz with no streaming. The sample count is truncated, so
            // 0.3 s gives 13230 samples and 120 s gives 5292000.
            return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        }

        // A unit card and the prefab it loads: collider, agent, animated body, eyes, archer, photon view
        static GridSlot Unit(int id, string name, GridSlot.upgrade upgrade, int cost, float damage, float lives, float speed, float range, Mode mode, Action<GameObject, Character, archer> more)
        {
            // The prefab is registered under Units/ plus the name, and the card stores the same
            // path in _unitPath. Two cards with the same name would therefore share one path.
            string path = "Units/" + name;
            Resources.Register(path, Asset(() =>
            {
                var g = Go(name);
                var box = g.AddComponent<BoxCollider>();
                // A 1 x 2 x 1 box centred one up stands on the origin and reaches from the ground
                // to 2 high.
                box.center = Vector3.up;
                box.size = new Vector3(1, 2, 1);
                var agent = g.AddComponent<NavMeshAgent>();
                // The card's speed drives the agent, which turns at 360 degrees per second.
                agent.speed = speed;
                agent.angularSpeed = 360;
                var body = Go("Body", g.transform);
                body.AddComponent<Animator>();
                body.AddComponent<SkinnedMeshRenderer>().sharedMaterial = _skin;
                var c = g.AddComponent<Character>();
                c.damage = damage;
                c.lives = lives;
                Set(c, "_size", 0.5f);
                Set(c, "_bodyCenterOffset", Vector3.up);
                // Sets the default eyes at 1.8 high, a flag holder above and behind the head, and
                // a Crosshair object as _activateOnSelected. A unit's own lambda may repoint these
                // fields.
                Set(c, "_fpsCameraPosition", Go("Eyes", g.transform, new Vector3(0, 1.8f, 0.2f)).transform);
                Set(c, "_flagHolder", Go("Flag holder", g.transform, new Vector3(0, 2.5f, -0.3f)).transform);
                Set(c, "_activateOnSelected", Go("Crosshair", g.transform));
                var a = g.AddComponent<archer>();
                a.arrowSpawner = Go("Spawner", g.transform, new Vector3(0, 1.5f, 0.8f)).transform;
                Set(a, "_shootMode", mode);
                Set(a, "_shootRate", 1f);
                // Attack distance is range plus 2, so the Archer's range 12 gives 14.
                Set(a, "_distance", range + 2);
                Set(a, "_pointAtTarget", true);
                Set(a, "_shootSound", new[] { _shot });
                Set(a, "_extraSpawners", new Transform[0]);
                g.AddComponent<PhotonView>();
                // Runs last, so each unit's own settings replace any default set above.
                more(g, c, a);
                return g;
            }));
            // The card mirrors the prefab's damage, lives, speed and range; cost exists only on
            // the card.
            var slot = ScriptableObject.CreateInstance<GridSlot>();
            slot.name = name;
            slot.damage = damage;
            slot.lives = lives;
            slot.speed = speed;
            slot.range = range;
            Set(slot, "_unitPath", path);
            Set(slot, "_id", id);
            Set(slot, "_upgrade", upgrade);
            return Set(slot, "_cost", cost);
        }

        static void Trail(archer a)
        {
            // Adds a trail child one up under the archer. Its LineRenderer is handed to
            // AutoDisable with a 0.1 disable time, and the trail starts inactive in the prefab.
            // The Gunner and the Dragon use it.
            var trail = Go("Trail", a.transform, Vector3.up);
            Set(a, "_trail", trail);
            Set(trail.AddComponent<AutoDisable>(), "_lineRenderer", trail.AddComponent<LineRenderer>());
            Set(trail.GetComponent<AutoDisable>(), "_disableTime", 0.1f);
            trail.SetActive(false);
        }

        static Projectile Shot(string name, float speed, float radius)
        {
            return Asset(() =>
            {
                // Every projectile gets shake 2; only speed and radius vary.
                var p = Go(name).AddComponent<Projectile>();
                Set(p, "_speed", speed);
                Set(p, "_radius", radius);
                return Set(p, "_shakeAmount", 2f);
            });
        }

        static GameObject Effect(string name)
        {
            return Asset(() =>
            {
                var go = Go(name);
                // Makes a particle effect with DeleteParticles, whose lifetime is left at its
                // default, unlike the meteor's 1.
                go.AddComponent<ParticleSystem>();
                go.AddComponent<DeleteParticles>();
                return go;
            });
        }

        static GameDatabase.UpgradeLevels Upgrades(params float[] percents)
        {
            // Wraps the values into one UpgradeLevels entry for Database.
            return Set(new GameDatabase.UpgradeLevels(), "_levels", percents);
        }

        static LevelBananaData Level(int index, int[] cards, int gold, int exp, string achievement, int costLimit, string scene, Color flag)
        {
            var level = ScriptableObject.CreateInstance<LevelBananaData>();
            // Index 0 is named Level 1, and the formation and flag sprite use this name as a
            // prefix.
            level.name = "Level " + (index + 1);
            Set(level, "_gridFormation", Asset(() =>
            {
                var f = Go(level.name + " formation").AddComponent<GridFormation>();
                f.Team = BattleGrid.teamside.Enemy;
                // Each entry fills one spawn slot. -1 leaves the slot null, and any other value is
                // a position in Units, so it must be below 13. Level 1's {4, 1, -1, -1, -1, -1}
                // places a Knight and a Gunner and leaves four slots empty.
                f.Slots = cards.Select(i => i < 0 ? null : Units[i]).ToArray();
                f.Flag = Sprite(level.name + " flag", flag);
                return f;
            }));
            Set(level, "_goldReward", gold);
            Set(level, "_expReward", exp);
            Set(level, "_achievementId", achievement);
            Set(level, "_playerCostLimit", costLimit);
            // Level 1 plays in Battle1, and Levels 2 and 3 play in Battle2, the scene built with
            // hazards.
            return Set(level, "_scene", scene);
        }
    }
}
