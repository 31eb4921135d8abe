// The menu scene "MatchScene" as the editor holds it: MainMenu and its panels, the account, shop, ads,
// debug menu, pager, tutorials and audio, with their serialized values and button wiring.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using B = Example.Build;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Builds the menu scene in code through the builder registered under Game.FirstScene.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// The menu tutorial's id. The same value goes to LevelsUI as _tutorialId.
        /// </summary>
        public const int TutorialId = 10;

        public static void Register()
        {
            SceneManager.Register(Game.FirstScene, Make);
        }

        /// <summary>
        /// Wraps Build.Ui at a position and sets the active state; hidden parts are made with
        /// active false.
        /// </summary>
        private static Transform Ui(string name, Transform parent, float x = 0, float y = 0, bool active = true)
        {
            var go = B.Ui(name, parent, x, y);
            go.SetActive(active);
            return go.transform;
        }

        /// <summary>
        /// Text and Button forward to Build so the rest of this file can drop the B prefix.
        /// </summary>
        private static Text Text(Transform parent, string name, string text = "")
        {
            return B.Text(parent, name, text);
        }

        private static Button Button(Transform parent, string name, Object target, string method, object argument = null)
        {
            return B.Button(parent, name, target, method, argument);
        }

        // A button that opens a panel through a PanelButton.
        private static Button Open(Transform parent, string name, UIPanel panel, float x = 0, float y = 0)
        {
            // The button is created with no target. A PanelButton whose Press opens the panel is
            // added next, and the position is set after that.
            var b = Button(parent, name, null, null);
            b.onClick.AddPersistentListener(B.Sets(b.gameObject.AddComponent<PanelButton>(), "_panel", panel), "Press");
            ((RectTransform)b.transform).anchoredPosition = new Vector2(x, y);
            return b;
        }

        // A button that shows or hides an object.
        private static Button Show(Transform parent, string name, GameObject target, bool show)
        {
            // Adds GameObject.SetActive as the listener, with the bool as its argument.
            return Button(parent, name, target, "SetActive", show);
        }

        private static UIPanel Panel(Transform canvas, string name)
        {
            // Puts a UIPanel on an active child of the canvas.
            return Ui(name, canvas).gameObject.AddComponent<UIPanel>();
        }

        private static void Make()
        {
            // The three managers come first, as plain root objects.
            B.Go("SaveManager").AddComponent<SaveManager>();
            B.Go("PlayFabManager").AddComponent<PlayFabManager>();
            B.Go("SocialManager").AddComponent<SocialManager>();
            // The menu's Audio root, with a 120 s silent song.
            Audio(Assets.Clip("MenuSong", 120));

            Transform canvas = Ui("Canvas", null);
            // MainMenu sits on the canvas itself and is wired near the end of Make.
            var menu = canvas.gameObject.AddComponent<MainMenu>();
            UIPanel start = Panel(canvas, "StartPanel"), levels = Panel(canvas, "LevelsPanel"), grid = Panel(canvas, "GridPanel"),
                lobby = Panel(canvas, "MultiplayerPanel"), shop = Panel(canvas, "ShopPanel"), help = Panel(canvas, "HelpPanel");
            // GridUI lives on the grid panel. The start panel's Custom button and every card and
            // cell button call it.
            var gridUI = grid.gameObject.AddComponent<GridUI>();

            // Tutorials: the menu one; LevelsUI puts its "tap level 1" step in front of it.
            Transform tp = Ui("TutorialPanel", canvas);
            // The canvas also carries the TutorialManager, whose panel and message text sit under
            // TutorialPanel.
            var tutorials = B.Sets(canvas.gameObject.AddComponent<TutorialManager>(), "_panel", tp.gameObject, "_message", Text(tp, "TutorialText"));
            Button(tp, "TutorialNext", tutorials, "NextStep");
            var tutorial = B.Sets(new TutorialManager.Tutorial(), "_id", TutorialId);
            // The menu tutorial gets one step of its own here.
            tutorial.Steps.Add(B.Sets(new TutorialManager.Tutorial.TargetType(), "_message", "Place your units on the grid and press START"));
            B.Set(tutorials, "_tutorials", new List<TutorialManager.Tutorial> { tutorial });

            // Start panel, with the UI tutorial masks over its first buttons.
            Transform s = start.transform;
            // The start buttons sit 80 apart: Levels at 600, Custom at 520, Multiplayer at 440,
            // Shop at 360 and Help at 280. Custom is made with Button, so its position is set on
            // the next line.
            var masked = new[] { Open(s, "LevelsButton", levels, 200, 600), Button(s, "CustomButton", gridUI, "OpenCustom"),
                Open(s, "MultiplayerButton", lobby, 200, 440), Open(s, "ShopButton", shop, 200, 360) };
            ((RectTransform)masked[1].transform).anchoredPosition = new Vector2(200, 520);
            Open(s, "HelpButton", help, 200, 280);
            // The achievements button has no target of its own; its listener goes to the
            // AchievementsButton added to it.
            var achievements = Button(s, "AchievementsButton", null, null);
            achievements.onClick.AddPersistentListener(achievements.gameObject.AddComponent<AchievementsButton>(), "ShowAchievements");
            // The ad button at (1000, 600) rewards 50 and shows that reward in AdReward.
            Transform ads = Ui("AdsButton", s, 1000, 600);
            ads.gameObject.AddComponent<CanvasGroup>();
            var adsButton = B.Sets(ads.gameObject.AddComponent<AdsButton>(), "_reward", 50, "_rewardText", Text(ads, "AdReward"));
            Button(ads, "WatchAd", adsButton, "ShowAd");
            Transform frame = Ui("MaskFrame", s);
            // One MaskButton inside MaskFrame is shared by all the masks.
            var maskButton = Ui("MaskButton", frame).gameObject.AddComponent<TutorialButton>();
            TutorialMask next = null;
            // Masks are built from last to first so each can link to the next: Mask3 has Next
            // null, Mask2 points to Mask3 and Mask1 to Mask2. Only Mask1 starts active, over
            // LevelsButton. Mask2 covers CustomButton, Mask3 covers MultiplayerButton, and
            // ShopButton gets none.
            for (int i = 3; i >= 1; i--)
            {
                Transform m = Ui("Mask" + i, s, 0, 0, i == 1);
                Text(m, "Mask" + i + "Text", "Tap here: " + masked[i - 1].name);
                // Each mask's text names the masked button's object.
                next = B.Sets(m.gameObject.AddComponent<TutorialMask>(), "Element", masked[i - 1].transform, "MaskButton", maskButton, "Next", next);
            }

            // Levels panel: LevelsUI pages the level buttons made from the templates.
            Transform lv = Ui("Levels", levels.transform);
            lv.gameObject.AddComponent<CanvasGroup>();
            Transform pages = Ui("Pages", lv);
            // Pages are laid out horizontally 20 apart, and the template page is 800 x 400.
            B.Set(pages.gameObject.AddComponent<HorizontalLayoutGroup>(), "spacing", 20f);
            var page = (RectTransform)Ui("PageTemplate", pages);
            page.sizeDelta = new Vector2(800, 400);
            // The level button template: a number, a lock overlay and a LevelButton.
            var levelButton = Button(lv, "LevelButton", null, null);
            Transform lockMark = Ui("Lock", levelButton.transform);
            Text(lockMark, "LockText", "LOCKED");
            var lb = B.Sets(levelButton.gameObject.AddComponent<LevelButton>(), "_number", Text(levelButton.transform, "LevelNumber"), "_lock", lockMark.gameObject);
            levelButton.onClick.AddPersistentListener(lb, "Press");
            // The second listener means pressing a level button also advances the tutorial, after
            // the button's own Press.
            levelButton.onClick.AddPersistentListener(tutorials, "NextStep");
            Transform dots = Ui("PageDots", lv);
            var navigator = B.Sets(dots.gameObject.AddComponent<PageNavigator>(), "_dotTemplate", B.Image(dots, "Dot"));
            var levelsUI = lv.gameObject.AddComponent<LevelsUI>();
            // The step that LevelsUI adds, with a hidden marker under the canvas.
            var step = B.Sets(new TutorialManager.Tutorial.TargetType(), "_message", "Tap level 1", "_marker", (RectTransform)Ui("TutorialMarker", canvas, 0, 0, false));
            // Two levels per page, so the three levels fill two pages. Back and next call
            // SwitchPage with false and true.
            B.Sets(levelsUI, "_levelButtonTemplate", lb, "_pageTemplate", page, "_levelsPerPage", 2, "_transitionSpeed", 2f, "_pageNavi", navigator,
                "_backButton", Button(lv, "LevelsBack", levelsUI, "SwitchPage", false).gameObject,
                "_nextButton", Button(lv, "LevelsNext", levelsUI, "SwitchPage", true).gameObject, "_tutorialId", TutorialId, "_tutorialStep", step);
            Open(lv, "LevelsClose", start);

            // Grid panel: unit cards, the two grids, cost, the single-player side (MatchMenuPanel) and the match setup.
            Transform g = grid.transform;
            // One card button per unit passes its index to SelectCard, so Card1 selects Units[0],
            // the Archer.
            GridSlot[] units = Assets.Units;
            for (int i = 0; i < units.Length; i++)
                Button(g, "Card" + (i + 1), gridUI, "SelectCard", i);
            Transform playerGrid = Ui("PlayerGrid", g), enemyGrid = Ui("EnemyGrid", g);
            int cells = BattleScenes.Cells;
            Text[] playerCells = new Text[cells], enemyCells = new Text[cells];
            for (int i = 0; i < cells; i++)
            {
                // Each cell button passes its index, and the cell's label Text is kept for GridUI.
                playerCells[i] = Cell(playerGrid, "PlayerCell" + (i + 1), gridUI, "PressPlayerCell", i);
                enemyCells[i] = Cell(enemyGrid, "EnemyCell" + (i + 1), gridUI, "PressEnemyCell", i);
            }
            // MatchMenu is the single-player side of the grid panel.
            Transform mm = Ui("MatchMenu", g);
            var matchMenu = B.Sets(mm.gameObject.AddComponent<MatchMenuPanel>(), "_title", Text(mm, "MatchTitle"),
                "_specials", new[] { Assets.SpecialA }, "_specialIcon", B.Image(mm, "SpecialIcon"));
            // Special1 picks index 0 of _specials, the meteor.
            Button(mm, "Special1", matchMenu, "PickSpecial", 0);
            Button(mm, "Start", gridUI, "StartMatch");
            Open(mm, "GridBack", start);
            // GridUI gets both grids' labels, the cost text and the scene names of the custom and
            // online battles. The player's flag is a blue sprite.
            B.Sets(gridUI, "_units", units, "_playerCells", playerCells, "_enemyCells", enemyCells, "_enemyGrid", enemyGrid.gameObject,
                "_costText", Text(g, "Cost"), "_matchMenu", matchMenu, "_playerFlag", Assets.Sprite("Player flag", Color.blue), "_customScene", BattleScenes.Custom, "_multiplayerScene", BattleScenes.Multiplayer);
            GameObject singleText = Text(g, "SinglePlayerText", "Place your units").gameObject;

            // The multiplayer setup starts hidden beside MatchMenu.
            Transform ms = Ui("MultiplayerSetup", g, 0, 0, false);
            var setup = ms.gameObject.AddComponent<MultiplayerRightPanel>();
            var ready = Button(ms, "Ready", setup, "OnReadyPressed");
            var back = Button(ms, "MatchBack", setup, "OnBackPressed");
            var close = B.Sets(back.gameObject.AddComponent<PanelButton>(), "_panel", lobby);
            // The back button calls OnBackPressed first, then opens the lobby through its
            // PanelButton.
            back.onClick.AddPersistentListener(close, "Press");
            Transform warning = Ui("GridWarning", ms), overlay = Ui("Overlay", ms);
            // This Animator is what setup receives as _gridWarning.
            warning.gameObject.AddComponent<Animator>();
            Text(overlay, "OverlayText", "Waiting for the battle");
            // readyButton takes the Ready button's Image, alongside the Ready and ReadyPressed
            // sprites.
            B.Sets(setup, "multiplayerSettings", Assets.Multiplayer, "matchPanel", ms.gameObject, "opponentName", Text(ms, "OpponentName"),
                "opponentRankDescription", Text(ms, "OpponentRank"), "opponentRankImage", B.Image(ms, "OpponentRankIcon"), "countdownText", Text(ms, "Countdown"),
                "_gridWarning", warning.GetComponent<Animator>(), "closeButton", close, "opponentReadyCheckmark", B.Image(ms, "OpponentReady"),
                "matchMenuPanel", matchMenu, "readyButton", ready.GetComponent<Image>(), "readyPressed", Assets.Sprite("ReadyPressed"),
                "readyDefault", Assets.Sprite("Ready"), "overlay", overlay.gameObject, "singlePlayerText", singleText, "side", Text(ms, "Side"), "gridObject", playerGrid.gameObject);

            // The lobby is given the grid panel, the setup and match menu objects, and the start
            // panel to return to.
            Lobby(lobby, grid, ms.gameObject, mm.gameObject, start);

            // Shop: two gold packs.
            var shopper = shop.gameObject.AddComponent<Shop>();
            var buttons = new IAPButton[2];
            for (int i = 0; i < 2; i++)
            {
                string n = "Pack" + (i + 1);
                var b = Button(shop.transform, n, null, null);
                Transform t = b.transform;
                buttons[i] = B.Sets(b.gameObject.AddComponent<IAPButton>(), "_icon", B.Image(t, n + "Icon"), "_gold", Text(t, n + "Gold"),
                    "_bonus", Text(t, n + "Bonus"), "_price", Text(t, n + "Price"));
                // Pack1 calls Buy and Pack2 calls BuyStringId.
                b.onClick.AddPersistentListener(buttons[i], i == 0 ? "Buy" : "BuyStringId");
            }
            B.Set(shopper, "_buttons", buttons);
            // Products line up with the buttons by index: gold_small gives 1000 gold for $0.99,
            // and gold_big gives 12500 with bonus 25 for $9.99.
            B.Set(shopper, "_products", new[] {
                new Shop.ShopProduct { id = "gold_small", gold = 1000, price = "$0.99", icon = Assets.Sprite("GoldSmall") },
                new Shop.ShopProduct { id = "gold_big", gold = 12500, bonus = 25, price = "$9.99", icon = Assets.Sprite("GoldBig") } });
            Open(shop.transform, "ShopBack", start);

            // Help pages (Pager).
            var pager = help.gameObject.AddComponent<Pager>();
            // Three help pages; the Pager's close button returns to the start panel.
            var helpPages = new GameObject[3];
            for (int i = 0; i < 3; i++)
                helpPages[i] = Text(help.transform, "HelpPage" + (i + 1), "How to play " + (i + 1) + "/3").gameObject;
            B.Sets(pager, "_pages", helpPages, "_previousButton", Button(help.transform, "HelpPrev", pager, "Previous").gameObject,
                "_nextButton", Button(help.transform, "HelpNext", pager, "Next").gameObject, "_closeButton", Open(help.transform, "HelpClose", start).gameObject);

            // Gold shown on every panel.
            Type element = typeof(DataDisplayer).GetNestedType("Element", BindingFlags.NonPublic);
            // Element is a non-public nested type, so it is found by reflection and the array is
            // created with its runtime type. If the lookup returns null, Array.CreateInstance
            // throws.
            Array elements = Array.CreateInstance(element, 1);
            // One Element shows SaveManager's Gold in a Text on the canvas.
            elements.SetValue(B.Sets(Activator.CreateInstance(element), "_data", SaveManager.DataSet.Gold, "_text", Text(canvas, "Gold")), 0);
            B.Set(canvas.gameObject.AddComponent<DataDisplayer>(), "_elements", elements);

            // The message box, outside the panels.
            Transform box = Ui("MessageBox", canvas);
            // MainMenu gets all six panels, the four it addresses directly, and the message box
            // with its text.
            B.Sets(menu, "_setup", Assets.Setup, "_database", Assets.Database, "_levels", levelsUI, "_panels", new[] { start, levels, grid, lobby, shop, help },
                "_startPanel", start, "_levelsPanel", levels, "_gridPanel", grid, "_multiplayerPanel", lobby, "_messageBox", box.gameObject, "_messageText", Text(box, "MessageText"));
            Button(box, "MessageClose", menu, "CloseMessage");
            // The lobby is hidden only after Lobby has wired it.
            lobby.gameObject.SetActive(false);

            // The debug menu is built last, as its own root.
            DebugMenu();
        }

        private static Text Cell(Transform parent, string name, GridUI grid, string method, int i)
        {
            // The button's child Text is renamed so each label has its own name.
            Text label = Button(parent, name, grid, method, i).GetComponentInChildren<Text>();
            label.name = name + "Text";
            return label;
        }

        // The lobby: login state, name, regions, friends, invites, leaderboard.
        private static void Lobby(UIPanel lobby, UIPanel grid, GameObject setup, GameObject matchMenu, UIPanel start)
        {
            Transform l = lobby.transform;
            // MultiplayerMenu sits on the lobby panel. Its subpanels start hidden, except Regions.
            var mp = l.gameObject.AddComponent<MultiplayerMenu>();
            Transform wait = Ui("Waiting", l, 0, 0, false), names = Ui("NamePanel", l, 0, 0, false), box = Ui("InviteBox", l, 0, 0, false),
                bet = Ui("Betting", l, 0, 0, false), regions = Ui("Regions", l);
            // The invite box's YesNoBox, answered by the Yes and No buttons.
            var yesNo = B.Sets(box.gameObject.AddComponent<YesNoBox>(), "_text", Text(box, "InviteText"));
            Button(box, "Yes", yesNo, "Yes");
            Button(box, "No", yesNo, "No");
            var group = regions.gameObject.AddComponent<ToggleGroup>();
            var toggles = new Toggle[3];
            string[] codes = { "Best", "EU", "US" };
            // The region toggles share one group and call RegionBest, RegionEU or RegionUS.
            for (int i = 0; i < 3; i++)
            {
                toggles[i] = B.Toggle(regions, "Region" + codes[i], mp, "Region" + codes[i]);
                toggles[i].group = group;
            }
            // All three login and reconnect buttons call TryConnect. The betting slider runs from
            // 0 to 1000 and calls OnSliderChanged.
            B.Sets(mp, "photonPrefab", Assets.PhotonPrefab, "multiplayerSettings", Assets.Multiplayer, "loadingPanel", wait.gameObject,
                "spinner", B.Image(wait, "Spinner"), "infoText", Text(wait, "WaitingText"), "gridPanel", grid, "multiplayerRightPanel", setup,
                "singlePlayerRightPanel", matchMenu, "displayNamePanel", names.gameObject, "displayNameText", Text(l, "DisplayName"),
                "displayNameErrorText", Text(names, "NameError"), "displayNameInputField", B.Input(names, "NameInput"),
                "displayNameOKButton", Button(names, "NameOK", mp, "OnNicknameEntered"), "yesNoBox", yesNo,
                "loadingCloseButton", Button(wait, "CancelWait", mp, "OnCancel").gameObject, "rankDescription", Text(l, "Rank"),
                "pointsText", Text(l, "Points"), "rankImage", B.Image(l, "RankIcon"), "bettingSlider", B.Slider(bet, "BetSlider", 0, 1000, mp, "OnSliderChanged"),
                "bettingWindow", bet.gameObject, "bettingText", Text(bet, "BetText"), "statusImage", B.Image(l, "StatusIcon"), "statusText", Text(l, "Status"),
                "logInGoogle", Button(l, "LogIn", mp, "TryConnect").gameObject, "logInIOS", Button(l, "LogInIOS", mp, "TryConnect").gameObject,
                "reconnect", Button(l, "Reconnect", mp, "TryConnect").gameObject, "winLossText", Text(l, "WinLoss"),
                "regionBest", toggles[0], "regionEU", toggles[1], "regionUS", toggles[2]);
            Button(l, "ChangeName", mp, "ChangeNickname");
            Button(l, "Ranked", mp, "OnRankedPressed");
            Open(l, "LobbyBack", start);

            // Friends: the list (one FriendPanel per PlayFab friend) and the finder.
            Transform friends = Ui("Friends", l, 0, 0, false), finder = Ui("AddFriend", l, 0, 0, false);
            // The friend list spawns FriendPrefab entries into FriendList.
            var viewer = B.Sets(friends.gameObject.AddComponent<FriendListViewer>(), "friendPrefab", FriendPrefab(),
                "contentPanel", (RectTransform)Ui("FriendList", friends), "loadingText", Text(friends, "FriendsLoading", "Loading...").gameObject);
            var find = finder.gameObject.AddComponent<FriendFinder>();
            // The finder's OK button calls OnNicknameEntered, and the finder is linked to the same
            // viewer.
            B.Sets(find, "inputField", B.Input(finder, "FriendInput"), "errorMessage", Text(finder, "FriendError"),
                "okButton", Button(finder, "FriendOK", find, "OnNicknameEntered"), "viewer", viewer);
            // Open and close buttons show or hide the two friend panels.
            Show(l, "FriendsButton", friends.gameObject, true);
            Show(friends, "CloseFriends", friends.gameObject, false);
            Show(l, "AddFriendButton", finder.gameObject, true);
            Show(finder, "CloseAddFriend", finder.gameObject, false);

            // Leaderboard with a global and an around-player tab.
            Transform board = Ui("Leaderboard", l, 0, 0, false), tabs = Ui("Tabs", board);
            var ui = board.gameObject.AddComponent<LeaderboardUI>();
            var tabGroup = tabs.gameObject.AddComponent<ToggleGroup>();
            // Global keeps its default state and Around is switched off; both share one group.
            var global = B.Toggle(tabs, "GlobalTab", ui, "ShowGlobal");
            var around = B.Toggle(tabs, "AroundTab", ui, "ShowAroundPlayer");
            around.isOn = false;
            global.group = around.group = tabGroup;
            // A 400 x 600 viewport over a vertical content list.
            var viewport = (RectTransform)Ui("LeaderboardViewport", board);
            viewport.sizeDelta = new Vector2(400, 600);
            var content = (RectTransform)Ui("LeaderboardContent", viewport);
            content.gameObject.AddComponent<VerticalLayoutGroup>();
            // The in-scene Row serves as the entry template.
            var row = (RectTransform)Ui("Row", content);
            row.sizeDelta = new Vector2(400, 60);
            var entry = B.Sets(row.gameObject.AddComponent<LeaderboardEntry>(), "nameText", Text(row, "RowName"), "scoreText", Text(row, "RowScore"), "rectTransform", row);
            // The ScrollRect sits on the board and is given the content and the viewport.
            var scroll = board.gameObject.AddComponent<ScrollRect>();
            scroll.content = content;
            scroll.viewport = viewport;
            B.Sets(ui, "entryPrefab", entry, "loading", Text(board, "LeaderboardLoading", "Loading...").gameObject, "contentPanel", content,
                "global", global, "scrollRect", scroll, "viewoport", viewport);
            Show(l, "LeaderboardButton", board.gameObject, true);
            Show(board, "CloseLeaderboard", board.gameObject, false);
            // Set after the friend and leaderboard parts exist.
            B.Set(mp, "friendListViewer", viewer);
            B.Set(mp, "leaderboard", board.gameObject);
        }

        private static FriendPanel FriendPrefab()
        {
            // The friend panel prefab, with name, pending and online labels and an Invite button
            // that calls its own Invite.
            return B.Asset(() =>
            {
                Transform p = Ui("FriendPanel", null);
                var panel = p.gameObject.AddComponent<FriendPanel>();
                B.Sets(panel, "_name", Text(p, "FriendName"), "_pending", Text(p, "Pending", "request sent").gameObject,
                    "_online", Text(p, "Online", "online").gameObject, "_invite", Button(p, "Invite", panel, "Invite"));
                return panel;
            });
        }

        // The debug menu: its own root (kept across scenes); a drag slides its container open.
        private static void DebugMenu()
        {
            Transform d = Ui("DebugMenu", null);
            var debug = d.gameObject.AddComponent<DebugMenu>();
            // The container starts at x -300, the same as _maxLeft, so the menu opens closed;
            // _maxRight 0 is fully open.
            var c = (RectTransform)Ui("DebugContainer", d, -300);
            // Slider ranges: clones 0 to 20 and frame rate 15 to 60 in whole numbers, target
            // frequency 0.1 to 5, and resolution 0.25 to 1.
            B.Sets(debug, "_container", c, "_maxLeft", -300f, "_maxRight", 0f, "_autoOpenDelta", 20f, "_autoOpenSpeed", 5f, "_minOpenSpeed", 200f,
                "_unitControlling", B.Toggle(c, "UnitControl", debug, "UnitControl"), "_areaMode", B.Toggle(c, "AreaMode", debug, "AraMode"),
                "_cloneAmount", Whole(B.Slider(c, "CloneAmount", 0, 20, debug, "CloneAmount")), "_shadows", B.Toggle(c, "Shadows", debug, "Shadows"),
                "_animators", B.Toggle(c, "Animators", debug, "Animators"), "_targetFrequency", B.Slider(c, "TargetFrequency", 0.1f, 5, debug, "TargetFrequency"),
                "_targetKill", B.Toggle(c, "TargetKill", debug, "TargetKill"), "_framerate", Whole(B.Slider(c, "FrameRate", 15, 60, debug, "FrameRate")),
                "_resolution", B.Slider(c, "Resolution", 0.25f, 1, debug, "SetResolution"), "_fps", Text(c, "FPS", "30 FPS").gameObject, "_setup", Assets.Setup);
            // The FPS toggle starts off.
            B.Toggle(c, "ShowFPS", debug, "DisplayFPS").isOn = false;
            Button(c, "ReloadScene", debug, "ReloadScene");
        }

        private static Slider Whole(Slider s)
        {
            s.wholeNumbers = true;
            return s;
        }

        /// <summary>
        /// The audio root "Audio": ManagerAudio with the song source, three round-robin channels and a priority channel.
        /// </summary>
        public static ManagerAudio Audio(params AudioClip[] songs)
        {
            GameObject a = B.Go("Audio");
            a.AddComponent<AudioSource>();
            // Three channels are made as children, then a priority channel; the root's own
            // AudioSource is created first.
            var channels = new AudioSource[3];
            for (int i = 0; i < 3; i++)
                channels[i] = B.Go("Channel" + (i + 1), a.transform).AddComponent<AudioSource>();
            return B.Sets(a.AddComponent<ManagerAudio>(), "_audios", channels, "_priorityChannel", B.Go("PriorityChannel", a.transform).AddComponent<AudioSource>(), "_songs", songs);
        }
    }
}
