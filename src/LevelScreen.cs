/*
 * Displays a running level: Fill writes the coins, best score and level, copies the current time
 * scale into the speed label and hides the pause panel. Afterwards the screen follows
 * GameManager's static TimeScaleChanged and OnPause events for the speed label and the pause
 * panel. The button methods only raise static events and leave the handling to their subscribers.
 */
using System;
using TMPro;
using UnityEngine;

public class LevelScreen : MonoBehaviour
{
    #region delegates
    /// <summary>
    /// Each event starts with an empty handler, so a button press with no subscriber does not
    /// throw.
    /// </summary>
    public static event Action OnForwardPressed = delegate { };
    public static event Action OnResume = delegate { };
    public static event Action OnExit = delegate { };
    public static event Action OnMenu = delegate { };
    public static event Action OnLandPressed = delegate { };
    #endregion

    public TextMeshProUGUI coinsText;
    public TextMeshProUGUI highscoreText;
    public TextMeshProUGUI levelText;
    public TextMeshProUGUI speedText;
    [Tooltip("Holds the Resume, Menu and Exit buttons")]
    public GameObject pausePanel;

    private void Awake()
    {
        GameManager.TimeScaleChanged += GameManager_TimeScaleChanged;
        GameManager.OnPause += GameManager_OnPause;
    }

    private void OnDestroy()
    {
        // The GameManager events are static and outlive this screen, so without this they would
        // keep calling a destroyed screen.
        GameManager.TimeScaleChanged -= GameManager_TimeScaleChanged;
        GameManager.OnPause -= GameManager_OnPause;
    }

    public void Fill(int coins, int highscore, int level)
    {
        coinsText.text = coins.ToString();
        highscoreText.text = highscore.ToString();
        UpdateLevel(level);
        GameManager_TimeScaleChanged(Time.timeScale);
        GameManager_OnPause(false);
    }

    public void UpdateLevel(int level)
    {
        levelText.text = level.ToString();
    }

    private void GameManager_TimeScaleChanged(float timeScale)
    {
        // A time scale of 2 shows as "x2".
        speedText.text = "x" + timeScale;
    }

    private void GameManager_OnPause(bool isPaused)
    {
        pausePanel.SetActive(isPaused);
    }

    #region buttons
    public void Forward()
    {
        OnForwardPressed();
    }

    public void Resume()
    {
        OnResume();
    }

    public void Exit()
    {
        OnExit();
    }

    public void Menu()
    {
        OnMenu();
    }

    public void Land()
    {
        OnLandPressed();
    }
    #endregion
}
