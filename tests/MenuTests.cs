/*
 * Drives the start menu with scripted UI steps (levels pager, loading screen, rewarded-ad
 * cooldown, shop, achievements, debug menu, help pager, tutorial mask, audio and leaderboard) and
 * checks visible text, interactable state, save data and anchored positions. Small helpers read
 * those values by object name. Tests that change shared statics, such as DebugMenu.Options or the
 * setup's ad time limit, restore them in finally so later tests start from the defaults. The
 * leaderboard test rewrites the store file named by PLAYFAB_STORE, which fixes the players and
 * points before the board is reopened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Opens level 1, puts Gunner, Knight and Archer in cells 1 to 3, passes the tutorial step and
    /// starts. The loading screen is left open.
    /// </summary>
    static readonly string[] Level1 = { "click LevelsButton", "wait 0.5", "click LevelButton(Clone)", "click Card2", "click PlayerCell1",
        "click Card5", "click PlayerCell2", "click Card1", "click PlayerCell3", "click TutorialNext", "click Start" };

    /// <summary>
    /// Components of type T on every transform with exactly this name, ordered by instance id, with
    /// null where T is absent.
    /// </summary>
    static T[] All<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<Transform>()
        .Where(t => t.name == name).OrderBy(t => t.GetInstanceID()).Select(t => t.GetComponent<T>()).ToArray();
    static float X(string name) => Find<RectTransform>(name).anchoredPosition.x;
    static bool Usable(string name) => Find<Selectable>(name).IsInteractable();
    static bool[] Unlocked() => All<Button>("LevelButton(Clone)").Select(b => b.IsInteractable()).ToArray();
    /// <summary>
    /// Field values of the current debug options joined by commas, in the order reflection returns
    /// the fields.
    /// </summary>
    static string Options() => string.Join(",", typeof(DebugMenu.DebugOptions).GetFields().Select(f => f.GetValue(DebugMenu.Options)));
    /// <summary>
    /// Clip name, plus " playing" while it plays. Empty when the source has no clip.
    /// </summary>
    static string Clip(string name) { var a = Find<AudioSource>(name); return a.clip ? a.clip.name + (a.isPlaying ? " playing" : "") : ""; }

    /// <summary>
    /// Plays level 1 through the loading screen and waits up to 60 s for the Levels panel after the
    /// battle.
    /// </summary>
    void WinLevel1()
    {
        Play(Level1.Concat(new[] { "wait 8", "click Play" }).ToArray());
        Assert.True(Until(() => Shown("Levels"), 60));
    }

    [Fact]
    public void J15_LevelsArePagedAndLockedPastTheSavedLevel()
    {
        Play("click LevelsButton", "wait 0.5");
        // A fresh save shows three levels on the first page, with only level 1 open, two lock
        // labels and no Back.
        Assert.Equal(new[] { "1", "2", "3" }, All<Text>("LevelNumber").Select(t => t.text));
        Assert.Equal(new[] { true, false, false }, Unlocked());
        Assert.Equal(2, All<Text>("LockText").Length);
        Assert.False(Shown("LevelsBack"));
        Play("click LevelsNext", "wait 1");
        // Next slides the pages to -820. On the last page Next hides, and the second of two dots
        // is the white one.
        Assert.Equal(-820, X("Pages"), 1);
        Assert.False(Shown("LevelsNext"));
        Assert.Equal(new[] { Color.gray, Color.white }, All<Image>("Dot(Clone)").Select(d => d.color));
        Play("click LevelsBack", "wait 1");
        Assert.Equal(0, X("Pages"), 1);
        // Raising the saved level to 1 opens level 2 once the list is rebuilt.
        Data.Level = 1;
        Play("click LevelsClose", "click LevelsButton", "wait 0.5");
        Assert.Equal(new[] { true, true, false }, Unlocked());
    }

    [Fact]
    public void J16_LoadingScreenEasesToFullThenPlays()
    {
        Play(Level1);
        Play("wait 0.5", "click Play");
        Assert.Equal(0, Time.timeScale);
        var seen = new List<(string dots, float bar)>();
        // Samples the dots text and the bar value on each check until the tap prompt appears. The
        // text shows one and then two dots, and the bar sits between 0.05 and 0.85 in more than
        // ten samples, so it eases rather than jumps.
        Assert.True(Until(() => { seen.Add((Text("LoadingText"), Find<Slider>("LoadingBar").value)); return Find<Text>("TapText").enabled; }, 20));
        Assert.NotEmpty(Text("LoadingHint"));
        Assert.NotNull(Find<Image>("LoadingBackground").sprite);
        Assert.Contains("加载中.", seen.Select(s => s.dots));
        Assert.Contains("加载中..", seen.Select(s => s.dots));
        Assert.True(seen.Count(s => s.bar > 0.05f && s.bar < 0.85f) > 10);
        Assert.False(Find<Text>("LoadingText").enabled);
        // Tapping Play restores time and hides the screen.
        Play("click Play", "wait 0.5");
        Assert.Equal(1, Time.timeScale);
        Assert.False(Shown("LoadingScreen"));
    }

    [Fact]
    public void J17_RewardedAdPaysThenCoolsDown()
    {
        Assert.Equal("+50", Text("AdReward"));
        Play("click WatchAd", "wait 0.5");
        Assert.Equal(50, Data.Gold);
        Assert.Contains("The ad was successfully shown.", Log.ToString());
        // A paid ad starts a 60 s countdown shown as m:ss. Pressing during it pays nothing.
        Assert.Equal("0:59", Text("AdReward"));
        Play("click WatchAd", "wait 2");
        Assert.Equal(50, Data.Gold);
        Assert.Equal("0:57", Text("AdReward"));
        Assert.False(Usable("WatchAd"));
        // Back-dating the last ad past the limit brings the label back to +50 and makes the button
        // work again.
        Data.LastAd = DateTime.Now.AddSeconds(-61);
        Assert.True(Until(() => Text("AdReward") == "+50", 60));
        Assert.True(Usable("WatchAd"));
    }

    [Fact]
    public void J18_ShopShowsPacksAndUnpaidBuyGrantsNothing()
    {
        Play("click ShopButton", "wait 0.5");
        Assert.Equal(new[] { "1,000", "$0.99", "12,500", "25% BONUS", "$9.99" },
            new[] { "Pack1Gold", "Pack1Price", "Pack2Gold", "Pack2Bonus", "Pack2Price" }.Select(Text));
        Assert.False(Shown("Pack1Bonus"));
        // The declined payment only shows a message, and gold stays 0.
        Play("click Pack2", "wait 0.5");
        Assert.Equal("Purchase failed: PaymentDeclined", Text("MessageText"));
        Assert.Equal(0, Data.Gold);
    }

    [Fact]
    public void J19_AchievementsButtonListsTheWonLevel()
    {
        WinLevel1();
        Play("click Levels", "wait 1", "click LevelsClose", "click AchievementsButton");
        Assert.Contains("Achievement ach_level1: 100%", Log.ToString());
    }

    [Fact]
    public void J20_GoldShowsZeroThenGroupedAfterEverySave()
    {
        Assert.Equal("0", Text("Gold"));
        // 1950 plus the ad's 50 is shown grouped as 2,000.
        Data.Gold = 1950;
        Play("click WatchAd", "wait 0.5");
        Assert.Equal("2,000", Text("Gold"));
    }

    [Fact]
    public void J21_DebugMenuChangesOptionsAndSlidesOpen()
    {
        var defaults = DebugMenu.Options;
        // Works on a shallow copy so the options can be changed freely. The shared defaults are
        // put back in finally.
        DebugMenu.Options = (DebugMenu.DebugOptions)typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(defaults, null);
        try
        {
            // The nine fields before and after the steps. The clone amount slider at 3.7 is stored
            // as 4, and a resolution of 0.5 gives 640 by 360.
            Assert.Equal("True,False,0,False,False,2,False,30,1", Options());
            Play("toggle UnitControl off", "toggle AreaMode on", "slide CloneAmount 3.7", "toggle Shadows on", "toggle Animators on",
                "slide TargetFrequency 0.5", "toggle TargetKill on", "slide FrameRate 60", "slide Resolution 0.5");
            Assert.Equal("False,True,4,True,True,0.5,True,60,0.5", Options());
            Assert.Equal((640, 360, 60), (Screen.width, Screen.height, Application.targetFrameRate));
            // Dragging 100 slides the debug panel fully open. After the scene reloads, a new menu
            // keeps the changed options.
            Play("drag DebugMenu 100", "wait 0.5");
            Assert.Equal(0, X("DebugContainer"));
            var menu = MainMenu.Instance;
            Play("click ReloadScene", "wait 1");
            Assert.NotSame(menu, MainMenu.Instance);
            Assert.Equal("False,True,4,True,True,0.5,True,60,0.5", Options());
        }
        finally
        {
            DebugMenu.Options = defaults;
        }
    }

    [Fact]
    public void J22_PagerPagesAndClosesOnTheLast()
    {
        Play("click HelpButton");
        // Three help pages: no Prev or Close on the first, and Next gives way to Close on the
        // last.
        Assert.True(Shown("HelpPage1") && !Shown("HelpPrev") && !Shown("HelpClose"));
        Play("click HelpNext");
        Assert.True(Shown("HelpPage2") && !Shown("HelpPage1") && Shown("HelpPrev"));
        Play("click HelpNext");
        Assert.True(Shown("HelpPage3") && !Shown("HelpNext") && Shown("HelpClose"));
        Play("click HelpPrev");
        Assert.True(Shown("HelpPage2") && !Shown("HelpPage3"));
        Play("click HelpNext", "click HelpClose");
        Assert.True(Shown("StartPanel") && !Shown("HelpPanel"));
    }

    [Fact]
    public void J23_TutorialMaskMovesOnOnlyForATapInside()
    {
        // Taps outside the highlighted button leave the mask in place. A tap inside moves to the
        // next mask, and two more taps inside clear the rest.
        Assert.Equal("Tap here: LevelsButton", Text("Mask1Text"));
        Play("tap 900 100", "wait 0.5");
        Assert.True(Shown("Mask1"));
        Play("tap 200 600", "wait 0.5");
        Assert.False(Shown("Mask1"));
        Assert.Equal("Tap here: CustomButton", Text("Mask2Text"));
        Play("tap 200 520", "wait 0.5", "tap 200 440", "wait 0.5");
        Assert.False(Shown("Mask2") || Shown("Mask3"));
    }

    [Fact]
    public void J24_SongAtStartShotsRoundRobinHitmarkOnlyWhenFree()
    {
        Assert.Equal("MenuSong playing", Clip("Audio"));
        Play(Level1.Concat(new[] { "wait 8", "click Play", "wait 0.5", "click BattleTutorialNext", "click UnitMarker", "wait 4",
            "click BattleTutorialNext", "click BattleTutorialNext" }).ToArray());
        Assert.Equal("Battle song playing", Clip("Audio"));
        // A minute-long clip keeps the priority channel busy. The hitmark shows but takes the
        // channel only once that clip is stopped, and shots meanwhile fill all three shot
        // channels.
        var busy = Find<AudioSource>("PriorityChannel");
        busy.clip = AudioClip.Create("Busy", 44100 * 60, 1, 44100, false);
        busy.Play();
        Assert.True(Until(() => Shown("Hitmark"), 20));
        Assert.Equal("Busy playing", Clip("PriorityChannel"));
        busy.Stop();
        Assert.True(Until(() => Clip("PriorityChannel") == "Hitmark playing", 20));
        Assert.All(new[] { "Channel1", "Channel2", "Channel3" }, c => Assert.StartsWith("Shot", Clip(c)));
    }

    [Fact]
    public void RankIsTheHighestIndexMetInAnyOrderAndNoneBelowAll()
    {
        var settings = ScriptableObject.CreateInstance<MultiplayerSettings>();
        // Ranks are added out of order, and the highest index whose xp is reached wins. 60 gives
        // 1, 150 and 900 give 2, and 9, below every rank, gives null.
        foreach (var (index, xp) in new[] { (1, 50), (0, 10), (2, 150) })
            settings.ranks.Add(new MultiplayerSettings.Rank { index = index, xp = xp });
        Assert.Equal(new[] { 1, 2, 2 }, new[] { 60, 150, 900 }.Select(xp => settings.GetRankData(xp).index));
        Assert.Null(settings.GetRankData(9));
    }

    [Fact]
    public void AdCooldownCountsDownFromTheSavedTimeAndRechecksItAtZero()
    {
        // Sets the setup's private time limit to 300 s, which finally restores to 60.
        Example.Build.Set(MainMenu.Instance.Setup, "_adsTimeLimit", 300f);
        try
        {
            // A last ad 235 s ago leaves 65 s. Reopening the panel recounts from the saved time,
            // which shows as 1:04 after the short wait.
            Data.LastAd = DateTime.Now.AddSeconds(-235);
            Play("click ShopButton", "click ShopBack", "wait 0.1");
            Assert.Equal("1:04", Text("AdReward"));
            Assert.False(Usable("WatchAd"));
            Data.LastAd = DateTime.Now.AddSeconds(-297);
            Play("click ShopButton", "click ShopBack", "wait 0.1");
            Assert.Equal("0:02", Text("AdReward"));
            // The countdown runs out but the button stays locked, because at zero the saved time
            // is checked again. Only back-dating it past 300 s unlocks the button.
            Play("wait 3");
            Assert.False(Usable("WatchAd"));
            Data.LastAd = DateTime.Now.AddSeconds(-301);
            Assert.True(Until(() => Usable("WatchAd"), 5));
            Assert.Equal("+50", Text("AdReward"));
            // The limit passes while the button is hidden mid-countdown
            Data.LastAd = DateTime.Now.AddSeconds(-235);
            // The shop is opened mid-countdown and the saved time is moved past the limit. Closing
            // the shop then shows +50 and a working ad.
            Play("click ShopButton", "click ShopBack", "wait 0.1", "click ShopButton");
            Data.LastAd = DateTime.Now.AddSeconds(-301);
            Play("click ShopBack", "wait 0.5");
            Assert.Equal("+50", Text("AdReward"));
            Play("click WatchAd", "wait 0.5");
            Assert.Equal(50, Data.Gold);
        }
        finally
        {
            Example.Build.Set(MainMenu.Instance.Setup, "_adsTimeLimit", 60f);
        }
    }

    float AroundScroll(int players, int own)
    {
        // Rewrites the store so it holds the player and players - 1 others, each with id j as 16
        // hex digits and points 1000 - 10j. Own points of 1005 - 10 * own rank the player at place
        // own, counting from 0; for own 9 of 10, 915 comes last. Returns the Around tab's vertical
        // scroll, where 1 is the top.
        string path = Environment.GetEnvironmentVariable("PLAYFAB_STORE"), me = PlayFabManager.Instance.PlayFabID;
        var all = JsonNode.Parse(File.ReadAllText(path))["Players"].AsObject();
        foreach (string id in all.Select(p => p.Key).Where(k => k != me).ToList())
            all.Remove(id);
        for (int j = 0; j < players - 1; j++)
            all[j.ToString("X16")] = new JsonObject { ["CustomId"] = "c" + j, ["DisplayName"] = "P" + j, ["Friends"] = new JsonArray(),
                ["Stats"] = new JsonObject { ["Points"] = 1000 - 10 * j }, ["Data"] = new JsonObject() };
        all[me]["Stats"]["Points"] = 1005 - 10 * own;
        File.WriteAllText(path, all.Root.ToJsonString());
        Play("click CloseLeaderboard", "click LeaderboardButton", "wait 0.3", "toggle AroundTab on");
        return Find<ScrollRect>("Leaderboard").verticalNormalizedPosition;
    }

    [Fact]
    public void AroundPlayerTabScrollsByHowManyRowsFit()
    {
        Play("click MultiplayerButton", "wait 1");
        // All ten rows fit, so there is no scroll. A 630-high viewport then scrolls to 1, 0.5 and
        // 0 for places 4 to 6 among 11, and to 1 - 1.25 / 3.5 at place 6 of 14.
        Assert.Equal(1f, AroundScroll(10, 9));
        Find<RectTransform>("LeaderboardViewport").sizeDelta = new Vector2(400, 630);
        Assert.Equal(new[] { 1f, 0.5f, 0f }, new[] { 4, 5, 6 }.Select(own => AroundScroll(11, own)));
        Assert.Equal(1 - 1.25f / 3.5f, AroundScroll(14, 6), 4);
    }

    [Fact]
    public void PagersStopAtTheirEnds()
    {
        Play("click HelpButton");
        var pager = Find<Pager>("HelpPanel");
        // Previous on the first page and Next on the last do nothing.
        pager.Previous();
        Play("click HelpNext");
        Assert.True(Shown("HelpPage2"));
        Play("click HelpNext");
        pager.Next();
        Assert.True(Shown("HelpPage3") && Shown("HelpClose") && !Shown("HelpNext"));
        Play("click HelpClose", "click LevelsButton", "wait 0.5");
        var levels = Find<LevelsUI>("Levels");
        // SwitchPage stops at the first and last page, at 0 and -820.
        levels.SwitchPage(false);
        Play("wait 1");
        Assert.Equal(0, X("Pages"));
        levels.SwitchPage(true);
        levels.SwitchPage(false);
        Play("wait 1");
        levels.SwitchPage(true);
        Play("wait 1");
        Assert.Equal(-820, X("Pages"), 1);
    }

    [Fact]
    public void DebugMenuClampsToItsBoundsAndSlidesOnlyOnAFastRelease()
    {
        // Drags clamp the panel between -300 and 0. A slow 10 stays where it is dropped, and a
        // quick 25 slides the panel open within 0.35 s.
        Play("drag DebugMenu 5000");
        Assert.Equal(0, X("DebugContainer"));
        Play("drag DebugMenu -5000");
        Assert.Equal(-300, X("DebugContainer"));
        Play("drag DebugMenu 10", "wait 1");
        Assert.Equal(-290, X("DebugContainer"));
        Play("drag DebugMenu 25", "wait 0.35");
        Assert.Equal(0, X("DebugContainer"));
        // The final pair of drags leaves the panel between -170 and -100.
        Play("drag DebugMenu -25", "wait 0.1", "drag DebugMenu -10", "wait 1");
        Assert.InRange(X("DebugContainer"), -170, -100);
    }

    [Fact]
    public void ShopBeforeTheStoreIsReadyDoesNothing()
    {
        // Before the store is ready, a purchase only shows a message and grants nothing.
        Play("click ShopButton", "click Pack1", "wait 0.5");
        Assert.Equal("The store is not available. Please try again later", Text("MessageText"));
        Assert.Equal(0, Data.Gold);
    }
}
