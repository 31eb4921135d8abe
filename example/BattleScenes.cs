// The loading screen and the battle scenes as the editor would hold them: the Manager and every
// object it finds by name, the camera rig, grids, bakers, ground, UI with its wiring, the battle
// tutorial, the field areas and the hazards a level uses.
using System.Collections.Generic;
using BitBenderGames;
using DigitalOpus.MB.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.Build;
using A = Example.Assets;
using Step = TutorialManager.Tutorial.TargetType;

namespace Example
{
    /// <summary>
    /// Registers a builder for each scene name. Each builder assembles the scene's objects in code
    /// from the assets that Assets.Create stored.
    /// </summary>
    public static class BattleScenes
    {
        /// <summary>
        /// These scene names are used for registration, in level data and as the menu's custom and
        /// online targets.
        /// </summary>
        public const string Loading = "Loading", Level1 = "Battle1", Level2 = "Battle2", Custom = "BattleCustom", Multiplayer = "BattleOnline";
        // Spawn points of each battle grid (= cells of the menu's grid panel)
        public const int Cells = 6;
        /// <summary>
        /// The battle tutorial's id, separate from the menu tutorial's 10.
        /// </summary>
        public const int TutorialId = 1;

        /// <summary>
        /// The lambdas read A.Setup and A.PooledSetup only when the scene is built, so
        /// Assets.Create must have run by then. Only Level2 gets hazards.
        /// </summary>
        public static void Register()
        {
            SceneManager.Register(Loading, LoadingScene);
            SceneManager.Register(Level1, () => Battle(A.Setup, false));
            SceneManager.Register(Level2, () => Battle(A.Setup, true));
            SceneManager.Register(Custom, () => Battle(A.PooledSetup, false));
            SceneManager.Register(Multiplayer, () => Battle(A.PooledSetup, false));
        }

