// Battle jobs J1..J14 through the menu and battle scenes, then the battle rules they rest on.
// Cards: 1 Archer 2 Gunner 3 Rifleman 4 Mortar 5 Knight 6 Bomber 7 Mage 8 Ninja 9 Dragon 10 Shield 11 Mole 12 Rider 13 Hunter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BattleTests : GameTest
{
    public BattleTests() : base(false) { }

    /// <summary>
    /// Save fragment for a returning player, which Menu wraps in braces. Level 1 unlocks the second
    /// level, as Data.Level = 1 does in J15. NoAds is set. J9 expects this team colour back as
    /// PlayerColor. Tutorial 1 being finished keeps the battle tutorial of J13 out of the way.
    /// Tests append further fields after a comma.
    /// </summary>
    const string Vet = "\"Level\":1,\"NoAds\":true,\"TeamColor\":{\"r\":1,\"g\":0.5,\"b\":0,\"a\":1},\"FinishedTutorials\":[1,10]";

    /// <summary>
    /// The save, if given, is written before the first scene loads so the game starts from it. With
    /// null nothing is written, and whatever SaveData the prefs already hold is used. Half a second
    /// of engine time then runs before any scripted click.
    /// </summary>
    void Menu(string save = null)
    {
        if (save != null)
            PlayerPrefs.SetString("SaveData", "{" + save + "}");
        SceneManager.LoadScene(Game.FirstScene);
        EngineHost.Run(0.5f);
    }

    /// <summary>
    /// Turns a card list into click pairs: pick card c, then the cell numbered by its position. A 0
    /// skips the cell but still uses up its number, so {5, 12, 11, 0, 6} puts Knight, Rider, Mole
    /// and Bomber in cells 1, 2, 3 and 5.
    /// </summary>
    static IEnumerable<string> Army(string side, int[] cards) =>
        cards.SelectMany((c, i) => c == 0 ? new string[0] : new[] { "click Card" + c, "click " + side + "Cell" + (i + 1) });

    /// <summary>
    /// Opens the levels list, clicks the nth level button, then places the player's army. The first
    /// button is addressed by its plain name and later ones with a suffix, so Level(2) clicks
    /// LevelButton(Clone)#2.
    /// </summary>
    void Level(int n, params int[] cards) =>
        Play(new[] { "click LevelsButton", "wait 0.5", "click LevelButton(Clone)" + (n > 1 ? "#" + n : "") }.Concat(Army("Player", cards)).ToArray());

    /// <summary>
    /// Left fills the Player cells and right the Enemy cells of a custom battle, both numbered as
    /// in Army.
    /// </summary>
    void Custom(int[] left, int[] right) =>
        Play(new[] { "click CustomButton", "wait 0.5" }.Concat(Army("Player", left)).Concat(Army("Enemy", right)).ToArray());

    /// <summary>
    /// Starts the match, waits out eight seconds of loading, dismisses the loading screen with Play
    /// and lets 0.1 s run, after which the units can be looked up.
    /// </summary>
    void Go() => Play("click Start", "wait 8", "click Play", "wait 0.1");

    /// <summary>
    /// Fails the test unless BattleEnded turns true within s seconds. It then runs 2.5 s more so
    /// the result panels and rewards are in place for the asserts that follow.
    /// </summary>
    void Fight(float s = 60)
    {
        Assert.True(Until(() => Manager.Instance.BattleEnded, s));
        EngineHost.Run(2.5f);
    }

    /// <summary>
    /// Snapshot of both armies, allies first. Dead units leave these lists (J5 checks this for the
    /// Bomber), so only units alive at the call are included.
    /// </summary>
    static List<Character> Units => Manager.Instance.Allies.Concat(Manager.Instance.Enemies).ToList();

    /// <summary>
    /// First live unit of that card on the chosen side. First throws if there is none.
    /// </summary>
    static Character Unit(string name, bool enemy = false) =>
        (enemy ? Manager.Instance.Enemies : Manager.Instance.Allies).First(u => u.name == name + "(Clone)");

    /// <summary>
    /// A null or destroyed component becomes "-", which is how Hits marks damage with no inflicter.
    /// </summary>
    static string Name(Component c) => c ? c.name.Replace("(Clone)", "") : "-";

    string Logged => Log.ToString();

    // Each damage call on the units: target, inflicter ("-" for none), lives lost (up to the target's next hit), time
    // (enemy names end in ')
    readonly List<(Character to, string by, float before, float time)> _pre = new List<(Character, string, float, float)>();

    /// <summary>
    /// Hooks every unit alive now, so it must run after Go and again for each new battle. The
    /// apostrophe marks an enemy-tagged inflicter, which tells Gunner and Gunner' apart. Lives are
    /// read when the event fires.
    /// </summary>
    void Watch() => Units.ForEach(u => u.OnPreDamage += by => _pre.Add((u, Name(by) + (by && by.CompareTag("Enemy") ? "'" : ""), u.lives, Time.time)));

    /// <summary>
    /// The damage of each call is the target's lives at that call minus its lives at its next
    /// recorded call, or minus its current lives when no call follows. Example: a Knight logged at
    /// 150 and then at 140, now at 130, gives hits of 10 and 10. Healing between two calls is
    /// subtracted from the earlier hit, and a blocked call comes out as 0.
    /// </summary>
    List<(string to, string by, float dmg, float time)> Hits()
    {
        var hits = new List<(string, string, float, float)>();
        for (int i = 0; i < _pre.Count; i++)
        {
            var h = _pre[i];
            // Next record for the same target, searched only after this one.
            int n = _pre.FindIndex(i + 1, x => x.to == h.to);
            hits.Add((Name(h.to), h.by, h.before - (n < 0 ? h.to.lives : _pre[n].before), h.time));
        }
        return hits;
    }

    /// <summary>
    /// Damage values for one inflicter label: "-" for none, a trailing apostrophe for the enemy
    /// side.
    /// </summary>
    List<float> Dealt(string by) => Hits().Where(h => h.by == by).Select(h => h.dmg).ToList();

    // J1 (and the victory side of J2)
    [Fact]
    public void CampaignPaysVictoryReplayAndDefeat()
    {
        Menu();
        // On a fresh save level 2 is locked, so clicking it opens no match and no title shows.
        Level(2);
        Assert.False(Shown("MatchTitle"));
        Level(1, 1, 5);
        Go();
        Fight();
        // A first win of level 1 pays 100 gold and 20 experience and raises the saved level to 1.
        Assert.Equal((100, 1, 20), (Data.Gold, Data.Level, Data.PlayerExp));
        Assert.Equal(("+100", "+20"), (Text("VictoryGold"), Text("VictoryExp")));
        Assert.Contains("Achievement ach_level1 reported: True", Logged);
        Play("click RematchLevel", "wait 1");
        Assert.Equal(("LEVEL 1", "Archer", "Knight"), (Text("MatchTitle"), Text("PlayerCell1Text"), Text("PlayerCell2Text")));
        Go();
        Fight();
        // Replaying a won level pays 40 instead of 100 and leaves the level at 1: 100 + 40 = 140
        // gold, and 20 + 20 = 40 experience.
        Assert.Equal((140, 1, 40, "+40"), (Data.Gold, Data.Level, Data.PlayerExp, Text("VictoryGold")));
        Play("click NextLevel", "wait 1");
        // Next level opens level 2 with an empty grid.
        Assert.Equal(("LEVEL 2", ""), (Text("MatchTitle"), Text("PlayerCell1Text")));
        // A lone Hunter loses level 2. A defeat still pays 25, giving 165.
        Play("click Card13", "click PlayerCell1");
        Go();
        Fight();
        Assert.True(Shown("Game over panel"));
        Assert.Equal((165, 1, "+25"), (Data.Gold, Data.Level, Text("DefeatGold")));
        // The saved gold also reaches the store file named by PLAYFAB_STORE. The pattern allows
        // spaces and a quoted number.
        Assert.Matches("\"Gold\": *\"?165", File.ReadAllText(Environment.GetEnvironmentVariable("PLAYFAB_STORE")));
        // Both sides wiped out in the same frame: a defeat, paid once
        Play("click TryAgain", "wait 1");
        Go();
        // Every unit takes 10000 at once, far above any lives seen here (the upgraded Knight has
        // 248), so both armies fall together.
        Units.ForEach(u => u.Damage(10000, u.Position, 0, 0, 0));
        Fight();
        Assert.True(Shown("Game over panel") && !Shown("Victory panel"));
        // Exactly one defeat payment: 165 + 25 = 190.
        Assert.Equal((190, 1), (Data.Gold, Data.Level));
    }

    // J2
    [Fact]
    public void TryAgainKeepsTheFormationAndLevelsOpensTheLevels()
    {
        Menu();
        // Two Hunters lose level 1.
        Level(1, 13, 13);
        Go();
        Fight();
        Play("click TryAgain", "wait 1");
        Assert.Equal(("LEVEL 1", "Hunter", "Hunter"), (Text("MatchTitle"), Text("PlayerCell1Text"), Text("PlayerCell2Text")));
        Go();
        Fight();
        // Two defeats at 25 each.
        Assert.Equal(50, Data.Gold);
        // Back to levels shows the list without the grid. Opening level 1 from there starts with
        // an empty grid, unlike Try again.
        Play("click BackToLevels", "wait 1");
        Assert.True(Shown("LevelsPanel"));
        Assert.False(Shown("GridPanel"));
        Play("click LevelButton(Clone)");
        Assert.Equal("", Text("PlayerCell1Text"));
    }

    // J3
    [Fact]
    public void CustomBattleNamesTheWinnerAndRematchKeepsBothSides()
    {
        Menu();
        // Start on an empty grid only shows the message.
        Play("click CustomButton", "wait 0.5", "click Start");
        Assert.Equal("Place at least one unit on the grid", Text("MessageText"));
        // Knight on the left against Hunter on the right, and the left side wins.
        Play("click MessageClose", "click Card5", "click PlayerCell1", "click Card13", "click EnemyCell1");
        Go();
        Fight();
        Assert.Equal("LEFT WON!", Text("CustomWinner"));
        Play("click RematchCustom", "wait 1");
        Assert.Equal(("CUSTOM BATTLE", "Knight", "Hunter"), (Text("MatchTitle"), Text("PlayerCell1Text"), Text("EnemyCell1Text")));
        // The filled cells are clicked first, then the two units are placed on opposite sides, so
        // the Knight now fights for the right.
        Play("click PlayerCell1", "click EnemyCell1", "click Card13", "click PlayerCell1", "click Card5", "click EnemyCell1");
        Go();
        Fight();
        Assert.Equal("RIGHT WON!", Text("CustomWinner"));
        // One Bomber each side ends in a draw.
        Play("click RematchCustom", "wait 1", "click PlayerCell1", "click EnemyCell1", "click Card6", "click PlayerCell1", "click EnemyCell1");
        Go();
        Fight();
        Assert.Equal("DRAW!", Text("CustomWinner"));
        // Custom battles pay no gold.
        Assert.Equal(0, Data.Gold);
    }

    // J4: campaign (pooling off) then custom (pooling on)
    [Fact]
    public void EveryShootModeDealsItsDamage()
    {
        Menu();
        Level(1, 1, 2, 5, 6);
        Go();
        Watch();
        Fight();
        Assert.False(Shown("ArrowPool") || Shown("BulletPool"));
        // Archer arrows arrive with no inflicter, so their 20 is counted under "-".
        Assert.Contains(20f, Dealt("-"));
        Assert.Contains(25f, Dealt("Gunner"));
        Assert.Contains(10f, Dealt("Knight"));
        Assert.Contains(60f, Dealt("Bomber"));
        foreach (var side in new[] { "Gunner", "Gunner'" })
        {
            var shots = Hits().Where(h => h.by == side).Select(h => h.time).ToList();
            // Every gap between one side's consecutive Gunner hits, across all targets, must
            // exceed 1.9 s, which fits a charged shot of one per 2 s.
            Assert.True(shots.Count > 1 && shots.Zip(shots.Skip(1), (a, b) => b - a).All(d => d > 1.9f), "charge: one shot in 2 s");
        }
        // Records of the first battle are dropped before the second.
        _pre.Clear();
        Play("click Levels", "wait 1", "click LevelsClose");
        Custom(new[] { 1, 3, 4, 7, 8, 9 }, new[] { 13, 13, 13, 13, 13, 13 });
        Go();
        Watch();
        // Label and expected damage for each shoot mode, with the Archer's arrows again under "-".
        var modes = new[] { ("-", 20f), ("Rifleman", 10f), ("Mortar", 20f), ("Mage", 20f), ("Ninja", 25f), ("Dragon", 15f) };
        // The wait's own result is ignored. A mode that never hit fails the Contains below.
        Until(() => modes.All(m => Dealt(m.Item1).Any()), 30);
        foreach (var (by, dmg) in modes)
            Assert.Contains(dmg, Dealt(by));
        Assert.True(Shown("ArrowPool") && Shown("BulletPool") && Shown("ShellPool"));
        var hits = Hits();
        // At least one Mortar shell hits several units at the same instant.
        Assert.Contains(hits.Where(h => h.by == "Mortar").GroupBy(h => h.time), g => g.Count() > 1);
        var bullets = hits.Where(h => h.by == "Rifleman").Select(h => h.time).ToList();
        // Rifleman hits come more than 0.5 s apart.
        Assert.True(bullets.Zip(bullets.Skip(1), (a, b) => b - a).All(d => d > 0.5f), "one spawner a shot");
    }

    // J5
    [Fact]
    public void UnitsCircleStealLifePassThroughRideExplodeAndDie()
    {
        Menu();
        // Knight, Rider, Mole, an empty cell and a Bomber against a Gunner and three Hunters.
        Custom(new[] { 5, 12, 11, 0, 6 }, new[] { 2, 13, 13, 13 });
        Go();
        Character knight = Unit("Knight"), rider = Unit("Rider"), mole = Unit("Mole"), bomber = Unit("Bomber");
        // The Rider sits on a Seat whose parent is the mount, and the mount must move more than 5
        // along z.
        Assert.Equal("Seat", rider.transform.parent.name);
        Transform mount = rider.transform.parent.parent;
        float mountZ = mount.position.z, low = knight.lives, x = knight.Position.x;
        bool healed = false, circled = false, passed = false;
        Assert.True(Until(() =>
        {
            // low follows the Knight's lowest lives, so healed turns true once lives rise above
            // it.
            healed |= knight.lives > low;
            low = Mathf.Min(low, knight.lives);
            // circled means shooting while more than 1 along x from the start. passed means the
            // Mole is more than 1 beyond its target along z.
            circled |= knight.Shooting && Mathf.Abs(knight.Position.x - x) > 1;
            passed |= mole.CurrentTarget && mole.Position.z > mole.CurrentTarget.Position.z + 1;
            return healed && circled && passed;
        }, 40));
        Assert.True(mount.position.z > mountZ + 5);
        // The Bomber ends dead, with a Rigidbody, the Dead tag and no place among the allies.
        Assert.True(bomber.Dead && bomber.GetComponent<Rigidbody>() && bomber.CompareTag("Dead"));
        Assert.DoesNotContain(bomber, Manager.Instance.Allies);
    }

    // J6
    [Fact]
    public void ShieldSendsBulletsBackAndMoleBurrowsWhileMoving()
    {
        Menu();
        // Rifleman against an enemy Shield in cell 1 and a Mole in cell 3.
        Custom(new[] { 3 }, new[] { 10, 0, 11 });
        Go();
        Watch();
        var mole = Unit("Mole", true);
        var body = mole.GetComponent<Collider>();
        // While burrowed the Mole's collider is off and it cannot attack. Both come back when it
        // surfaces to shoot.
        Assert.True(Until(() => !body.enabled, 10));
        Assert.False(mole.AttackInputEnabled);
        Assert.True(Until(() => body.enabled && mole.Shooting, 20));
        // A bullet sent back by the Shield hits the Rifleman for the Rifleman's own 10 and is
        // credited to the enemy Shield. The Shield itself takes 0 from every call.
        Assert.True(Until(() => Hits().Any(h => h.to == "Rifleman" && h.by == "Shield'" && h.dmg == 10), 30));
        Assert.All(Hits().Where(h => h.to == "Shield"), h => Assert.Equal(0, h.dmg));
    }

    // J7
    [Fact]
    public void HazardsHitTheTeams()
    {
        // Level 2 on the veteran save, with an Archer and two Hunters. Only the player side has a
        // castle.
        Menu(Vet);
        Level(2, 1, 13, 13);
        Go();
        Watch();
        Assert.True(Shown("PlayerCastle"));
        Assert.False(Shown("EnemyCastle"));
        // Waits for an arrow whose parent is tagged Enemy, then lets six more seconds run.
        Assert.True(Until(() => Find<Arrow>("Arrow(Clone)") is Arrow a && a.transform.parent && a.transform.parent.CompareTag("Enemy"), 20));
        EngineHost.Run(6);
        // The unattributed hits must include an arrow's 20, 2-point hits whose first two distinct
        // times lie 4 s apart, and a 7 to a unit other than the player's Hunters and Archer.
        var hits = Hits().Where(h => h.by == "-").ToList();
        Assert.Contains(hits, h => h.dmg == 20);
        var storm = hits.Where(h => h.dmg == 2).Select(h => h.time).Distinct().ToList();
        Assert.True(storm.Count >= 2 && Math.Abs(storm[1] - storm[0] - 4) < 0.1f);
        Assert.Contains(hits, h => h.dmg == 7 && h.to != "Hunter" && h.to != "Archer");
        Projectile shell = null;
        // A projectile with no owner must travel more than 2 toward lower z within 0.1 s.
        Assert.True(Until(() => (shell = UnityEngine.Object.FindObjectsOfType<Projectile>().FirstOrDefault(p => !p.Owner)) != null, 10));
        float z = shell.transform.position.z;
        EngineHost.Run(0.1f);
        Assert.True(shell.transform.position.z < z - 2);
    }

    // J8
    [Fact]
    public void AreaModeTracksWhoStandsWhere()
    {
        Menu();
        // Area mode is switched on in the menu before the level starts. The Archer goes in cell 4
        // and the Knight in cell 5.
        Play("toggle AreaMode on");
        Level(1, 0, 0, 0, 1, 5);
        Go();
        Assert.True(Shown("FieldManager"));
        // Once every unit has a target, each one is listed in its own area on its own side.
        Assert.True(Until(() => Units.All(u => u.CurrentTarget), 15));
        Assert.All(Manager.Instance.Allies, u => Assert.Contains(u, u.Area.Allies));
        Assert.All(Manager.Instance.Enemies, u => Assert.Contains(u, u.Area.Enemies));
        Fight();
    }

    // J9
    [Fact]
    public void TeamsTakeTheirColoursBakersAndFlag()
    {
        Menu(Vet);
        Level(1, 1, 5, 2);
        Go();
        var m = Manager.Instance;
        // The saved team colour becomes the player colour. The enemy colour is 230, 26, 26 out of
        // 255 with full alpha.
        Assert.Equal(new Color(1, 0.5f, 0, 1), m.PlayerColor);
        Assert.Equal(230 / 255f, m.EnemyColor.r, 3);
        Assert.Equal((26 / 255f, 26 / 255f, 1f), (m.EnemyColor.g, m.EnemyColor.b, m.EnemyColor.a));
        var bakers = UnityEngine.Object.FindObjectsOfType<DigitalOpus.MB.Core.MB3_MultiMeshBaker>().ToDictionary(b => b.name);
        // Three player units and two enemy units are merged by one mesh baker per team, and each
        // baker's result material takes that team's colour.
        Assert.Equal((3, 2), (bakers["MeshBakerPlayer"].Objects.Count, bakers["MeshBakerEnemy"].Objects.Count));
        Assert.Equal((m.PlayerColor, m.EnemyColor), (bakers["MeshBakerPlayer"].textureBakeResults.resultMaterial.color, bakers["MeshBakerEnemy"].textureBakeResults.resultMaterial.color));
        var flags = UnityEngine.Object.FindObjectsOfType<Flag>().Select(f => f.transform.parent).ToList();
        // One Flag per team, held by the first unit's FlagHolder. Ordering by the root's Enemy tag
        // puts the player's flag first.
        Assert.Equal(new[] { m.Allies[0].FlagHolder, m.Enemies[0].FlagHolder }, flags.OrderBy(f => f.root.CompareTag("Enemy")));
    }

    // J10
    [Fact]
    public void CameraFliesIntoUnitsThirdPersonControlShakeAndFly()
    {
        Menu(Vet + ",\"Upgrades\":[0,4]");
        // Mortar, Knight and a Gunner in cell 5.
        Level(1, 4, 5, 0, 0, 2);
        Go();
        var m = Manager.Instance;
        var gunner = Unit("Gunner");
        // Tapping the Gunner flies the camera into it: first person, with the camera under Eyes.
        Play("tapon Gunner(Clone)", "wait 3");
        Assert.Equal((Manager.cameraMode.Fps, gunner, "Eyes"), (m.CameraMode, m.CameraCharacter, m.FirstPersonCamera.parent.name));
        // Third person moves the camera under Shoulder. A second press returns to first person,
        // and ControlUnit hands the Gunner to the player.
        Play("click ThirdPerson", "wait 1.5");
        Assert.Equal((Manager.cameraMode.Tps, "Shoulder"), (m.CameraMode, m.FirstPersonCamera.parent.name));
        Play("click ThirdPerson", "wait 1.5", "click ControlUnit");
        Assert.Equal((Manager.cameraMode.Fps, gunner), (m.CameraMode, m.ControlledUnit));
        Vector3 at = gunner.Position;
        float yaw = gunner.transform.eulerAngles.y;
        // Forward input and a mouse turn must move it over 1 and turn it over 10 degrees. Holding
        // Fire1 makes it shoot.
        Play("axis Vertical 1", "axis Mouse X 0.1", "wait 0.5", "axis Vertical 0", "axis Mouse X 0", "button Fire1 down", "wait 1.5");
        Assert.True((gunner.Position - at).magnitude > 1 && Mathf.Abs(gunner.transform.eulerAngles.y - yaw) > 10);
        Assert.True(gunner.Shooting);
        // Releasing Fire1 stops shooting. A short Fire2 press scopes and moves the camera under
        // Sight.
        Play("button Fire1 up", "wait 0.1", "button Fire2 down", "wait 0.2", "button Fire2 up", "wait 1");
        Assert.False(gunner.Shooting);
        Assert.True(gunner.Scoper.Scoping);
        Assert.Equal("Sight", m.FirstPersonCamera.parent.name);
        // Leaving first person returns to the sky camera and releases control.
        Play("click ExitFps", "wait 3");
        Assert.Equal((Manager.cameraMode.Sky, null), (m.CameraMode, m.ControlledUnit));
        var cam = Find<Transform>("MainCamera");
        // A camera shake: the local rotation leaves identity within 20 s and settles back within 2
        // s.
        Assert.True(Until(() => cam.localRotation != Quaternion.identity, 20));
        Assert.True(Until(() => cam.localRotation == Quaternion.identity, 2));
        var sky = cam.position;
        // Fly shows a joystick and moves the camera more than 3. Pressing Fly again puts it back
        // exactly where it was.
        Play("click Fly", "axis Vertical 1", "wait 1", "axis Vertical 0");
        Assert.True(Shown("Joystick(Clone)") && (cam.position - sky).magnitude > 3);
        Play("click Fly");
        Assert.Equal(sky, cam.position);
    }

    // J11
    [Fact]
    public void SpecialIsSpawnedOnceWhereTapped()
    {
        Menu(Vet);
        Level(1, 13);
        // A special is chosen before the start.
        Play("click Special1");
        Go();
        Watch();
        var knight = Unit("Knight", true);
        // Arming it and tapping the enemy Knight drops a Meteor within 1 of the Knight.
        Play("click SpecialA", "tapon Knight(Clone)", "wait 0.1");
        var meteor = Find<Special>("Meteor(Clone)");
        Assert.True(Vector3.Distance(meteor.transform.position, knight.Position) < 1);
        // After 1.5 s the Meteor is gone and the Knight has taken 20 with no inflicter. The tap
        // did not fly the camera into the unit.
        EngineHost.Run(1.5f);
        Assert.False(Shown("Meteor(Clone)"));
        Assert.Contains(("Knight", "-", 20f), Hits().Select(h => (h.to, h.by, h.dmg)));
        Assert.Equal(Manager.cameraMode.Sky, Manager.Instance.CameraMode);
        // A second tap spawns nothing, so the special is used once.
        Play("tapon Knight(Clone)", "wait 0.1");
        Assert.False(Shown("Meteor(Clone)"));
    }

    // J12
    [Fact]
    public void PauseResumeRestartAndQuit()
    {
        Menu(Vet);
        Level(1, 1, 5);
        Go();
        EngineHost.Run(1);
        // Pause stops time, and two seconds of engine time change no unit's lives or position.
        Play("click Pause");
        Assert.Equal(0, Time.timeScale);
        string State() => string.Join(";", Units.Select(u => u.lives + "@" + u.Position));
        string paused = State();
        EngineHost.Run(2);
        Assert.Equal(paused, State());
        Play("click Pause", "wait 1");
        Assert.Equal(1, Time.timeScale);
        Assert.NotEqual(paused, State());
        var first = Manager.Instance;
        // Restart builds a new Manager, logs its setup a second time and brings both armies back,
        // two a side, at full health.
        Play("click Restart", "wait 3");
        Assert.NotSame(first, Manager.Instance);
        Assert.Equal(2, Regex.Matches(Logged, "Manager Setup!").Count);
        Assert.Equal((2, 2), (Manager.Instance.Allies.Count, Manager.Instance.Enemies.Count));
        Assert.All(Units, u => Assert.Equal(1, u.HealthPercent));
        Play("click Quit");
        Assert.True(EngineHost.QuitRequested);
    }

    // J13
    [Fact]
    public void FirstBattleTutorialFliesIntoTheUnitAndIsSaved()
    {
        Menu();
        Level(1, 2, 1);
        // Same as Go, but 0.5 s after Play the welcome message of the battle tutorial is showing.
        Play("click Start", "wait 8", "click Play", "wait 0.5");
        var m = Manager.Instance;
        Assert.StartsWith("Welcome, commander!", Text("TutorialMessage"));
        // Tapping a unit during the welcome step does not fly the camera.
        Play("tapon Gunner(Clone)", "wait 0.5");
        Assert.Equal(Manager.cameraMode.Sky, m.CameraMode);
        Play("click BattleTutorialNext");
        Assert.Equal("Tap on your unit to see through its eyes.", Text("TutorialMessage"));
        // The marker flies into the Gunner and pauses time until the next step.
        Play("click UnitMarker", "wait 4");
        Assert.StartsWith("This is what your unit sees.", Text("TutorialMessage"));
        Assert.Equal((Manager.cameraMode.Fps, "Gunner(Clone)", 0f), (m.CameraMode, m.CameraCharacter.name, Time.timeScale));
        Play("click BattleTutorialNext");
        Assert.Equal(1, Time.timeScale);
        // Time has resumed, but tutorial 1 is saved only after the last step. That step also hides
        // the panel, and a restart does not show it again.
        Assert.DoesNotContain(1, Data.FinishedTutorials);
        Play("click BattleTutorialNext");
        Assert.Contains(1, Data.FinishedTutorials);
        Assert.False(Shown("TutorialPanel"));
        Play("click Restart", "wait 3");
        Assert.False(Shown("TutorialPanel"));
    }

    // J14: interstitial, then video, by the saved counter
    [Fact]
    public void AdsAlternateAfterBattles()
    {
        // On a fresh save ads are on. The first battle shows an interstitial and raises the saved
        // counter to 1, and the next shows a video and resets the counter to 0.
        Menu();
        Custom(new[] { 6 }, new[] { 6 });
        Go();
        Fight();
        Assert.Contains("Ad shown: interstitial", Logged);
        Assert.DoesNotContain("Ad shown: video", Logged);
        Assert.Equal(1, Data.InterstitialAdCounter);
        Play("click RematchCustom", "wait 1");
        Go();
        Fight();
        Assert.Contains("Ad shown: video", Logged);
        Assert.Equal(0, Data.InterstitialAdCounter);
    }

    // Rules
    [Fact]
    public void UpgradeBonusIsTheCeiledPercentOfEachLevel()
    {
        // Upgrade levels go to cards 1 to 5 in order: Archer 2, Gunner 1, Rifleman 3, Mortar 4,
        // Knight 3.
        Menu(Vet + ",\"Upgrades\":[2,1,3,4,3]");
        Custom(new[] { 1, 2, 3, 4, 5 }, new[] { 5, 1 });
        // Units are read at spawn, before the loading screen is dismissed: five player units and
        // two enemy units.
        Play("click Start");
        Assert.True(Until(() => Manager.Instance && Units.Count == 7, 10));
        Assert.Equal((25f, 84f, 7f, 34f, 248f), (Unit("Archer").damage, Unit("Gunner").lives, Unit("Rifleman").Agent.speed, Unit("Mortar").damage, Unit("Knight").lives));
        // Enemy units are not upgraded, so 150 and 20 are the bases. The player's Knight at level
        // 3 has 248, and the Archer at level 2 deals 25.
        Assert.Equal((150f, 20f), (Unit("Knight", true).lives, Unit("Archer", true).damage));
    }

    [Fact]
    public void KnockBackPushesOnlyAboveTheUnitsMass()
    {
        Menu();
        Custom(new[] { 13 }, new[] { 5, 10, 13 });
        Go();
        (bool, float) Push(string name, float force)
        {
            // Applies zero damage with a force from one unit to the right of the chosen enemy and
            // records whether that knocked it back. It then waits up to 3 s for the knock-back to
            // end and returns how far the unit moved toward lower x.
            var u = Unit(name, true);
            var at = u.transform.position;
            u.Damage(0, at + Vector3.right, force, 0, 0);
            bool knocked = u.KnockedBack;
            Assert.True(Until(() => !u.KnockedBack, 3));
            return (knocked, at.x - u.transform.position.x);
        }
        // Force 5 leaves the Knight unmoved and force 8 the Shield. Force 8 pushes the Knight 0.3
        // to 0.6 and the Hunter 2.8 to 3.6.
        Assert.Equal((false, 0f), Push("Knight", 5));
        Assert.Equal((false, 0f), Push("Shield", 8));
        var (knight, hunter) = (Push("Knight", 8), Push("Hunter", 8));
        Assert.True(knight.Item1 && hunter.Item1);
        Assert.InRange(knight.Item2, 0.3f, 0.6f);
        Assert.InRange(hunter.Item2, 2.8f, 3.6f);
    }

    [Fact]
    public void TargetTypesPickGroundAirOrBoth()
    {
        Menu();
        // Archer, Mage, Hunter and a Gunner in cell 6 against a Dragon and a Knight. After 0.4 s
        // the Archer and Gunner target the Knight, and the Mage and Hunter target the Dragon.
        Custom(new[] { 1, 7, 13, 0, 0, 2 }, new[] { 9, 5 });
        Go();
        Play("wait 0.4");
        Assert.Equal(new[] { "Knight", "Dragon", "Dragon", "Knight" }, new[] { "Archer", "Mage", "Hunter", "Gunner" }.Select(n => Name(Unit(n).CurrentTarget)));
    }

    [Fact]
    public void FieldAdjacencyIsASquareOrItsRingClippedAtTheEdges()
    {
        Menu();
        Play("toggle AreaMode on");
        Custom(new[] { 13 }, new[] { 13 });
        Play("click Start");
        FieldManager field = null;
        Assert.True(Until(() => field = Find<FieldManager>("FieldManager"), 10));
        // Lists the adjacent areas as sorted xy ids. Level n spans n cells each way around (x, y),
        // clipped to the 4 by 4 grid. Strict drops every closer cell and leaves only the ring.
        string Ids(int x, int y, int level, bool strict = false) =>
            string.Join(" ", field.GetAdjacent(x, y, level, strict).Select(a => $"{a.Id.x}{a.Id.y}").OrderBy(id => id));
        Assert.Equal("11", Ids(1, 1, 0));
        Assert.Equal("00 01 10 11", Ids(0, 0, 1));
        Assert.Equal("01 10 11", Ids(0, 0, 1, true));
        Assert.Equal("22 23 32 33", Ids(3, 3, 1));
        Assert.Equal("00 01 02 10 12 20 21 22", Ids(1, 1, 1, true));
        // Level 2 around (1, 1) reaches x or y = 3. The cells at -1 are clipped, which leaves
        // seven.
        Assert.Equal("03 13 23 30 31 32 33", Ids(1, 1, 2, true));
        // The level 3 ring lies wholly outside the grid, while the full level 3 square covers all
        // 16 cells.
        Assert.Equal("", Ids(1, 1, 3, true));
        Assert.Equal(16, field.GetAdjacent(1, 1, 3).Length);
        Assert.Equal((3, 2), (field.AreaGrid[0].Pairs[0].CachedLevels.Length, field.AreaGrid[1].Pairs[1].CachedLevels.Length));
    }

    [Fact]
    public void NoAdsStopsAdsUnlessTheSceneAlwaysShowsThem()
    {
        // NoAds keeps the campaign battle free of ads and the counter at 0, but the custom battle
        // still shows an interstitial.
        Menu(Vet);
        Level(1, 13);
        Go();
        Fight();
        Assert.DoesNotContain("Ad shown", Logged);
        Assert.Equal(0, Data.InterstitialAdCounter);
        Play("click BackToLevels", "wait 1", "click LevelsClose");
        Custom(new[] { 6 }, new[] { 6 });
        Go();
        Fight();
        Assert.Contains("Ad shown: interstitial", Logged);
        Assert.Equal(1, Data.InterstitialAdCounter);
    }
}
