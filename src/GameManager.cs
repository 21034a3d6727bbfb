/*
 * Runs a round-based grid game: it sizes a play field from the camera and a UI placeholder, spawns
 * rows of weighted-random cells at the field's top edge, and slides every grid child down one cell
 * per turn. Player shooting events drive each turn: a shot locks input, and its end waits, builds
 * the next row, checks whether a blocking cell reached the bottom line, then saves progress or
 * ends the game. Static events from input, screens, ads and destroyable objects are wired in Start
 * and unwired in OnDestroy. A saved state in the player data lets StartGame resume a game instead
 * of starting fresh; GameOver and RestartGame clear it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Sets how many cells each row has; the field width is divided by it to get the cell side.
    /// </summary>
    public int NumberOfColumns = 6;
    [Header("General settings")]
    public InputController inputController;
    public UIManager uIManager;
    public GameObject GameFieldPlaceHolder;
    public GameObject GameField;
    public GameObject SwipeZone;
    public GameObject PlayerPrefab;
    private GameObject player;
    public float playerSize;
    private Vector3 playerStartPosition;
    /// <summary>
    /// Sum of every ObjectProbability weight, used as the upper bound of each spawn roll.
    /// </summary>
    private float cellSpawnProbabilities;
    /// <summary>
    /// Field width divided by the column count, before any padding is taken off.
    /// </summary>
    private float rawCellSide;
    private float cellPadding;
    private float cellSideLength;
    private float cellSpawnStartPositionX;
    private float cellSpawnStartPositionY;
    public int rewardPerVideo;

    [Header("Cells")]
    public List<CellObject> cellObjects;
    private List<GameObject> cells = new List<GameObject>();
    /// <summary>
    /// Number of rows built in this game; each row adds one, and it is shown as the level and
    /// compared with the highscore.
    /// </summary>
    private int currentLevel = 0;

    [Header("Difficulty")]
    public int minRowToIncreaseCellStrength;
    public int increaseCellStrengthEveryNRow;
    public int minIncreaseCellStrength;
    public int maxIncreaseCellStrength;
    /// <summary>
    /// Range passed to the integer Random.Range, whose upper bound is excluded, so with 1 and 3 a
    /// new cell gets strength 1 or 2.
    /// </summary>
    private int currentMinCellStrength = 1;
    private int currentMaxCellStrength = 3;

    private MaterialUI.ScreenManager screenManager;

    private PlayerDataManager playerDataManager;

    private GoogleMobileAdsManager googleAd;

    private bool isPlaying = false;
    private bool isPaused = false;
    private Transform grid;
    public static event Action<float> TimeScaleChanged;
    public static event Action<bool> OnPause;
    #region Start
    /// <summary>
    /// Cell geometry and the spawn origin are computed here, so no row can be built or save loaded
    /// before Start has run.
    /// </summary>
    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        googleAd = FindObjectOfType<GoogleMobileAdsManager>();
        playerDataManager = FindObjectOfType<PlayerDataManager>();

        // Parent of every spawned object; ResetGame, MoveCellsDown and SavedState read its
        // children.
        grid = GameField.transform.Find("Grid");

        uIManager.MainMenuScreen.Fill(playerDataManager.Data.Coins);
        uIManager.screenManager.Set("MainMenuScreen");

        //Setup game field
        SetupGameField();
        CalculateCellSpawnProbabilities();

        // Seeds Unity's random from clock ticks; the cast keeps only the low 32 bits of the long.
        UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);

        InputController.OnSwipe += OnSwipe;
        InputController.OnEscapePressed += InputController_OnEscapePressed;

        Player.ShootingStarted += OnTurnStarted;
        Player.ShootingEnded += OnTurnEnded;

        LevelScreen.OnForwardPressed += LevelScreen_OnForwardPressed;
        LevelScreen.OnResume += LevelScreen_OnResume;
        LevelScreen.OnExit += LevelScreen_OnExit;
        LevelScreen.OnMenu += LevelScreen_OnMenu;

        MainMenuScreen.OnExitPressed += MainMenuScreen_OnExitPressed;

        AdManager.OnAdShown += AdManager_OnAdShown;

        CollectableBall.OnObjectDestroyed += OnCellObjectDestroyed;
        CollectableStar.OnObjectDestroyed += OnCellObjectDestroyed;

        Cell.OnObjectDestroyed += OnCellObjectDestroyed;

        googleAd.Show();
    }
    #endregion Start

    /// <summary>
    /// All these events are static, so each subscription made in Start is removed here, or a
    /// destroyed manager would still receive them.
    /// </summary>
    private void OnDestroy()
    {
        InputController.OnSwipe -= OnSwipe;
        InputController.OnEscapePressed -= InputController_OnEscapePressed;

        Player.ShootingStarted -= OnTurnStarted;
        Player.ShootingEnded -= OnTurnEnded;

        LevelScreen.OnForwardPressed -= LevelScreen_OnForwardPressed;
        LevelScreen.OnResume -= LevelScreen_OnResume;
        LevelScreen.OnExit -= LevelScreen_OnExit;
        LevelScreen.OnMenu -= LevelScreen_OnMenu;

        MainMenuScreen.OnExitPressed -= MainMenuScreen_OnExitPressed;

        AdManager.OnAdShown -= AdManager_OnAdShown;

        CollectableBall.OnObjectDestroyed -= OnCellObjectDestroyed;
        CollectableStar.OnObjectDestroyed -= OnCellObjectDestroyed;

        Cell.OnObjectDestroyed -= OnCellObjectDestroyed;
    }

    /// <summary>
    /// Shared by balls, stars and cells: the object leaves the tracked list before it is destroyed,
    /// so CheckLoose no longer visits it.
    /// </summary>
    private void OnCellObjectDestroyed(GameObject obj)
    {
        cells.Remove(obj);
        Destroy(obj);
    }
    
    /// <summary>
    /// Called after each turn that does not end the game; needs a live player to read its ball
    /// count and position.
    /// </summary>
    void SaveGame()
    {
        SavedState savedState = new SavedState(grid, currentLevel, currentMinCellStrength, currentMaxCellStrength, player.GetComponent<Player>().GetBallsCount(), player.transform.position);

        playerDataManager.Data.SavedState = savedState;
    }

    /// <summary>
    /// Restores level and strength range, spawns the player at the saved position and re-creates
    /// each saved object at the same scale a fresh cell gets; bonus objects get their amount back,
    /// plain cells take it as Strength.
    /// </summary>
    public void LoadGame()
    {
        ResetGame();

        var savedState = playerDataManager.Data.SavedState;

        var saveHelper = FindObjectOfType<SaveHelper>();

        currentLevel = savedState.level;
        currentMinCellStrength = savedState.minCellStrength;
        currentMaxCellStrength = savedState.maxCellStrength;

        GameField.SetActive(true);
        SetupPlayer(savedState.playerPosition);

        // The saved balls are added before the player's Start, which then adds no starting ball;
        // a save of one ball is left to that starting ball.
        if(savedState.playerBalls > 1)
        {
            player.GetComponent<Player>().AddBall(savedState.playerBalls);
        }

        foreach (var obj in savedState.gridObjects)
        {
            // The SaveHelper in the scene maps each saved type to the prefab to instantiate.
            var newObject = Instantiate(saveHelper.GetObjectByType(obj.type));
            newObject.transform.localScale = new Vector3(cellSideLength - cellPadding, cellSideLength - cellPadding, 1);
            newObject.transform.position = obj.position;
            if (obj.type == CellType.Bonus_Circle)
            {                
                newObject.GetComponent<CollectableBall>().amount = obj.amount;
            }
            else if (obj.type == CellType.Bonus_Coin)
            {             
                newObject.GetComponent<CollectableStar>().amount = obj.amount;
            }
            else if (obj.type == CellType.Switch_Direction)
            {
                newObject.GetComponent<SwitchingDirectionCell>();
            }
            else
            {              
                newObject.GetComponent<Cell>().Strength = obj.amount;
            }

            // Parenting after the world position is set keeps that position, and tracking the
            // object in cells lets CheckLoose see it.
            newObject.transform.SetParent(grid);
            cells.Add(newObject);
        }
    }

    private void LevelScreen_OnExit()
    {
        GameOver();
    }

    /// <summary>
    /// The saved state is left in place here, so the next StartGame resumes from it.
    /// </summary>
    public void LevelScreen_OnMenu()
    {
        ResetGame();

        uIManager.MainMenuScreen.Fill(playerDataManager.Data.Coins);
        uIManager.screenManager.Set("MainMenuScreen");
    }

    private void LevelScreen_OnResume()
    {
        InputController_OnEscapePressed();
    }

    /// <summary>
    /// Pausing sets time scale 0 and shows the banner; resuming sets 1 and hides it, and OnPause
    /// tells the input controller to lock or unlock.
    /// </summary>
    private void InputController_OnEscapePressed()
    {
        if (!isPlaying) return;

        isPaused = !isPaused;
        ChangeTimeScale(isPaused ? 0 : 1);

        if (isPaused)
        {
            googleAd.Show();
        }
        else
        {
            googleAd.Hide();
        }
        OnPause(isPaused);

    }
    /// <summary>
    /// Each reward video adds rewardPerVideo coins and refreshes the coin count on the main menu.
    /// </summary>
    private void AdManager_OnAdShown()
    {
        playerDataManager.Data.Coins += rewardPerVideo;

        uIManager.MainMenuScreen.Fill(playerDataManager.Data.Coins);
    }
    private void MainMenuScreen_OnExitPressed()
    {
        Application.Quit();
    }

    /// <summary>
    /// At normal speed the forward button doubles the game speed; at any other scale it sets 1.
    /// </summary>
    private void LevelScreen_OnForwardPressed()
    {
        if (Time.timeScale == 1)
        {
            ChangeTimeScale(2);
        }
        else
        {
            ChangeTimeScale();
        }
    }
    /// <summary>
    /// Sets Unity's global time scale and passes the new value to TimeScaleChanged subscribers; the
    /// default 1 is normal speed.
    /// </summary>
    private void ChangeTimeScale(float timeScale = 1)
    {
        Time.timeScale = timeScale;
        TimeScaleChanged(timeScale);
    }
    /// <summary>
    /// A save with any grid objects resumes at once with input unlocked; otherwise the field
    /// appears after 0.75 s and the first row is built then, so the level screen is filled with
    /// level 0.
    /// </summary>
    public void StartGame()
    {
        googleAd.Hide();

        if(playerDataManager.Data.SavedState.gridObjects.Count > 0)
        {
            LoadGame();
            inputController.State = InputController.InputState.Unlocked;
        }
        else
        {
            ResetGame();
            // Invoke finds the method by its name, so renaming ShowGameField means changing this
            // string too.
            Invoke("ShowGameField", 0.75f);
        }

        uIManager.LevelScreen.Fill(playerDataManager.Data.Coins, playerDataManager.Data.Highscore, currentLevel);
        uIManager.screenManager.Set("LevelScreen");

        isPlaying = true;
    }
    /// <summary>
    /// Creates the player at the default bottom-centre spot, shows the field, builds the first row
    /// and then unlocks input.
    /// </summary>
    private void ShowGameField()
    {
        SetupPlayer();
        GameField.SetActive(true);


        BuildRowWide();


        inputController.State = InputController.InputState.Unlocked;
    }

    /// <summary>
    /// Clearing the save first makes StartGame take the fresh-game branch.
    /// </summary>
    public void RestartGame()
    {
        playerDataManager.Data.SavedState = new SavedState();

        ResetGame();
        StartGame();
    }
    /// <summary>
    /// Unity destroys objects at the end of the frame, so the loop over childCount sees every
    /// child; the level, strength range, play and pause flags and time scale all go back to their
    /// start values.
    /// </summary>
    public void ResetGame()
    {
        for (var i = 0; i < grid.childCount; i++)
        {
            Destroy(grid.GetChild(i).gameObject);
        }

        Destroy(player);

        cells = new List<GameObject>();
        currentLevel = 0;
        uIManager.LevelScreen.UpdateLevel(currentLevel);
        currentMinCellStrength = 1;
        currentMaxCellStrength = 3;

        isPlaying = false;
        isPaused = false;
        Time.timeScale = 1;
    }
    /// <summary>
    /// Task.Delay waits real time, unaffected by Time.timeScale, and in Unity each await resumes on
    /// the main thread, so Unity objects can be touched after it. Timing: 0.55 s, then the row is
    /// built and slides for 0.5 s, then 0.55 s more before the loss check, plus 0.45 s before
    /// GameOver.
    /// </summary>
    private async void OnTurnEnded(Player obj)
    {
        await Task.Delay(TimeSpan.FromSeconds(0.55f));
        // A menu, exit or restart during a wait has destroyed this player: the turn ends there.
        if (obj == null) return;

        // Any speed-up from the forward button is reset to normal speed at the end of each turn;
        // a pause keeps the time stopped and the input locked until it is resumed.
        ChangeTimeScale(isPaused ? 0 : 1);
        BuildRowWide();
        await Task.Delay(TimeSpan.FromSeconds(0.55f));
        if (obj == null) return;

        // The check runs after the 0.5 s slide has finished, so cell positions are final.
        if (CheckLoose())
        {
            await Task.Delay(TimeSpan.FromSeconds(0.45f));
            if (obj == null) return;
            GameOver();
        }
        else
        {
            SaveGame();
            // If a pause came during the waits, input stays locked; resuming unlocks it through
            // OnPause when the player is not shooting.
            inputController.State = isPaused ? InputController.InputState.Locked : InputController.InputState.Unlocked;
        }

    }
    /// <summary>
    /// The level is read before ResetGame zeroes it. Example: level 12 against highscore 10 gives
    /// the screen 12, 10 and true, and the highscore becomes 12; an equal level is no record.
    /// </summary>
    private void GameOver()
    {
        playerDataManager.Data.SavedState = new SavedState();

        var currentHighscore = playerDataManager.Data.Highscore;
        bool isNewRecord = false;
        if (currentLevel > playerDataManager.Data.Highscore)
        {
            isNewRecord = true;
            playerDataManager.Data.Highscore = currentLevel;
        }

        inputController.State = InputController.InputState.Locked;
        GameField.SetActive(false);

        uIManager.GameOverScreen.Fill(currentLevel, currentHighscore, isNewRecord);
        uIManager.screenManager.Set("GameOverScreen");
        uIManager.MainMenuScreen.Fill(playerDataManager.Data.Coins);

        ResetGame();
        googleAd.Show();
    }
    /// <summary>
    /// The loss line is the centre of the lowest whole row counted down from the field top.
    /// Example: height 10, rawCellSide 1.5: 10/1.5 = 6.67 gives 6 rows, so the line is 5 - 1.5*5 -
    /// 0.75 = -3.25. A "Cell" at or below it ends the game; other objects strictly below are
    /// deactivated.
    /// </summary>
    private bool CheckLoose()
    {
        float cellsNumberScreenY = GameField.transform.lossyScale.y / rawCellSide;
        var loosePosition = GameField.transform.localScale.y / 2 - (rawCellSide * ((int)cellsNumberScreenY - 1)) - rawCellSide / 2;
        foreach (var cell in cells)
        {
            if (cell != null && cell.activeSelf)
            {
                if (cell.tag == "Cell")
                {
                    if (cell.transform.position.y <= loosePosition) return true;
                }
                if (cell.transform.position.y < loosePosition) cell.SetActive(false);
            }
        }

        return false;
    }

    /// <summary>
    /// Locks input for the whole shot; OnTurnEnded unlocks it again.
    /// </summary>
    void OnTurnStarted(Player obj)
    {
        inputController.State = InputController.InputState.Locked;
    }

    void OnSwipe(Vector2 Direction, float Distance)
    {
    }
    /// <summary>
    /// The field size is the span between the placeholder's anchors times the world screen size,
    /// e.g. anchors 0.05 and 0.95 on a world width of 10 give 9. The field is centred at the origin
    /// at z 1, with the swipe zone the same size at z -1.
    /// </summary>
    void SetupGameField()
    {
        var cam = Camera.main;
        float worldScreenHeight = cam.orthographicSize * 2.0f;
        float worldScreenWidth = worldScreenHeight * cam.aspect;

        Vector3 gameFieldPlaceHolderPosition = Vector3.zero;

        GameField.transform.localScale = new Vector3((worldScreenWidth * -GameFieldPlaceHolder.GetComponent<RectTransform>().anchorMin.x) - (worldScreenWidth * -GameFieldPlaceHolder.GetComponent<RectTransform>().anchorMax.x),
                                                     (worldScreenHeight * -GameFieldPlaceHolder.GetComponent<RectTransform>().anchorMin.y) - (worldScreenHeight * -GameFieldPlaceHolder.GetComponent<RectTransform>().anchorMax.y),
                                                     -GameField.transform.localScale.z);

        GameField.transform.position = new Vector3(gameFieldPlaceHolderPosition.x, gameFieldPlaceHolderPosition.y, 1);
        SwipeZone.transform.localScale = new Vector3(GameField.transform.localScale.x, GameField.transform.localScale.y, GameField.transform.localScale.z);
        SwipeZone.transform.position = new Vector3(gameFieldPlaceHolderPosition.x, gameFieldPlaceHolderPosition.y, -1);

        // Example for width 9 and 6 columns: rawCellSide 1.5, padding 0.075, cellSideLength
        // 1.4875; cells are drawn 1.4125 wide, placed 1.4875 apart, starting at x = -4.5 + 0.74375
        // + 0.0375 = -3.71875, with spawn y at the field's top edge.
        rawCellSide = GameField.transform.localScale.x / NumberOfColumns;
        cellPadding = rawCellSide * 0.05f;
        cellSideLength = rawCellSide - cellPadding / NumberOfColumns;
        cellSpawnStartPositionX = -GameField.transform.localScale.x / 2 + cellSideLength / 2 + cellPadding / 2;
        cellSpawnStartPositionY = GameField.transform.localScale.y / 2;
    }
    /// <summary>
    /// Lays the weights end to end: weights 5, 3 and 2 give ranges [0,5), [5,8) and [8,10) and a
    /// total of 10, so each roll lands in one range and larger weights win proportionally more
    /// often.
    /// </summary>
    void CalculateCellSpawnProbabilities()
    {
        cellSpawnProbabilities = 0;
        for (int i = 0; i < cellObjects.Count; i++)
        {
            cellObjects[i].MinProbability = cellSpawnProbabilities;
            cellObjects[i].MaxProbability = cellSpawnProbabilities + cellObjects[i].ObjectProbability;
            cellSpawnProbabilities = cellSpawnProbabilities + cellObjects[i].ObjectProbability;
        }
    }

    void BuildRowWide()
    {
        currentLevel++;
        // Shuffling only reorders the ranges; each object's chance per column stays its weight
        // over the total.
        ShuffleArray.Shuffle(cellObjects);
        CalculateCellSpawnProbabilities();

        //Increase difficulty
        if (currentLevel >= minRowToIncreaseCellStrength)
        {
            // From level minRowToIncreaseCellStrength on, each level divisible by
            // increaseCellStrengthEveryNRow raises the minimum and sets the maximum from the new
            // minimum, e.g. min 1 with increases 1 and 3 becomes 2 and 5, giving strengths 2 to 4.
            // increaseCellStrengthEveryNRow must not be 0.
            if (currentLevel % increaseCellStrengthEveryNRow == 0)
            {
                currentMinCellStrength = currentMinCellStrength + minIncreaseCellStrength;
                currentMaxCellStrength = currentMinCellStrength + maxIncreaseCellStrength;
            }
        }

        for (int i = 0; i < NumberOfColumns; i++)
        {

            float rand = UnityEngine.Random.Range(0f, cellSpawnProbabilities);
            for (int j = 0; j < cellObjects.Count; j++)
            {
                if (rand >= cellObjects[j].MinProbability && rand < cellObjects[j].MaxProbability)
                {
                    // An entry with no prefab stands for an empty slot, so that column stays
                    // empty.
                    if (cellObjects[j].ObjectPrefab == null)
                    {
                        break;
                    }
                    GameObject cell = Instantiate(
                        cellObjects[j].ObjectPrefab,
                        Vector3.zero,
                        Quaternion.identity);

                    cell.transform.localScale = new Vector3(cellSideLength - cellPadding, cellSideLength - cellPadding, 1);

                    // Before parenting, the local position is the world position, and SetParent
                    // keeps it; column i sits cellSideLength*i right of the first.
                    cell.transform.localPosition = new Vector3(
                        cellSpawnStartPositionX + cellSideLength * i,
                        cellSpawnStartPositionY,
                        0);

                    cell.transform.SetParent(grid);

                    if (cell.GetComponent<Cell>())
                    {
                        cell.GetComponent<Cell>().Strength = UnityEngine.Random.Range(currentMinCellStrength, currentMaxCellStrength);
                    }

                    

                    cells.Add(cell);
                }
            }

        }

        uIManager.LevelScreen.UpdateLevel(currentLevel);
        // The new row, spawned at the top edge, slides down one cell with everything else in the
        // grid.
        MoveCellsDown();
    }

    private void MoveCellsDown()
    {
        for (var i = 0; i < grid.childCount; i++)
        {
            Vector3 newCellPosition = grid.GetChild(i).position - Vector3.up * cellSideLength;

            grid.GetChild(i).DOMove(newCellPosition, 0.5f);
        }
    }
    private void SetupPlayer()
    {
        SetupPlayer(Vector3.zero);

    }
    /// <summary>
    /// Vector3.zero means no saved position: the player is then centred horizontally on the field's
    /// bottom edge, scaled to playerSize cell sides.
    /// </summary>
    private void SetupPlayer(Vector3 position)
    {
        player = Instantiate(PlayerPrefab, Vector3.zero, Quaternion.identity);

        player.transform.localScale = new Vector3(cellSideLength * playerSize, cellSideLength * playerSize);
        if (position == Vector3.zero)
        {
            player.transform.position = new Vector3(
            GameField.transform.position.x,
            -GameField.transform.localScale.y / 2 + player.transform.localScale.y / 2,
            0);
        }
        else
        {
            player.transform.position = position;
        }

        player.transform.SetParent(GameField.transform);
    }
}