        private static void LoadingScene()
        {
            // A 1280 x 720 canvas root; every loading widget below is its child.
            var root = Ui("LoadingScreen", null, 0, 0, 1280, 720);
            root.AddComponent<Canvas>();
            var t = root.transform;
            var colors = new Gradient();
            // Progress colours run from red at 0 to green at 1, and the gradient keeps its own
            // alpha keys.
            colors.SetKeys(new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.green, 1) }, colors.alphaKeys);
            // After the component come field-name and value pairs for LoadingScreen, ending with
            // the dot timing and the colour gradient.
            var screen = Sets(root.AddComponent<LoadingScreen>(), "_database", A.Database, "_progressSpeed", 0.5f,
                "_loadingSlider", Ui("LoadingBar", t).AddComponent<Slider>(), "_progressImage", Image(t, "LoadingFill"),
                "_backgroundImage", Image(t, "LoadingBackground"), "_hitText", Text(t, "LoadingHint"), "_loadingText", Text(t, "LoadingText"),
                "_tapText", Text(t, "TapText", "TAP TO PLAY"), "_waitingText", Text(t, "WaitingText", "WAITING FOR THE OTHER PLAYER"),
                "_loadingTextDotsTime", 0.3f, "_progressColors", colors);
            // The Play button calls the screen's Play.
            Button(t, "Play", screen, "Play");
        }

        private static void Battle(GameSetup setup, bool hazards)
        {
            // The shake turns the camera child of the rig; the first-person copy is made by Manager
            var rig = Go("CameraRig", null, new Vector3(0, 35, -45));
            // The rig stands 35 up and 45 back, pitched 40 degrees down toward the field.
            rig.transform.rotation = Quaternion.Euler(40, 0, 0);
            var cam = Go("MainCamera", rig.transform);
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
            // FlyCamera gets the shared joystick prefab from Assets.
            cam.AddComponent<FlyCamera>().JoystickPrefab = A.Joystick;
            cam.AddComponent<TouchInputController>();
            cam.AddComponent<MobileTouchCamera>();
            Set(rig.AddComponent<ShakeCamera>(), "_cameraChild", cam.transform);
            // Each battle builds its own Audio root with a 120 s silent song.
            MenuScene.Audio(A.Clip("Battle song", 120));

            var manager = Go("Manager").AddComponent<Manager>();
            // The ground box is 1 thick with its centre at -0.5, so its top is at 0 where units
            // stand. It covers 200 x 200.
            var ground = Go("Ground", null, new Vector3(0, -0.5f, 0));
            ground.layer = A.Ground;
            ground.tag = "Battle ground";
            ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
            // The player's spawn grid sits 20 toward the camera and the enemy's 20 away from it.
            Grid("GridSpawnerPlayer", BattleGrid.teamside.Player, -20);
            Grid("GridSpawnerEnemy", BattleGrid.teamside.Enemy, 20);

            // UI: everything Manager.Start finds by name is active when the scene loads
            var canvas = Ui("Canvas", null, 0, 0, 1280, 720);
            canvas.AddComponent<Canvas>();
            var c = canvas.transform;
            Text(c, "Player castle strength text");
            Text(c, "Enemy castle strength text");
            Image(c, "Player castle strength bar");
            Image(c, "Enemy castle strength bar");
            var game = Ui("Game panel", c).transform;
            Button(game, "Pause", manager, "Pause");
            Button(game, "Fly", manager, "FlyMode");
            var third = Button(game, "ThirdPerson", manager, "ThirdMode");
            var exit = Button(game, "ExitFps", manager, "ExitFpsMode");
            Button(game, "ControlUnit", manager, "ControlUnit");
            // The special button passes 1 to PickSpecial.
            var special = Button(game, "SpecialA", manager, "PickSpecial", 1);
            Button(game, "Restart", manager, "RestartScene");
            Button(game, "Quit", manager, "endGame");
            var win = Panel(c, "Victory panel");
            var winGold = Text(win, "VictoryGold");
            var exp = Text(win, "VictoryExp");
            Button(win, "NextLevel", manager, "NextLevelMenu");
            Button(win, "RematchLevel", manager, "RematchLevel");
            Button(win, "Levels", manager, "LevelsMenu");
            var lose = Panel(c, "Game over panel");
            var loseGold = Text(lose, "DefeatGold");
            Button(lose, "TryAgain", manager, "RematchLevel");
            Button(lose, "BackToLevels", manager, "LevelsMenu");
            var custom = Panel(c, "CustomModePanel");
            Text(custom, "CustomWinner");
            Button(custom, "RematchCustom", manager, "RematchCustom");
            Button(custom, "CustomLevels", manager, "LevelsMenu");
            var online = Panel(c, "MultiplayerPanel");
            Text(online, "MultiplayerWinner");
            Text(online, "MultiplayerGoldAmount");
            Button(online, "Multiplayer", manager, "MultiplayerMenu");
            var rank = Ui("RankUpPanel", c).transform;
            Sets(rank.gameObject.AddComponent<RankUpPanel>(), "_icon", Image(rank, "RankIcon"), "_description", Text(rank, "RankDescription"),
                "_xp", Text(rank, "RankXP"), "_title", Text(rank, "RankTitle"));
            // UIManager gets the gold texts of both result panels, plus the hitmark image.
            Sets(Go("UIManager").AddComponent<UIManager>(), "_goldTexts", new[] { winGold, loseGold }, "_hitmark", Image(c, "Hitmark").gameObject);

            // Battle tutorial: welcome (clicks off), [tap the unit: inserted by Manager], first person (paused), resume
            var tutorials = Go("TutorialManager").AddComponent<TutorialManager>();
            // The tutorial panel sits under the canvas and is handed to TutorialManager together
            // with its message text.
            var panel = Ui("TutorialPanel", c);
            // The unit marker button advances the tutorial and starts hidden. It is the marker of
            // the tap step handed to Manager.
            var marker = Button(c, "UnitMarker", tutorials, "NextStep").gameObject;
            marker.SetActive(false);
            // When shown, step one calls manager.EnableClicks(false), step two calls nothing and
            // step three calls manager.Pause(false).
            var tutorial = Sets(new TutorialManager.Tutorial(), "_id", TutorialId, "_steps", new List<Step>
            {
                Tip("Welcome, commander! Your army marches on its own.", null, manager, "EnableClicks", false),
                Tip("This is what your unit sees. The battle waits for you.", null, null, null, null),
                Tip("Fight on! Tap the ground to use your special.", null, manager, "Pause", false),
            });
            // Every step change also reaches manager.TutorialListener.
            tutorial.OnStepChanged.AddPersistentListener(manager, "TutorialListener");
            Sets(tutorials, "_tutorials", new List<TutorialManager.Tutorial> { tutorial }, "_panel", panel,
                "_message", Text(panel.transform, "TutorialMessage"));
            Button(panel.transform, "BattleTutorialNext", tutorials, "NextStep");

            // _tapUnitStep 1 places the tap step between the welcome and first-person steps. The
            // ground mask is 1 << 8 = 256.
            Sets(manager, "_gameSetup", setup, "_exitFPSButton", exit.gameObject, "_thirdPersonButton", third.gameObject,
                "_specialAButton", special, "_groundLayer", (LayerMask)(1 << A.Ground), "_experienceGainText", exp, "_goldGainText", winGold,
                "_meshBakerPlayer", Baker("MeshBakerPlayer"), "_meshBakerEnemy", Baker("MeshBakerEnemy"), "_database", A.Database,
                "_tapUnitStep", 1, "_tapOnUnit", Tip("Tap on your unit to see through its eyes.", (RectTransform)marker.transform, null, null, null));

            // Area grid of 4 x 4 cells of 20 units, cached as the editor tool does
            var field = Go("FieldManager").AddComponent<FieldManager>();
            // AreaGrid is indexed as [x].Pairs[y], and Areas holds the same 16 areas in x-then-y
            // order.
            var pairs = new FieldManager.GridPair[4];
            var areas = new List<FieldArea>();
            for (int x = 0; x < 4; x++)
            {
                pairs[x] = new FieldManager.GridPair { Pairs = new FieldArea[4] };
                for (int y = 0; y < 4; y++)
                {
                    // Centres fall at -30, -10, 10 and 30 on each axis. With 20-wide boxes the
                    // grid covers -40 to 40; for example, Area00 spans -40 to -20 in x and z.
                    var go = Go("Area" + x + y, field.transform, new Vector3(x * 20 - 30, 0, y * 20 - 30));
                    go.layer = A.Areas;
                    // Areas sit on the Areas layer, which by the matrix meets only unit layers.
                    Trigger(go, new Vector3(20, 2, 20));
                    var area = pairs[x].Pairs[y] = go.AddComponent<FieldArea>();
                    area.Id = new Vector2(x, y);
                    area.FieldManager = field;
                    areas.Add(area);
                }
            }
            field.AreaGrid = pairs;
            field.Areas = areas.ToArray();
            // Each area caches only after the whole grid and list are on FieldManager.
            areas.ForEach(a => a.CacheLevels());

            // Battle1, the custom scene and the online scene stop here, so they have no turret,
            // storm, fire pit or castles.
            if (!hazards)
                return;
            var turret = Go("Turret", null, new Vector3(0, 0, 32));
            // The barrel is 2 back from the turret and turned 180 degrees, facing the player side
            // at negative z.
            var barrel = Go("Barrel", turret.transform, new Vector3(0, 1.2f, -2));
            barrel.transform.rotation = Quaternion.Euler(0, 180, 0);
            // The turret fires Shells from the barrel at ally units only (mask 512), with damage
            // 10, rate 3 and accuracy 0.97.
            var shooter = Sets(turret.AddComponent<Shooter>(), "_points", new[] { barrel.transform }, "_rate", 3f, "_projectile", A.Shell,
                "_targetsLayer", (LayerMask)(1 << A.AllyUnit), "_damage", 10f, "_projectileLifeTime", 3f, "_accuracy", 0.97f);
            Go("ShooterManager").AddComponent<ShooterManager>().shooters = new[] { shooter };
            // A storm of 2 damage at rate 4 that hits both teams.
            Sets(Go("Storm").AddComponent<GlobalDamage>(), "_damage", 2, "_rate", 4f, "_targetTeam", GlobalDamage.targetTeam.Both);
            // The pit's 6 x 6 trigger around (0, 0, 2) reaches from -3 to 3 in x and from -1 to 5
            // in z.
            var pit = Go("FirePit", null, new Vector3(0, 0, 2));
            Trigger(pit, new Vector3(6, 2, 6));
            Sets(pit.AddComponent<DamageArea>(), "_amount", 7f, "_rate", 1f);
            // Only the player castle's lives are set here, to 100; the enemy castle keeps its
            // default.
            Go("PlayerCastle", null, new Vector3(0, 0, -38)).AddComponent<Castle>().lives = 100;
            Go("EnemyCastle", null, new Vector3(0, 0, 38)).AddComponent<Castle>();
        }

        // Two rows of three spawn points
        private static void Grid(string name, BattleGrid.teamside team, float z)
        {
            var grid = Go(name, null, new Vector3(0, 0, z));
            var points = new Transform[Cells];
            for (int i = 0; i < Cells; i++)
                points[i] = Go("Spawn" + (i + 1), grid.transform, new Vector3(i % 3 * 6 - 6, 0, i / 3 * 4 * Mathf.Sign(z))).transform;
            Sets(grid.AddComponent<BattleGrid>(), "_team", team, "_spawnPoints", points);
        }

        /// <summary>
        /// Each baker gets its own result material named after it.
        /// </summary>
        private static MB3_MultiMeshBaker Baker(string name)
        {
            var baker = Go(name).AddComponent<MB3_MultiMeshBaker>();
            baker.textureBakeResults.resultMaterial = new Material(Shader.Find("Baked")) { name = name };
            return baker;
        }

        /// <summary>
        /// Result panels carry a CanvasGroup and a PopupControl.
        /// </summary>
        private static Transform Panel(Transform canvas, string name)
        {
            var go = Ui(name, canvas);
            go.AddComponent<CanvasGroup>();
            go.AddComponent<PopupControl>();
            return go.transform;
        }

        private static void Trigger(GameObject go, Vector3 size)
        {
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // The centre sits half the height up, so the box rests on the object's origin: size 20
            // x 2 x 20 spans 0 to 2 in y.
            box.center = Vector3.up * size.y / 2;
            box.size = size;
        }

        // A tutorial step; onShow calls target.method(argument) when the step is shown
        private static Step Tip(string message, RectTransform marker, Object target, string method, object argument)
        {
            var onShow = new UnityEvent();
            // A null target adds no listener, so the step only shows its message.
            if (target)
                onShow.AddPersistentListener(target, method, argument);
            return Sets(new Step(), "_message", message, "_marker", marker, "_onShow", onShow);
        }
    }
}
