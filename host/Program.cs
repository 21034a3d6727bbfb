// The host: it stands in for the Unity player. It builds in code the scene that Unity would load
// (see shared/SCENE.md), runs its frames on the engine stand-in in stubs/, turns typed lines into
// touches, the Escape key and button presses, and prints what the screen shows. The game's logic
// stays in src/.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using GoogleMobileAds.Api;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Placement id that the video command checks with IsReady and then passes to ShowAd, and only
    /// while the main menu shows.
    /// </summary>
    const string VideoPlacement = "rewardedVideo";
    static GameManager game;
    static UIManager ui;
    static InputController input;
    static AdManager ads;
    /// <summary>
    /// Set by Application.quitting and by the quit command; the main loop and RunFrames both stop
    /// on it, and once it is set no further screen is printed.
    /// </summary>
    static bool quit;
    /// <summary>
    /// Written by the reader thread when standard input ends and read by the main thread in
    /// NextLine.
    /// </summary>
    static volatile bool inputEnded;
    /// <summary>
    /// Each trimmed, non-blank line with the clock tick at which it was read; RunFrames compares
    /// that tick with the start of the current command.
    /// </summary>
    static readonly ConcurrentQueue<(string text, long at)> lines = new ConcurrentQueue<(string, long)>();
    static readonly Stopwatch clock = Stopwatch.StartNew();

    static void Main(string[] args)
    {
        // An optional first argument becomes the persistent data path, so whatever the game writes
        // there goes to a chosen folder.
        if (args.Length > 0) Application.persistentDataPath = args[0];
        // The screen size in pixels that the drag and swipe coordinates refer to.
        Screen.width = 1080;
        Screen.height = 1920;
        Application.quitting += () => quit = true;
        BuildScene();
        // A background thread, so a pending Console.ReadLine does not keep the process alive after
        // Main returns.
        new Thread(ReadLines) { IsBackground = true }.Start();
        // No tick exceeds long.MaxValue, so no typed line can cut this first run short; it lasts
        // at least 1.5 s of game time unless the game quits or pauses.
        RunFrames(1.5f, long.MaxValue);
        Print();
        // Ends on quit, or once input has ended and every queued line has been used.
        while (!quit && NextLine(out var line))
        {
            Console.WriteLine("> " + line);
            // The tick is taken before the command runs, so only lines read after this point can
            // end its frames early; lines typed ahead simply wait their turn.
            long taken = clock.ElapsedTicks;
            float seconds = 1.5f;
            // ReadLines drops blank lines, so words always has a first entry; a bad number or a
            // missing coordinate throws, is printed, and the frames still run for the default 1.5
            // s.
            try { seconds = Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            // After quit, no frames run and nothing more is printed.
            if (quit) break;
            RunFrames(seconds, taken);
            if (!quit) Print();
        }
    }

    static float Execute(string[] words)
    {
        // The name of the active canvas child, or null when none is active; commands check it
        // before pressing a button that only one screen has.
        string screen = ShownScreen()?.name;
        switch (words[0])
        {
            case "play":
                // Play exists only on the main menu and game over screens, while restart is sent
                // without any screen check.
                if (screen == "MainMenuScreen" || screen == "GameOverScreen") game.StartGame();
                else Console.WriteLine("no Play button here");
                break;
            case "restart": game.RestartGame(); break;
            case "drag": Drag(words); break;
            case "release": Input.Release(); break;
            // A swipe is a drag released at once; the game sees the release on the first frame
            // RunFrames steps.
            case "swipe": Drag(words); Input.Release(); break;
            case "esc": Input.PressKey(KeyCode.Escape); break;
            case "resume": LevelScreenButton(ui.LevelScreen.Resume); break;
            case "forward": LevelScreenButton(ui.LevelScreen.Forward); break;
            case "land": LevelScreenButton(ui.LevelScreen.Land); break;
            case "menu": LevelScreenButton(ui.LevelScreen.Menu); break;
            case "exit":
                // Exit sits on the main menu itself; anywhere else it counts only while the level
                // screen shows.
                if (screen == "MainMenuScreen") ui.MainMenuScreen.Exit();
                else LevelScreenButton(ui.LevelScreen.Exit);
                break;
            case "video":
                if (screen != "MainMenuScreen") Console.WriteLine("no video button here");
                else if (ads.IsReady(VideoPlacement)) ads.ShowAd(VideoPlacement);
                else Console.WriteLine("not ready");
                break;
            case "banner":
                // Stands for a tap on the shown banner, which raises its OnAdOpening event.
                if (BannerView.Showing) BannerView.OpenShown();
                else Console.WriteLine("no banner");
                break;
            // The number becomes the minimum game time for RunFrames, so "wait 4" runs at least 4
            // s of scaled time; invariant parsing means a point is the decimal separator.
            case "wait": return float.Parse(words[1], CultureInfo.InvariantCulture);
            case "quit": quit = true; break;
            default: Console.WriteLine("unknown command: " + words[0]); break;
        }
        // Every other command runs at least 1.5 s of game time afterwards.
        return 1.5f;
    }

    static void LevelScreenButton(Action press)
    {
        // Only which screen shows is checked, not whether the pause panel is open.
        if (ShownScreen() == ui.LevelScreen.transform) press();
        else Console.WriteLine("no such button here");
    }

    // Presses at the first screen point and drags to the second over a few frames, still holding.
    static void Drag(string[] words)
    {
        // Reads x1 y1 x2 y2 in screen pixels; extra numbers are ignored and fewer than four throw.
        var p = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        Vector2 from = new Vector2(p[0], p[1]), to = new Vector2(p[2], p[3]);
        // One frame is stepped after the press so the game sees the button-down frame before any
        // move, because Input clears down at the end of each step.
        Input.Press(from);
        Engine.Step();
        // Five equal moves with a frame after each: from (100, 800) to (600, 800) sets x to 200,
        // 300, 400, 500 and then 600.
        for (int i = 1; i <= 5; i++)
        {
            Input.Move(from + (to - from) * (i / 5f));
            Engine.Step();
        }
    }

    // At least minSeconds (1.5 by default, so that the first row is in place) of game time, then on until the game waits for the user, at most 60 s;
    // a line typed meanwhile is taken at once, as a tap would be.
    static void RunFrames(float minSeconds, long taken)
    {
        float start = Time.time;
        while (true)
        {
            Engine.Step();
            Thread.Sleep(1);
            float elapsed = Time.time - start;
            // The game waits for the user when another screen shows, or when the level screen
            // shows and input is Unlocked.
            bool waiting = ShownScreen() != ui.LevelScreen.transform || input.State == InputController.InputState.Unlocked;
            // At time scale 0, Time.time stops and elapsed could never grow, so the loop returns
            // at once; 60 s of game time caps a run in which the game never waits.
            if (quit || Time.timeScale == 0 || elapsed >= 60 || (elapsed > minSeconds && waiting)) return;
            // A line read after the command started ends the frames early, so it is taken as
            // promptly as a tap would be.
            if (lines.TryPeek(out var next) && next.at > taken) return;
        }
    }

    static void ReadLines()
    {
        string line;
        // ReadLine gives null at the end of input, which ends the thread.
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0) lines.Enqueue((line.Trim(), clock.ElapsedTicks));
        }
        inputEnded = true;
    }

    static bool NextLine(out string line)
    {
        (string text, long at) next;
        while (!lines.TryDequeue(out next))
        {
            line = null;
            // IsEmpty is checked after the flag because the last line may be queued between the
            // failed dequeue and the flag being set; ending then would drop it.
            if (inputEnded && lines.IsEmpty) return false;
            Thread.Sleep(5);
        }
        line = next.text;
        return true;
    }

    /// <summary>
    /// The first child of the canvas whose own active flag is set, in child order (main menu,
    /// level, game over), or null if all are hidden.
    /// </summary>
    static Transform ShownScreen() => Enumerable.Range(0, ui.transform.childCount).Select(ui.transform.GetChild).FirstOrDefault(s => s.gameObject.activeSelf);

    /// <summary>
    /// Two decimals with a point in any culture: 0.456 prints as 0.46.
    /// </summary>
    static string F(float value) => value.ToString("F2", CultureInfo.InvariantCulture);

    static void Print()
    {
        var screen = ShownScreen();
        // Prints "[]" when no screen is shown.
        Console.WriteLine("[" + screen?.name + "]");
        // Each text label under the shown screen, as name: text, e.g. "Level: 3".
        foreach (var text in screen?.GetComponentsInChildren<TextMeshProUGUI>() ?? new TextMeshProUGUI[0]) Console.WriteLine(text.name + ": " + text.text);
        if (BannerView.Showing) Console.WriteLine("banner");
        // The field lines appear only while a Player exists in the scene.
        var player = UnityEngine.Object.FindObjectOfType<Player>();
        if (player != null) PrintField(player);
        Console.WriteLine();
    }

    static void PrintField(Player player)
    {
        var aim = player.aim.GetComponentsInChildren<LineRenderer>().Where(l => l.enabled).ToList();
        if (aim.Count > 0)
        {
            // The aim prints as one path: the start of the first enabled line followed by the end
            // of each line, tagged with the first line's colour.
            var points = new[] { aim[0].GetPosition(0) }.Concat(aim.Select(l => l.GetPosition(1)));
            Console.WriteLine("aim " + aim[0].startColor + ": " + string.Join(" ", points.Select(v => "(" + F(v.x) + ", " + F(v.y) + ")")));
        }
        Console.WriteLine("player x " + F(player.transform.position.x) + " balls " + player.GetBallsCount());
        var grid = game.GameField.transform.Find("Grid");
        for (int i = 0; i < grid.childCount; i++)
        {
            var item = grid.GetChild(i);
            // Inactive grid objects are skipped.
            if (!item.gameObject.activeSelf) continue;
            // The first label under the object, such as a cell's strength or a bonus amount; an
            // object without a label prints no number.
            var text = item.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault()?.text;
            // "(Clone)" is stripped so that instances print under their prefab's name, followed by
            // their world position.
            Console.WriteLine(item.name.Replace("(Clone)", "") + (text == null ? "" : " " + text) + " (" + F(item.position.x) + ", " + F(item.position.y) + ")");
        }
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        // Components are added in the order given.
        foreach (var type in components) child.AddComponent(type);
        return child;
    }

    static TextMeshProUGUI Text(GameObject parent, string name, string text = "")
    {
        var label = Child(parent, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static T Prefab<T>(string name, string tag, params Type[] components) where T : Component
    {
        // T is added last, after the other listed components.
        var prefab = Engine.Prefab(name, components.Append(typeof(T)).ToArray());
        prefab.tag = tag;
        // Cells and bonuses go on the Hitable layer, the same layer as the walls.
        prefab.layer = LayerMask.NameToLayer("Hitable");
        return prefab.GetComponent<T>();
    }

    static CellObject Weight(GameObject prefab, float probability)
    {
        var cellObject = ScriptableObject.CreateInstance<CellObject>();
        cellObject.ObjectPrefab = prefab;
        cellObject.ObjectProbability = probability;
        return cellObject;
    }

    static GameObject Skin(string title, Color color, int cost)
    {
        // A skin prefab is a PlayerSkin on an object with an Image, with a Cost label as its
        // child.
        var skin = Engine.Prefab(title, typeof(Image)).AddComponent<PlayerSkin>();
        skin.title = title;
        skin.color = color;
        skin.cost = cost;
        skin.sprite = new Sprite { name = title };
        skin.image = skin.GetComponent<Image>();
        skin.costText = Text(skin.gameObject, "Cost");
        return skin.gameObject;
    }

    static void BuildScene()
    {
        // Prefabs, kept out of the scene.
        var ball = Engine.Prefab("Ball", typeof(SpriteRenderer), typeof(Ball));
        var ballScript = ball.GetComponent<Ball>();
        ballScript.ballSpeed = 12;
        ballScript.timeToConsiderBeingStuck = 15;
        ballScript.timeToCheckPosition = 3;
        ball.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        // The ball prefab is kept inactive.
        ball.SetActive(false);

        var line = Engine.Prefab("Line", typeof(LineRenderer)).GetComponent<LineRenderer>();
        line.widthMultiplier = 0.1f;
        // The aim line prefab starts disabled, and PrintField lists only enabled lines.
        line.enabled = false;

        var player = Engine.Prefab("Player", typeof(SpriteRenderer), typeof(Player)).GetComponent<Player>();
        player.startBallsAmount = 1;
        player.spawnFrequency = 0.1f;
        player.aimLines = 2;
        player.AimMinAngle = 10;
        player.AimMaxAngle = 170;
        player.aimStartOffset = 0.5f;
        player.minXPosition = -0.45f;
        player.maxXPosition = 0.45f;
        player.ballsTextLeftPosition = new Rect(-2, -0.5f, -0.6f, 0.5f);
        player.ballsTextRightPosition = new Rect(0.6f, -0.5f, 2, 0.5f);
        player.ballPrefab = ball;
        Child(player.gameObject, "Balls");
        player.aim = Child(player.gameObject, "Aim", typeof(PlayerAim)).GetComponent<PlayerAim>();
        player.aim.linePrefab = line.gameObject;
        player.ballsText = Text(player.gameObject, "BallsText");

        var palette = ScriptableObject.CreateInstance<CellColorPalette>();
        // Both arrays have four entries, matched by index: thresholds 1, 5, 10 and 20 against four
        // colours.
        palette.minCellStrength = new[] { 1, 5, 10, 20 };
        palette.colors = new[] { new Color(0.3f, 0.8f, 0.3f), new Color(0.9f, 0.8f, 0.2f), new Color(0.9f, 0.5f, 0.1f), new Color(0.8f, 0.1f, 0.1f) };
        var cells = new Dictionary<CellType, GameObject>();
        // Walks the enum from Square to Triangle_270, the five shapes, and gives each one its own
        // prefab named after its kind.
        for (var type = CellType.Square; type <= CellType.Triangle_270; type++)
        {
            var cell = Prefab<Cell>(type.ToString(), "Cell", typeof(SpriteRenderer), typeof(BoxCollider2D));
            cell.type = type;
            cell.colorPalette = palette;
            cell.strengthText = Text(cell.gameObject, "Text");
            cells[type] = cell.gameObject;
        }
        var bonusBall = Prefab<CollectableBall>("BonusBall", "Bonus", typeof(BoxCollider2D));
        bonusBall.amount = 1;
        bonusBall.type = CellType.Bonus_Circle;
        bonusBall.amountText = Text(bonusBall.gameObject, "Text");
        bonusBall.borderTransform = Child(bonusBall.gameObject, "Border").transform;
        var coin = Prefab<CollectableStar>("Coin", "Bonus", typeof(BoxCollider2D));
        coin.amount = 1;
        coin.type = CellType.Bonus_Coin;
        coin.amountText = Text(coin.gameObject, "Text");
        var switchCell = Prefab<SwitchingDirectionCell>("SwitchDirection", "Swith Direction", typeof(BoxCollider2D), typeof(RotateCell));
        switchCell.type = CellType.Switch_Direction;
        switchCell.GetComponent<RotateCell>().rotationSpeed = 90;

        // The scene, in the order that lets each Start find what it needs.
        var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        // An orthographic size of 5 makes the view 10 units tall; at 1080 by 1920 it is 5.625
        // units wide.
        camera.GetComponent<Camera>().orthographicSize = 5;
        camera.transform.position = new Vector3(0, 0, -10);

        new GameObject("PlayerDataManager", typeof(PlayerDataManager));

        // Two skins: a free default and one that costs 100.
        new GameObject("PlayerSkinHolder").AddComponent<PlayerSkinHolder>().playerSkins =
            new[] { Skin("Default", Color.white, 0), Skin("Blue", Color.blue, 100) };

        var banner = new GameObject("GoogleMobileAdsManager").AddComponent<GoogleMobileAdsManager>();
        banner.testMode = true;
        banner.testDeviceId = "test";
        banner.adClicksInARow = 3;
        banner.cooldown = 60;
        banner.adPosition = AdPosition.Bottom;

        ads = new GameObject("AdManager").AddComponent<AdManager>();
        ads.adCountInARow = 3;
        ads.cooldown = 600;
        ads.googlePlayStoreID = "1234567";

        // SaveHelper gets one prefab for each of the eight CellType values.
        var saveHelper = new GameObject("SaveHelper").AddComponent<SaveHelper>();
        saveHelper.cellSquare = cells[CellType.Square];
        saveHelper.cellTriangle = cells[CellType.Triangle];
        saveHelper.cellTriangle_90 = cells[CellType.Triangle_90];
        saveHelper.cellTriangle_180 = cells[CellType.Triangle_180];
        saveHelper.cellTriangle_270 = cells[CellType.Triangle_270];
        saveHelper.cellCirlce = bonusBall.gameObject;
        saveHelper.cellCoin = coin.gameObject;
        saveHelper.cellSwitchDirection = switchCell.gameObject;

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        ui = canvas.AddComponent<UIManager>();
        // The screen manager sits on the canvas, and its Set switches among the canvas children,
        // which are the three screens added next.
        ui.screenManager = canvas.AddComponent<MaterialUI.ScreenManager>();
        var menu = ui.MainMenuScreen = Child(canvas, "MainMenuScreen", typeof(MainMenuScreen)).GetComponent<MainMenuScreen>();
        menu.coinsText = Text(menu.gameObject, "Coins");
        var level = ui.LevelScreen = Child(canvas, "LevelScreen", typeof(LevelScreen)).GetComponent<LevelScreen>();
        level.coinsText = Text(level.gameObject, "Coins");
        level.highscoreText = Text(level.gameObject, "Best");
        level.levelText = Text(level.gameObject, "Level");
        level.speedText = Text(level.gameObject, "Speed");
        level.pausePanel = Child(level.gameObject, "PausePanel");
        Text(level.pausePanel, "Paused", "Paused");
        // The pause panel starts hidden, and Fill hides it again for each level.
        level.pausePanel.SetActive(false);
        var over = ui.GameOverScreen = Child(canvas, "GameOverScreen", typeof(GameOverScreen)).GetComponent<GameOverScreen>();
        over.levelText = Text(over.gameObject, "Level");
        over.highscoreText = Text(over.gameObject, "Best");
        over.newRecord = Text(over.gameObject, "NewRecord", "New record!").gameObject;
        over.newRecord.SetActive(false);

        var placeHolder = new GameObject("GameFieldPlaceHolder", typeof(RectTransform));
        // The placeholder covers the middle 90% of the width and the band from 10% to 85% of the
        // height.
        placeHolder.GetComponent<RectTransform>().anchorMin = new Vector2(0.05f, 0.1f);
        placeHolder.GetComponent<RectTransform>().anchorMax = new Vector2(0.95f, 0.85f);

        var field = new GameObject("GameField") { tag = "Game Field" };
        Child(field, "Grid");
        Wall(field, "Left", -0.55f, 0, 0.1f, 1.2f);
        Wall(field, "Right", 0.55f, 0, 0.1f, 1.2f);
        Wall(field, "Top", 0, 0.55f, 1.2f, 0.1f);
        // The floor alone carries the Floor tag, and it sits 0.01 lower than the top wall's mirror
        // position.
        Wall(field, "Floor", 0, -0.56f, 1.2f, 0.1f).tag = "Floor";
        // The field and its walls start inactive.
        field.SetActive(false);

        var swipeZone = new GameObject("SwipeZone", typeof(BoxCollider2D));
        input = new GameObject("InputController").AddComponent<InputController>();
        input.SwipeZone = swipeZone.transform;
        input.MinSwipeDistance = 0.3f;

        game = new GameObject("GameManager").AddComponent<GameManager>();
        game.NumberOfColumns = 6;
        game.inputController = input;
        game.uIManager = ui;
        game.GameFieldPlaceHolder = placeHolder;
        game.GameField = field;
        game.SwipeZone = swipeZone;
        game.PlayerPrefab = player.gameObject;
        game.playerSize = 0.5f;
        game.rewardPerVideo = 25;
        game.minRowToIncreaseCellStrength = 5;
        game.increaseCellStrengthEveryNRow = 3;
        game.minIncreaseCellStrength = 1;
        game.maxIncreaseCellStrength = 3;
        // The weights add up to 109, and the last entry has no prefab.
        game.cellObjects = new List<CellObject>
        {
            Weight(cells[CellType.Square], 40), Weight(cells[CellType.Triangle], 5), Weight(cells[CellType.Triangle_90], 5),
            Weight(cells[CellType.Triangle_180], 5), Weight(cells[CellType.Triangle_270], 5), Weight(bonusBall.gameObject, 10),
            Weight(coin.gameObject, 6), Weight(switchCell.gameObject, 3), Weight(null, 30),
        };
    }

    /// <summary>
    /// Walls are scaled boxes in the field's local space: the left wall at -0.55 with width 0.1
    /// spans -0.6 to -0.5, so the side walls and the top enclose -0.5 to 0.5.
    /// </summary>
    static GameObject Wall(GameObject field, string name, float x, float y, float width, float height)
    {
        var wall = Child(field, name, typeof(BoxCollider2D));
        wall.layer = LayerMask.NameToLayer("Hitable");
        wall.transform.localPosition = new Vector3(x, y, 0);
        wall.transform.localScale = new Vector3(width, height, 1);
        return wall;
    }
}
