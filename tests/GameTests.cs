/*
 * Runs the game's components through xUnit tests inside this one process. Each test starts from a
 * freshly reset engine, its own temporary data folder and a PlayerDataManager, then builds the
 * objects it needs, advances frames with Engine.Step and checks fields, colours and saved data.
 * Make keeps an object inactive while a component's fields are filled, and Steps turns a span of
 * game time into a run of frames. Tests that add handlers to static events remove them in a
 * finally block. Parallel runs are switched off because the engine, the data path and those events
 * are shared statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GoogleMobileAds.Api;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The components and the rules under the saved game, run in this process on the engine stand-in:
// components added to objects made for them, frames stepped, results read.
public class GameTests
{
    /// <summary>
    /// Four distinct colours. Palette uses only the first three, so index 3 never appears in a
    /// changer's cycle and can serve as a child's own colour. Brick uses all four, one per strength
    /// threshold.
    /// </summary>
    static readonly Color[] Colors = { new Color(1, 0, 0), new Color(0, 1, 0), new Color(0, 0, 1), new Color(1, 1, 0) };
    /// <summary>
    /// Made in the constructor on an empty folder. Tests read and change its Data, and setting a
    /// Data property writes PlayerData.dat there, as the progress-file test shows.
    /// </summary>
    readonly PlayerDataManager manager;

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs once per test. The data path is set
    /// before the manager is added because a manager reads PlayerData.dat from that folder when it
    /// is created. A new temp folder keeps one test's saved file from reaching the next.
    /// </summary>
    public GameTests()
    {
        Engine.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory("brick").FullName;
        manager = new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();
    }

    static void Steps(float seconds)
    {
        // Steps until Time.time passes the end. A span of zero or less runs no frame, and any
        // other span may overshoot by up to one frame.
        for (float end = Time.time + seconds; Time.time < end;) Engine.Step();
    }

    /// <summary>
    /// Writes a private instance field by reflection. GetField does not see private fields declared
    /// on a base class and returns null for a wrong name, so a misspelt field ends in a
    /// NullReferenceException.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name);
        // SetParent keeps world position and scale, and the components are added only after the
        // child is parented.
        child.transform.SetParent(parent.transform);
        foreach (var type in components) child.AddComponent(type);
        return child;
    }

    // A component whose serialised fields are set before Awake, as a scene has them.
    static T Make<T>(Action<T> setup, params Type[] others) where T : Component
    {
        // The types in others go in through the constructor while the object is still active, so
        // only T has its Awake held back.
        var obj = new GameObject(typeof(T).Name, others);
        // Inactive before AddComponent, so T's Awake waits for SetActive(true) below, by which
        // time setup has filled its fields.
        obj.SetActive(false);
        var component = obj.AddComponent<T>();
        setup(component);
        obj.SetActive(true);
        return component;
    }

    /// <summary>
    /// Three colours, so a changer running through them goes 0, 1, 2 and back to 0, the order the
    /// fading test checks.
    /// </summary>
    static ColorPalette Palette()
    {
        var palette = ScriptableObject.CreateInstance<ColorPalette>();
        palette.colors = Colors.Take(3).ToArray();
        return palette;
    }

    /// <summary>
    /// Thresholds 1, 5, 10 and 20 pair with Colors[0] to Colors[3]. Strength 6 reaches 5 but not 10
    /// and gives Colors[1]; strength 0 reaches none and keeps white. The SpriteRenderer is passed
    /// as another type, so it exists before Cell wakes.
    /// </summary>
    static Cell Brick() => Make<Cell>(c =>
    {
        c.colorPalette = ScriptableObject.CreateInstance<CellColorPalette>();
        c.colorPalette.colors = Colors;
        c.colorPalette.minCellStrength = new[] { 1, 5, 10, 20 };
        c.strengthText = Child(c.gameObject, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
    }, typeof(SpriteRenderer));

    static GameObject Skin(string title, Color color, int cost)
    {
        // The sprite is named after the title, which lets tests tell skins apart by sprite name.
        // The Image and cost text are wired in as a scene would have them.
        var skin = Engine.Prefab(title, typeof(Image)).AddComponent<PlayerSkin>();
        (skin.title, skin.color, skin.cost, skin.sprite) = (title, color, cost, new Sprite { name = title });
        skin.image = skin.GetComponent<Image>();
        skin.costText = Child(skin.gameObject, "Cost", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        return skin.gameObject;
    }

    // What a ball looks for when it starts: the skins and the field.
    static void SkinsAndField()
    {
        // Two skins, Default at cost 0 and Blue at 100. The field is found by its tag, and its
        // size comes from its scale.
        new GameObject("Skins").AddComponent<PlayerSkinHolder>().playerSkins = new[] { Skin("Default", Color.white, 0), Skin("Blue", Color.blue, 100) };
        new GameObject("GameField") { tag = "Game Field" }.transform.localScale = new Vector3(5, 8, 1);
    }

    [Fact]
    public void PlayerAndBallsTakeTheChosenSkin()
    {
        SkinsAndField();
        var ball = Engine.Prefab("Ball", typeof(Ball));
        // Inactive, so the balls the player makes from it do not start until the test switches one
        // on.
        ball.SetActive(false);
        var prefab = Engine.Prefab("Player", typeof(SpriteRenderer), typeof(Player)).GetComponent<Player>();
        (prefab.startBallsAmount, prefab.ballPrefab) = (1, ball);
        Child(prefab.gameObject, "Balls");
        prefab.aim = Child(prefab.gameObject, "Aim", typeof(PlayerAim)).GetComponent<PlayerAim>();
        prefab.aim.linePrefab = Engine.Prefab("Line", typeof(LineRenderer));
        prefab.ballsText = Child(prefab.gameObject, "BallsText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();

        // Blue is a listed skin; Gold is not, so player and ball fall back to Default, with white
        // and the Default sprite.
        foreach (var (chosen, expected) in new[] { ("Blue", Color.blue), ("Gold", Color.white) })
        {
            manager.Data.PlayerSkinName = chosen;
            var player = UnityEngine.Object.Instantiate(prefab.gameObject);
            // One frame for the player's start-up, which fills the Balls child. The first ball is
            // then switched on and given a frame of its own, so its start-up reads the skin too.
            Engine.Step();
            var firstBall = player.transform.Find("Balls").GetChild(0).gameObject;
            firstBall.SetActive(true);
            Engine.Step();
            foreach (var renderer in new[] { player.GetComponent<SpriteRenderer>(), firstBall.GetComponent<SpriteRenderer>() })
            {
                Assert.Equal(expected, renderer.color);
                Assert.Equal(chosen == "Blue" ? "Blue" : "Default", renderer.sprite.name);
            }
            UnityEngine.Object.Destroy(player);
        }
    }

    [Fact]
    public void ABallThatHitsADirectionSwitchGoesOffAnotherWay()
    {
        SkinsAndField();
        // The tag is used exactly as written and the layer is Hitable; the cell sits 2 units above
        // the ball's start.
        var switchCell = new GameObject("Switch", typeof(BoxCollider2D), typeof(SwitchingDirectionCell)) { tag = "Swith Direction", layer = LayerMask.NameToLayer("Hitable") };
        switchCell.transform.position = new Vector3(0, 2, 0);
        // At speed 12, moving up, the ball covers about 2.4 units in 0.2 s, enough to reach the
        // switch at y 2. The check then wants a new direction that still has length 1 to three
        // places.
        var ball = Make<Ball>(b => (b.ballSpeed, b.moveDirection, b.transform.localScale) = (12, Vector3.up, new Vector3(0.2f, 0.2f, 0.2f)));
        Steps(0.2f);
        Assert.True(ball.moveDirection != Vector3.up);
        Assert.Equal(1, Vector2.Distance(Vector2.zero, ball.moveDirection), 3);
    }

    [Fact]
    public void ABallLandsWhenItIsOutsideTheFieldWhereverTheFieldStands()
    {
        SkinsAndField();
        // With the field at x 10, a ball at x 10 is inside it and a ball at x 0 is outside,
        // whether the scale of 5 is read as full or half width.
        GameObject.FindGameObjectWithTag("Game Field").transform.position = new Vector3(10, 0, 0);
        int landed = 0;
        Action<Ball> count = _ => landed++;
        // BallLanded is static, so the handler comes off in finally; otherwise it would go on
        // counting landings in later tests.
        Ball.BallLanded += count;
        try
        {
            var ball = Make<Ball>(b => b.transform.position = new Vector3(10, 0, 0));
            // The same 3.1 s is stepped before and after the move, so only the ball's place
            // differs between the two counts.
            Steps(3.1f);
            Assert.Equal(0, landed);
            ball.transform.position = Vector3.zero;
            Steps(3.1f);
            Assert.Equal(1, landed);
        }
        finally
        {
            Ball.BallLanded -= count;
        }
    }

    [Fact]
    public void ShopItemShowsItsSkinAndEntitiesCopyIt()
    {
        var blue = Skin("Blue", Color.blue, 100);
        var item = UnityEngine.Object.Instantiate(blue).GetComponent<PlayerSkin>();
        // One frame lets the copy fill its Image and cost text from its own fields; cost 100 shows
        // as "100".
        Engine.Step();
        Assert.Equal((blue.GetComponent<PlayerSkin>().sprite, Color.blue, "100"), (item.image.sprite, item.image.color, item.costText.text));

        // The cast copies title, colour and cost, and entities compare by those values. The last
        // line shows a clone's PlayerSkin comparing equal to its prefab's, though they are
        // different objects.
        var entity = (PlayerSkinEntity)item;
        Assert.Equal(("Blue", Color.blue, 100), (entity.title, entity.color, entity.cost));
        Assert.True(entity == new PlayerSkinEntity(blue.GetComponent<PlayerSkin>()));
        Assert.True(entity != new PlayerSkinEntity(Skin("Default", Color.white, 0).GetComponent<PlayerSkin>()));
        Assert.True(item == blue.GetComponent<PlayerSkin>());
    }

    [Fact]
    public void BrickColourFollowsItsStrength()
    {
        var cell = Brick();
        bool destroyed = false;
        Action<GameObject> onDestroyed = _ => destroyed = true;
        Cell.OnObjectDestroyed += onDestroyed;
        try
        {
            // 6 reaches threshold 5, giving Colors[1]. Two hits take it to 4, below 5, so
            // Colors[0]. Four more take it to 0, which fires OnObjectDestroyed and leaves the
            // object inactive.
            cell.Strength = 6;
            Assert.Equal((Colors[1], "6"), (cell.GetComponent<SpriteRenderer>().color, cell.strengthText.text));
            cell.OnHit();
            cell.OnHit();
            Assert.Equal((Colors[0], "4"), (cell.GetComponent<SpriteRenderer>().color, cell.strengthText.text));
            for (int i = 0; i < 4; i++) cell.OnHit();
            Assert.True(destroyed);
            Assert.False(cell.gameObject.activeSelf);
        }
        finally { Cell.OnObjectDestroyed -= onDestroyed; }
    }

    /// <summary>
    /// Colour -1 means white, kept when no threshold is reached. 19 stays on the third threshold
    /// and 500 on the last.
    /// </summary>
    [Theory]
    [InlineData(0, -1)]
    [InlineData(1, 0)]
    [InlineData(4, 0)]
    [InlineData(5, 1)]
    [InlineData(19, 2)]
    [InlineData(20, 3)]
    [InlineData(500, 3)]
    public void BrickColourIsThatOfTheHighestThresholdReached(int strength, int colour)
    {
        var cell = Brick();
        cell.Strength = strength;
        Assert.Equal(colour < 0 ? Color.white : Colors[colour], cell.GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void ColourChangersFadeThroughThePaletteAndWrap()
    {
        // Each changer gets its own three-colour palette through its private colorPalette field
        // before it wakes, and all three kinds must keep the same timing.
        var images = Make<CanvasRendererColorChanger>(c => Set(c, "colorPalette", Palette()), typeof(Image));
        var moreImages = Make<ImageColorChanger>(c => Set(c, "colorPalette", Palette()), typeof(Image));
        var texts = Make<LerpTMPRoColorsInChildren>(c => Set(c, "colorPalette", Palette()), typeof(TextMeshProUGUI));
        // Checks fall 1 s apart, at about 0.5, 1.5, 2.5 and 3.5 s. The fourth expects Colors[0]
        // again because the palette wraps after three.
        foreach (int colour in new[] { 0, 1, 2, 0 })
        {
            Steps(0.5f);
            Assert.All(new Component[] { images, moreImages, texts }, c => Assert.Equal(Colors[colour], c.GetComponent<Graphic>().canvasRenderer.GetColor()));
            Steps(0.5f);
        }
    }

    [Fact]
    public void ChildrenOnlyLeavesTheObjectItselfAndInactiveFadesBack()
    {
        var changer = Make<ImageColorChanger>(c =>
        {
            Set(c, "colorPalette", Palette());
            // With ObjectsToAffect 1, the assertions below expect the child to take the palette
            // while the object's own Image stays white.
            Set(c, "ObjectsToAffect", 1);
            // The child starts on Colors[3], which is outside the palette. Its return to that
            // colour after Active is cleared shows it faded back to its own Image colour.
            Child(c.gameObject, "Child", typeof(Image)).GetComponent<Image>().color = Colors[3];
        }, typeof(Image));
        var child = changer.transform.GetChild(0).GetComponent<Image>();
        Steps(1.5f);
        Assert.Equal((Color.white, Colors[1]), (changer.GetComponent<Image>().canvasRenderer.GetColor(), child.canvasRenderer.GetColor()));
        changer.Active = false;
        Steps(1.5f);
        Assert.Equal(Colors[3], child.canvasRenderer.GetColor());
    }

    [Fact]
    public void CellsAndBonusesAnimate()
    {
        var rotating = Make<RotateCell>(r => r.rotationSpeed = 90);
        var bonus = Make<CollectableBall>(b =>
        {
            (b.amount, b.transform.localScale) = (3, new Vector3(1, 1, 1));
            b.amountText = Child(b.gameObject, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            b.borderTransform = Child(b.gameObject, "Border").transform;
        });
        var star = Make<CollectableStar>(s => s.amountText = Child(s.gameObject, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        // Set after Make, so the "+2" checked below shows the text is filled after Awake as well.
        star.amount = 2;
        var borders = new List<float>();
        for (int i = 0; i < 50; i++)
        {
            Engine.Step();
            borders.Add(bonus.borderTransform.localScale.x);
        }
        var rotation = rotating.transform.rotation;
        // For a rotation about z alone, z = sin(θ/2) and w = cos(θ/2), so 2·atan2(z, w) gives θ in
        // radians and 180/π turns it into degrees.
        Assert.Equal(90, 2 * Math.Atan2(rotation.z, rotation.w) * 180 / Math.PI, 0);
        Assert.Equal(("+3", "+2"), (bonus.amountText.text, star.amountText.text));
        // Both collectables set their own scale: the ball starts at 1 and must read 0.4 after the
        // frames.
        Assert.Equal(0.4f, bonus.transform.localScale.x, 3);
        Assert.Equal(0.4f, star.transform.localScale.y, 3);
        // The border's samples must stay within 10% either side of 1.15 and cross it. The minimum
        // must lie in [1.035, 1.15] and the maximum in [1.15, 1.265].
        Assert.InRange(borders.Min(), 1.15f * 0.9f, 1.15f);
        Assert.InRange(borders.Max(), 1.15f, 1.15f * 1.1f);
    }

    [Fact]
    public void ExampleMovesTheCameraSoTheOriginIsTheBottomLeftCorner()
    {
        // Example runs on the object tagged MainCamera. After one frame, the screen's (0, 0) maps
        // to the world origin and the camera stands at z -10.
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(Example)) { tag = "MainCamera" }.GetComponent<Camera>();
        Engine.Step();
        Vector2 corner = camera.ScreenToWorldPoint(new Vector3(0, 0, 0));
        Assert.True(corner == Vector2.zero);
        Assert.Equal(-10, camera.transform.position.z);
    }

    [Fact]
    public void DataManagerSavesAndLoadsAnObject()
    {
        // After the list, SavedState takes level, minimum and maximum cell strength, player balls
        // and the player's position; here that is level 4, strengths 2 to 5 and 3 balls.
        var data = new PlayerData { _coins = 7, _savedState = new SavedState(new List<SavedObject> { new SavedObject(CellType.Triangle_90, 3, new Vector3(1, 2, 0)) }, 4, 2, 5, 3, new Vector3(0.5f, -3, 0)) };
        DataManager<PlayerData>.Save(data, "data.bin");
        var back = DataManager<PlayerData>.Load("data.bin");
        var saved = back.SavedState.gridObjects.Single();
        Assert.Equal((7, 4, 3, CellType.Triangle_90, 3), (back.Coins, back.SavedState.level, back.SavedState.playerBalls, saved.type, saved.amount));
        Assert.True(saved.position == new Vector3(1, 2, 0));
        // A file that does not exist loads as new data with the Default skin rather than failing.
        Assert.Equal("Default", DataManager<PlayerData>.Load("missing.bin").PlayerSkinName);
    }

    [Fact]
    public void SaveHelperGivesEachSavedTypeItsPrefab()
    {
        // One named prefab per CellType value. Setting all eight fields and checking every key
        // means GetObjectByType must cover each value.
        var prefabs = Enum.GetValues<CellType>().ToDictionary(t => t, t => Engine.Prefab(t.ToString()));
        var helper = Make<SaveHelper>(h =>
        {
            (h.cellSquare, h.cellTriangle, h.cellTriangle_90, h.cellTriangle_180) = (prefabs[CellType.Square], prefabs[CellType.Triangle], prefabs[CellType.Triangle_90], prefabs[CellType.Triangle_180]);
            (h.cellTriangle_270, h.cellCirlce, h.cellCoin, h.cellSwitchDirection) = (prefabs[CellType.Triangle_270], prefabs[CellType.Bonus_Circle], prefabs[CellType.Bonus_Coin], prefabs[CellType.Switch_Direction]);
        });
        Assert.All(prefabs, p => Assert.Same(p.Value, helper.GetObjectByType(p.Key)));
        // An unknown value, 99, must give none of the prefabs.
        Assert.DoesNotContain(helper.GetObjectByType((CellType)99), prefabs.Values);
    }

    [Fact]
    public void PlayerDataRaisesItsEventsAndOwnsEachSkinOnce()
    {
        var changes = new List<string>();
        // Each of the six property sets raises a change. Setting SavedState raises a save, which
        // must be the last event.
        Action<PlayerData> changed = _ => changes.Add("change"), saved = _ => changes.Add("save");
        PlayerData.OnPlayerDataChange += changed;
        PlayerData.OnSave += saved;
        try
        {
            var data = new PlayerData { Highscore = 1, Coins = 2, PlayerSkinName = "Blue", NextRewardedVideoTime = 3, NextAdTime = 4, CurentPlayerSkin = new PlayerSkinEntity() };
            Assert.Equal(Enumerable.Repeat("change", 6), changes);
            data.SavedState = new SavedState();
            Assert.Equal("save", changes.Last());
            // Adding Blue twice leaves a single Blue after Default, which is owned from the start.
            data.AddPlayerSkin("Blue");
            data.AddPlayerSkin("Blue");
            Assert.Equal(new[] { "Default", "Blue" }, data._ownedPlayerSkins);
            Assert.True(data.ContainsPlayerSkin("Blue"));
            Assert.False(data.ContainsPlayerSkin("Gold"));
        }
        finally
        {
            PlayerData.OnPlayerDataChange -= changed;
            PlayerData.OnSave -= saved;
        }
    }

    [Fact]
    public void SavedStateHoldsTheGridsActiveObjects()
    {
        var grid = new GameObject("Grid");
        // Parents an item to the grid, then sets its world place, so the saved x is the x given
        // here.
        GameObject Place(Component item, float x)
        {
            item.transform.SetParent(grid.transform);
            item.transform.position = new Vector3(x, 1, 0);
            return item.gameObject;
        }
        var brick = Brick();
        (brick.type, brick.Strength) = (CellType.Triangle, 4);
        Place(brick, -1);
        // The bonus ball's type is left as it comes, and the state expects Square with amount 2.
        // The coin and switch are saved with amount 0.
        Place(new GameObject("Bonus").AddComponent<CollectableBall>(), 0).GetComponent<CollectableBall>().amount = 2;
        Place(new GameObject("Coin").AddComponent<CollectableStar>(), 1).GetComponent<CollectableStar>().type = CellType.Bonus_Coin;
        Place(new GameObject("Switch").AddComponent<SwitchingDirectionCell>(), 2).GetComponent<SwitchingDirectionCell>().type = CellType.Switch_Direction;
        // An inactive brick must be left out of the state.
        Place(Brick(), 3).SetActive(false);

        // Level 6, strengths 2 to 5, 4 balls, then the player's position.
        var state = new SavedState(grid.transform, 6, 2, 5, 4, new Vector3(1, -3, 0));
        Assert.Equal(new[] { (CellType.Triangle, 4, -1f), (CellType.Square, 2, 0f), (CellType.Bonus_Coin, 0, 1f), (CellType.Switch_Direction, 0, 2f) },
                     state.gridObjects.Select(o => (o.type, o.amount, o.position.x)));
        Assert.Equal((6, 2, 5, 4), (state.level, state.minCellStrength, state.maxCellStrength, state.playerBalls));
    }

    [Fact]
    public void ProgressFileIsWrittenReadBackAndDeleted()
    {
        // The constructor's manager found no file, so it starts with an empty but non-null saved
        // state.
        Assert.NotNull(manager.Data.SavedState);
        Assert.Empty(manager.Data.SavedState.gridObjects);
        // No save call is made: setting these properties is what writes PlayerData.dat.
        manager.Data.Coins = 12;
        manager.Data.SavedState = new SavedState(new List<SavedObject> { new SavedObject(CellType.Bonus_Coin, 1, new Vector3(2, 3, 0)) }, 5, 1, 3, 2, Vector3.zero);
        var bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "PlayerData.dat"));
        // Pins three bytes of the written layout, so any change to the file format shows up here.
        Assert.Equal((0, 6, 11), (bytes[0], bytes[17], bytes[^1]));

        // A second manager reads the file back on creation. Delete followed by Load gives fresh
        // data with no coins and an empty grid.
        var reader = new GameObject("Reader").AddComponent<PlayerDataManager>();
        Assert.Equal((12, 5, CellType.Bonus_Coin), (reader.Data.Coins, reader.Data.SavedState.level, reader.Data.SavedState.gridObjects[0].type));
        reader.Delete();
        reader.Load();
        Assert.Equal((0, 0), (reader.Data.Coins, reader.Data.SavedState.gridObjects.Count));
    }

    [Fact]
    public void RewardedVideoPaysOnlyWhenFinishedAndCoolsDownAfterAFew()
    {
        var ads = Make<AdManager>(a => (a.adCountInARow, a.cooldown, a.googlePlayStoreID) = (3, 600, "1234567"));
        int rewards = 0;
        Action rewarded = () => rewards++;
        AdManager.OnAdShown += rewarded;
        try
        {
            Steps(1.1f);
            // Skipped and Failed pay nothing and do not count toward the run of three, so all five
            // shows are ready and exactly the three Finished ones pay.
            foreach (var result in new[] { ShowResult.Skipped, ShowResult.Failed, ShowResult.Finished, ShowResult.Finished, ShowResult.Finished })
            {
                Assert.True(ads.IsReady("rewardedVideo"));
                Advertisement.NextResult = result;
                ads.ShowAd("rewardedVideo");
            }
            Assert.Equal(3, rewards);
            Assert.False(ads.IsReady("rewardedVideo"));
            // The next time is about now plus the 600 s cooldown; 590 leaves room for seconds
            // passed during the test.
            Assert.InRange(manager.Data.NextRewardedVideoTime - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 590, 600);
            // Clearing the saved time is enough to make the ad ready again.
            manager.Data.NextRewardedVideoTime = 0;
            Assert.True(ads.IsReady("rewardedVideo"));
        }
        finally
        {
            AdManager.OnAdShown -= rewarded;
            // NextResult is static, so it is put back for the next test.
            Advertisement.NextResult = ShowResult.Finished;
        }
    }

    [Fact]
    public void BannerHidesAfterAFewOpeningsUntilTheCooldownEnds()
    {
        // Three openings in a row, then a 60 s cooldown; one frame brings the banner up.
        var banner = Make<GoogleMobileAdsManager>(g => (g.testMode, g.adClicksInARow, g.cooldown) = (true, 3, 60));
        Engine.Step();
        for (int i = 0; i < 3; i++)
        {
            Assert.True(BannerView.Showing);
            BannerView.OpenShown();
        }
        // After three openings, Show keeps the banner hidden until NextAdTime is cleared.
        banner.Show();
        Assert.False(BannerView.Showing);
        manager.Data.NextAdTime = 0;
        banner.Show();
        Assert.True(BannerView.Showing);
    }
}
